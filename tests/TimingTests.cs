using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Usb;
using evdaro.Communication.Timing.Windspeed;
using evdaro.Competition;

namespace Tests
{
	/// <summary>
	/// The jobs of evdaro.Communication.Timing: device lines through Timing's parser choice to timing events,
	/// a Timing on TCP against a fake device on 127.0.0.1, MultipleTiming, and the Timy over USB (stand-in).
	/// </summary>
	[TestClass]
	public class TimingTests
	{
		/// <summary>A Timing fed with received lines and bytes as its port would pass them on.</summary>
		class FedTiming : Timing
		{
			public readonly List<string> Events = new List<string>();

			public FedTiming(Devices device) : base(new TimingSettings { Device = device })
			{
				Record(TimingEvents, Events);
			}

			public void Feed(string line) => OnLineReceived(this, new LineReceivedEventArgs { Line = line, Bytes = Encoding.GetEncoding(28591).GetBytes(line) });

			public void FeedBytes(byte[] bytes) => OnBytesReceived(this, new BytesReceivedEventArgs(bytes));
		}

		static void Record(TimingEvents events, List<string> log)
		{
			events.Channel += (s, e) => log.Add($"Channel {e.Bib}/{e.Channel}/{e.Time}");
			events.Passing += (s, e) => log.Add($"Passing {e.Code}{e.Bib}/{e.Channel}/{e.Time}");
			events.BibTimeFinished += (s, bib, time) => log.Add($"Finished {bib}/{time}");
			events.BibStaged += (s, bib, stage) => log.Add($"Staged {bib}/{stage}");
			events.BibCourseSelected += (s, bib, course, stage) => log.Add($"Course {bib}/{course}/{stage}");
			events.Speed += (s, e) => log.Add($"Speed {e.Bib}/{e.Speed}");
			events.Manually += (s, bib, time) => log.Add($"Manually {bib}/{time}");
		}

		[DataTestMethod]
		[DataRow(Devices.Daldemex_Tdc_8000, "I0012 t1  12:34:56.7890", "Channel 12/t1/12:34:56.7890")]
		[DataRow(Devices.Daldemex_Tdc_8000, "N0012R", "Course 12/Red/Finish")]
		[DataRow(Devices.Daldemex_Tdc_4000, "013H    00:01:02.345\n012H    00:01:02.345", "Finished 13/00:01:02.3450|Finished 12/00:01:02.3450")]
		[DataRow(Devices.Daldemex_Timy_Stopwatch, " 0012 St  00:01:02.3450", "Finished 12/00:01:02.3450")]
		[DataRow(Devices.Daldemex_Timy_Stopwatch, "s0012", "Staged 12/Start")]
		[DataRow(Devices.Daldemex_Timy_Backup, "n12", "Staged 12/Finish")]
		[DataRow(Devices.Daldemex_S3, " DT     0:01:02.345", "Finished 0/00:01:02.3450")]
		[DataRow(Devices.Daldemex_S4_Channel, "0012 C0  00:01:02.345", "Channel 12/C0/00:01:02.3450|Channel 12/I04/00:01:02.3450")]
		[DataRow(Devices.Daldemex_Comet_Memotimer, "0002 %ÜÜÜ11:52:37.560", "Channel 2/F/11:52:37.5600")]
		[DataRow(Devices.Daldemex_Mt1, "Z0012I", "Course 12/Red/Finish")]
		[DataRow(Devices.Daldemex_Mt1, "x0012-nB--00:01:02.34", "Manually 12/00:01:02.3400")]
		[DataRow(Devices.Daldemex_Mt1, "M0012I0JC-00:01:02.345", "Finished 12/00:01:02.3450")]
		[DataRow(Devices.Daldemex_Ted2, " 0012 S1  12:34:56.7890", "Channel 12/S1/12:34:56.7890")]
		[DataRow(Devices.Daldemex_Asc3, "0012 SN 12:34:56.78", "Channel 12/S/12:34:56.7800")]
		[DataRow(Devices.Daldemex_SelftimerSF3, " MED     00:01:02.34    ", "Channel /A/00:01:02.3400")]
		[DataRow(Devices.TagHeuer_Cp540, "$\u0002 0012       1 12:34:56.7890  99999", "Channel 12/1/12:34:56.7890")]
		[DataRow(Devices.TagHeuer_Cp540, "$\u0002 0012       1 12:34:56.7890", "Channel 12/1/12:34:56.7890")]
		[DataRow(Devices.TagHeuer_ChronelecDecoder, "N000 012345 08:30:05.123 12 03 1 1234", "Passing 12345/STA/08:30:05.1230")]
		[DataRow(Devices.MyLaps_Orbits, "  1. 001212345678", "Passing 12/1/12:34:56.7800")]
		[DataRow(Devices.MyLaps_ToolkitTcpIpExporter, "Dec1@Store@c=KV123|t=12:34:56.789@c=KV124|t=12:34:57.000@7@", "Passing KV123/Dec1/12:34:56.7890|Passing KV124/Dec1/12:34:57.0000")]
		[DataRow(Devices.RaceResult_RaceResultSystem, "1;12345;1;12:34:56.789;0;P", "Passing 12345/St/12:34:56.7890")]
		[DataRow(Devices.Macsha_All4One, "5\t1\tABC\tx\t12:34:56,789", "Passing ABC/1/12:34:56.7890")]
		[DataRow(Devices.DigitechTiming_Master, "7,3,123456789,0,0", "Channel 3/7/12:34:56.7890")]
		[DataRow(Devices.Matrix_Powertag, "TAG1;12:34:56.789;2", "Passing TAG1/2/12:34:56.7890")]
		[DataRow(Devices.Microgate_Rei2, "  12 C1 10:15:30.1234", "Channel 12/C1/10:15:30.1234")]
		[DataRow(Devices.evdaro_TransponderManager, "PASS;2102431;7;10:03:15.153;0;", "Passing 7/2102431/10:03:15.1530")]
		public void DeviceLine_GivesTheTimingEvent_AndAMalformedLineNothing(Devices device, string line, string expected)
		{
			var timing = new FedTiming(device);
			foreach (string part in line.Split('\n'))
				timing.Feed(part);
			Assert.AreEqual(expected, string.Join("|", timing.Events));

			var other = new FedTiming(device);
			other.Feed("x;y");
			Assert.AreEqual(0, other.Events.Count, "a malformed line gives no event");
		}

