using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using evdaro.Communication.Serial;
using evdaro.Communication.Tcp;
using evdaro.Communication.Udp;
using evdaro.Settings;

namespace evdaro.Communication
{
	/// <summary>
	/// Which layer a Communication uses (serial, TCP client/server, UDP sender/receiver), its line framing and its object serialisation.
	/// Settings of one port. Stored inside XMLSettings files, so every persisted member is a public read/write
	/// property and every nested settings object has a parameterless constructor.
	/// </summary>
	[Serializable]
	public class CommunicationSettings : BaseSettings
	{
		public enum enumLayer
		{
			Serial,
			TcpClient,
			TcpServer,
			UdpSender,
			UdpReceiver
		}

		private enumLayer layer = enumLayer.Serial;
		private bool enabled = true;
		private string encoding = "ISO-8859-1";
		private int[] lineBeginDelimiter = new int[0];
		private int[] lineEndDelimiter = new[] { 13 };
		private StreamSerializationModes serializationMode = StreamSerializationModes.None;
		private SerialSettings serialSettings = new SerialSettings();
		private TcpClientSettings tcpClientSettings = new TcpClientSettings();
		private TcpServerSettings tcpServerSettings = new TcpServerSettings();
		private UdpReceiveSettings udpReceiveSettings = new UdpReceiveSettings();
		private UdpSendSettings udpSendSettings = new UdpSendSettings();

		/// <summary>
		/// Serial on COM1 at 9600 baud, enabled, ISO-8859-1, lines ended by CR, no object serialisation.
		/// </summary>
		public CommunicationSettings()
		{
		}

		public enumLayer Layer
		{
			get { return layer; }
			set { layer = value; OnPropertyChanged(nameof(Layer)); }
		}

