/*
 * ApplicationVersion works out the program mode (ApplicationVersions) from a USB dongle, from the
 * licences in OptiKeys.xml for the OptiC3 cameras' MAC addresses, and from the serial numbers of
 * the AxisMjpegCameraCapture cameras looked up in two licence files next to the settings file.
 * Camera discovery over UDP, the Axis device search, a background thread reading the ARP table,
 * camera connection events and dongle events all feed shared dictionaries and lists. Each of them
 * ends by calling ProbeCountableFunctions, which rebuilds the mode and an info text. Only a real
 * change of mode raises ApplicationVersionChanged and PropertyChanged, and starts or stops a
 * one-minute timer that shuts the program down while the mode is Demo.
 */
using PelraVik.OptiC3;
using evdaro.AdditionalTimingLibrary;
using evdaro.Assorted;
using evdaro.CameraCapture;
using evdaro.Logging;
using IDCam.Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace IDCam
{
    /// <summary>
    /// Bestimmt den Programmmodus (Evaluation, Demo, Daldemex_Camera, Professional_Dongle).
    /// Geprüft werden USB-Dongle, die Lizenzen der OptiC3-Kameras (über deren MAC-Adresse)
    /// sowie die in den Lizenzdateien eingetragenen Seriennummern der Axis-Kameras.
    /// </summary>
    public class ApplicationVersion : INotifyPropertyChanged
    {
        #region Setup variables

        /// <summary>
        /// Sucht Axis-Kameras im Netzwerk, um deren Seriennummern zu ermitteln.
        /// </summary>
        private readonly AxisDeviceManager AxisDeviceManager_Instance;

        /// <summary>
        /// Empfängt die UDP-Pakete der OptiC3-Kameras.
        /// </summary>
        private readonly UdpDiscovery UdpDiscovery_Instance;

        /// <summary>
        /// Überwacht, ob ein USB-Dongle angeschlossen ist.
        /// </summary>
        private readonly evdaro.Dongle.LicenseValidator DongleWatcher;

        /// <summary>
        /// 
        /// </summary>
        private readonly CameraManager Parent;

        /// <summary>
        /// Wird gesetzt, sobald sich der Aufnahmezustand geändert hat. Danach ist kein Evaluation-Modus mehr möglich.
        /// </summary>
        private bool RecordStateHasChanged;

        /// <summary>
        /// Verwaltet die Dongle-Lizenzen der OptiC3-Kameras.
        /// </summary>
        private DongleManager OptiDongleManager;

        /// <summary>
        /// Pfad der Dongle-XML
        /// </summary>
        private string OptiDongleManagerPath;

        /// <summary>
        /// Ob zur Zeit ein USB-Dongle angeschlossen ist.
        /// </summary>
        private bool UsbDongleAttached;

        /// <summary>
        /// Beendet das Programm, wenn es im Demo-Modus läuft.
        /// </summary>
        private readonly DispatcherTimer DemoShutdownTimer;

        /// <summary>
        /// Wird auf true gesetzt, sobald Application.Current.Shutdown ausgeführt wird.
        /// </summary>
        public bool Processing;

        /// <summary>
        /// Kameras, die in der DALDEMEX-Lizenzdatei eingetragen sind.
        /// </summary>
        private readonly List<LicenseOption> SerialCandidatesKameras;

        /// <summary>
        /// Kameras, die in der Professional-Lizenzdatei eingetragen sind.
        /// </summary>
        private readonly List<LicenseOption> SerialCandidatesKamerasHighSpeed;

        #endregion

        #region Erste Laufzeitvariablen
        /// <summary>
        /// Der zur Zeit aktuelle Programmmodus.
        /// </summary>
        public ApplicationVersions CurrentApplicationVersion
        {
            // Read-only from outside; only ProbeCountableFunctions assigns ApplicationMode.
            get => ApplicationMode;
        }

        /// <summary>
        /// Private Variable of CurrentApplicationVersion public getter.
        /// </summary>
        private ApplicationVersions ApplicationMode = ApplicationVersions.Demo;

        /// <summary>
        /// IP-Adressen aller im Netzwerk gefundenen Axis-Kameras.
        /// </summary>
        public List<string> SerialCandidatesKameraBezüge = new List<string>();

        /// <summary>
        /// Zur Programminternen Speicherung der gefundenen OptiC3-Kameras
        /// </summary>
        public List<PelraVik.OptiC3.CameraDiscoveredEventArgs> DiscoveredCameras = new List<PelraVik.OptiC3.CameraDiscoveredEventArgs>();

        /// <summary>
        /// Jede Axis-Kamera als key, true sofern ihre Seriennummer in der DALDEMEX-Lizenzdatei steht.
        /// </summary>
        private Dictionary<AxisMjpegCameraCapture, bool> PossibleHighSpeedCapturers = new Dictionary<AxisMjpegCameraCapture, bool>();

        /// <summary>
        /// Jede OptiC3-Kamera als key, und immer true.
        /// </summary>
        private Dictionary<DaldemexOptiC3Camera, bool> PossibleOptiC3_2DHighSpeed = new Dictionary<DaldemexOptiC3Camera, bool>();

        /// <summary>
        /// Jede Axis-Kamera als key, true sofern ihre Seriennummer in der Professional-Lizenzdatei steht.
        /// </summary>
        private Dictionary<AxisMjpegCameraCapture, bool> CamerasDongleChecked = new Dictionary<AxisMjpegCameraCapture, bool>();

        /// <summary>
        /// File name of the list loaded into SerialCandidatesKameras; it also forms the end of the
        /// download path in DownloadNewFileDaldemexCamsBackend.
        /// </summary>
        private string _lizenzenXMLName = "IDCamLic.xml";

        /// <summary>
        /// File name of the list loaded into SerialCandidatesKamerasHighSpeed; it is also appended
        /// to the download path in DownloadProfessionalLicenseFile.
        /// </summary>
        private string _professionalLizenzenXMLName = "ProfessionalLicenses.xml";
        #endregion

        /// <summary>
        /// The order matters: the licence lists and the timer must exist before the first
        /// ProbeCountableFunctions call, which the dongle handler triggers. The camera dictionaries
        /// are filled only afterwards, so the last check in the constructor is the first one that
        /// sees every camera.
        /// </summary>
        public ApplicationVersion(CameraManager parent)
        {
            Parent = parent;
            // Only the first record state change has an effect, because Parent_RecordStateChanged
            // then sets RecordStateHasChanged.
            parent.RecordStateChanged += Parent_RecordStateChanged;

            // Both lists are readonly fields, so UpdateLicenses later clears and refills these
            // same instances instead of replacing them.
            SerialCandidatesKameras = LicenseOption.LoadFromFile(LizenzenXML_File);
            SerialCandidatesKamerasHighSpeed = LicenseOption.LoadFromFile(ProfessionalLizenzenXML_File);

            DemoShutdownTimer = new DispatcherTimer();
            // With the timer running, a Demo mode ends the program about one minute after it was
            // entered; see DemoShutdownTimer_Tick.
            DemoShutdownTimer.Interval = TimeSpan.FromMinutes(1);
            DemoShutdownTimer.Tick += DemoShutdownTimer_Tick;

            DongleWatcher = new evdaro.Dongle.LicenseValidator(2, 131072, false);
            DongleWatcher.LicenseText += DongleWatcher_DongleStateChanged;
            // The handler is called once by hand with hasLicense, so UsbDongleAttached holds the
            // current state at once. At this point OptiDongleManager is still null and the camera
            // dictionaries are empty, so this check can already move the mode away from Demo and
            // raise the change events.
            DongleWatcher_DongleStateChanged(DongleWatcher.hasLicense);

            // The manager's path depends on Parent.Settings, so the parent must already have its
            // settings file name here.
            CreateDongleManager();

            AxisDeviceManager_Instance = AxisDeviceManager.Instance;
            AxisDeviceManager_Instance.Logging = parent.Logging;
            AxisDeviceManager_Instance.SearchFinished += AxisDeviceManager_SearchFinished;
            // DeviceDiscovered delivers the serial numbers of Axis devices; SearchFinished is
            // subscribed but its handler does nothing.
            AxisDeviceManager_Instance.DeviceDiscovered += AxisDeviceManager_DeviceDiscovered;

            UdpDiscovery_Instance = new UdpDiscovery();
            UdpDiscovery_Instance.Logging = parent.Logging;
            UdpDiscovery_Instance.CameraDiscovered += UdpDiscovery_CameraDiscovered;
            // Discovery results arrive through UdpDiscovery_CameraDiscovered, which runs its work
            // synchronously on Parent.Dispatcher.
            DiscoverCameras();

            // The thread is started before the dictionaries are filled; it sleeps ten seconds
            // after each pass, and each pass takes a snapshot of the dictionary.
            StartSerialNumberQueryThread();

            // Only the cameras that are in parent.Cameras at this moment get dictionary entries
            // and event handlers. A camera of another type gets neither, and then the count checks
            // in AllCamerasHaveDaldemexLicense and AllCamerasHaveProfessionalLicense fail.
            foreach (CameraCapture ConnectedCam in parent.Cameras)
            {
                AxisMjpegCameraCapture PossibleHighSpeedCapturer = ConnectedCam as AxisMjpegCameraCapture;
                if (PossibleHighSpeedCapturer != null)
                {
                    // The same camera object becomes a key in both dictionaries with false, so
                    // until a serial number is matched, an Axis camera counts as licensed in
                    // neither file.
                    PossibleHighSpeedCapturers.Add(PossibleHighSpeedCapturer, false);
                    CamerasDongleChecked.Add(PossibleHighSpeedCapturer, false);
                    PossibleHighSpeedCapturer.ConnectionStateChanged += Camera_ConnectionStateChanged;
                    PossibleHighSpeedCapturer.SerialNumberQueried += Camera_SerialNumberQueried;
                }

                DaldemexOptiC3Camera PossibleOptiC3Camera = ConnectedCam as DaldemexOptiC3Camera;
                if (PossibleOptiC3Camera != null)
                {
                    // The value true is never read; the licence properties use only the number of
                    // OptiC3 entries.
                    PossibleOptiC3_2DHighSpeed.Add(PossibleOptiC3Camera, true);
                }
            }

            ProbeCountableFunctions();
            // The mode starts as Demo, so a first check that stays in Demo raises no change: the shutdown timer starts here.
            if (ApplicationMode == ApplicationVersions.Demo)
                DemoShutdownTimer.Start();
        }

        #region Seriennummern der Axis-Kameras

        /// <summary>
        /// Startet den Hintergrund-Thread, der die Seriennummern der Axis-Kameras ermittelt.
        /// </summary>
        private void StartSerialNumberQueryThread()
        {
            // IsBackground lets the process exit without waiting for this endless loop;
            // StopVersionDetection aborts it explicitly.
            serialNumberQueryThread = new Thread(SerialNumberQueryLoop) { IsBackground = true };
            serialNumberQueryThread.Start();
        }

        /// <summary>
        /// Ermittelt für alle Axis-Kameras ohne Seriennummer die MAC-Adresse aus der ARP-Tabelle und verwendet diese als Seriennummer.
        /// </summary>
        private void SerialNumberQueryLoop()
        {
            // The pattern is compiled once per thread and applied to every matching line of the
            // process output.
            Regex macRegex = new Regex("MAC_ADDRESS_PATTERN");

            while (true)
            {
                try
                {
                    // ToList takes a snapshot, so cameras that get a serial number during the pass
                    // do not change the enumeration; only cameras with a null or empty
                    // SerialNumber are visited.
                    foreach (KeyValuePair<AxisMjpegCameraCapture, bool> entry in PossibleHighSpeedCapturers.Where(kvp => StringExtensions.IsNullOrEmpty(kvp.Key.SerialNumber)).ToList())
                    {
                        AxisMjpegCameraCapture camera = entry.Key;
                        string host = camera.Settings.Host;

                        try
                        {
                            // The ping is sent only so that the host gets an entry in the ARP
                            // table; its reply is not checked, and the 200 ms pause gives the
                            // table time to update before it is read.
                            Ping ping = new Ping();
                            ping.Send(host);
                            Thread.Sleep(200);

                            Process arpProcess = new Process()
                            {
                                StartInfo = new ProcessStartInfo()
                                {
                                    FileName = "ARP_FILE_NAME",
                                    Arguments = "ARP_ARGUMENTS",
                                    UseShellExecute = false,
                                    RedirectStandardOutput = true,
                                    CreateNoWindow = true
                                }
                            };
                            // The process output is read line by line until the stream ends; each
                            // line that contains the host string is tested against the MAC
                            // pattern.
                            arpProcess.Start();

                            while (!arpProcess.StandardOutput.EndOfStream)
                            {
                                string line = arpProcess.StandardOutput.ReadLine();
                                if (line.Contains(host))
                                {
                                    Match match = macRegex.Match(line);
                                    if (match.Success)
                                    {
                                        // Both separators are removed and the letters are
                                        // upper-cased, so the MAC address takes the same form as a
                                        // serial number that LicenseOption.Contains compares
                                        // against the licence lists.
                                        string serial = match.Value.Replace("SEPARATOR_1", "").Replace("SEPARATOR_2", "").ToUpper();
                                        camera.SerialNumber = serial;
                                        camera.SerialNumberState = AxisMjpegCameraCapture.SerialNumberStates.QuerySuceeded;
                                        camera.OnSerialNumberQueried();
                                        // Invoke blocks this thread until ProbeCountableFunctions
                                        // has run on the UI thread, so the mode is current before
                                        // the next line of output is read.
                                        Application.Current.Dispatcher.Invoke(new Action(RefreshApplicationVersion));
                                    }
                                }
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // An abort from StopVersionDetection ends the thread here; any other
                            // error for one camera is swallowed, and the loop moves on to the next
                            // camera.
                            return;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Passes repeat every ten seconds for as long as some Axis camera still lacks
                    // a serial number; once all have one, each pass only sleeps.
                    Thread.Sleep(10000);
                }
                catch (ThreadAbortException)
                {
                    // An abort that arrives outside the per-camera block, such as during the
                    // sleep, leaves the loop; other exceptions only start the next pass.
                    break;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Anzahl der eingetragenen DALDEMEX- und Professional-Lizenzen.
        /// </summary>
        public string LicenseCountText()
        {
            // Counts list entries, not cameras; for example, 3 entries in IDCamLic.xml and 1 in
            // ProfessionalLicenses.xml give "DALDEMEX: 3, Professional: 1".
            return string.Format("DALDEMEX: {0}, Professional: {1}", SerialCandidatesKameras.Count, SerialCandidatesKamerasHighSpeed.Count);
        }

        #endregion

        #region Lizenzdateien

        /// <summary>
        /// Erzeugt den DongleManager und übernimmt ggf. die bereits bekannten Dongles.
        /// </summary>
        private void CreateDongleManager()
        {
            string dongleKey = "DONGLE_KEY_PLACEHOLDER";
            // OptiKeys.xml is expected in the directory of the settings file, the same place the
            // download methods write to.
            OptiDongleManagerPath = Path.Combine(Path.GetDirectoryName(Parent.Settings.SettingsFilename), "OptiKeys.xml");

            List<UsbDongleOrCameraMac> knownDongles = null;
            // When the manager is recreated, for example by UpdateLicenses, the dongles added to
            // the old instance are carried over; only the file contents are read again.
            if (OptiDongleManager != null)
            {
                knownDongles = OptiDongleManager.AdditionalDongles;
            }

            // The new manager reads the file at OptiDongleManagerPath, so a freshly downloaded
            // file only takes effect after this call.
            OptiDongleManager = new DongleManager(OptiDongleManagerPath, dongleKey);

            if (knownDongles != null)
            {
                OptiDongleManager.AdditionalDongles = knownDongles;
            }
        }

        /// <summary>
        /// Lädt die Dongle-XML vom Server herunter.
        /// </summary>
        public void DownloadDongleFile()
        {
            var url = new Uri("https://licenses.example/OptiKeys.xml");
            var client = new WebClient();
            // DownloadData throws on a network or HTTP error; nothing is caught here, so the
            // existing file is then left unchanged and the exception reaches the caller.
            var file = client.DownloadData(url);
            // The file is overwritten in full; the in-memory manager keeps the old data until
            // CreateDongleManager runs again.
            File.WriteAllBytes(OptiDongleManagerPath, file);
        }

        /// <summary>
        /// Pfad der DALDEMEX-Lizenzdatei
        /// </summary>
        private string LizenzenXML_File => Path.Combine(Path.GetDirectoryName(Parent.Settings.SettingsFilename), _lizenzenXMLName);

        /// <summary>
        /// Lädt die DALDEMEX-Lizenzdatei vom Server herunter.
        /// </summary>
        public void DownloadNewFileDaldemexCamsBackend()
        {
            var url = new Uri("https://licenses.example/daldemex/" + _lizenzenXMLName);
            var client = new WebClient();
            var file = client.DownloadData(url);
            // Only the file is replaced; SerialCandidatesKameras is refilled from it in
            // UpdateLicenses or at the next construction.
            File.WriteAllBytes(LizenzenXML_File, file);
        }

        /// <summary>
        /// Pfad der Professional-Lizenzdatei
        /// </summary>
        private string ProfessionalLizenzenXML_File => Path.Combine(Path.GetDirectoryName(Parent.Settings.SettingsFilename), _professionalLizenzenXMLName);

        /// <summary>
        /// Lädt die Professional-Lizenzdatei vom Server herunter.
        /// </summary>
        public void DownloadProfessionalLicenseFile()
        {
            var url = new Uri("https://licenses.example/pro/" + _professionalLizenzenXMLName);
            var client = new WebClient();
            var file = client.DownloadData(url);
            // Only the file is replaced; SerialCandidatesKamerasHighSpeed is refilled from it in
            // UpdateLicenses or at the next construction.
            File.WriteAllBytes(ProfessionalLizenzenXML_File, file);
        }

        #endregion

        #region Kamera-Suche

        /// <summary>
        /// Startet die Suche nach OptiC3-Kameras.
        /// </summary>
        public void DiscoverCameras()
        {
            // Results arrive asynchronously through the CameraDiscovered event; this call only
            // starts the search.
            UdpDiscovery_Instance.StartDiscovery();
        }

        /// <summary>
        /// Empfängt UDP-Packages der OptiC3-Kameras und merkt sich jede Kamera einmal (nach MAC-Adresse).
        /// </summary>
        private void UdpDiscovery_CameraDiscovered(object sender, PelraVik.OptiC3.CameraDiscoveredEventArgs e)
        {
            // The work is done on the dispatcher thread, so that DiscoveredCameras and the mode
            // are read and written on one thread.
            Action action = () =>
            {
                Parent.Logging.LogLine("--> OptiC3-Camera discovered: " +
                    e.Address + "; Version: " + e.Version + "; Username: " + e.UserName + "; MAC-Address: " + e.MacAddress + "; Serial number: " + e.SerialNumber);

                try
                {
                    // Cameras are deduplicated by MAC address, and the first event for a MAC is
                    // kept; a later address for the same MAC is not recorded, although
                    // ProbeCountableFunctions matches cameras by that address.
                    if (DiscoveredCameras.FirstOrDefault(item => item.MacAddress == e.MacAddress) == null)
                    {
                        DiscoveredCameras.Add(e);
                    }

                    // The check runs after every discovery packet, even a duplicate one; errors
                    // from it are swallowed so discovery goes on.
                    ProbeCountableFunctions();
                }
                catch (Exception)
                {
                }
            };

            // Invoke is synchronous, so the discovery thread waits until the dispatcher has run
            // the action.
            Parent.Dispatcher.Invoke(action, null);
        }

        private void AxisDeviceManager_DeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
            // Each device event goes through every device known so far, not only e.Device.
            ProcessDiscoveredDevice(e.Device);
        }

        private void AxisDeviceManager_SearchFinished(object sender, SearchFinishedEventArgs e)
        {
        }

        /// <summary>
        /// Übernimmt die Seriennummern der gefundenen Axis-Kameras in die konfigurierten Kameras.
        /// </summary>
        private void ProcessDiscoveredDevice(DiscoveredDevice device)
        {
            // A device whose IP matches no configured Axis camera is only logged as a warning and
            // still goes through the loop below.
            if (Parent.Cameras.FirstOrDefault(camera => camera is AxisMjpegCameraCapture && (camera as AxisMjpegCameraCapture).Settings.Host == device.IpAddress) == null)
            {
                Parent.Logging.Log(LogTypes.Warning, "Axis-Kamera gefunden, die nicht konfiguriert ist: " + device.IpAddress + ".", null, true);
            }

            // The loop is repeated for every device known so far on each event, so serial numbers
            // are re-applied and listeners are notified again for cameras already matched.
            foreach (DiscoveredDevice discoveredDevice in AxisDeviceManager_Instance.DiscoveredDevices)
            {
                // Each IP is added once; the list is exposed as IpPrestsAxisCamera.
                if (SerialCandidatesKameraBezüge.FirstOrDefault(address => address == discoveredDevice.IpAddress) == null)
                {
                    SerialCandidatesKameraBezüge.Add(discoveredDevice.IpAddress);
                }

                // FirstOrDefault on a dictionary returns a default pair with a null key when no
                // camera has this host, and that is what the null check tests.
                KeyValuePair<AxisMjpegCameraCapture, bool> entry = CamerasDongleChecked.FirstOrDefault(kvp => kvp.Key.Settings.Host == discoveredDevice.IpAddress);
                if (entry.Key != null)
                {
                    entry.Key.SerialNumber = discoveredDevice.SerialNumber;
                    entry.Key.SerialNumberState = AxisMjpegCameraCapture.SerialNumberStates.QuerySuceeded;
                    entry.Key.OnSerialNumberQueried();
                }

                // The same camera object is usually the key in both dictionaries, so it gets its
                // serial number and its OnSerialNumberQueried call a second time here.
                entry = PossibleHighSpeedCapturers.FirstOrDefault(kvp => kvp.Key.Settings.Host == discoveredDevice.IpAddress);
                if (entry.Key != null)
                {
                    entry.Key.SerialNumber = discoveredDevice.SerialNumber;
                    entry.Key.SerialNumberState = AxisMjpegCameraCapture.SerialNumberStates.QuerySuceeded;
                    entry.Key.OnSerialNumberQueried();
                }
            }

            // The final check is marshalled onto the UI dispatcher because this handler can run on
            // the search thread.
            Application.Current.Dispatcher.Invoke(new Action(ProbeCountableFunctions));
        }

        #endregion

        #region Dongle-Managing (Eigenschaften)

        private void Parent_RecordStateChanged(object sender, RecordStateChangedEventArgs e)
        {
            // Once RecordStateHasChanged is set, later record state events are ignored; the flag
            // is never reset in this class.
            if (!RecordStateHasChanged)
            {
                RecordingStarted();
            }
        }

        private void DongleWatcher_DongleStateChanged(bool attached)
        {
            // The flag is stored before the check, because ProbeCountableFunctions reads it first
            // of the fallbacks after the OptiC3 check.
            UsbDongleAttached = attached;
            ProbeCountableFunctions();
        }

        /// <summary>
        /// True, wenn keine Kamera konfiguriert ist oder alle Kameras bekannt und alle Axis-Kameras in der DALDEMEX-Lizenzdatei eingetragen sind.
        /// </summary>
        private bool AllCamerasHaveDaldemexLicense
        {
            get
            {
                // With no cameras the result is true. Otherwise every camera must be an Axis or an
                // OptiC3 camera, and only the Axis flags are tested: for 2 Axis cameras and 1
                // OptiC3 camera out of 3, 2 + 1 == 3, and the result is true only if both Axis
                // flags are true.
                if (Parent.Cameras.Count != 0)
                {
                    // With only OptiC3 cameras, All over the empty Axis dictionary returns true.
                    if (PossibleHighSpeedCapturers.Count + PossibleOptiC3_2DHighSpeed.Count == Parent.Cameras.Count)
                        return PossibleHighSpeedCapturers.All(kvp => kvp.Value);

                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// True, wenn alle Kameras Axis-Kameras sind und alle in der Professional-Lizenzdatei eingetragen sind.
        /// </summary>
        private bool AllCamerasHaveProfessionalLicense
        {
            get
            {
                // There must be at least one Axis camera, and Axis cameras must make up all the
                // configured cameras, so any OptiC3 camera makes this false. For example, 2 Axis
                // cameras that are both listed in ProfessionalLicenses.xml give true.
                if (CamerasDongleChecked.Count > 0)
                {
                    if (CamerasDongleChecked.Count == Parent.Cameras.Count)
                        return CamerasDongleChecked.All(kvp => kvp.Value);
                }

                return false;
            }
        }

        private void Camera_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // In Professional_Dongle no serial numbers are looked up, because the mode does not
            // depend on them.
            if (ApplicationMode == ApplicationVersions.Professional_Dongle)
                return;

            if (e.ConnectionState == ConnectionStateChangedEventArgs.ConnectionStates.Connected)
            {
                AxisMjpegCameraCapture camera = sender as AxisMjpegCameraCapture;
                // A new connection marks the camera as being queried and starts a network-wide
                // device search; results come back through ProcessDiscoveredDevice.
                QuerySerialNumbers(camera);
            }
        }

        /// <summary>
        /// Startet die Suche nach Axis-Kameras, um deren Seriennummern zu ermitteln.
        /// </summary>
        public void QuerySerialNumbers(AxisMjpegCameraCapture camera = null)
        {
            if (camera != null)
            {
                // With a camera given, its state is set to StartedQuery before the search; without
                // one, only the search is started, as UpdateLicenses does.
                camera.SerialNumberState = AxisMjpegCameraCapture.SerialNumberStates.StartedQuery;
                camera.OnSerialNumberQueried();
            }

            AxisDeviceManager_Instance.BeginSearch();
        }

        private void Camera_SerialNumberQueried(object sender, EventArgs e)
        {
            // In Professional_Dongle the licence flags are not updated, so they keep their last
            // values.
            if (ApplicationMode == ApplicationVersions.Professional_Dongle)
                return;

            AxisMjpegCameraCapture camera = sender as AxisMjpegCameraCapture;
            // The dictionary indexer also adds a camera that has no entry yet; the flags say
            // whether the serial number appears in IDCamLic.xml and in ProfessionalLicenses.xml
            // respectively.
            PossibleHighSpeedCapturers[camera] = LicenseOption.Contains(camera.SerialNumber, SerialCandidatesKameras);
            CamerasDongleChecked[camera] = LicenseOption.Contains(camera.SerialNumber, SerialCandidatesKamerasHighSpeed);
            ProbeCountableFunctions();
        }

        private void DemoShutdownTimer_Tick(object sender, EventArgs e)
        {
            // The mode is checked again on each tick, so a tick that falls after the mode left
            // Demo does nothing.
            if (ApplicationMode == ApplicationVersions.Demo)
            {
                // BeginInvoke queues the shutdown and does not wait, so the tick handler returns
                // first.
                Application.Current.Dispatcher.BeginInvoke(new Action(ShutdownApplication));
            }
        }

        /// <summary>
        /// Ob alle Zeitmessgeräte DALDEMEX-Geräte sind.
        /// </summary>
        private bool AllArePelraVikDevices
        {
            // Read only as the last condition for Daldemex_Camera; false there means Demo.
            get => Parent.Timing.TimingPort.AllArePelraVikDevice;
        }

        /// <summary>
        /// Bestimmt den Programmmodus neu und erzeugt den Infotext dazu.
        /// </summary>
        public void ProbeCountableFunctions()
        {
            // The old mode is kept so that the change events fire only when this check gives a
            // different result.
            ApplicationVersions previousMode = ApplicationMode;
            List<string> info = new List<string>();

            // The info lines are built in the same order as the checks and become
            // ApplicationVersionInfo, which InvalidReason and ToCombinedString expose.
            info.Add(LanguageManager.GetText("License_CameraCount", new object[] { Parent.Cameras.Count.ToString() }));

            List<AxisMjpegCameraCapture> axisCameras = Parent.Cameras.Where(camera => camera is AxisMjpegCameraCapture).Cast<AxisMjpegCameraCapture>().ToList();
            if (axisCameras.Any())
            {
                info.Add(LanguageManager.GetText("License_AxisCameraCount", new object[] { axisCameras.Count().ToString() }));

                if (axisCameras.Any(camera => StringExtensions.IsNullOrEmpty(camera.SerialNumber)))
                {
                    info.Add("--------------------");
                    info.Add(LanguageManager.GetText("License_SerialNumberMissing", new object[0]));
                    info.Add("--------------------");
                }
            }

            List<DaldemexOptiC3Camera> optiCameras = Parent.Cameras.Where(camera => camera is DaldemexOptiC3Camera).Cast<DaldemexOptiC3Camera>().ToList();
            if (optiCameras.Any())
            {
                info.Add(LanguageManager.GetText("License_OptiC3CameraCount", new object[] { optiCameras.Count.ToString() }));
            }

            info.Add("");

            // Set only when a 2D high-speed OptiC3 camera lacks the HighSpeedVideo licence; it
            // forces Demo and skips every other rule below.
            bool erfolgreich = false;

            if (OptiDongleManager != null)
            {
                // If any attached USB dongle carries HighSpeedVideo, the OptiC3 cameras get no
                // per-camera licences in this pass, and the mode is decided by the rules below.
                if ((OptiDongleManager.GetAllLicensesForAttachedUsbDongles() & OptiKeys.HighSpeedVideo) == OptiKeys.HighSpeedVideo)
                {
                    info.Add("HighSpeed-Dongle gefunden.");
                }
                else
                {
                    foreach (DaldemexOptiC3Camera PossibleOptiC3Camera in optiCameras)
                    {
                        // The camera is matched to a discovery packet by its configured host;
                        // until such a packet arrives, possmac is null and the camera is skipped
                        // without any effect on the mode.
                        string possmac = DiscoveredCameras.FirstOrDefault(item => item.Address == PossibleOptiC3Camera.Settings.Settings.Host)?.MacAddress;

                        if (possmac != null)
                        {
                            // The licence flags for this MAC are cast to CameraFeatures and handed
                            // to the camera, so the camera's own licences follow OptiKeys.xml on
                            // every check.
                            OptiKeys uusb = OptiDongleManager.GetLicensesForCamera(possmac);
                            CameraLicense abc = new CameraLicense()
                            {
                                LicensedFeatures = (CameraFeatures)uusb,
                                CameraMacAddress = possmac
                            };

                            PossibleOptiC3Camera.opti.SetCameraLicenses(abc);

                            // The test requires the HighSpeedVideo flag to be set in full; other
                            // flags in uusb do not matter.
                            bool highSpeedLicensed = (uusb & OptiKeys.HighSpeedVideo) == OptiKeys.HighSpeedVideo;
                            info.Add(PossibleOptiC3Camera.Settings.Settings.Host + ", MacAdresse= " + possmac + ", Final= " + (highSpeedLicensed ? "Dongle gefunden." : "kein Dongle gefunden."));

                            // Only a camera marked IsHighSpeed2D forces Demo; one without the flag
                            // is only reported. For example, a 2D high-speed camera whose MAC has
                            // no HighSpeedVideo licence gives Demo even when a USB dongle is
                            // attached.
                            if (!highSpeedLicensed && PossibleOptiC3Camera.Settings.Settings.IsHighSpeed2D)
                            {
                                info.Add("2D-HighSpeed-Cam MacAddresse nicht valide, Anwendung = Demomodus.");
                                ApplicationMode = ApplicationVersions.Demo;
                                erfolgreich = true;
                            }
                        }
                    }
                }
            }

            if (!erfolgreich)
            {
                // From here on the first rule that holds decides, in this order: attached USB
                // dongle, all cameras in ProfessionalLicenses.xml, all Axis cameras in
                // IDCamLic.xml together with only PelraVik timing devices, and otherwise
                // Evaluation or Demo.
                if (UsbDongleAttached)
                {
                    info.Add(LanguageManager.GetText("License_DongleAttached", new object[0]));
                    ApplicationMode = ApplicationVersions.Professional_Dongle;
                }
                else
                {
                    info.Add(LanguageManager.GetText("License_NoDongle", new object[0]));

                    // A listed professional licence for every camera gives the same mode as a
                    // dongle, Professional_Dongle.
                    if (AllCamerasHaveProfessionalLicense)
                    {
                        info.Add(LanguageManager.GetText("License_ProfessionalCameras", new object[0]));
                        ApplicationMode = ApplicationVersions.Professional_Dongle;
                    }
                    else
                    {
                        info.Add(LanguageManager.GetText("License_NoProfessionalCameras", new object[0]));

                        if (AllCamerasHaveDaldemexLicense)
                        {
                            info.Add(LanguageManager.GetText("License_DaldemexCameras", new object[0]));

                            if (AllArePelraVikDevices)
                            {
                                info.Add(LanguageManager.GetText("License_PelraVikDevices", new object[0]));
                                ApplicationMode = ApplicationVersions.Daldemex_Camera;
                            }
                            else
                            {
                                info.Add(LanguageManager.GetText("License_NoPelraVikDevices", new object[0]));
                                ApplicationMode = ApplicationVersions.Demo;
                            }
                        }
                        else
                        {
                            info.Add(LanguageManager.GetText("License_NoDaldemexCameras", new object[0]));

                            // Evaluation is offered only until the record state first changes;
                            // after that, unlicensed cameras mean Demo.
                            if (RecordStateHasChanged)
                            {
                                ApplicationMode = ApplicationVersions.Demo;
                            }
                            else
                            {
                                ApplicationMode = ApplicationVersions.Evaluation;
                            }
                        }
                    }
                }
            }

            // The text is rebuilt on every call, even when the mode stays the same.
            ApplicationVersionInfo = string.Join(System.Environment.NewLine, info);

            if (previousMode != ApplicationMode)
            {
                // Only a real change reaches the timer and the listeners; a check that keeps the
                // mode stays silent.
                OnApplicationVersionChanged();
            }
        }

        /// <summary>
        /// Startet bzw. stoppt den Demo-Timer und meldet den neuen Programmmodus.
        /// </summary>
        private void OnApplicationVersionChanged()
        {
            // The timer runs exactly while the mode is Demo and is stopped on any change to
            // another mode.
            if (ApplicationMode == ApplicationVersions.Demo)
            {
                DemoShutdownTimer.Start();
            }
            else
            {
                DemoShutdownTimer.Stop();
            }

            // ApplicationVersionChanged is raised first, then PropertyChanged for
            // CurrentApplicationVersion.
            Events.OnEvent(ApplicationVersionChanged, this, new ApplicationVersionChangedEventArgs() { ApplicationVersion = ApplicationMode });
            OnPropertyChanged(nameof(CurrentApplicationVersion));
        }

        /// <summary>
        /// Infotext, wie der aktuelle Programmmodus zustande kam.
        /// </summary>
        public string ApplicationVersionInfo
        {
            get;
            // Set only by ProbeCountableFunctions; before the first check it is null.
            private set;
        }

        public event EventHandler<ApplicationVersionChangedEventArgs> ApplicationVersionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Nur im Modus Professional_Dongle möglich.
        /// </summary>
        public bool BanquetModeActivationPossible
        {
            // The same condition as IsMain: only Professional_Dongle allows the banquet mode.
            get => ApplicationMode == ApplicationVersions.Professional_Dongle;
        }

        /// <summary>
        /// Nur im Modus Professional_Dongle möglich.
        /// </summary>
        public bool EventSavingActivationPossible
        {
            // The same condition as IsMain: only Professional_Dongle allows event saving.
            get => ApplicationMode == ApplicationVersions.Professional_Dongle;
        }

        /// <summary>
        /// Maximale Anzahl der Zeitmessgeräte, nicht eingeschränkt.
        /// </summary>
        public int MaxTimingDevices
        {
            // Does not depend on the mode; every mode gets the same value.
            get => int.MaxValue;
        }

        /// <summary>
        /// Merkt sich, dass sich der Aufnahmezustand geändert hat, und bestimmt den Programmmodus neu.
        /// </summary>
        internal void RecordingStarted()
        {
            // The flag is set before the check, so the check can no longer choose Evaluation and
            // falls back to Demo for unlicensed cameras.
            RecordStateHasChanged = true;
            ProbeCountableFunctions();
        }

        /// <summary>
        /// Erzeugt einen Text mit allen eingetragenen Lizenzen.
        /// </summary>
        public string ReadoutVersion()
        {
            // The IDCamLic.xml entries come first, then two blank lines, then the
            // ProfessionalLicenses.xml entries, which have no heading of their own; each entry is
            // "Name: Description" on its own line.
            string LicencesLinksString = "";
            LicencesLinksString += "DALDEMEX:\n";
            foreach (var item in SerialCandidatesKameras)
            {
                LicencesLinksString += item.Name + ": " + item.Description + " \n";
            }
            LicencesLinksString += "\n\n";

            foreach (var item in SerialCandidatesKamerasHighSpeed)
            {
                LicencesLinksString += item.Name + ": " + item.Description + " \n";
            }
            return LicencesLinksString;
        }

        private void RefreshApplicationVersion()
        {
            // Exists so that the background thread can pass a parameterless Action to
            // Dispatcher.Invoke.
            ProbeCountableFunctions();
        }

        /// <summary>
        /// Beendet das Programm (Demo-Modus).
        /// </summary>
        private void ShutdownApplication()
        {
            DemoShutdownTimer.Stop();
            // Processing is set before Shutdown so that code reacting to the shutdown can see it.
            Processing = true;
            Application.Current.Shutdown();
        }


        /// <summary>
        /// Written once by StartSerialNumberQueryThread; StopVersionDetection aborts the thread
        /// through this field.
        /// </summary>
        private Thread serialNumberQueryThread;

        public bool IsDemo => ApplicationMode == ApplicationVersions.Demo;

        /// <summary>
        /// Only the dongle version is the full one; the others may use at most two cameras and only Daldemex timing devices.
        /// </summary>
        public bool IsMain => ApplicationMode == ApplicationVersions.Professional_Dongle;

        /// <summary>
        /// For example, Evaluation, Demo and Daldemex_Camera all give 2; Professional_Dongle gives
        /// int.MaxValue.
        /// </summary>
        public int MaxCameras => IsMain ? int.MaxValue : 2;

        public bool FreekeyActivated => IsMain;

        /// <summary>
        /// Why the program runs in its current mode: the lines of the last licence check.
        /// </summary>
        public string InvalidReason => ApplicationVersionInfo;

        /// <summary>
        /// The same list instance that ProcessDiscoveredDevice fills, so callers see later
        /// additions.
        /// </summary>
        public List<string> IpPrestsAxisCamera => SerialCandidatesKameraBezüge;

        /// <summary>
        /// The same list instance that discovery fills and that LogoutAllDevices clears.
        /// </summary>
        public List<PelraVik.OptiC3.CameraDiscoveredEventArgs> IpPresetsDaldemexOptiC3 => DiscoveredCameras;

        /// <summary>
        /// The mode and the lines of the last licence check.
        /// </summary>
        public string ToCombinedString()
        {
            // The mode is written by its enum name, for example "Evaluation", followed by the info
            // lines.
            return ApplicationMode + System.Environment.NewLine + ApplicationVersionInfo;
        }

        /// <summary>
        /// ToCombinedString with the licensed cameras of the licence files, for support.
        /// </summary>
        public string ToSupportString()
        {
            return ToCombinedString() + System.Environment.NewLine + System.Environment.NewLine + ReadoutVersion();
        }

        /// <summary>
        /// Camera settings changed: the licence check runs again.
        /// </summary>
        public void bdf()
        {
            ProbeCountableFunctions();
        }

        /// <summary>
        /// Stops the background query of the Axis serial numbers.
        /// </summary>
        public void StopVersionDetection()
        {
            // Thread.Abort raises ThreadAbortException in the loop, which ends it through one of
            // its two catch blocks; the null check covers a thread that was never started.
            serialNumberQueryThread?.Abort();
        }

        /// <summary>
        /// Deletes the licence files downloaded by UpdateLicenses.
        /// </summary>
        public void DeleteUpdatedFile()
        {
            // The in-memory lists and the dongle manager keep their contents; only the files are
            // removed, so a later UpdateLicenses or restart reads whatever is there by then.
            foreach (var file in new[] { OptiDongleManagerPath, LizenzenXML_File, ProfessionalLizenzenXML_File })
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// Forgets the discovered cameras and the licences found for them, so the next check finds them anew.
        /// </summary>
        public void LogoutAllDevices()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DiscoveredCameras.Clear();
                // Both dictionaries share their keys, so one key list resets both. The serial
                // numbers stay set, and the mode is not rechecked until the next
                // ProbeCountableFunctions call.
                foreach (var camera in PossibleHighSpeedCapturers.Keys.ToList())
                {
                    PossibleHighSpeedCapturers[camera] = false;
                    CamerasDongleChecked[camera] = false;
                }
            }));
        }

        /// <summary>
        /// Downloads the licence files, reads them and checks the licences again.
        /// </summary>
        public void UpdateLicenses()
        {
            // The downloads run on the calling thread one after the other; an exception from any
            // of them stops the method before the reload on the dispatcher.
            DownloadDongleFile();
            DownloadNewFileDaldemexCamsBackend();
            DownloadProfessionalLicenseFile();
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Reloading in the dispatcher action keeps list changes on the UI thread, where
                // the licence checks read them.
                SerialCandidatesKameras.Clear();
                SerialCandidatesKameras.AddRange(LicenseOption.LoadFromFile(LizenzenXML_File));
                SerialCandidatesKamerasHighSpeed.Clear();
                SerialCandidatesKamerasHighSpeed.AddRange(LicenseOption.LoadFromFile(ProfessionalLizenzenXML_File));
                // Must come after the download, because the manager reads OptiKeys.xml when it is
                // created, and it keeps the dongles added at runtime.
                CreateDongleManager();
                // Cameras whose serial number is known are checked against the new files at once.
                foreach (var camera in PossibleHighSpeedCapturers.Keys.Where(c => !StringExtensions.IsNullOrEmpty(c.SerialNumber)).ToList())
                    Camera_SerialNumberQueried(camera, EventArgs.Empty);
                // One final check after all the flags are updated, so at most one mode change
                // comes from the reload itself.
                ProbeCountableFunctions();
            }));
            // A new discovery and a device search without a camera refresh the OptiC3 MAC
            // addresses and the Axis serial numbers; their results trigger more checks later.
            DiscoverCameras();
            QuerySerialNumbers();
        }

        #endregion

        /// <summary>
        /// The numeric values are fixed explicitly; the field initialiser starts every instance in
        /// Demo, not in the 0 value Evaluation.
        /// </summary>
        public enum ApplicationVersions
        {
            Evaluation = 0,
            Demo = 1,
            Daldemex_Camera = 2,
            Professional_Dongle = 3,
        }
    }
}
