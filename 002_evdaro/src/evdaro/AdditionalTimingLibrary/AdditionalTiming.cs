#region Namespace evdaro.AdditionalTimingLibrary

namespace evdaro.AdditionalTimingLibrary
{
    #region Using statements

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using evdaro.Assorted;
    using evdaro.AdditionalTimingLibrary.DUSB;
    using evdaro.AdditionalTimingLibrary.OptiExchange;
    using evdaro.Communication;
    using evdaro.Communication.Timing;
    using evdaro.Communication.Timing.RaceResult;
    using evdaro.Communication.Timing.Usb;
    using evdaro.Communication.Timing.Windspeed;
    using evdaro.Communication.Wpf;
    using evdaro.Competition;
    using Microsoft.Win32;
    using Newtonsoft.Json.Linq;
    #endregion

    /// <summary>
    ///     Provides connectivity and events for Daldemex-timers TimyOne or SpeedOne.
    /// </summary>
    public partial class AdditionalTiming
    {
        /// <summary>
        ///     Stores the instance configuration.
        /// </summary>
        #region Fields

        private AdditionalTimingSettings _settings;

        /// <summary>
        ///     Provides an interface to the iDCam event subsystem.
        /// </summary>
        private OptiExchange.OptiExchange _optiExchange;

        /// <summary>
        /// Holds, per bib, the clock time of the last impulse seen for it. Entries are never
        /// removed, so it grows by one entry per distinct bib for the lifetime of the instance.
        /// </summary>
        private readonly Dictionary<string, Time> _bibToTotzeitTimers = new Dictionary<string, Time>();

        /// <summary>
        ///     Stores the synchronization object used to raise events.
        /// </summary>
        private ISynchronizeInvoke _synchronizeInvoke;

        /// <summary>
        ///     Stores the path of the dongle data file.
        /// </summary>
        private string _optiCInstallationDir = "";

        internal Timing Timing;

        internal DaldemexTimy TimyUsb;

        internal evdaro.Communication.Communication IdCamPort;

        internal TimyWindspeed timyWindspeed;

        internal TimetronicWindspeed timetronicWindspeed;

        internal MyLapsX2 MyLapsModule;

        #endregion

        /// <summary>
        ///     Provides access to the settings.
        /// </summary>
        #region Properties

        /// <summary>
        ///     Provides public access to the instance configuration.
        /// </summary>
        public AdditionalTimingSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        /// <summary>
        ///     Provides public access to the interface to the iDCam OptiICE event subsystem.
        /// </summary>
        public OptiExchange.OptiExchange OptiExchange
        {
            get { return _optiExchange; }
            set { _optiExchange = value; }
        }

        internal OptiExchangeConnection OptiExchangeConnection { get; set; }

        public DongleManager Dongle { get; set; }

