using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using evdaro.Assorted;
using evdaro.Communication.Serial;
using Newtonsoft.Json;

namespace evdaro.Communication
{
	/// <summary>
	/// One port over a serial line, a TCP client or server, or a UDP sender or receiver.
	/// Connect opens the layer chosen in the settings and keeps it open: while a connection is wanted and the
	/// settings are enabled, a background loop reopens a lost link every second. Received bytes are cut into
	/// lines (or objects, see CommunicationSettings.SerializationMode). Every event is raised through the
	/// ISynchronizeInvoke given to the constructor, when there is one, and otherwise on the thread that read
	/// the data.
	/// </summary>
	public partial class Communication : ICommunication, INotifyPropertyChanged
	{
		/// <summary>
		/// Time between two attempts to reopen a lost or failed link.
		/// </summary>
		internal const int ReconnectInterval = 1000;

		/// <summary>
		/// Longest wait for a TCP client to connect.
		/// </summary>
		internal const int ConnectTimeout = 3000;

		protected CommunicationSettings settings;

		readonly ISynchronizeInvoke synchronizeObject;
		readonly object stateLock = new object();
		readonly object openLock = new object();
		readonly AutoResetEvent wake = new AutoResetEvent(false);
		readonly StreamDecoder decoder;
		Link link;
		bool wanted;
		bool supervisorRunning;
		string lastOpenError;
		enumConnectionState connectionState = enumConnectionState.Disconnected;

		public Communication(CommunicationSettings settings)
			: this(null, settings)
		{
		}

		/// <param name="synchronizeObject">raises the events on its thread (e.g. the UI thread); may be null</param>
		public Communication(ISynchronizeInvoke synchronizeObject, CommunicationSettings settings)
		{
			this.synchronizeObject = synchronizeObject;
			this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
			decoder = new StreamDecoder(() => this.settings);
		}

		#region Events

		public event EventHandler<LineReceivedEventArgs> LineReceived;
		public event EventHandler<BytesReceivedEventArgs> BytesReceived;
		/// <summary>
		/// An object received in Binary or Json mode; the second argument is the object itself.
		/// </summary>
		public event EventHandler<object> ObjectReceived;
		public event EventHandler<LineSentEventArgs> LineSent;
		public event EventHandler<PortConnectionStateChangedEventArgs> PortConnectionStateChanged;
		public event EventHandler<ClientConnectionStateChangedEventArgs> ClientConnectionStateChanged;
		public event EventHandler<SerialPinChangedEventArgs> SerialPinChanged;
		/// <summary>
		/// Errors that are not thrown to the caller: failed connects, lost links, bad frames, failing handlers.
		/// </summary>
		public event EventHandler<DebugOccuredEventArgs> DebugOccured;
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Properties

		/// <summary>
		/// Setting other settings closes the open link; a wanted connection is then reopened with them.
		/// </summary>
		public CommunicationSettings Settings
		{
			get { return settings; }
			set
			{
				settings = value ?? throw new ArgumentNullException(nameof(value));
				CloseLink();
				wake.Set();
				OnPropertyChanged(nameof(Settings));
			}
		}

		/// <summary>
		/// The Enabled flag of the settings. Disabling closes the link; enabling reopens it if it is wanted.
		/// </summary>
		public bool Enabled
		{
			get { return settings.Enabled; }
			set
			{
				settings.Enabled = value;
				if (!value)
					CloseLink();
				wake.Set();
				OnPropertyChanged(nameof(Enabled));
			}
		}

		public enumConnectionState ConnectionState
		{
			get { return connectionState; }
		}

		/// <summary>
		/// Clients connected to a TCP server layer; 0 on any other layer.
		/// </summary>
		public int ConnectedClientsCount
		{
			get { return (link as TcpServerLink)?.ClientCount ?? 0; }
		}

		#endregion

		#region Connection

		/// <summary>
		/// Opens the port now and keeps it open until Disconnect. Does nothing when the settings are disabled.
		/// When opening fails the state stays Connecting and the attempt is repeated in the background.
		/// </summary>
		public void Connect()
		{
			if (!settings.Enabled)
				return;
			lock (stateLock)
			{
				wanted = true;
				if (!supervisorRunning)
				{
					supervisorRunning = true;
					new Thread(Supervise) { IsBackground = true, Name = "Communication " + settings }.Start();
				}
			}
			TryOpen();
		}

		/// <summary>
		/// Closes the port and stops reconnecting.
		/// </summary>
		public void Disconnect()
		{
			lock (stateLock)
				wanted = false;
			wake.Set();
			CloseLink();
		}

		public void Reconnect()
		{
			Disconnect();
			Connect();
		}

		/// <summary>
		/// Reopens the port now if it is wanted (Connect was called and no Disconnect since), enabled and not open.
		/// </summary>
		public void EnsureConnected()
		{
			if (wanted && link == null)
				TryOpen();
		}

