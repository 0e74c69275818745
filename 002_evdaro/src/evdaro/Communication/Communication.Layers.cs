using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using evdaro.Communication.Serial;
using evdaro.Communication.Tcp;
using evdaro.Communication.Udp;

namespace evdaro.Communication
{
	/// <summary>
	/// The open link of each layer (serial port, TCP client, TCP server, UDP sender, UDP receiver) with its reader threads.
	/// </summary>
	public partial class Communication
	{
		Link OpenLink(CommunicationSettings s)
		{
			switch (s.Layer)
			{
				case CommunicationSettings.enumLayer.Serial:
					return new SerialLink(this, s.SerialSettings);
				case CommunicationSettings.enumLayer.TcpClient:
					return new TcpClientLink(this, s.TcpClientSettings);
				case CommunicationSettings.enumLayer.TcpServer:
					return new TcpServerLink(this, s.TcpServerSettings);
				case CommunicationSettings.enumLayer.UdpSender:
					return new UdpSenderLink(this, s.UdpSendSettings);
				default:
					return new UdpReceiverLink(this, s.UdpReceiveSettings);
			}
		}

		/// <summary>
		/// An open connection. The constructor opens it (and throws when it cannot), Start begins reading, and a
		/// read that ends without Close reports the link as broken to its owner.
		/// </summary>
		abstract class Link
		{
			protected readonly Communication owner;
			protected volatile bool closed;

			protected Link(Communication owner)
			{
				this.owner = owner;
			}

			public abstract void Start();

			public abstract void Write(byte[] bytes, EndPoint target);

			public virtual void Close()
			{
				closed = true;
			}

			protected void StartThread(ThreadStart body, string name)
			{
				new Thread(body) { IsBackground = true, Name = name }.Start();
			}

			protected void Broken(Exception ex)
			{
				if (!closed)
					owner.OnLinkBroken(this, ex);
			}

			/// <summary>
			/// Reads the stream until it ends or fails, then calls ended (with the exception, or null at the end).
			/// </summary>
			protected void ReadStream(Stream stream, StreamDecoder decoder, Action<Exception> ended)
			{
				var buffer = new byte[8192];
				while (true)
				{
					int count;
					try
					{
						count = stream.Read(buffer, 0, buffer.Length);
					}
					catch (Exception ex)
					{
						ended(closed ? null : ex);
						return;
					}
					if (count <= 0)
					{
						ended(null);
						return;
					}
					owner.Received(Copy(buffer, count), decoder);
				}
			}

			protected static byte[] Copy(byte[] buffer, int count)
			{
				var bytes = new byte[count];
				Array.Copy(buffer, bytes, count);
				return bytes;
			}
		}

		/// <summary>
		/// Reads by polling with a short timeout rather than the DataReceived event, which never fires under Mono;
		/// the handshake pins are polled in the same loop and also checked on PinChanged where that event works.
		/// </summary>
		class SerialLink : Link
		{
			readonly System.IO.Ports.SerialPort port;
			readonly bool[] pins = new bool[3];

			public SerialLink(Communication owner, SerialSettings s)
				: base(owner)
			{
				port = new System.IO.Ports.SerialPort(s.Port, s.Baudrate, s.Parity, s.Databits, s.Stopbits)
				{
					Handshake = s.Handshake,
					ReadTimeout = 20,
					WriteTimeout = 2000,
					DtrEnable = true
				};
				port.Open();
				ReadPins(pins);
			}

			public override void Start()
			{
				port.PinChanged += (sender, e) => CheckPins();
				StartThread(Read, "Serial " + port.PortName);
			}

			void Read()
			{
				var buffer = new byte[4096];
				while (!closed)
				{
					try
					{
						int count = port.Read(buffer, 0, buffer.Length);
						if (count > 0)
							owner.Received(Copy(buffer, count), null);
					}
					catch (TimeoutException)
					{
					}
					catch (Exception ex)
					{
						Broken(ex);
						return;
					}
					CheckPins();
				}
			}