        public OptiCVersions OptiVersion { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The type-resolve hook is registered once per AppDomain in the static constructor. The
        /// assembly-resolve hook, by contrast, is added by every instance constructor.
        /// </summary>
        static AdditionalTiming()
        {
            AppDomain.CurrentDomain.TypeResolve += OnAssemblyError;
        }

        /// <summary>
        ///     Initilizes a new instance.
        /// </summary>
        public AdditionalTiming(ISynchronizeInvoke synchronizeInvoke, AdditionalTimingSettings settings, OptiCVersions optiCVersion)
        {
            // Each new instance adds another handler that is never removed. Creating N instances
            // leaves N resolve handlers attached.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

            _synchronizeInvoke = synchronizeInvoke;
            Settings = settings;
            OptiVersion = optiCVersion;

            // Create the Timing communication instance
            Timing = new Timing(synchronizeInvoke, settings.Timing);
            // Handlers are attached before any Connect call, so the first connection-state and
            // data events are not missed.
            Timing.PortConnectionStateChanged += OnTimingPortConnectionStateChanged;
            Timing.TimingEvents.Channel += OnChannel;
            Timing.TimingEvents.Passing += TimingEvents_Passing;

            // Create the TimyUsb communication instance
            TimyUsb = new DaldemexTimy(synchronizeInvoke, settings.TimyUsb, true);
            TimyUsb.DeviceConnectionStateChanged += OnTimyUsbConnectionStateChanged;
            TimyUsb.TimingEvents.Channel += OnChannel;

            // Create windspeed communication instance
            timyWindspeed = new TimyWindspeed(synchronizeInvoke, settings.Windspeed);
            timyWindspeed.Port.PortConnectionStateChanged += OnWindspeedConnectionStateChanged;
            timyWindspeed.TimyUsb.DeviceConnectionStateChanged += OnWindspeedUsbConnectionStateChanged;
            timyWindspeed.WindReceived += OnTimyWindspeedWindReceived;
            timyWindspeed.ResponseReceived += OnTimyWindspeedTimyWindspeedDataReceived;

            timetronicWindspeed = new TimetronicWindspeed(synchronizeInvoke, settings.TimetronicWindspeed);
            timetronicWindspeed.Port.PortConnectionStateChanged += OnWindspeedConnectionStateChanged;
            timetronicWindspeed.WindReceived += OnTimyWindspeedWindReceived;

            // Create the IdCam communication instance; the packets cross as whole objects, as at IDCam's end.
            if (settings.IDCamPort.SerializationMode == StreamSerializationModes.None)
                settings.IDCamPort.SerializationMode = StreamSerializationModes.Binary;
            IdCamPort = new evdaro.Communication.Communication(synchronizeInvoke, settings.IDCamPort);
            IdCamPort.PortConnectionStateChanged += OnIdCamPortConnectionStateChanged;
            IdCamPort.ObjectReceived += OnIdCamObjectReceived;
            OptiExchangeConnection = new OptiExchangeConnection(this);

            // OptiExchange must exist before InitOptiCVariable or any connect. The passing and
            // channel handlers log through it, and would throw if an event arrived while it was
            // null.
            this.OptiExchange = new OptiExchange.OptiExchange(this);

            // Throws when the registry has no install directory. In that case the constructor
            // fails and no instance is returned.
            InitOptiCVariable();

            MyLapsModule = new MyLapsX2(this);

            // Restores the Timing connection if it was open last time.
            // OnTimingPortConnectionStateChanged keeps LastTimingPortConnectionState up to date.
            if (Settings.LastTimingPortConnectionState == ConnectionStates.Open)
            {
                Timing.Connect();
            }
        }

        #endregion

        /// <summary>
        /// Shows the unresolved type name to the user and returns null, so type resolution still
        /// fails afterwards.
        /// </summary>
        private static System.Reflection.Assembly OnAssemblyError(object sender, ResolveEventArgs args)
        {
            System.Windows.Forms.MessageBox.Show(args.Name);
            return null;
        }

        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            return Assorted.Environment.AssemblyResolveForObfuscation(sender, args);
        }

        /// <summary>
        /// Resolves the dongle data file from the registry and rebuilds the DongleManager. It is
        /// also called again after a download. The AdditionalDongles list from the previous
        /// manager is carried over, so a rebuild does not lose cameras already reported. Any value
        /// other than OptiC2 or OptiC3 throws NotSupportedException.
        /// </summary>
        internal void InitOptiCVariable() {
            string registryRoot = "";
            string dataKeyName;
            switch (OptiVersion)
            {
                case OptiCVersions.OptiC2:
                    registryRoot = @"SOFTWARE\Wow6432Node\DALDEMEX\idCam";
                    dataKeyName = "ExchOptiC.data";
                    break;
                case OptiCVersions.OptiC3:
                    registryRoot = @"SOFTWARE\Wow6432Node\DALDEMEX\idCam3";
                    dataKeyName = "Exch3OptiC.data";
                    break;
                default:
                    throw new NotSupportedException();
            }
            // Reads from HKEY_LOCAL_MACHINE under the Wow6432Node path. A missing key or value
            // gives null, and that is turned into the exception below.
            var installationDir = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + registryRoot, "InstallDir", null) as string;
            if (installationDir == null)
            {
                throw new Exception("Please start the application ONCE from ATL as an administrator (even if the win function is disabled) to install the iDDongle Software");
            }
            // The result is a file path inside the install directory, not a directory, despite the
            // field name. It is the target that DownloadDongle overwrites.
            _optiCInstallationDir = Path.Combine(installationDir, "DONGLE_DATA_FILE");

