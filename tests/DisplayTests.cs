using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using evdaro.Communication;
using evdaro.Display;
using evdaro.Display.Wpf;
using evdaro.ElneLia;

namespace Tests
{
	/// <summary>
	/// Scoreboard output and its emulator, the USB-stick and MATRIX dongle checks, and the WinForms settings form.
	/// </summary>
	[TestClass]
	public class DisplayTests
	{
		/// <summary>
		/// WinForms on Mono needs an X display before any test touches it: without one an Xvfb is started and
		/// ended with this process.
		/// </summary>
		[AssemblyInitialize]
		public static void EnsureDisplay(TestContext context)
		{
			if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
				return;
			// A display number from 100 to 499, derived from the PID so parallel runs on one
			// machine rarely collide.
			int display = 100 + Process.GetCurrentProcess().Id % 400;
			// Starts Xvfb in the background and checks every second whether this process still
			// lives. It then kills Xvfb, even after a crash of the test run.
			string watch = string.Format("Xvfb :{0} -nolisten tcp & x=$!; while kill -0 {1} 2>/dev/null; do sleep 1; done; kill $x", display, Process.GetCurrentProcess().Id);
			Process.Start(new ProcessStartInfo("sh", "-c \"" + watch + "\"") { UseShellExecute = false });
			// Waits at most 100 × 100 ms = 10 s for the X socket, then goes on regardless.
			for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + display); i++)
				Thread.Sleep(100);
			Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
		}

		[TestMethod]
		public void GazDLine_SendsFramedTimeAndBrightnessToTheScoreboard()
		{
			// This listener plays the scoreboard on a free loopback port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var settings = new GazDLineSettings { Layer = CommunicationSettings.enumLayer.TcpClient, DeviceType = GazDLineSettings.DeviceTypes.DLine };
			settings.TcpClientSettings.RemoteHost = "127.0.0.1";
			settings.TcpClientSettings.RemotePort = ((IPEndPoint)listener.LocalEndpoint).Port;
			var display = new GazDLine(null, settings);
			try
			{
				display.Connect();
				// The listener's backlog takes the connection, so Connect returned before this
				// accept.
				using (var scoreboard = listener.AcceptTcpClient())
				{
					display.SendEncapsulated(display.GetString("1:23.45"));
					display.SendEncapsulated(GazDLine.GetGazStringForDLine(12, 3, "1:23:45"));
					display.SetBrightness(5);
					// A missing byte makes Read throw after 5 s instead of hanging.
					scoreboard.ReceiveTimeout = 5000;
					// Three frames in send order (time, D-line, brightness), each ending in "\r".
					var expected = "   d 1.23/45:  \r 12d 1:23/45: 3\r.H05\r";
					var buffer = new byte[64];
					var received = "";
					// TCP may split or merge the writes, so reading goes on until the expected
					// length is reached.
					while (received.Length < expected.Length)
						received += Encoding.ASCII.GetString(buffer, 0, scoreboard.GetStream().Read(buffer, 0, buffer.Length));
					Assert.AreEqual(expected, received);
				}
			}
			finally
			{
				display.Disconnect();
				listener.Stop();
			}
		}

		[TestMethod]
		public void GazDLineFormats_BlankLeadingSeparators_WrapBibAndRank_AndCommaSeparateDLineText()
		{
			Assert.AreEqual("   d     5.12   ", GazDLine.GetGazString(0, 0, "5.12", false));
			Assert.AreEqual("   d/  /  .     ", GazDLine.GetGazString(""), "a Gaz display always shows the separators");
			Assert.AreEqual(" 12d/  /  .    3", GazDLine.GetGazString(1012, 103), "bib modulo 1000, rank modulo 100");
			Assert.AreEqual("    1,2:3,4", GazDLine.GetDLineString("12:34"));
			Assert.AreEqual("2,3,4,5,6,7", GazDLine.GetDLineString("1234567"), "cut from the left");
			Assert.AreEqual(" 12e 1,23,45a 3", GazDLine.GetGazStringForDLineHours(12, 3, "1:23:45"));
		}

		[TestMethod]
		public void GazDlineDisplay_ShowsOnlyLinesForItsAddress_AndRendersTemplates()
		{
			var display = new GazDlineDisplay(new GazDlineDisplaySettings { Address = "2", ByteMapping = new[] { 1, 2, 3, 0, 6, 7, 9, 10, 12, 13 }, Mode = GazDlineDisplaySettings.Modes.Text });
			var changes = new List<string>();
			display.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

			display.Parse("B" + GazDLine.GetGazString(12, 3, "1:23.45"));
			Assert.AreEqual(" 12  12345", display.DisplayString);
			display.Parse("A" + GazDLine.GetGazString(99, 1, "9:59.99"));
			display.Parse(GazDLine.GetGazString(98, 1, "9:59.99"));
			display.Parse("B 12");
			Assert.AreEqual(" 12  12345", display.DisplayString, "other addresses, no address and short lines are ignored");
			// Only the first Parse changed the text. The ignored lines raised no PropertyChanged.
			CollectionAssert.AreEqual(new[] { "DisplayString" }, changes);

			var text = new DisplayTemplateSettings { Mode = DisplayTemplateSettings.TemplateModes.Text, Text = "12:34" };
			Assert.AreEqual("B    1,2:3,4", display.GetTemplateOutput(text));
			// The mode is changed on the live settings and is read when the output is built.
			display.Settings.Mode = GazDlineDisplaySettings.Modes.MinutesSecondsFractions;
			text.Text = "1:23.45";
			Assert.AreEqual("B   d 1.23/45:  ", display.GetTemplateOutput(text));
		}

		[TestMethod]
		public void DongleChecks_RefuseWithoutADongle()
		{
			string file = Path.GetTempFileName();
			try
			{
				File.WriteAllText(file, "AB12FIELD_SEPARATOR1");
				var reader = new DongleReader<UsbDongle>(file, "pw");
				Assert.IsFalse(reader.HasKey(0));
				Assert.IsFalse(reader.HasUsbKey(1));
				reader.AdditionalDongles = new List<UsbDongle> { new UsbDongle { SerialNumber = "AB12" } };
				Assert.IsTrue(reader.HasKey(0));
				Assert.IsFalse(reader.HasKey(1), "the key file's cipher is not known here, so no key file is read");
			}
			finally
			{
				File.Delete(file);
			}

			// LicenseValidator itself holds WPF members and does not load under Mono; its MATRIX reader finds no dongle
			// driver here, which CheckLocalLicense counts as no licence.
			var checker = Activator.CreateInstance(typeof(GazDLine).Assembly.GetType("evdaro.Dongle.LicenseValidator+LicenseChecker"), true);
			// Invoke wraps what the method throws, so the DllNotFoundException is the inner
			// exception.
			var e = Assert.ThrowsExactly<TargetInvocationException>(() => checker.GetType().GetMethod("GetLicenses", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(checker, null));
			Assert.IsInstanceOfType<DllNotFoundException>(e.InnerException);
		}

		[TestMethod]
		public void CommunicationSettingsForm_ShowsTheSettingsItEdits()
		{
			using (var form = new evdaro.UserInterfaces.CommunicationSettings(CommunicationSettings.CreateTcpClient("127.0.0.1", 8758, true)))
			{
				var texts = new List<string>();
				// Breadth-first walk of the whole control tree, since the values can sit inside
				// nested containers.
				var controls = new Queue<Control>(new[] { (Control)form });
				while (controls.Count > 0)
				{
					var control = controls.Dequeue();
					texts.Add(control.Text);
					foreach (Control child in control.Controls)
						controls.Enqueue(child);
				}
				CollectionAssert.Contains(texts, "127.0.0.1");
				CollectionAssert.Contains(texts, "8758");
			}
		}
	}
}