			bool ReadPins(bool[] levels)
			{
				try
				{
					levels[0] = port.DsrHolding;
					levels[1] = port.CtsHolding;
					levels[2] = port.CDHolding;
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}

			/// <summary>
			/// Reports each input pin whose level differs from the last one seen.
			/// </summary>
			void CheckPins()
			{
				var now = new bool[3];
				if (closed || !ReadPins(now))
					return;
				var changed = new List<int>();
				lock (pins)
				{
					for (int i = 0; i < 3; i++)
					{
						if (pins[i] != now[i])
						{
							pins[i] = now[i];
							changed.Add(i);
						}
					}
				}
				var names = new[] { SerialPins.DatasetReady, SerialPins.ClearToSend, SerialPins.CarrierDetected };
				foreach (int i in changed)
					owner.RaiseSerialPinChanged(names[i], now[i]);
			}

			public override void Write(byte[] bytes, EndPoint target)
			{
				lock (port)
					port.Write(bytes, 0, bytes.Length);
			}

			public override void Close()
			{
				base.Close();
				try
				{
					port.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		class TcpClientLink : Link
		{
			readonly TcpClient client = new TcpClient();
			readonly NetworkStream stream;
			readonly string name;

			public TcpClientLink(Communication owner, TcpClientSettings s)
				: base(owner)
			{
				name = s.RemoteHost + ":" + s.RemotePort;
				try
				{
					var result = client.BeginConnect(s.RemoteHost, s.RemotePort, null, null);
					if (!result.AsyncWaitHandle.WaitOne(ConnectTimeout))
						throw new TimeoutException("No connection to " + name + " within " + ConnectTimeout + " ms");
					client.EndConnect(result);
					client.NoDelay = true;
					client.SendTimeout = 5000;
					stream = client.GetStream();
				}
				catch
				{
					client.Close();
					throw;
				}
			}

			public override void Start()
			{
				StartThread(() => ReadStream(stream, null, Broken), "TCP client " + name);
			}

			public override void Write(byte[] bytes, EndPoint target)
			{
				lock (stream)
					stream.Write(bytes, 0, bytes.Length);
			}

			public override void Close()
			{
				base.Close();
				client.Close();
			}
		}

		/// <summary>
		/// Listens on all interfaces; each client has its own reader thread and framing state. A client whose
		/// connection ends or fails is dropped; the server itself stays open.
		/// </summary>
		class TcpServerLink : Link
		{
			class Client
			{
				public TcpClient Tcp;
				public NetworkStream Stream;
				public EndPoint EndPoint;
				public StreamDecoder Decoder;
			}

			readonly TcpListener listener;
			readonly List<Client> clients = new List<Client>();

			public TcpServerLink(Communication owner, TcpServerSettings s)
				: base(owner)
			{
				listener = new TcpListener(IPAddress.Any, s.ListeningPort);
				// On Linux a port whose old connections are in TIME_WAIT can only be listened on again with
				// ReuseAddress; on Windows that option would let a second server take the port.
				if (System.Environment.OSVersion.Platform == PlatformID.Unix)
					listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				listener.Start();
			}

			public int ClientCount
			{
				get
				{
					lock (clients)
						return clients.Count;
				}
			}

			public override void Start()
			{
				StartThread(Accept, "TCP server " + listener.LocalEndpoint);
			}

			void Accept()
			{
				while (true)
				{
					TcpClient tcp;
					try
					{
						tcp = listener.AcceptTcpClient();
					}
					catch (Exception ex)
					{
						Broken(ex);
						return;
					}
					var client = new Client
					{
						Tcp = tcp,
						Stream = tcp.GetStream(),
						EndPoint = tcp.Client.RemoteEndPoint,
						Decoder = new StreamDecoder(() => owner.settings)
					};
					tcp.NoDelay = true;
					tcp.SendTimeout = 5000;
					lock (clients)
					{
						if (closed)
						{
							tcp.Close();
							return;
						}
						clients.Add(client);
					}
					owner.RaiseClientConnectionStateChanged(client.EndPoint, true);
					StartThread(() => ReadStream(client.Stream, client.Decoder, ex => Remove(client)), "TCP server client " + client.EndPoint);
				}
			}

			void Remove(Client client)
			{
				bool removed;
				lock (clients)
					removed = clients.Remove(client);
				client.Tcp.Close();
				if (removed)
					owner.RaiseClientConnectionStateChanged(client.EndPoint, false);
			}

			public override void Write(byte[] bytes, EndPoint target)
			{
				Client[] all;
				lock (clients)
					all = clients.ToArray();
				foreach (var client in all)
				{
					if (target != null && !target.Equals(client.EndPoint))
						continue;
					try
					{
						lock (client)
							client.Stream.Write(bytes, 0, bytes.Length);
					}
					catch (Exception)
					{
						Remove(client);
					}
				}
			}

			public override void Close()
			{
				Client[] all;
				lock (clients)
				{
					base.Close();
					all = clients.ToArray();
				}
				listener.Stop();
				foreach (var client in all)
					Remove(client);
			}
		}

		class UdpSenderLink : Link
		{
			readonly UdpClient udp = new UdpClient();
			readonly UdpSendSettings s;

			public UdpSenderLink(Communication owner, UdpSendSettings s)
				: base(owner)
			{
				this.s = s;
				udp.EnableBroadcast = s.Broadcast;
			}

			public override void Start()
			{
			}

			public override void Write(byte[] bytes, EndPoint target)
			{
				if (target is IPEndPoint endPoint)
					udp.Send(bytes, bytes.Length, endPoint);
				else
					udp.Send(bytes, bytes.Length, s.RemoteHost, s.RemotePort);
			}

			public override void Close()
			{
				base.Close();
				udp.Close();
			}
		}

		/// <summary>
		/// Each datagram is one read. Sending answers the sender of the last datagram, or the given address.
		/// </summary>
		class UdpReceiverLink : Link
		{
			readonly UdpClient udp = new UdpClient(AddressFamily.InterNetwork);
			IPEndPoint lastSender;

			public UdpReceiverLink(Communication owner, UdpReceiveSettings s)
				: base(owner)
			{
				try
				{
					if (s.ReuseAddress)
						udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
					udp.Client.Bind(new IPEndPoint(IPAddress.Any, s.ListeningPort));
				}
				catch
				{
					udp.Close();
					throw;
				}
			}

			public override void Start()
			{
				StartThread(Read, "UDP receiver " + udp.Client.LocalEndPoint);
			}

			void Read()
			{
				while (true)
				{
					byte[] data;
					try
					{
						IPEndPoint sender = null;
						data = udp.Receive(ref sender);
						lastSender = sender;
					}
					catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset && !closed)
					{
						// Windows reports an earlier answer that could not be delivered; keep receiving.
						continue;
					}
					catch (Exception ex)
					{
						Broken(ex);
						return;
					}
					owner.Received(data, null);
				}
			}

			public override void Write(byte[] bytes, EndPoint target)
			{
				var to = target as IPEndPoint ?? lastSender;
				if (to != null)
					udp.Send(bytes, bytes.Length, to);
			}

			public override void Close()
			{
				base.Close();
				udp.Close();
			}
		}
	}
}
