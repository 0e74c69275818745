using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Microsoft.Win32;
using evdaro.AdditionalTimingLibrary;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Competition;
using evdaro.Settings;

namespace Tests
{
	/// <summary>
	/// The jobs of evdaro.AdditionalTimingLibrary: the timing hub a host creates, its channel and dead-time filters, wind and dongle keys.
	/// </summary>
	[TestClass]
	public class AdditionalTimingTests
	{
		/// <summary>What an installation creates: the InstallDir value of the OptiC3 host (no dongle data, no key).</summary>
		[ClassInitialize]
		public static void Install(TestContext context)
		{
			const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\DALDEMEX\idCam3";
			// Written only when absent, so an existing installation keeps its own folder; writing
			// under HKEY_LOCAL_MACHINE needs administrator rights.
			if (Registry.GetValue(key, "InstallDir", null) == null)
				Registry.SetValue(key, "InstallDir", Path.Combine(Path.GetTempPath(), "AdditionalTimingTests"));
		}

		/// <summary>
		/// The hub hooks the AppDomain's TypeResolve to show a message box for a type it can't resolve; the test
		/// host resolves types by name too, so the hook is taken off after each test.
		/// </summary>
		[TestCleanup]
		public void Unhook()
		{
			// A delegate made from the same static method equals the one the hub added, so -=
			// removes it. If OnAssemblyError is renamed, CreateDelegate gets null and throws.
			var show = typeof(AdditionalTiming).GetMethod("OnAssemblyError", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			AppDomain.CurrentDomain.TypeResolve -= (ResolveEventHandler)Delegate.CreateDelegate(typeof(ResolveEventHandler), show);
		}

		static TcpListener Device(out CommunicationSettings settings)
		{
			// Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
			var device = new TcpListener(IPAddress.Loopback, 0);
			device.Start();
			settings = CommunicationSettings.CreateTcpClient("127.0.0.1", ((IPEndPoint)device.LocalEndpoint).Port, true);
			// 13 is the carriage return that Send appends to each line.
			settings.LineEndDelimiter = new[] { 13 };
			return device;
		}

		static void Send(TcpClient client, string line)
		{
			var bytes = Encoding.ASCII.GetBytes(line + "\r");
			client.GetStream().Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// OptiC3 because Install wrote InstallDir only for that host; without the OptiC2 host's
		/// InstallDir the constructor throws (see the last test).
		/// </summary>
		static AdditionalTiming Hub(AdditionalTimingSettings settings) => new AdditionalTiming(null, settings, OptiCVersions.OptiC3);

		[TestMethod]
		public void ImpulseFromTheTimingDevice_IsForwardedWhenItsChannelIsSet()
		{
			var device = Device(out var port);
			var timing = new TimingSettings { Device = Devices.Daldemex_Tdc_8000, Layer = port.Layer, TcpClientSettings = port.TcpClientSettings, LineEndDelimiter = port.LineEndDelimiter };
			var hub = Hub(new AdditionalTimingSettings { Timing = timing, Channel = "t1" });
			var impulses = new BlockingCollection<AdditionalTimingEventArgs>();
			hub.ImpulseReceived += (s, e) => impulses.Add(e);
			try
			{
				hub.Connect();
				using (var client = device.AcceptTcpClient())
				{
					// Bib 6 is I0006 without its leading zeros. Had the earlier t0 line been
					// forwarded, TryTake would return it first.
					Send(client, "I0005 t0  09:00:01.1230");
					Send(client, "I0006 t1  09:00:02.4560");
					Assert.IsTrue(impulses.TryTake(out var e, 5000));
					Assert.AreEqual("6/t1", $"{e.Bib}/{e.Channel}");
					Assert.AreEqual(new Time("09:00:02.456", true).Value, e.Timestamp.Value);
					Assert.AreEqual(0, impulses.Count, "the earlier t0 line is not in Settings.Channel");
				}
			}
			finally
			{
				hub.Disconnect();
				device.Stop();
			}
		}

		[TestMethod]
		public void SameBibInsideTheDeadTime_IsATotzeitImpulse_AndPassesAfterIt()
		{
			// 3000 at p1_10000 is 3000 × 1/10000 s = 0.3 s, so the Sleep(400) below outlasts it.
			var hub = Hub(new AdditionalTimingSettings { DuplicateBibsTotzeit = new Time(3000, Precision.p1_10000) });
			var seen = new BlockingCollection<string>();
			hub.ImpulseReceived += (s, e) => seen.Add("impulse " + e.Bib);
			hub.TotzeitImpulseReceived += (s, e) => seen.Add("dead time " + e.Bib);
			Action bib7 = () => hub.Timing.TimingEvents.OnChannel(new ChannelEventArgs("", "7") { Channel = "c1", Time = Clock.CurrentTime });

			bib7();
			bib7();
			// Bib 8 passes although it comes inside bib 7's dead time, because the dead time is
			// kept per bib.
			hub.Timing.TimingEvents.OnChannel(new ChannelEventArgs("", "8") { Channel = "c1", Time = Clock.CurrentTime });
			Thread.Sleep(400);
			bib7();
			// seen is read at once, so this relies on every event being raised before OnChannel
			// returns.
			CollectionAssert.AreEqual(new[] { "impulse 7", "dead time 7", "impulse 8", "impulse 7" }, seen.ToArray());
		}

		[TestMethod]
		public void WindLineFromTheWindspeedDevice_RaisesWindReceived()
		{
			var device = Device(out var port);
			var settings = new AdditionalTimingSettings();
			settings.TimetronicWindspeed.PortSettings = port;
			var hub = Hub(settings);
			var wind = new BlockingCollection<double>();
			hub.WindReceived += (s, e) => wind.Add(e.Wind);
			try
			{
				hub.Connect();
				using (var client = device.AcceptTcpClient())
				{
					// The number after E is read in hundredths, so -125 gives -1.25.
					Send(client, "E-125");
					Assert.IsTrue(wind.TryTake(out double value, 5000));
					Assert.AreEqual(-1.25, value, 1e-9);
				}
			}
			finally
			{
				hub.Disconnect();
				device.Stop();
			}
		}

		[TestMethod]
		public void WithoutADongle_NoOptiKeys()
		{
			var hub = Hub(new AdditionalTimingSettings());
			Assert.AreEqual(OptiKeys.None, hub.Dongle.GetAllLicensesForAttachedUsbDonglesOrConnectedCameras());
			Assert.AreEqual(0, hub.Dongle.GetDongles().Count);

			// A connected camera without a key-file entry unlocks nothing either.
			hub.OnOptiC3CameraConnectionStateChanged(new UsbDongleOrCameraMac { SerialNumber = "00:40:8C:12:34:56" });
			Assert.AreEqual(OptiKeys.None, hub.Dongle.GetLicensesForCamera("00408C123456"));
			Assert.IsFalse(hub.Dongle.IsDongleWithKeyAttached(OptiKeys.HighSpeedVideo));
		}

		[TestMethod]
		public void Rules_PassingFilters_MissingInstallation_DefaultSettings()
		{
			var hub = Hub(new AdditionalTimingSettings { Channel = "1" });
			Assert.AreEqual(StreamSerializationModes.Binary, hub.IdCamPort.Settings.SerializationMode, "the link to IDCam crosses objects as IDCam's end does");
			var passings = new BlockingCollection<string>();
			hub.PassingReceived += (s, e) => passings.Add($"{e.TransponderCode}/{e.Bib}/{e.Channel}");
			// Only A3 passes. A1 is on channel 2, not Settings.Channel 1, and A2 is a stored
			// detection. A3's unset bib prints as empty, giving A3//1.
			hub.TimingEvents_Passing(null, new PassingEventArgs("A1") { Channel = "2", Bib = "5" });
			hub.TimingEvents_Passing(null, new PassingEventArgs("A2") { Channel = "1", IsStoredDetection = true });
			hub.TimingEvents_Passing(null, new PassingEventArgs("A3") { Channel = "1" });
			CollectionAssert.AreEqual(new[] { "A3//1" }, passings.ToArray(), "other channels and stored detections are dropped");

			// Without the OptiC2 host's InstallDir the hub is not created.
			var error = Assert.ThrowsExactly<Exception>(() => new AdditionalTiming(null, new AdditionalTimingSettings(), OptiCVersions.OptiC2));
			StringAssert.StartsWith(error.Message, "Please start the application ONCE");

			// The defaults shipped beside the settings file (Load copies them; Load itself shows a WPF MessageBox on error).
			string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DefaultIDCamSettings.xml");
			Assert.IsTrue(XMLSettings.LoadFromFile<AdditionalTimingSettings>(shipped).RaceResultIgnoreStoredPassings);
		}
	}
}