		[TestMethod]
		public void P3Record_SplitAndEscaped_GivesThePassing()
		{
			var timing = new FedTiming(Devices.MyLaps_P3Protocol);
			var body = new List<byte> { 0x02, 0, 0, 0, 0, 0, 0, 0x01, 0x00 };
			body.AddRange(new byte[] { 0x03, 4 });
			body.AddRange(BitConverter.GetBytes(0x8E1234u));
			body.AddRange(new byte[] { 0x04, 8 });
			body.AddRange(BitConverter.GetBytes((ulong)new DateTime(2026, 5, 1, 10, 15, 30, 250, DateTimeKind.Utc).Subtract(new DateTime(1970, 1, 1)).Ticks / 10));
			var record = new List<byte> { 0x8E };
			foreach (byte b in body)
				record.AddRange(b >= 0x8A && b <= 0x8F ? new byte[] { 0x8D, (byte)(b + 0x20) } : new[] { b });
			record.Add(0x8F);

			timing.FeedBytes(record.GetRange(0, 10).ToArray());
			timing.FeedBytes(record.GetRange(10, record.Count - 10).ToArray());
			Assert.AreEqual("Passing " + 0x8E1234 + "/P3/10:15:30.2500", string.Join("|", timing.Events));
		}

		/// <summary>What the timing sends to a device on 127.0.0.1 while the lines are fed.</summary>
		static string Sent(FedTiming timing, params string[] lines)
		{
			var device = new TcpListener(IPAddress.Loopback, 0);
			device.Start();
			timing.TimingSettings.Layer = CommunicationSettings.enumLayer.TcpClient;
			timing.TimingSettings.TcpClientSettings.RemoteHost = "127.0.0.1";
			timing.TimingSettings.TcpClientSettings.RemotePort = ((IPEndPoint)device.LocalEndpoint).Port;
			try
			{
				timing.Connect();
				using (var client = device.AcceptTcpClient())
				{
					CommunicationTests.WaitFor(() => timing.ConnectionState == enumConnectionState.Connected);
					foreach (string line in lines)
						timing.Feed(line);
					timing.Disconnect();
					client.ReceiveTimeout = 5000;
					return new StreamReader(client.GetStream(), Encoding.GetEncoding(28591)).ReadToEnd();
				}
			}
			finally
			{
				timing.Disconnect();
				device.Stop();
			}
		}