		void Supervise()
		{
			while (true)
			{
				lock (stateLock)
				{
					if (!wanted)
					{
						supervisorRunning = false;
						return;
					}
				}
				if (!settings.Enabled)
					CloseLink();
				else if (link == null)
					TryOpen();
				wake.WaitOne(ReconnectInterval);
			}
		}

		/// <summary>
		/// One attempt to open the link. Skipped while another thread is opening, so no caller waits on another.
		/// </summary>
		void TryOpen()
		{
			if (!Monitor.TryEnter(openLock))
				return;
			try
			{
				if (!wanted || !settings.Enabled || link != null)
					return;
				SetState(enumConnectionState.Connecting);
				Link opened;
				try
				{
					opened = OpenLink(settings);
					lastOpenError = null;
				}
				catch (Exception ex)
				{
					// Each different failure is reported once, not on every retry.
					if (ex.Message != lastOpenError)
						OnDebug(this, new DebugOccuredEventArgs { Message = "Connect " + settings, Exception = ex });
					lastOpenError = ex.Message;
					if (!wanted)
						SetState(enumConnectionState.Disconnected);
					return;
				}
				bool kept = false;
				lock (stateLock)
				{
					if (wanted && settings.Enabled)
					{
						link = opened;
						kept = true;
					}
				}
				if (!kept)
				{
					// Disconnect or disable came while opening.
					opened.Close();
					SetState(enumConnectionState.Disconnected);
					return;
				}
				SetState(enumConnectionState.Connected);
				opened.Start();
			}
			finally
			{
				Monitor.Exit(openLock);
			}
		}

		/// <summary>
		/// Closes the open link, if any, and reports Disconnected.
		/// </summary>
		void CloseLink()
		{
			Link closing;
			lock (stateLock)
			{
				closing = link;
				link = null;
			}
			closing?.Close();
			SetState(enumConnectionState.Disconnected);
		}

		/// <summary>
		/// Called by a link whose connection ended without Close; the background loop opens a new one.
		/// </summary>
		void OnLinkBroken(Link broken, Exception ex)
		{
			lock (stateLock)
			{
				if (link != broken)
					return;
				link = null;
			}
			broken.Close();
			if (ex != null)
				OnDebug(this, new DebugOccuredEventArgs { Message = "Connection lost " + settings, Exception = ex });
			SetState(enumConnectionState.Disconnected);
			wake.Set();
		}

		void SetState(enumConnectionState state)
		{
			lock (stateLock)
			{
				if (connectionState == state)
					return;
				connectionState = state;
			}
			OnPortConnectionStateChanged(this, new PortConnectionStateChangedEventArgs { ConnectionState = state });
			OnPropertyChanged(nameof(ConnectionState));
		}

		#endregion

		#region Sending

		/// <summary>
		/// Sends the message framed by LineBeginDelimiter and LineEndDelimiter in the settings' encoding. Nothing is
		/// sent while the port is not open.
		/// </summary>
		public virtual void SendEncapsulated(string message)
		{
			var encoding = settings.GetEncoding();
			var stream = new MemoryStream();
			var begin = CommunicationSettings.ToBytes(settings.LineBeginDelimiter);
			var text = encoding.GetBytes(message ?? "");
			var end = CommunicationSettings.ToBytes(settings.LineEndDelimiter);
			stream.Write(begin, 0, begin.Length);
			stream.Write(text, 0, text.Length);
			stream.Write(end, 0, end.Length);
			if (Write(stream.ToArray(), null))
				Events.OnEvent(LineSent, this, new LineSentEventArgs { Line = message }, synchronizeObject);
		}

		/// <summary>
		/// Sends the message in the settings' encoding without delimiters.
		/// </summary>
		public void SendPlain(string message)
		{
			if (Write(settings.GetEncoding().GetBytes(message ?? ""), null))
				Events.OnEvent(LineSent, this, new LineSentEventArgs { Line = message }, synchronizeObject);
		}

		public void SendBytes(byte[] bytes)
		{
			SendBytes(bytes, null);
		}

		/// <param name="remoteEndPoint">null sends to every client of a TCP server or to the configured address; else
		/// only to that TCP server client, or as a UDP datagram to that address</param>
		public void SendBytes(byte[] bytes, EndPoint remoteEndPoint)
		{
			Write(bytes, remoteEndPoint);
		}

		/// <summary>
		/// Sends an object whole, as set by CommunicationSettings.SerializationMode: Binary writes a 4-byte
		/// little-endian length and the BinaryFormatter bytes (the object must be [Serializable]); Json sends one
		/// framed line of JSON with type names. With None a string is sent as a framed line and any other object
		/// is not sent but reported through DebugOccured.
		/// </summary>
		public void Send(object obj)
		{
			switch (settings.SerializationMode)
			{
				case StreamSerializationModes.Binary:
					var stream = new MemoryStream();
					stream.Write(new byte[4], 0, 4);
					new BinaryFormatter().Serialize(stream, obj);
					var frame = stream.ToArray();
					BitConverter.GetBytes(frame.Length - 4).CopyTo(frame, 0);
					if (!BitConverter.IsLittleEndian)
						Array.Reverse(frame, 0, 4);
					Write(frame, null);
					break;
				case StreamSerializationModes.Json:
					SendEncapsulated(JsonConvert.SerializeObject(obj, JsonSettings));
					break;
				default:
					if (obj is string line)
						SendEncapsulated(line);
					else
						OnDebug(this, new DebugOccuredEventArgs { Message = "Send(object) needs SerializationMode Binary or Json: " + settings });
					break;
			}
		}

