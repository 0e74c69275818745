using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Daldemex.WTN.Rs485;
using Daldemex.WTN.Slip;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NetMQ;
using NetMQ.Sockets;
using PelraVik.OptiC3;
using WebSocketLibrary;
using evdaro.Communication.Timing;
using evdaro.Competition;

namespace Tests
{
	/// <summary>
	/// The OptiC3 camera's links against fakes on 127.0.0.1 (the camera host setting points there): the timer
	/// module on TCP 9999, the WebSocket control on 9980, the NetMQ image stream, and the WTN radio through the timer
	/// module.
	/// </summary>
	[TestClass]
	public class OptiC3Tests
	{
		const int Timeout = 8000;

		static evdaro.Logging.Logging NewLog() => new evdaro.Logging.Logging(null, Path.Combine(Path.GetTempPath(), "OptiC3Tests"), "OptiC3Tests", true);

		static OptiC3 NewCamera(OptiC3Settings settings = null)
		{
			settings = settings ?? new OptiC3Settings();
			// Set even on passed-in settings, so the camera's links go to the fakes on loopback.
			settings.Host = "127.0.0.1";
			return new OptiC3(null, settings, NewLog(), SoftwareTypes.IDCam);
		}

		static void WaitFor(Func<bool> condition, string what) => CommunicationTests.WaitFor(condition, what, Timeout);

		/// <summary>
		/// Plays the camera's timer module on 127.0.0.1:9999: keeps every byte it gets and answers with raw text or bytes.
		/// </summary>
		class FakeTimerModule : IDisposable
		{
			/// <summary>
			/// A fixed port: only one FakeTimerModule can listen at a time, so tests using it
			/// cannot overlap.
			/// </summary>
			readonly TcpListener listener = new TcpListener(IPAddress.Loopback, Def.c_DefTcpTimerPort);
			readonly List<byte> received = new List<byte>();
			TcpClient client;