		[TestMethod]
		public void RaceResultPassingsPerDecoder_Mt1SpeedUnderACommaCulture()
		{
			// Each decoder asks for the passings after its own last one.
			var first = new FedTiming(Devices.RaceResult_RaceResultSystem);
			first.Feed("2;12345;1;12:34:56.789;0;P");
			Assert.AreEqual("3:5", Sent(first, "RR_STOPPUHR 1;5").TrimEnd());
			Assert.AreEqual("1:5", Sent(new FedTiming(Devices.RaceResult_RaceResultSystem), "RR_STOPPUHR 1;5").TrimEnd());

			var mt1 = new FedTiming(Devices.Daldemex_Mt1);
			string expected = CommunicationTests.InCommaCulture(() => { mt1.Feed("M0012-m/s----00030.50"); return "Speed 12/" + 30.50m; });
			Assert.AreEqual(expected, string.Join("|", mt1.Events));
		}

		[TestMethod]
		public void Rules_RepeatedChronelecLine_ParseBibPattern_UnknownDevice()
		{
			var timing = new FedTiming(Devices.TagHeuer_ChronelecDecoder);
			string line = "N000 000777 08:30:05.123 12 03 1 1234";
			Assert.AreEqual("\u001b\u0011\u001b\u0011", Sent(timing, line, line), "a repeat is acknowledged again");
			Assert.AreEqual(1, timing.Events.Count, "a repeated decoder line is dropped");
			Assert.AreEqual("Finish@AckStore@18@$", Sent(new FedTiming(Devices.MyLaps_ToolkitTcpIpExporter), "Finish@Store@c=KX51831|t=10:00:01.000@c=KS22040|t=10:00:02.000@18@"));

			// The pattern is the obfuscated aek.hcw(3510): the missing string table gives the token, so no number is found.
			TimingEvents.ParseBib("A12", out int number, out string prefix);
			Assert.AreEqual(0, number);
			Assert.AreEqual("A12", prefix);

			Assert.IsFalse(evdaro.Communication.Timing.Daldemex.Tdc4000.ParseLine(timing.TimingEvents, "\0\0"), "a line of NULs is no event");

			var unknown = new FedTiming((Devices)99);
			unknown.Feed("I0012 t1  12:34:56.7890");
			Assert.AreEqual(0, unknown.Events.Count);
		}

		[TestMethod]
		public void DefaultsAndBuilders_FollowTheDevice()
		{
			var settings = new TimingSettings { Device = Devices.Daldemex_S3 };
			settings.AppyDefaultSettings();
			Assert.AreEqual(7, settings.SerialSettings.Databits);
			settings.Device = Devices.Daldemex_Timy_LapTimer;
			settings.AppyDefaultSettings();
			Assert.AreEqual(8, settings.SerialSettings.Databits);
			settings.Device = Devices.Microgate_Rei2;
			settings.AppyDefaultSettings();
			CollectionAssert.AreEqual(new[] { 13, 10 }, settings.LineEndDelimiter);

			var timing = new Timing(new TimingSettings { Device = Devices.Daldemex_Timy_Stopwatch });
			Assert.AreEqual("aKal8 off", timing.GetChangePrinterStateString(false));
			Assert.AreEqual("-0007-C1--12:34:56.7890a", timing.GetChannelString("7", "C1", new Time("12:34:56.789", true)));
			timing.TimingSettings.Device = Devices.TagHeuer_ChronelecDecoder;
			Assert.AreEqual("", timing.GetChannelString("7", "C1", new Time("12:34:56.789", true)));
			CollectionAssert.Contains(Timing.GetTimingDevices("MyLaps"), "MyLaps_P3Protocol");
		}

		static TimingSettings TcpDevice(Devices device, int port)
		{
			var settings = new TimingSettings { Device = device, Layer = CommunicationSettings.enumLayer.TcpClient, LineEndDelimiter = new[] { 13 } };
			settings.TcpClientSettings.RemoteHost = "127.0.0.1";
			settings.TcpClientSettings.RemotePort = port;
			return settings;
		}