		static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

		/// <summary>
		/// Writes to the open link; false when there is none or writing failed (the link is then given up).
		/// </summary>
		bool Write(byte[] bytes, EndPoint target)
		{
			var current = link;
			if (current == null || bytes == null)
				return false;
			try
			{
				current.Write(bytes, target);
				return true;
			}
			catch (Exception ex)
			{
				OnLinkBroken(current, ex);
				return false;
			}
		}

		#endregion

		#region Receiving

		/// <summary>
		/// Called by the links with each read; the decoder is the connection's own (null for a single connection).
		/// </summary>
		void Received(byte[] bytes, StreamDecoder connectionDecoder)
		{
			try
			{
				OnBytesReceived(this, new BytesReceivedEventArgs(bytes) { Decoder = connectionDecoder });
			}
			catch (Exception ex)
			{
				OnDebug(this, new DebugOccuredEventArgs { Message = "Receive " + settings, Exception = ex });
			}
		}

		/// <summary>
		/// Raises BytesReceived, then cuts the bytes into lines or objects and passes each on (OnLineReceived,
		/// ObjectReceived). An override that does not call this base stops the framing.
		/// </summary>
		protected virtual void OnBytesReceived(object sender, BytesReceivedEventArgs e)
		{
			Events.OnEvent(BytesReceived, this, e, synchronizeObject);

			var frames = (e.Decoder ?? decoder).Push(e.Bytes, message => OnDebug(this, new DebugOccuredEventArgs { Message = message }));
			foreach (var frame in frames)
			{
				try
				{
					switch (settings.SerializationMode)
					{
						case StreamSerializationModes.Binary:
							RaiseObjectReceived(new BinaryFormatter().Deserialize(new MemoryStream(frame)));
							break;
						case StreamSerializationModes.Json:
							RaiseObjectReceived(JsonConvert.DeserializeObject(settings.GetEncoding().GetString(frame), JsonSettings));
							break;
						default:
							OnLineReceived(this, new LineReceivedEventArgs { Line = settings.GetEncoding().GetString(frame), Bytes = frame });
							break;
					}
				}
				catch (Exception ex)
				{
					// One bad frame or failing handler must not stop the frames after it.
					OnDebug(this, new DebugOccuredEventArgs { Message = "Frame " + settings, Exception = ex });
				}
			}
		}

		/// <summary>
		/// Raises LineReceived.
		/// </summary>
		protected virtual void OnLineReceived(object sender, LineReceivedEventArgs e)
		{
			Events.OnEvent(LineReceived, this, e, synchronizeObject);
		}

		/// <summary>
		/// Raises PortConnectionStateChanged; ConnectionState already has the new state.
		/// </summary>
		protected virtual void OnPortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
		{
			Events.OnEvent(PortConnectionStateChanged, this, e, synchronizeObject);
		}

		void RaiseObjectReceived(object obj)
		{
			Events.OnEvent(ObjectReceived, this, obj, synchronizeObject);
		}

		void RaiseClientConnectionStateChanged(EndPoint remoteEndPoint, bool isConnected)
		{
			Events.OnEvent(ClientConnectionStateChanged, this, new ClientConnectionStateChangedEventArgs { RemoteEndPoint = remoteEndPoint, IsConnected = isConnected }, synchronizeObject);
			OnPropertyChanged(nameof(ConnectedClientsCount));
		}

		void RaiseSerialPinChanged(SerialPins pin, bool isSet)
		{
			Events.OnEvent(SerialPinChanged, this, new SerialPinChangedEventArgs { Pin = pin, IsSet = isSet }, synchronizeObject);
		}

		/// <summary>
		/// Replays a recorded file, one line of text per line, as if each line had been received (OnLineReceived);
		/// empty lines are skipped. Runs on the calling thread and works whether or not the port is open.
		/// </summary>
		public void LoadFromFile(string filename)
		{
			var encoding = settings.GetEncoding();
			foreach (var line in File.ReadAllLines(filename, encoding))
			{
				if (line.Length > 0)
					OnLineReceived(this, new LineReceivedEventArgs { Line = line, Bytes = encoding.GetBytes(line) });
			}
		}

		#endregion

		/// <summary>
		/// Raises DebugOccured and writes the message to the debug output; never throws.
		/// </summary>
		protected virtual void OnDebug(object sender, DebugOccuredEventArgs e)
		{
			System.Diagnostics.Debug.WriteLine(e.ToString());
			try
			{
				Events.OnEvent(DebugOccured, sender, e, synchronizeObject);
			}
			catch (Exception)
			{
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public override string ToString()
		{
			return settings.ToString();
		}
	}
}