            List<UsbDongleOrCameraMac> connectedOptiC3Cameras = null;
            if (Dongle != null)
            {
                connectedOptiC3Cameras = Dongle.AdditionalDongles;
            }
            Dongle = new DongleManager(_optiCInstallationDir, dataKeyName);
            if (connectedOptiC3Cameras != null)
            {
                Dongle.AdditionalDongles = connectedOptiC3Cameras;
            }

        }

        /// <summary>
        /// Replaces the whole list with a single camera rather than adding to the existing list.
        /// </summary>
        public void OnOptiC3CameraConnectionStateChanged(UsbDongleOrCameraMac connectedOptiC3Camera)
        {
            Dongle.AdditionalDongles = new List<UsbDongleOrCameraMac> { connectedOptiC3Camera };
        }
        public void OnOptiC3CameraConnectionStateChanged(List<UsbDongleOrCameraMac> connectedOptiC3Cameras)
        {
            Dongle.AdditionalDongles = connectedOptiC3Cameras;
        }


        #region Properties

        /// <summary>
        ///     Provides access to the version string.
        /// </summary>
        /// <remarks>
        ///     The version string contains an summary of the used PelraVik library and all dependendants.
        /// </remarks>
        public string VersionString
        {
            // Lists only assemblies that are both loaded in this AppDomain and either this
            // assembly or one it references directly. Their company attribute must contain
            // "evdaro" or "pelravik", compared case-insensitively. The .NET runtime version
            // is always appended last.
            get
            {
                var result = new List<string>();

                var executingAssembly = typeof(AdditionalTiming).Assembly;

                List<AssemblyName> knownAssemblyNames = new List<AssemblyName>();
                knownAssemblyNames.Add(executingAssembly.GetName());
                knownAssemblyNames.AddRange(executingAssembly.GetReferencedAssemblies());

                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    try
                    {
                        // For an assembly without the attribute, this yields null. The Company
                        // access then throws and is swallowed by the catch, so such assemblies are
                        // skipped.
                        var attributes = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute), false);
                        if (!string.IsNullOrEmpty(attributes.Company))
                        {
                            if (attributes.Company.ToLower().Contains("evdaro") || attributes.Company.ToLower().Contains("pelravik"))
                            {
                                // Matches on the full name, including version and public key
                                // token. A loaded assembly whose version differs from the
                                // referenced one is therefore not listed.
                                var matchingAssembly = knownAssemblyNames.FirstOrDefault(a => a.FullName == assembly.FullName);
                                if (matchingAssembly != null)
                                {
                                    result.Add(matchingAssembly.Name + " version " + matchingAssembly.Version.GetCompilationDate().ToLongDateString() + " (" + matchingAssembly.Version.GetFormattedVersionString() + ")");
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                result.Add(".NET version " + System.Environment.Version.ToString());

                return string.Join(System.Environment.NewLine, result);
            }
        }

        #endregion

        public event EventHandler<WindReceivedEventArgs> WindReceived;

        /// <summary>
        /// This public raiser and the private handler below both raise WindReceived. Either way,
        /// subscribers see this instance as the sender.
        /// </summary>
        public void OnWindReceived(WindReceivedEventArgs e)
        {
            WindReceived?.Invoke(this, e);
        }

        private void OnTimyWindspeedWindReceived(object sender, WindReceivedEventArgs e)
        {
            WindReceived?.Invoke(this, e);
        }

        /// <summary>
        ///     Occures when the Windspeed has received an requested answer.
        /// </summary>

        public event EventHandler<ResponseReceivedEventArgs> WindResponseReceived;
        private void OnTimyWindspeedTimyWindspeedDataReceived(object sender, ResponseReceivedEventArgs e)
        {
            WindResponseReceived?.Invoke(this, e);
        }

        /// <summary>
        ///     Occures when the TimyUsb device has changed its connection state.
        /// </summary>
        public event EventHandler<UsbConnectionStateChangedEventArgs> WindspeedUsbConnectionStateChanged;

        /// <summary>
        /// The raised args always carry the current device count from timyWindspeed. The incoming
        /// DeviceChangedEventArgs is not passed on.
        /// </summary>
        private void OnWindspeedUsbConnectionStateChanged(object sender, DeviceChangedEventArgs e)
        {
            UsbConnectionStateChangedEventArgs conargs = new UsbConnectionStateChangedEventArgs();
            {
                conargs.ConnectedDevices = timyWindspeed.TimyUsb.CountConnectedDevices;
            }
            WindspeedUsbConnectionStateChanged?.Invoke(this, conargs);
        }

        /// <summary>
        ///     Occures when the communciation port's connection state has changed.
        /// </summary>
        public event EventHandler<PortConnectionStateChangedEventArgs> WindspeedConnectionStateChanged;

        internal void OnWindspeedConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            WindspeedConnectionStateChanged?.Invoke(this, e);
        }

        /// <summary>
        ///     Occures when the TimyUsb device has changed its connection state.
        /// </summary>
        public event EventHandler<DeviceChangedEventArgs> TimyUsbConnectionStateChanged;

        private void OnTimyUsbConnectionStateChanged(object sender, DeviceChangedEventArgs e)
        {
            TimyUsbConnectionStateChanged?.Invoke(this, e);
        }

        private void OnTimyWindspeedDeviceConnectionStateChanged(object sender, int e)
        {
        }

        /// <summary>
        ///     Sends an object to the connected iDCam.
        /// </summary>
        /// <param name="packet">The object to send.</param>
        public void SendToIdCam(object packet)
        {
            IdCamPort.Send(packet);
        }

        /// <summary>
        /// Handles a block "/COMMAND|{json}" from the exchange: each list in the data is logged
        /// with its command and entry count.
        /// </summary>
        internal void OptiExchange_BlockReceived(object sender, string block)
        {
            var parts = block.Split(new[] { '|' }, 2);
            var data = parts.Length > 1 ? JObject.Parse(parts[1]) : new JObject();
            foreach (var list in data.Properties())
            {
                OptiExchange.RaiseLogEvent(LogLevels.Information, $"{parts[0]} {list.Name}: {(list.Value as JArray)?.Count ?? 1}", null);
            }
        }

        #region Events

        /// <summary>
        ///     Occures when the communication port's connection state has changed.
        /// </summary>
        public event EventHandler<PortConnectionStateChangedEventArgs> IdCamConnectionStateChanged;

        internal void OnIdCamPortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            IdCamConnectionStateChanged?.Invoke(this, e);
        }

        /// <summary>
        ///     Occures when data has been received from the iDCam.
        /// </summary>
        public event EventHandler<IdCamEventArgs> IdCamObjectReceived;

        internal void OnIdCamObjectReceived(object sender, object e)
        {
            IdCamObjectReceived?.Invoke(this, new IdCamEventArgs { Object = e });
        }

        /// <summary>
        ///     Connects to the communication ports.
        /// </summary>
        public void Connect()
        {
            // Connect opens the Timing port even when the constructor already reconnected it.
            Timing.Connect();
            IdCamPort.Connect();
            timyWindspeed.Connect();
            timetronicWindspeed.Connect();
        }

        /// <summary>
        ///     Disconnects from the communication ports.
        /// </summary>
        public void Disconnect()
        {
            // The disconnect order differs from the connect order. Each port is closed
            // independently, so no step depends on another.
            timetronicWindspeed.Disconnect();
            Timing.Disconnect();
            IdCamPort.Disconnect();
            timyWindspeed.Disconnect();
        }

        #endregion
    }
}

#endregion