		/// <summary>
		/// A disabled port is never opened, whatever Connect is called.
		/// </summary>
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; OnPropertyChanged(nameof(Enabled)); }
		}

		/// <summary>
		/// Name of the text encoding of lines (e.g. "ISO-8859-15"); an unknown or empty name falls back to ISO-8859-1,
		/// which maps every byte to one character and back.
		/// </summary>
		public string Encoding
		{
			get { return encoding; }
			set { encoding = value; OnPropertyChanged(nameof(Encoding)); }
		}

		/// <summary>
		/// Byte values that start a line; empty when lines have no start mark.
		/// </summary>
		public int[] LineBeginDelimiter
		{
			get { return lineBeginDelimiter; }
			set { lineBeginDelimiter = value ?? new int[0]; OnPropertyChanged(nameof(LineBeginDelimiter)); }
		}

		/// <summary>
		/// Byte values that end a line, e.g. { 13, 10 } for CR LF. With no delimiter at all each read is one line.
		/// </summary>
		public int[] LineEndDelimiter
		{
			get { return lineEndDelimiter; }
			set { lineEndDelimiter = value ?? new int[0]; OnPropertyChanged(nameof(LineEndDelimiter)); }
		}

		/// <summary>
		/// None: the stream carries text lines. Binary: whole objects, each a length-prefixed BinaryFormatter
		/// frame. Json: whole objects, each one framed line of JSON with type names.
		/// </summary>
		public StreamSerializationModes SerializationMode
		{
			get { return serializationMode; }
			set { serializationMode = value; OnPropertyChanged(nameof(SerializationMode)); }
		}

		public SerialSettings SerialSettings
		{
			get { return serialSettings; }
			set { serialSettings = value ?? new SerialSettings(); OnPropertyChanged(nameof(SerialSettings)); }
		}

		public TcpClientSettings TcpClientSettings
		{
			get { return tcpClientSettings; }
			set { tcpClientSettings = value ?? new TcpClientSettings(); OnPropertyChanged(nameof(TcpClientSettings)); }
		}

		public TcpServerSettings TcpServerSettings
		{
			get { return tcpServerSettings; }
			set { tcpServerSettings = value ?? new TcpServerSettings(); OnPropertyChanged(nameof(TcpServerSettings)); }
		}

		public UdpReceiveSettings UdpReceiveSettings
		{
			get { return udpReceiveSettings; }
			set { udpReceiveSettings = value ?? new UdpReceiveSettings(); OnPropertyChanged(nameof(UdpReceiveSettings)); }
		}

		public UdpSendSettings UdpSendSettings
		{
			get { return udpSendSettings; }
			set { udpSendSettings = value ?? new UdpSendSettings(); OnPropertyChanged(nameof(UdpSendSettings)); }
		}

		/// <summary>
		/// The end delimiter as text, for callers that join several lines into one message.
		/// </summary>
		[XmlIgnore, Browsable(false)]
		public string lineEndParsed
		{
			get { return GetEncoding().GetString(ToBytes(LineEndDelimiter)); }
		}

		internal Encoding GetEncoding()
		{
			if (!string.IsNullOrEmpty(encoding))
			{
				try
				{
					return System.Text.Encoding.GetEncoding(encoding);
				}
				catch (ArgumentException)
				{
				}
			}
			return System.Text.Encoding.GetEncoding("ISO-8859-1");
		}

		internal static byte[] ToBytes(int[] delimiter)
		{
			return (delimiter ?? new int[0]).Select(b => (byte)b).ToArray();
		}

		public static CommunicationSettings CreateSerial(string port, int baudrate, bool enabled)
		{
			var settings = new CommunicationSettings { Layer = enumLayer.Serial, Enabled = enabled };
			settings.SerialSettings.Port = port;
			settings.SerialSettings.Baudrate = baudrate;
			return settings;
		}

		public static CommunicationSettings CreateTcpClient(string remoteHost, int remotePort, bool enabled)
		{
			var settings = new CommunicationSettings { Layer = enumLayer.TcpClient, Enabled = enabled };
			settings.TcpClientSettings.RemoteHost = remoteHost;
			settings.TcpClientSettings.RemotePort = remotePort;
			return settings;
		}

		public static CommunicationSettings CreateTcpServer(int listeningPort, bool enabled)
		{
			var settings = new CommunicationSettings { Layer = enumLayer.TcpServer, Enabled = enabled };
			settings.TcpServerSettings.ListeningPort = listeningPort;
			return settings;
		}

		/// <param name="reuseAddress">lets other programs on this computer listen on the same port</param>
		public static CommunicationSettings CreateUdpReceiver(int listeningPort, bool reuseAddress, bool enabled)
		{
			var settings = new CommunicationSettings { Layer = enumLayer.UdpReceiver, Enabled = enabled };
			settings.UdpReceiveSettings.ListeningPort = listeningPort;
			settings.UdpReceiveSettings.ReuseAddress = reuseAddress;
			return settings;
		}

		/// <param name="broadcast">allows sending to a broadcast address such as 255.255.255.255</param>
		public static CommunicationSettings CreateUdpSender(string remoteHost, int remotePort, bool broadcast, bool enabled)
		{
			var settings = new CommunicationSettings { Layer = enumLayer.UdpSender, Enabled = enabled };
			settings.UdpSendSettings.RemoteHost = remoteHost;
			settings.UdpSendSettings.RemotePort = remotePort;
			settings.UdpSendSettings.Broadcast = broadcast;
			return settings;
		}

		/// <summary>
		/// The layer and its address, e.g. "COM3, 9600 Baud", "TCP 10.0.0.5:9999", "TCP server :8758".
		/// </summary>
		public override string ToString()
		{
			switch (Layer)
			{
				case enumLayer.Serial:
					return SerialSettings.Port + ", " + SerialSettings.Baudrate + " Baud";
				case enumLayer.TcpClient:
					return "TCP " + TcpClientSettings.RemoteHost + ":" + TcpClientSettings.RemotePort;
				case enumLayer.TcpServer:
					return "TCP server :" + TcpServerSettings.ListeningPort;
				case enumLayer.UdpSender:
					return "UDP " + UdpSendSettings.RemoteHost + ":" + UdpSendSettings.RemotePort;
				default:
					return "UDP :" + UdpReceiveSettings.ListeningPort;
			}
		}
	}
}