		static string ReadUntilCr(Stream stream)
		{
			var text = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) != 13 && b >= 0)
				text.Append((char)b);
			return text.ToString();
		}

		[TestMethod]
		public void TimingOnTcp_RaisesChannelForADeviceLine_AndSendsFramedCommands()
		{
			int port = CommunicationTests.FreePort();
			var device = new TcpListener(IPAddress.Loopback, port);
			device.Start();
			var timing = new Timing(TcpDevice(Devices.Daldemex_Tdc_8000, port));
			var channels = new BlockingCollection<ChannelEventArgs>();
			timing.TimingEvents.Channel += (s, e) => channels.Add(e);
			try
			{
				timing.Connect();
				using (var client = device.AcceptTcpClient())
				{
					client.ReceiveTimeout = 5000;
					var stream = client.GetStream();
					var line = Encoding.ASCII.GetBytes("I0005 t0  09:00:01.1230\r");
					stream.Write(line, 0, line.Length);
					Assert.IsTrue(channels.TryTake(out var e, 5000));
					Assert.AreEqual("5/t0/09:00:01.1230", $"{e.Bib}/{e.Channel}/{e.Time}");

					timing.RequestChannelTimes();
					Assert.AreEqual("KL", ReadUntilCr(stream));
					timing.SendChannel("7", "C1", new Time("12:34:56.789", true));
					Assert.AreEqual("-0007-C1--12:34:56.7890a", ReadUntilCr(stream));
					timing.TimingSettings.Device = Devices.Daldemex_Timy_Stopwatch;
					Assert.IsTrue(timing.PrintLine("Heat 1"));
					Assert.AreEqual("@pHeat 1", ReadUntilCr(stream));
				}
			}
			finally
			{
				timing.Disconnect();
				device.Stop();
			}
		}

		[TestMethod]
		public void MultipleTiming_MergesTwoPortsIntoOneStream()
		{
			int port1 = CommunicationTests.FreePort(), port2 = CommunicationTests.FreePort();
			var device1 = new TcpListener(IPAddress.Loopback, port1);
			var device2 = new TcpListener(IPAddress.Loopback, port2);
			device1.Start();
			device2.Start();
			var multiple = new MultipleTiming<Timing, TimingSettings>(null, new[] { TcpDevice(Devices.Daldemex_Tdc_8000, port1), TcpDevice(Devices.Macsha_All4One, port2) });
			var merged = new BlockingCollection<string>();
			multiple.TimingEvents.Channel += (s, e) => merged.Add($"{multiple.Ports.IndexOf((Timing)s)}: channel {e.Bib}");
			multiple.TimingEvents.Passing += (s, e) => merged.Add($"{multiple.Ports.IndexOf((Timing)s)}: passing {e.Code}");
			try
			{
				multiple.Reconnect();
				using (var c1 = device1.AcceptTcpClient())
				using (var c2 = device2.AcceptTcpClient())
				{
					var line1 = Encoding.ASCII.GetBytes("I0005 t0  09:00:01.1230\r");
					c1.GetStream().Write(line1, 0, line1.Length);
					Assert.IsTrue(merged.TryTake(out var first, 5000));
					var line2 = Encoding.ASCII.GetBytes("9\t1\tTX9\tx\t09:00:02.000\r");
					c2.GetStream().Write(line2, 0, line2.Length);
					Assert.IsTrue(merged.TryTake(out var second, 5000));
					Assert.AreEqual("0: channel 5|1: passing TX9", first + "|" + second);
				}
			}
			finally
			{
				foreach (var port in multiple.Ports)
					port.Disconnect();
				device1.Stop();
				device2.Stop();
			}
		}

		[TestMethod]
		public void TimyUsb_LineGivesTimingEvent_AndWindLinesGiveMetresPerSecond()
		{
			var timy = new DaldemexTimy(null, new DaldemexTimyUsbSettings { Program = TimyDevices.Daldemex_Timy_Stopwatch });
			var events = new List<string>();
			Record(timy.TimingEvents, events);
			Assert.AreEqual(0, timy.CountConnectedDevices, "the stand-in finds no device");
			timy.OnLineReceived(" 0012 St  00:01:02.3450");
			timy.Settings.Program = TimyDevices.Daldemex_Timy_Backup;
			timy.OnLineReceived("\0" + "0012 C0  12:34:56.7890");
			Assert.AreEqual("Finished 12/00:01:02.3450|Channel 0/C0/12:34:56.7890", string.Join("|", events), "a backup line marked NUL is a memory time");
			timy.Stop();

			var wind = new TimyWindspeed(null, new TimyWindspeedSettings());
			var winds = new List<string>();
			wind.WindReceived += (s, e) => winds.Add(e.MeasurementType + " " + e.Wind.ToString(System.Globalization.CultureInfo.InvariantCulture));
			wind.TimyUsb.OnLineReceived("M +1.2");
			wind.TimyUsb.OnLineReceived("m -0.4");
			wind.TimyUsb.OnLineReceived("#....");
			var timetronic = new TimetronicWindspeed(null, new TimetronicWindspeedSettings());
			timetronic.WindReceived += (s, e) => winds.Add(e.Wind.ToString(System.Globalization.CultureInfo.InvariantCulture));
			timetronic.ParseLine("E-035");
			Assert.AreEqual("Result 1.2|Normal -0.4|-0.35", string.Join("|", winds));
		}
	}
}
