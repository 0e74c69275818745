using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using evdaro.AdditionalTimingLibrary;
using evdaro.AdditionalTimingLibrary.OptiExchange;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Communication;
using evdaro.Competition;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests
{
    /// <summary>
    /// Tests of OptiExchange: file exports and imports, the line/XML outputs on TCP, the socket and HTTP outputs, the heat state rules.
    /// </summary>
    [TestClass]
    public class OptiExchangeTests
    {
        string folder;

        [TestInitialize]
        public void Init()
        {
            folder = Path.Combine(Path.GetTempPath(), "OptiExchangeTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
        }

        [TestCleanup]
        public void Cleanup()
        {
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// The AdditionalTiming constructor needs the installation in the registry and a dongle file, so the hub
        /// gets an AdditionalTiming that only carries its settings. The screens client (on by default) and the
        /// OptiXml export (a save dialog without a folder) are switched off.
        /// </summary>
        static OptiExchange NewExchange(Action<OptiExchangeSettings> setup = null)
        {
            var timing = (AdditionalTiming)FormatterServices.GetUninitializedObject(typeof(AdditionalTiming));
            timing.Settings = new AdditionalTimingSettings();
            timing.OptiVersion = OptiCVersions.OptiC3;
            var connection = typeof(AdditionalTiming).Assembly.GetType("evdaro.AdditionalTimingLibrary.OptiExchangeConnection");
            typeof(AdditionalTiming).GetProperty("OptiExchangeConnection", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(timing, Activator.CreateInstance(connection, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { timing }, null));
            var settings = timing.Settings.OptiExchange;
            settings.ScreensClient.Enabled = false;
            settings.OptiXmlExport.Enabled = false;
            setup?.Invoke(settings);
            return new OptiExchange(timing);
        }

        static OptiHeat NewHeat()
        {
            var heat = new OptiHeat { Id = 5, HeatName = "Heat 2", Nr = 2, Tag = "01_1_002_Heat 2", EventId = 3, Wind = 1.2m, RuntimePrecision = Precision.p1_100 };
            heat.Competitors.Add(new OptiCompetitorResults { Bib = 7, Lane = 3, Lastname = "Smith", Firstname = "John", Club = "Club A", Rank = 1, RuntimeDisplay = new Time(105300, Precision.p1_10000), RuntimeDisplayPrecision = Precision.p1_100 });
            heat.Competitors.Add(new OptiCompetitorResults { Bib = 12, Lane = 4, Lastname = "Brown", Firstname = "Ann", Club = "Club B", Disqualification = "DNF", DisqualificationIndex = 1 });
            return heat;
        }

        static T Eventually<T>(Func<T> read) where T : class
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    var value = read();
                    if (value != null) return value;
                }
                catch (Exception e) when (e is IOException || e is System.Xml.XmlException) { }
                Thread.Sleep(50);
            }
            Assert.Fail("nothing arrived within 5 s");
            return null;
        }

        static CommunicationSettings Tcp<T>(T settings, int port) where T : CommunicationSettings
        {
            settings.Enabled = true;
            settings.Layer = CommunicationSettings.enumLayer.TcpClient;
            settings.TcpClientSettings.RemoteHost = "127.0.0.1";
            settings.TcpClientSettings.RemotePort = port;
            return settings;
        }

        /// <summary>
        /// A fake receiver on 127.0.0.1: takes one client and collects what it sends.
        /// </summary>
        class Receiver
        {
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly StringBuilder text = new StringBuilder();
            public TcpClient Client;
            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            public Receiver()
            {
                listener.Start();
                new Thread(() =>
                {
                    Client = listener.AcceptTcpClient();
                    var buffer = new byte[4096];
                    int n;
                    try
                    {
                        while ((n = Client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                            lock (text) text.Append(Encoding.GetEncoding("ISO-8859-1").GetString(buffer, 0, n));
                    }
                    catch (IOException) { }
                }) { IsBackground = true }.Start();
            }

            public string[] Lines(int count)
            {
                return Eventually(() =>
                {
                    string[] lines;
                    lock (text) lines = text.ToString().Split(new[] { "\r\n", "\r" }, StringSplitOptions.None);
                    return lines.Length > count ? lines.Take(count).ToArray() : null;
                });
            }

            public void WaitConnected()
            {
                Eventually(() => Client);
                Thread.Sleep(200);
            }
        }

        [TestMethod]
        public void FinishLynxEventFileImportsAndItsHeatExportsAsResultsFile()
        {
            string eventFile = Path.Combine(folder, "meet.finishlynx-eventfile");
            File.WriteAllLines(eventFile, new[]
            {
                "$ event file",
                "1\t1\t2\tHeat 2",
                "OptiTrack\t7\t3\tSmith\tJohn\tClub A",
                "\t12\t4\tBrown\tAnn\tClub B",
                "1\t1\t3\tHeat 3",
                "OptiTrack\t9\t5",
            });
            File.WriteAllLines(Path.Combine(folder, "meet.finishlynx-mdb"), new[] { "12\t1\t1\tClub C\tUSA\tW" });
            File.WriteAllLines(Path.Combine(folder, "meet.finishlynx-smdb"), new[] { "1\t1\t3\tHeat 3", "1\t1\t2\tHeat 2" });
            var exchange = NewExchange(s => s.FinishLynxImport.HorseRacingAustraliaMapping = true);
            var horses = new FinishLynxImport(exchange).ProcessEventFile(eventFile).Sessions.Single().Events.Single().Heats;
            Assert.AreEqual("5", horses[1].Competitors.Single().Reserved1, "a three-column line with the horse racing mapping");
            exchange = NewExchange();

            var meet = new FinishLynxImport(exchange).ProcessEventFile(eventFile);
            var heat = meet.Sessions.Single().Events.Single().Heats[0];
            Assert.AreEqual("01_1_002_Heat 2", heat.Tag, "numbers in the standard FinishLynx widths");
            Assert.AreEqual("USA", heat.Competitors[1].Code, "the companion club/code file is applied");
            Assert.AreEqual(2, heat.ScheduledStarttime?.Value, "the companion start-order file gives the heat its place");
            CollectionAssert.AreEqual(new[] { 7, 12 }, heat.Competitors.Select(c => c.Bib).ToArray(), "a line starting with a tab is a competitor too");
            CollectionAssert.AreEqual(new[] { 3, 4 }, heat.Competitors.Select(c => c.Lane).ToArray());
            Assert.AreEqual("Ann", heat.Competitors[1].Firstname);

            heat.Wind = 1.2m;
            heat.Competitors[0].Rank = 1;
            heat.Competitors[0].RuntimeDisplay = new Time(105300, Precision.p1_10000);
            heat.Competitors[0].RuntimeDisplayPrecision = Precision.p1_100;
            heat.Competitors[1].Disqualification = "DNF";
            // ExportResults opens a WPF save dialog unless a folder is set, and WPF does not load under Mono: the
            // export is run through the method it hands the file name to.
            var tag = FinishLynxTag.FromOptiHeat(heat);
            string file = Path.Combine(folder, tag.ToResultsFilename() + ".rtf");
            Assert.AreEqual("01-1-002.rtf", Path.GetFileName(file));
            typeof(FinishLynxExport).GetMethod("ExportResultsAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new FinishLynxExport(exchange), new object[] { heat, tag, file });

            string[] lines = Eventually(() => { var l = File.Exists(file) ? File.ReadAllLines(file) : null; return l?.Length == 3 ? l : null; });
            Assert.AreEqual("01;1;002;Heat 2;1.2;m/s;;;;;", lines[0]);
            Assert.AreEqual("1;7;3;Smith;John;Club A;10.53;;;", lines[1]);
            Assert.AreEqual("DNF;12;4;Brown;Ann;Club B;DNF;;;", lines[2]);
        }

        [TestMethod]
        public void OptiXmlExportIsReadBackAsHeatAndMeetFilesImport()
        {
            var exchange = NewExchange();
            var export = new OptiXmlExport(exchange);
            var exported = NewHeat();
            exported.HeatName = "1/2 Final";
            exported.Competitors[0].Distance = 7.45m;
            string file = Path.Combine(folder, (string)typeof(OptiXmlExport).GetMethod("CreateDefaultFilename", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(export, new object[] { exported }));
            Assert.AreEqual("Heat 1_2 Final 2.xml", Path.GetFileName(file), "placeholders filled in, then the name made safe");
            typeof(OptiXmlExport).GetMethod("ExportResultsAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(export, new object[] { exported, file });

            var import = new OptiXmlImport(exchange);
            var heat = CommunicationTests.InCommaCulture(() => Eventually(() => File.Exists(file) ? import.ProcessHeatFile(file) : null));
            Assert.AreEqual("1/2 Final", heat.HeatName);
            Assert.AreEqual(7.45m, heat.Competitors[0].Distance, "the file's decimal point is read on a comma-culture machine too");
            CollectionAssert.AreEqual(new[] { "Smith", "Brown" }, heat.Competitors.Select(c => c.Lastname).ToArray());
            CollectionAssert.AreEqual(new[] { 7, 12 }, heat.Competitors.Select(c => c.Bib).ToArray());
            string xml = File.ReadAllText(file);
            StringAssert.Contains(xml, "Wind=\"1.200\"");
            StringAssert.Contains(xml, "Rank=\"1\"");
            StringAssert.Contains(xml, "State=\"DNF\"");
            Assert.IsFalse(xml.Contains("State=\"OK\""), "an OK state is left out");

            string meetFile = Path.Combine(folder, "meet.xml");
            File.WriteAllText(meetFile, "<Meet Name=\"Indoor\"><Session Name=\"S1\" Date=\"2026-12-13\"><Event Name=\"60m\" EventId=\"E1\" Distance=\"60\" WindMeasurement=\"2\"><Heat Name=\"H1\" Tag=\"T1\" WindMeasurement=\"3\"><Comp Bib=\"4\" Lastname=\"Lee\" /></Heat></Event></Session></Meet>");
            var meet = import.ProcessMeetFile(meetFile);
            var e = meet.Sessions.Single().Events.Single();
            Assert.AreEqual("E1", e.Tag);
            Assert.AreEqual(60, e.DistanceMeters);
            Assert.AreEqual(WindMeasurements.Measurement_5Seconds, e.WindMeasurement);
            Assert.AreEqual(WindMeasurements.Measurement_10Seconds, e.Heats.Single().WindMeasurement);
            Assert.AreEqual(new DateTime(2026, 12, 13), meet.Sessions[0].Date);
            Assert.AreEqual("Lee", e.Heats.Single().Competitors.Single().Lastname);
        }

        [TestMethod]
        public void LegacyRaceFileImportsAndExcelAndAthleticaFilesExport()
        {
            string race = Path.Combine(folder, "Race1.RACE");
            File.WriteAllLines(race, new[] { "ev:4", "st:12:30:00", "wind:5", "dist:100", "name:100m Final" });
            File.WriteAllLines(Path.Combine(folder, "Race1.txt"), new[] { "1;7;3;Smith;John;Club A;1990", "short;line" });
            var exchange = NewExchange();

            var imported = new LegacyRaceFilesImport(exchange).GetHeatFromRaceFile(race, Path.Combine(folder, "Race1.txt"));
            Assert.AreEqual("Race1", imported.HeatName, "UseFilenameAsHeatName is on by default");
            Assert.AreEqual(4, imported.Nr);
            Assert.AreEqual("12:30:00.0000", imported.ScheduledStarttime.ToString());
            Assert.AreEqual(100, imported.DistanceMeters);
            Assert.AreEqual(WindMeasurements.Measurement_10Seconds, imported.WindMeasurement);
            Assert.AreEqual("Smith", imported.Competitors.Single().Lastname);

            var heat = NewHeat();
            string excel = Path.Combine(folder, "excel.txt");
            typeof(LegacyExcelTextFileExport).GetMethod("DoExport", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new LegacyExcelTextFileExport(exchange), new object[] { heat, excel });
            var lines = Eventually(() => File.Exists(excel) && File.ReadAllLines(excel).Length == 2 ? File.ReadAllLines(excel) : null);
            Assert.AreEqual("1;" + 10.53.ToString() + ";7;3;Smith;John;Club A;;0;;;;;0;", lines[0]);
            StringAssert.StartsWith(lines[1], ";DNF;12;4;Brown");

            string template = Path.Combine(folder, "T01_100m.xls");
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            File.WriteAllLines(template, new[] { "events:100m Hürden", "lanes:8" }, latin1);
            string target = Path.Combine(folder, "T01.txt");
            typeof(AthleticaFileExport).GetMethod("exportAthleticaXmlFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new AthleticaFileExport(exchange), new object[] { heat, target, template });
            string res = Path.Combine(folder, "T01-timy1you.res");
            var athletica = Eventually(() => File.Exists(res) && File.ReadAllLines(res).Length == 2 ? File.ReadAllLines(res) : null);
            var columns = athletica[0].Split('\t');
            Assert.AreEqual(21, columns.Length);
            CollectionAssert.AreEqual(new[] { "1", "7", "3", "Smith" }, columns.Take(4).ToArray());
            Assert.AreEqual("3", columns[11], "Athletica status OK");
            Assert.AreEqual("1", athletica[1].Split('\t')[11], "DNF");
            CollectionAssert.AreEqual(new[] { "events:100m Hürden", "wind:" + 1.2m.ToString("0.00"), "lanes:8" }, File.ReadAllLines(template, latin1), "the wind goes into the template after the events line");
            CollectionAssert.AreEqual(athletica, File.ReadAllLines(target));
        }

        [TestMethod]
        public void LineOutputsSendResultsStartFinishAndBoardsOverTcp()
        {
            var daldemex = new Receiver();
            var versatile = new Receiver();
            var columns = new Receiver();
            var board = new Receiver();
            var startlist = new Receiver();
            var exchange = NewExchange(s =>
            {
                Tcp(s.DaldemexOutputPort, daldemex.Port);
                s.DaldemexOutputPort.TriggerRecordingOnChanneltime = true;
                s.DaldemexVersatileExchangeProtocolOutput.Ports = new[] { (DaldemexVersatileExchangeOutputPortSettings)Tcp(new DaldemexVersatileExchangeOutputPortSettings(), versatile.Port) };
                Tcp(s.LegacyColumnsOutput, columns.Port);
                Tcp(s.NSWHarnessScoreboardOutput, board.Port);
                Tcp(s.NSWHarnessStartlistScoreboardOutput, startlist.Port);
            });
            foreach (var r in new[] { daldemex, versatile, columns, board, startlist }) r.WaitConnected();
            TimeSpan recording = TimeSpan.Zero;
            exchange.RecordingStateChanged += (s, e) => recording = e.Timeout;

            var heat = NewHeat();
            heat.Competitors[0].Finishtime = new Time(12 * 36000000 + 105300, Precision.p1_10000);
            exchange.SetFinishFocusHeat(heat);
            exchange.ProcessHeatStart(new HeatStart { HeatId = 5, TimeOfDay = new Time(12 * 36000000, Precision.p1_10000), Tag = "T5" });
            exchange.ProcessHeatFinish(new HeatFinish { HeatId = 5, TimeOfDay = new Time(12 * 36000000 + 105300, Precision.p1_10000), Runtime = new Time(105300, Precision.p1_10000) });
            exchange.ProcessCursorTime(heat.Competitors[0], heat);
            exchange.ProcessHeatChanged(heat, null, ChangeReasons.RightClickInsertTime);
            exchange.ProcessHeatChanged(heat, null, ChangeReasons.UserChangedToAHeatWithNoResultsInIt);

            var lines = daldemex.Lines(4);
            Assert.AreEqual("C9    ;12:00:00.0000 0..1=B     ", lines[0]);
            Assert.AreEqual("C1    ;12:00:10.5300 0..1=1     ", lines[1]);
            Assert.AreEqual("C   7;00:00:10.53   0..1=0    1", lines[2], "runtime line: bib, time, rank");
            Assert.AreEqual("C   7/12:00:10.5300 0..1=0    1", lines[3], "channel time line");

            var xml = versatile.Lines(3);
            StringAssert.StartsWith(xml[0], "<HeatStart Application=\"OptiC3\" version=\"OptiExchange\"");
            StringAssert.Contains(xml[0], "HeatTag=\"T5\" Tag=\"T5\"");
            StringAssert.StartsWith(xml[1], "<HeatFinishUnofficial ");
            StringAssert.StartsWith(xml[2], "<Result ");
            StringAssert.Contains(xml[2], "Bib=\"7\" Lastname=\"Smith\"");
            StringAssert.Contains(xml[2], "Rank=\"1\"");
            StringAssert.Contains(xml[2], "Runtime=\"10.53\"");

            Assert.AreEqual("1  10.53  7  3  Smith  John  Club A      ---  ---  ---  0        ---    0  ", columns.Lines(1)[0], "columns joined by two blanks");

            var rows = board.Lines(21);
            Assert.AreEqual("11  1 7   10.5", rows[0], "row, rank, bib, time at the board's tenths");
            Assert.AreEqual("12 " + new string(' ', 11), rows[1], "the unranked competitor is left out; empty rows fill the 21");
            Assert.AreEqual("121" + new string(' ', 11), rows[20], "the row number in two characters");

            var start = startlist.Lines(3);
            StringAssert.StartsWith(start[0], "\u0002(AHeat 21234", "heat name from the tag, filled to 65");
            Assert.AreEqual("\u00027   Smith                Club A               \u0003", start[1]);

            var bytes = Encoding.ASCII.GetBytes("123456C1 something\r");
            daldemex.Client.GetStream().Write(bytes, 0, bytes.Length);
            Eventually(() => recording > TimeSpan.Zero ? "" : null);
            Assert.AreEqual(TimeSpan.FromMilliseconds(800), recording, "channel C1 at index 6 triggers a recording");
        }

        [TestMethod]
        public void SocketSendsChangedResultsAndHttpPostsTheStart()
        {
            int socketPort = CommunicationTests.FreePort(), httpPort = CommunicationTests.FreePort();
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
            http.Start();
            try
            {
                var exchange = NewExchange(s =>
                {
                    s.OptiXmlSocket.Ports = new[] { CommunicationSettings.CreateTcpServer(socketPort, true) };
                    s.OptiXmlSocket.SendResultlistOnHeatDataChanged = true;
                    s.HttpExchange.Enabled = true;
                    s.HttpExchange.StartUrl = "http://127.0.0.1:" + httpPort + "/start";
                });
                var client = Eventually(() => { try { return new TcpClient("127.0.0.1", socketPort); } catch (SocketException) { return null; } });
                client.ReceiveTimeout = 5000;
                Thread.Sleep(300);
                var heat = NewHeat();

                exchange.ProcessHeatChanged(heat, null, ChangeReasons.DataChanged);
                var bytes = new List<byte>();
                for (int b; (b = client.GetStream().ReadByte()) != '\r';) bytes.Add((byte)b);
                string line = Encoding.UTF8.GetString(bytes.ToArray());
                StringAssert.StartsWith(line, "<Heat ");
                StringAssert.Contains(line, "Lastname=\"Brown\"");
                StringAssert.Contains(line, "Runtime=\"10.53\"");

                var received = http.GetContextAsync();
                exchange.SetFinishFocusHeat(heat);
                exchange.ProcessHeatStart(new HeatStart { HeatId = 5, TimeOfDay = new Time(100, Precision.p1_1) });
                Assert.IsTrue(received.Wait(5000), "the start was posted");
                Assert.AreEqual("POST", received.Result.Request.HttpMethod);
                Assert.AreEqual("/start", received.Result.Request.Url.AbsolutePath);
                string body = new StreamReader(received.Result.Request.InputStream).ReadToEnd();
                StringAssert.Contains(body, "<HeatId>5</HeatId>");
                received.Result.Response.Close();
                client.Close();
            }
            finally
            {
                http.Close();
            }
        }

        [TestMethod]
        public void HeatRuntimeModeFollowsFocusStartFinishAndWindRules()
        {
            var exchange = NewExchange();
            var heat = NewHeat();
            heat.Wind = null;
            exchange.SetFinishFocusHeat(heat);
            Assert.AreEqual(OptiExchange.HeatRuntimeModes.WaitingForStart, exchange.HeatRuntimeMode);

            exchange.ProcessHeatWind(new HeatWind { HeatId = 5, Wind = 0.4m });
            Assert.IsNull(heat.Wind, "no wind before the start");
            exchange.ProcessHeatStart(new HeatStart { HeatId = 99, TimeOfDay = new Time(100, Precision.p1_1) });
            Assert.AreEqual(OptiExchange.HeatRuntimeModes.WaitingForStart, exchange.HeatRuntimeMode, "another heat's start is ignored");

            exchange.ProcessHeatStart(new HeatStart { HeatId = 5, TimeOfDay = new Time(100, Precision.p1_1) });
            Assert.AreEqual(OptiExchange.HeatRuntimeModes.InProgress, exchange.HeatRuntimeMode);
            exchange.ProcessHeatWind(new HeatWind { HeatId = 5, Wind = 0.4m });
            Assert.AreEqual(0.4m, heat.Wind);
            exchange.ProcessHeatFinish(new HeatFinish { HeatId = 5, Runtime = new Time() });
            Assert.AreEqual(OptiExchange.HeatRuntimeModes.InProgress, exchange.HeatRuntimeMode, "a finish without runtime keeps the heat running");
            exchange.ProcessHeatFinish(new HeatFinish { HeatId = 5, Runtime = new Time(9, Precision.p1_1) });
            Assert.AreEqual(OptiExchange.HeatRuntimeModes.Finished, exchange.HeatRuntimeMode);

            exchange.ProcessHeatStart(new HeatStart { HeatId = 5, TimeOfDay = new Time() });
            Assert.AreEqual(OptiExchange.HeatRuntimeModes.WaitingForStart, exchange.HeatRuntimeMode, "a start without time is a false start and resets the heat");
            Assert.IsNull(heat.Starttime);

            heat.Runtime = new Time(9, Precision.p1_1);
            exchange.SetFinishFocusHeat(heat);
            Assert.AreEqual(OptiExchange.HeatRuntimeModes.Finished, exchange.HeatRuntimeMode, "a heat with a runtime is finished");
            Assert.AreEqual(90000, exchange.HeatFinish.Runtime.Value);
            exchange.SetFinishFocusHeat(null);
            Assert.AreEqual(OptiExchange.HeatRuntimeModes.Clear, exchange.HeatRuntimeMode);
        }
    }
}
