/*
 * Connects to USB timing devices through the external TimyUsb library and turns their traffic into
 * application events and timing data. ResolveAssembly loads the 32- or 64-bit TimyUsb.dll on
 * demand. DaldemexTimy holds one static TimyUsb connection, subscribes to its events, and keeps a
 * list wrapping each reported device. Library events are re-raised with Events.OnEvent together
 * with SynchronizationObject. Each received line is also passed to a parser chosen by
 * Settings.Program, which feeds TimingEvents. The settings class, event-argument classes and a
 * small status form support this.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using evdaro.Logging;
using Daldemex;

using System.Reflection;
using System.Linq;
using System.Windows.Forms;

using evdaro.Assorted;

namespace evdaro.Communication.Timing.Usb
{
    public class DaldemexTimy
    {
        #region Static attributes

        /// <summary>
        /// Runs on assembly resolution requests and handles only names containing "TimyUsb". It
        /// returns null for every other name, and also when the file is missing or fails to load.
        /// In the failure cases it logs the error and shows a warning box first.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            // Load 64bit or 32bit?
            if (args.Name.Contains("TimyUsb"))
            {
                // The subfolder depends on Assorted.Environment.IsX64. The path is relative and
                // leads one level up from the application base, for example
                // <base>\..\x64\TimyUsb.dll.
                string fileName = $@"..\{(Assorted.Environment.IsX64 ? "x64" : "x86")}\TimyUsb.dll";
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                fileName = Path.Combine(AppContext.BaseDirectory, fileName);

                if (File.Exists(fileName))
                {
                    try
                    {
                        return Assembly.LoadFile(fileName);
                    }
                    catch (Exception e)
                    {
                        string s = "Could not load needed library " + Path.GetFileName(fileName) + ".\r\nDetails: " + e.Message;
                        Logging.Logging.DefaultLogging?.Log(s, e, null, true);
                        MessageBox.Show(s, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return null;
                    }
                }
                else
                {
                    // is the required library is not present ?
                    string s = "Could not load needed library " + Path.GetFileName(fileName) + ".\r\nDetails: The required file is not present";
                    Logging.Logging.DefaultLogging?.Log(LogTypes.Error, s, null, true);
                    MessageBox.Show(s, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);


                    return null;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Static, so every DaldemexTimy instance shares one connection: Start on any instance is a
        /// no-op while another has started it, and Stop on any instance tears it down for all.
        /// </summary>
        static TimyUsb _usb = null;
        /// <summary>
        /// Per instance, while the connection is static. Only the instance whose Start created the
        /// connection subscribes its handlers, so only that instance fills this list.
        /// </summary>
        List<DaldemexTimyDevice> Devices = new List<DaldemexTimyDevice>();
        public DaldemexTimyUsbSettings Settings;

        public TimingEvents TimingEvents;

        public ISynchronizeInvoke SynchronizationObject;

        public DaldemexTimy(ISynchronizeInvoke synchronizationObject, DaldemexTimyUsbSettings settings, bool startNow = true) 
        {
            this.Settings = settings;

            SynchronizationObject = synchronizationObject;

            TimingEvents = new TimingEvents(synchronizationObject, this);

            if (startNow)
            {
                Start();
            }
        }
        public override string ToString()
        {
            return string.Format("Daldemex Timy USB {0}", Settings.Program);
        }

        /// <summary>
        /// If Settings.Enabled is false, no connection is created and no handlers are attached.
        /// DeviceConnectionStateChanged is still raised, with default arguments: null Device,
        /// Connected false and a count of 0.
        /// </summary>
        public void Start()
        {
            if (_usb != null)
                return;

            if (Settings.Enabled)
            {
                _usb = new TimyUsb();
            }
            if (_usb != null)
            {
                // Handlers are attached after the library starts. The scan of already-connected
                // devices below covers devices present before that. AddDevice skips duplicates, so
                // a device reported both by the scan and by DeviceConnected is listed once.
                _usb.Start();
                _usb.LineReceived += HandleUsbLineReceived;
                _usb.DeviceConnected += HandleDeviceConnected;
                _usb.DeviceDisconnected += HandleDeviceDisconnected;
                _usb.RawReceived += HandleUsbRawReceived;
                _usb.HeartbeatReceived += HandleHeartbeatReceived;
                _usb.DeviceNeedsToBeDisconnected += _usb_DeviceNeedsToBeDisconnected;

                // check if a timy is already connected
                var devices = _usb.GetConnectedDevices();
                for (int i = 0; i < devices.Count(); i++)
                {
                    var device = devices[i];

                    AddDevice(device);
                }
            }

            Events.OnEvent(DeviceConnectionStateChanged, this, new DeviceChangedEventArgs(), SynchronizationObject);
        }

        /// <summary>
        /// Only shows a localized warning. It neither disconnects anything nor changes the device
        /// list.
        /// </summary>
        private void _usb_DeviceNeedsToBeDisconnected(object sender, DeviceNeedsToBeDisconnectedEventArgs e)
        {
            MessageBox.Show(Localization.Strings.LocalizedStringSeven, Localization.Strings.LocalizedStringNine, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Detaches every handler before stopping and disposing, and clears the device list.
        /// Setting the field to null lets a later Start create a fresh connection. The
        /// state-changed event is raised even when there was no connection.
        /// </summary>
        public void Stop()
        {
            if (_usb != null)
            {
                _usb.LineReceived -= HandleUsbLineReceived;
                _usb.DeviceConnected -= HandleDeviceConnected;
                _usb.DeviceDisconnected -= HandleDeviceDisconnected;
                _usb.RawReceived -= HandleUsbRawReceived;
                _usb.HeartbeatReceived -= HandleHeartbeatReceived;
                _usb.DeviceNeedsToBeDisconnected -= _usb_DeviceNeedsToBeDisconnected;
                Devices.Clear();
                _usb.Stop();
                _usb.Dispose();
                _usb = null;
            }
            Events.OnEvent(DeviceConnectionStateChanged, this, new DeviceChangedEventArgs(), SynchronizationObject);
        }
        /// <summary>
        /// Brings the connection in line with Settings.Enabled. It starts one when enabled and
        /// absent, and stops it when disabled and present. In every other case it does nothing.
        /// </summary>
        public void Restart()
        {
            if (Settings.Enabled)
            {
                if (_usb == null)
                    Start();
            }
            else
            {
                if (_usb != null)
                    Stop();
            }
        }
        void HandleHeartbeatReceived(object sender, global::Daldemex.HeartbeatReceivedEventArgs e)
        {
            // Library devices are matched by reference against the wrapped usbDevice. An unlisted
            // device gives a null Device in the arguments.
            var device = Devices.FirstOrDefault(a => a.usbDevice == e.Device);

            HeartbeatReceivedEventArgs args = new HeartbeatReceivedEventArgs()
            {
                Time = e.Time,
                Device = device,
            };
            Events.OnEvent(HeartbeatReceived, this, args, SynchronizationObject);
        }
        /// <summary>
        /// The event is raised even when the device was never listed, with Device null in that
        /// case. The count comes from the library, not from this list.
        /// </summary>
        void HandleDeviceDisconnected(object sender, global::Daldemex.DeviceChangedEventArgs e)
        {
            var device = Devices.FirstOrDefault(a => a.usbDevice == e.Device);
            if (device != null)
            {
                Devices.Remove(device);
            }

            DeviceChangedEventArgs args = new DeviceChangedEventArgs()
            {
                Device = device,
                Connected = false,
                CountConnectedDevices = CountConnectedDevices
            };
            Events.OnEvent(DeviceConnectionStateChanged, this, args, SynchronizationObject);
        }
        void HandleDeviceConnected(object sender, global::Daldemex.DeviceChangedEventArgs e)
        {
            AddDevice(e.Device);
        }

        /// <summary>
        /// Keeps at most one wrapper per library device reference. Each new entry raises
        /// DeviceConnectionStateChanged with Connected true.
        /// </summary>
        void AddDevice(TimyUsbDevice device)
        {
            DaldemexTimyDevice myDevice = new DaldemexTimyDevice(device);

            var alreadyPresent = Devices.FirstOrDefault(a => a.usbDevice == device);
            if (alreadyPresent != null)
                return;

            Devices.Add(myDevice);

            DeviceChangedEventArgs args = new DeviceChangedEventArgs()
            {
                Device = myDevice,
                Connected = true,
                CountConnectedDevices = CountConnectedDevices
            };
            Events.OnEvent(DeviceConnectionStateChanged, this, args, SynchronizationObject);
        }

        void HandleUsbRawReceived(object sender, global::Daldemex.DataReceivedEventArgs e)
        {
            var device = Devices.FirstOrDefault(a => a.usbDevice == e.Device);

            DataReceivedEventArgs args = new DataReceivedEventArgs()
            {
                Data = e.Data,
                Device = device,
            };
            Events.OnEvent(this.RawReceived, this, args, SynchronizationObject);
        }
        /// <summary>
        /// Unwraps the library event and passes the line and its device to OnLineReceived.
        /// </summary>
        void HandleUsbLineReceived(object sender, global::Daldemex.DataReceivedEventArgs e)
        {
            OnLineReceived(e.Data, e.Device);
        }

        /// <summary>
        /// Public, so a line can also be fed in by hand; device defaults to null. LineReceived is
        /// raised before parsing, so subscribers get the raw line even when parsing fails.
        /// </summary>
        public void OnLineReceived(String line, object device = null)
        {
            var usbDevice = Devices.FirstOrDefault(a => a.usbDevice == device);

            DataReceivedEventArgs args = new DataReceivedEventArgs()
            {
                Data = line,
                Device = usbDevice,
            };
            Events.OnEvent(LineReceived, this, args, SynchronizationObject);

            try
            {
                // Only the parser for the selected program sees the line. Any exception from
                // parsing is caught and ignored, including NotSupportedException for a program not
                // listed here.
                switch (Settings.Program)
                {
                    case TimyDevices.Daldemex_Timy_Backup:
                        evdaro.Communication.Timing.Daldemex.TimyBackup.ParseLine(this.TimingEvents, line);
                        break;
                    case TimyDevices.Daldemex_Timy_PCTimer:
                        evdaro.Communication.Timing.Daldemex.TimyPcTimer.ParseLine(this.TimingEvents, line);
                        break;
                    case TimyDevices.Daldemex_Timy_Stopwatch:
                        evdaro.Communication.Timing.Daldemex.TimyStopwatch.ParseLine(this.TimingEvents, line);
                        break;
                    case TimyDevices.Daldemex_Timy_Speed:
                        evdaro.Communication.Timing.Daldemex.TimySpeed.ParseLine(this.TimingEvents, line);
                        break;
                    case TimyDevices.Daldemex_Timy_TrackTimer:
                        evdaro.Communication.Timing.Daldemex.TimyTrackTimer.ParseLine(this.TimingEvents, line);
                        break;
                    case TimyDevices.Daldemex_Timy_TrainingRef:
                        evdaro.Communication.Timing.Daldemex.TimyTrainingRef.ParseLine(this.TimingEvents, line);
                        break;
                    case TimyDevices.Daldemex_Timy_LapTimer:
                        evdaro.Communication.Timing.Daldemex.TimyLapTimer.ParseLine(this.TimingEvents, line);
                        break;
                    case TimyDevices.Daldemex_Timy_ParallelDiff:
                        evdaro.Communication.Timing.Daldemex.TimyParallelDiff.ParseLine(this.TimingEvents, line);
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Detaches five of the event handlers but leaves the connection open and the device list
        /// intact.
        /// </summary>
        public void Close()
        {
            if (_usb != null)
            {
                _usb.LineReceived -= HandleUsbLineReceived;
                _usb.DeviceConnected -= HandleDeviceConnected;
                _usb.DeviceDisconnected -= HandleDeviceDisconnected;
                _usb.RawReceived -= HandleUsbRawReceived;
                _usb.HeartbeatReceived -= HandleHeartbeatReceived;
            }
        }
        /// <summary>
        /// Reports the library's own count, and 0 when no connection exists.
        /// </summary>
        public int CountConnectedDevices
        {
            get
            {
                if (_usb == null)
                    return 0;

                return _usb.ConnectedDevicesCount;
            }
        }


        /// <summary>
        /// True whenever the shared connection exists, whichever instance started it.
        /// </summary>
        public bool UsbEnabled { get => _usb != null; }

        public event EventHandler<DataReceivedEventArgs> RawReceived;
        public event EventHandler<DataReceivedEventArgs> LineReceived;
        public event EventHandler<DeviceChangedEventArgs> DeviceConnectionStateChanged;
        public event EventHandler<HeartbeatReceivedEventArgs> HeartbeatReceived;
        /// <summary>
        /// Each Request method sends a fixed command string through SendCommand.
        /// </summary>
        public void RequestChannelTimes()
        {
            SendCommand("RSC 0");
        }
        public void RequestClassementTotal()
        {
            SendCommand("RST");
        }
        public void RequestClassementRun()
        {
            SendCommand("RSL");
        }
        public void RequestClassementMemory()
        {
            SendCommand("RSR");
        }
        /// <summary>
        /// Does nothing when there is no connection, with no error and no feedback.
        /// </summary>
        public void SendCommand(string str)
        {
            if (_usb != null)
                _usb.Send(str);
        }
        /// <summary>
        /// Adds the "PRN " prefix before sending, so "Total 12" goes out as "PRN Total 12". Dropped
        /// when there is no connection.
        /// </summary>
        public void PrintLine(string line)
        {
            if (_usb != null)
            {
                line = "PRN " + line;
                _usb.Send(line);
            }
        }

        /// <summary>
        /// Returns member names as strings, not enum values. It reads the Devices enum, not
        /// TimyDevices.
        /// </summary>
        public static string[] GetTimingDevices()
        {
            // Matches enum names containing "daldemex" in any letter case.
            return Enum.GetNames(typeof(Devices)).Where(a => a.ToLower().Contains("daldemex")).ToArray();
        }

        #region Test
        /// <summary>
        /// ShowDialog is modal, so this call blocks until the test window closes.
        /// </summary>
        public void ShowTestWindow()
        {
            TimyUsbTestWindow test = new TimyUsbTestWindow(this);
            test.ShowDialog();
        }
        #endregion
    }
    /// <summary>
    /// Wraps a library device so that event arguments can expose it without exposing the library
    /// type. Equality checks elsewhere compare usbDevice by reference.
    /// </summary>
    public class DaldemexTimyDevice
    {
        internal TimyUsbDevice usbDevice;

        internal DaldemexTimyDevice(TimyUsbDevice device)
        {
            this.usbDevice = device;
        }

        public int Id { get => usbDevice.Id; }
    }
    /// <summary>
    /// ExpandableConverter lets property grids show the settings as an expandable node.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(evdaro.Settings.ExpandableConverter<DaldemexTimyUsbSettings>))]
    public class DaldemexTimyUsbSettings : INotifyPropertyChanged
    {
        #region Notify Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Notify Property Changed

        bool enabled = true;
        /// <summary>
        /// Setting the property raises PropertyChanged every time, even when the value is
        /// unchanged. Program raises no notification.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value;
                OnPropertyChanged(nameof(Enabled));
            }
        }

        public TimyDevices Program { get; set; }

        [Browsable(false)]
        public int ProgramIndex { get => (int)Program; set => Program = (TimyDevices)value; }
        /// <summary>
        /// By default the connection is enabled and the Stopwatch program is selected.
        /// </summary>
        public DaldemexTimyUsbSettings()
        {
            Enabled = true;
            Program = TimyDevices.Daldemex_Timy_Stopwatch;
        }

        public override string ToString()
        {
            // For example a disabled Speed program reads "DISABLED Daldemex_Timy_Speed".
            return (Enabled ? "" : "DISABLED ") + Program.ToString();
        }
    }

    /// <summary>
    /// Carries a device, its new state and the library's device count at the time of the change.
    /// Start and Stop raise it with only default values.
    /// </summary>
    public class DeviceChangedEventArgs : EventArgs
    {
        public DaldemexTimyDevice Device { get => device; set => device = value; }
        DaldemexTimyDevice device;

        public bool Connected { get => connected; set => connected = value; }
        bool connected;

        public int CountConnectedDevices { get => countConnectedDevices; set => countConnectedDevices = value; }
        int countConnectedDevices;

        public DeviceChangedEventArgs() : base()
        {

        }
    }
    /// <summary>
    /// Used for both raw data and complete lines. Device is null when the sending device is not in
    /// the list.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        public string Data { get => data; set => data = value; }
        string data;
        public DaldemexTimyDevice Device { get => device; set => device = value; }
        DaldemexTimyDevice device;
        public DataReceivedEventArgs() : base()
        {

        }
    }
    /// <summary>
    /// Time stays the string the library supplied, without parsing.
    /// </summary>
    public class HeartbeatReceivedEventArgs : EventArgs
    {
        public string Time { get => time; set => time = value; }
        string time;
        public DaldemexTimyDevice Device { get => device; set => device = value; }
        DaldemexTimyDevice device;
        public HeartbeatReceivedEventArgs() : base()
        {

        }
    }

    /// <summary>
    /// Status form that shows the connected-device count and the received lines of one
    /// DaldemexTimy.
    /// </summary>
    public class TestUi : System.Windows.Forms.Form
    {
        DaldemexTimy device;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.ListBox listBox1;

        public TestUi(DaldemexTimy timyUsb)
        {
            this.InitializeComponent();
            device = timyUsb;
        }

        /// <summary>
        /// Attaches handlers on load. Calling HandleDeviceStateChanged with nulls paints the
        /// initial status, which works because that handler reads only the count.
        /// </summary>
        void Usb_Load(object sender, EventArgs e)
        {
            this.pictureBox3.Image = this.imageList1.Images[2];

            this.device.DeviceConnectionStateChanged += HandleDeviceStateChanged;
            this.device.LineReceived += device_LineReceived;
            this.HandleDeviceStateChanged(null, null);
        }

        void Usb_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Detached so the DaldemexTimy no longer holds this form or updates its controls after
            // closing.
            this.device.DeviceConnectionStateChanged -= HandleDeviceStateChanged;
            this.device.LineReceived -= device_LineReceived;
        }


        /// <summary>
        /// Ignores its arguments and reads the device count directly. Image 0 is the green check
        /// and image 2 the error icon, as keyed in InitializeComponent.
        /// </summary>
        void HandleDeviceStateChanged(object sender, DeviceChangedEventArgs e)
        {
            if (device.CountConnectedDevices > 0)
            {
                this.pictureBox2.Image = this.imageList1.Images[0];
                this.labelStatus.Text = device.CountConnectedDevices.ToString() + " devices connected";
            }
            else
            {
                this.pictureBox2.Image = this.imageList1.Images[2];
                this.labelStatus.Text = "No devices connected";
            }
        }

        /// <summary>
        /// Inserts at index 0 so the newest line appears on top. The line indicator starts as the
        /// error icon on load and switches to the green check on the first line.
        /// </summary>
        void device_LineReceived(object sender, DataReceivedEventArgs e)
        {
            this.listBox1.Items.Insert(0, e.Data);
            this.pictureBox3.Image = this.imageList1.Images[0];
        }




        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns imageList1, so disposing components also disposes the image list.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Builds the controls from the form's resources and hooks up Usb_Load and Usb_FormClosing.
        /// Those two handlers are what attach the form to, and detach it from, the DaldemexTimy.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TestUi));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.labelStatus = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Green ok2-48.png");
            this.imageList1.Images.SetKeyName(1, "Red Delete-48.png");
            this.imageList1.Images.SetKeyName(2, "Status-dialog-error-icon-48.png");
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.pictureBox1);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.labelStatus);
            this.groupBox3.Controls.Add(this.pictureBox2);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // labelStatus
            // 
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // pictureBox2
            // 
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // groupBox5
            // 
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Controls.Add(this.pictureBox3);
            this.groupBox5.Controls.Add(this.listBox1);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // pictureBox3
            // 
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.BackColor = System.Drawing.Color.White;
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.TabStop = false;
            // 
            // listBox1
            // 
            resources.ApplyResources(this.listBox1, "listBox1");
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Name = "listBox1";
            // 
            // TestUi
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox1);
            this.MaximizeBox = false;
            this.Name = "TestUi";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Usb_FormClosing);
            this.Load += new System.EventHandler(this.Usb_Load);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.groupBox5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