			public FakeTimerModule()
			{
				listener.Start();
				// Takes one client only. The thread is a background one and swallows what closing
				// the sockets in Dispose throws into its Read.
				new Thread(() =>
				{
					try
					{
						client = listener.AcceptTcpClient();
						var buffer = new byte[4096];
						int n;
						while((n = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
							lock(received)
								received.AddRange(buffer.Take(n));
					}
					catch(Exception)
					{
					}
				}) { IsBackground = true }.Start();
			}

			public byte[] Bytes
			{
				get { lock(received) return received.ToArray(); }
			}

			/// <summary>
			/// Decodes everything received on each call; STX, ETX and blanks are trimmed so framed
			/// and plain lines compare as bare text.
			/// </summary>
			public List<string> Lines => Encoding.ASCII.GetString(Bytes).Split('\r', '\n').Select(l => l.Trim('\u0002', '\u0003', ' ')).Where(l => l.Length > 0).ToList();

			public void Send(byte[] bytes) => client.GetStream().Write(bytes, 0, bytes.Length);

			public void Send(string line) => Send(Encoding.ASCII.GetBytes(line + "\r"));

			public void Dispose()
			{
				client?.Close();
				listener.Stop();
			}
		}

		[TestMethod]
		public void TimerModule_GetsChannelSetup_RaisesImpulse_AndSyncs()
		{
			using(var module = new FakeTimerModule())
			{
				var opti = NewCamera();
				var impulses = new BlockingCollection<ChannelEventArgs>();
				var syncs = new BlockingCollection<SyncChangedEventArgs>();
				opti.Timing.TimingEvents.Channel += (s, e) => impulses.Add(e);
				opti.Timing.SyncChanged += (s, e) => syncs.Add(e);
				try
				{
					opti.Connect();
					WaitFor(() => module.Lines.Contains("SYS OPTOUT 0"), "setup sent");
					// The setup must open with these nine lines in this order.
					CollectionAssert.AreEqual(new[] { "CF0", "ST1", "CH0F", "DF000.50", "DR000.50", "CH1B", "DF100.00", "DR100.00", "CH2F" },
						module.Lines.Take(9).ToArray());

					module.Send(" 0001 C0F 12:34:56.1234 00");
					Assert.IsTrue(impulses.TryTake(out var impulse, Timeout), "no impulse");
					Assert.AreEqual("C0", impulse.Channel);
					Assert.AreEqual(new Time("12:34:56.1234", true).Value, impulse.Time.Value);

					var at = new Time("12:35:00.0000", true);
					opti.Timing.SyncNow(at);
					opti.Timing.SyncToNextImpulse(at);
					WaitFor(() => module.Lines.Any(l => l.StartsWith("TSD")), "TSD sent");
					Assert.IsTrue(module.Lines.Contains("TSC" + at.ToDaldemexTime(Precision.p1_10000)));
					Assert.IsTrue(module.Lines.Contains("TSD" + at.ToDaldemexTime(Precision.p1_10000)));

					// The confirmation is TI0 padded to ten columns, then the time; it sets
					// SyncedTo and clears WaitingForSyncImpulseAt.
					module.Send("TI0".PadRight(10) + "12:35:00.0000 00");
					Assert.IsTrue(syncs.TryTake(out var sync, Timeout), "not synced");
					Assert.AreEqual(at.Value, sync.Time.Value);
					Assert.AreEqual(at.Value, opti.Timing.SyncedTo.Value);
					Assert.IsNull(opti.Timing.WaitingForSyncImpulseAt);

					opti.Timing.SyncToNextImpulse(at);
					// Sent verbatim; this text reports a failed sync as a SyncChanged with a null
					// time and clears SyncedTo.
					module.Send("sync unsuccesfull");
					Assert.IsTrue(syncs.TryTake(out sync, Timeout), "no failed sync");
					Assert.IsNull(sync.Time);
					Assert.IsNull(opti.Timing.SyncedTo);
				}
				finally
				{
					opti.Disconnect();
				}
			}
		}

		[TestMethod]
		public void WebSocket_SendsSettingsOnConnect_AndASetterSpeaksItsCommand()
		{
			// Mono's HttpListener cannot accept WebSockets, so the fake speaks the RFC 6455 handshake and frames itself.
			var listener = new TcpListener(IPAddress.Loopback, 9980);
			listener.Start();
			var messages = new BlockingCollection<string>();
			new Thread(() =>
			{
				try
				{
					var stream = listener.AcceptTcpClient().GetStream();
					var request = new StringBuilder();
					while(!request.ToString().EndsWith("\r\n\r\n"))
						request.Append((char)stream.ReadByte());
					// 18 is the length of "Sec-WebSocket-Key:".
					string key = request.ToString().Split('\n').First(l => l.StartsWith("Sec-WebSocket-Key:")).Substring(18).Trim();
					// Sec-WebSocket-Accept is base64 of the SHA-1 of the key joined with the fixed
					// GUID of RFC 6455; any other value fails the handshake.
					string accept = Convert.ToBase64String(System.Security.Cryptography.SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
					var answer = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
					stream.Write(answer, 0, answer.Length);
					var reader = new BinaryReader(stream);
					while(true)
					{
						// The opcode is in the low four bits; 8 is a close frame and ends the
						// loop.
						int opcode = reader.ReadByte() & 0x0F;
						// The mask bit is dropped; 126 means a 16-bit big-endian length follows,
						// e.g. 0x01, 0x02 gives 258.
						int length = reader.ReadByte() & 0x7F;
						if(length == 126)
							length = reader.ReadByte() << 8 | reader.ReadByte();
						// Client frames are always masked; payload byte i is XORed with mask[i %
						// 4].
						byte[] mask = reader.ReadBytes(4);
						byte[] payload = reader.ReadBytes(length).Select((b, i) => (byte)(b ^ mask[i % 4])).ToArray();
						if(opcode == 8)
							break;
						messages.Add(Encoding.UTF8.GetString(payload));
					}
				}
				catch(Exception)
				{
				}
			}) { IsBackground = true }.Start();
			var opti = NewCamera(new OptiC3Settings { OutputFormat = OutputFormats.Area_1920x1080, UseMotionDetection = true });
			opti.SetCameraLicenses(new CameraLicense { LicensedFeatures = CameraFeatures.MotionDetection });
			try
			{
				opti.WebSocket.Connect();
				Assert.AreEqual(evdaro.Communication.enumConnectionState.Connected, opti.WebSocket.ConnectionState);
				opti.SetGain(false, 7);
				opti.SetRotation(Rotations.Mirror);
				var seen = new List<string>();
				// Rotation is set last, so once its command is seen every earlier message is
				// already in seen.
				while(!seen.Contains("{\"cmd\":\"setEnum\",\"name\":\"DALDEMEXRotateMirror\",\"value\":\"Mirror\"}"))
				{
					Assert.IsTrue(messages.TryTake(out var m, Timeout), "missing: " + string.Join(" ", seen));
					seen.Add(m);
				}
				// Area_1920x1080 goes out as P1080 and must be the first message after connecting.
				Assert.AreEqual("{\"cmd\":\"setEnum\",\"name\":\"OutputFormat\",\"value\":\"P1080\"}", seen[0]);
				Assert.IsTrue(seen.Contains("{\"cmd\":\"executeCommand\",\"name\":\"RecordStreamStart\",\"value\":null}"));
				Assert.IsTrue(seen.Contains("{\"cmd\":\"setBool\",\"name\":\"DALDEMEXMotionDetection\",\"value\":true}"));
				int gain = seen.IndexOf("{\"cmd\":\"setInt\",\"name\":\"GainValue\",\"value\":7}");
				// gain > 0 also proves GainValue was found; AutoGain false must come right before
				// it.
				Assert.IsTrue(gain > 0 && seen[gain - 1] == "{\"cmd\":\"setBool\",\"name\":\"AutoGain\",\"value\":false}");
			}
			finally
			{
				opti.Disconnect();
				listener.Stop();
			}
			Assert.AreEqual(evdaro.Communication.enumConnectionState.Disconnected, opti.WebSocket.ConnectionState);
		}

		/// <summary>
		/// ImageAndDataReceivedEventArgs holds a WPF BitmapSource, a type Mono cannot load, so the test follows the
		/// stream up to the reader: it subscribes on PreviewImagePort and counts the published frames (over its two
		/// second window); turning the bytes into the event (APP1 header: timestamp, frame number) is WsImageConverter's.
		/// </summary>
		[TestMethod]
		public void ImageStream_PublishedFramesReachTheReaderOnThePreviewPort()
		{
			using(var publisher = new PublisherSocket())
			{
				int port = publisher.BindRandomPort("tcp://127.0.0.1");
				var opti = NewCamera(new OptiC3Settings { PreviewImagePort = port });
				try
				{
					opti.StartReader();
					var end = DateTime.Now.AddMilliseconds(Timeout);
					// Published until the reader counts frames: a NetMQ subscriber misses whatever
					// is sent before its subscription is in place.
					while(opti.FramesPerSecond == 0 && DateTime.Now < end)
					{
						publisher.SendFrame(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
						Thread.Sleep(20);
					}
					Assert.IsTrue(opti.FramesPerSecond > 5, "frames per second: " + opti.FramesPerSecond);
					Assert.AreEqual(evdaro.Communication.enumConnectionState.Connected, opti.ImageReader.ConnectionState);
				}
				finally
				{
					opti.StopReader();
				}
				Assert.AreEqual(evdaro.Communication.enumConnectionState.Disconnected, opti.ImageReader.ConnectionState);
			}
		}

		[TestMethod]
		public void Wtn_SetTeamGoesOutSlipFramedInRs485Mode_AndTheBasicStateIsParsed()
		{
			using(var module = new FakeTimerModule())
			{
				var opti = NewCamera(new OptiC3Settings { WtnTeam = Team.Team2 });
				try
				{
					opti.Connect();
					WaitFor(() => module.Lines.Contains("SYS OPTOUT 0"), "setup sent");

					// The expected bytes are built the same way: team, acknowledge flag, checksum,
					// then SLIP framing; the search below needs them to match exactly.
					var expected = new SetTeamCommand((byte[])null) { Team = Team.Team2 };
					expected.SetAcknowledged(true);
					expected.CalculateChecksum();
					byte[] frame = DaldemexSLIPer.Slip(expected.GetBytes());
					int before = module.Bytes.Length;
					var setTeam = opti.Timing.Wtn.SetTeam();
					WaitFor(() => IndexOf(module.Bytes, frame) > before, "no SLIP frame");
					// The text sent between the setup and the frame must switch the module with
					// SYS OPTOUT 2 before the binary frame goes out.
					string sentBefore = Encoding.ASCII.GetString(module.Bytes, before, IndexOf(module.Bytes, frame) - before);
					StringAssert.Contains(sentBefore, "SYS OPTOUT 2");
					Assert.IsTrue(opti.Timing.Wtn.IsPersistentConnectionInitializing);
					// In RS485 mode no text command may go out: the ST1 count must stay put until
					// the battery task completes, then grow by exactly one.
					int statusRequests = module.Lines.Count(l => l.Contains("ST1"));
					opti.Timing.QueryDeviceInfo();
					var battery = opti.Timing.Wtn.ReceiveBattery();

					// The address, then 3, 2, 1 and 80, 50 come back as "WTN3 (T:2 B:1 LQI:80/100
					// Rssi:50)".
					var state = new BasicStateCommandResponse(expected.Addr, 3, 2, 1, null, SynchronizationState.remotely, EdgeMode.OneEdgeMode,
						OnOff.Off, OnOff.Off, 80, 50, Team.Team2, RadioChannel.ChannelE, RFPower.Full, Baudrate.Baud9600, Baudrate.Baud9600);
					state.CalculateChecksum();
					module.Send(DaldemexSLIPer.Slip(state.GetBytes()));
					WaitFor(() => opti.Timing.Wtn.BasicStateInfo != null, "basic state not parsed");
					Assert.AreEqual("WTN3 (T:2 B:1 LQI:80/100 Rssi:50)", opti.Timing.Wtn.BasicStateInfo);
					Assert.IsTrue(setTeam.Wait(Timeout));
					Assert.AreEqual(statusRequests, module.Lines.Count(l => l.Contains("ST1")), "a text command went out in RS485 mode");
					Assert.IsTrue(battery.Wait(Timeout));
					WaitFor(() => module.Lines.Count(l => l.Contains("ST1")) == statusRequests + 1, "battery request lost");
				}
				finally
				{
					opti.Disconnect();
				}
			}
		}

		static int IndexOf(byte[] haystack, byte[] needle)
		{
			for(int i = 0; i + needle.Length <= haystack.Length; i++)
				if(haystack.Skip(i).Take(needle.Length).SequenceEqual(needle))
					return i;
			return -1;
		}

		[TestMethod]
		public void Settings_LinescanRule_AndLicenceGates()
		{
			var settings = new OptiC3Settings();
			foreach(var format in new[] { OutputFormats.Linescan_1920, OutputFormats.Linescan_2016, OutputFormats.Linescan_4176, OutputFormats.Linescan_HiRes_3616 })
			{
				settings.OutputFormat = format;
				Assert.IsTrue(settings.IsLinescan, format.ToString());
			}
			foreach(var format in new[] { OutputFormats.Area_1920x1080, OutputFormats.Area_1024x768_Highspeed })
			{
				settings.OutputFormat = format;
				Assert.IsFalse(settings.IsLinescan, format.ToString());
			}

			var opti = NewCamera();
			Assert.IsFalse(opti.IsHiResLicensed);
			// IsFeatureLicenses needs every flag asked for: HiRes is licensed but Motorzoom is
			// not, so the pair is false.
			opti.SetCameraLicenses(new CameraLicense { LicensedFeatures = CameraFeatures.HiRes | CameraFeatures.WirelessTimingNetwork });
			Assert.IsTrue(opti.IsHiResLicensed);
			Assert.IsFalse(opti.IsBinningLicensed);
			Assert.IsFalse(opti.LicensedFeatures.IsFeatureLicenses(CameraFeatures.HiRes | CameraFeatures.Motorzoom));
		}

		[TestMethod]
		public void TimerModule_StatusLine_LowVoltageAlarmsAndSyncStateIsRead()
		{
			using(var module = new FakeTimerModule())
			{
				var opti = NewCamera();
				var infos = new BlockingCollection<TimingInfoEventArgs>();
				opti.Timing.TimingStatusChanged += (s, e) => infos.Add(e);
				try
				{
					opti.Connect();
					WaitFor(() => opti.Timing.ConnectionState == evdaro.Communication.enumConnectionState.Connected, "not connected");
					// Status lines are tab-separated; 11.5 V raises a low-voltage alarm and 12.4 V
					// does not, and stat=2 reads as SyncedToImpulse.
					module.Send("ITA\tVIN=11.5V\tT=20");
					module.Send("ITA\tVIN=12.4V");
					module.Send("stat=2");
					Assert.IsTrue(infos.TryTake(out var low, Timeout));
					Assert.IsTrue(low.HasAlarm);
					Assert.AreEqual(11.5f, low.Voltage);
					Assert.IsTrue(infos.TryTake(out var ok, Timeout));
					Assert.IsFalse(ok.HasAlarm);
					WaitFor(() => opti.Timing.SyncState == SyncStates.SyncedToImpulse, "sync state");
				}
				finally
				{
					opti.Disconnect();
				}
			}
		}
	}
}
