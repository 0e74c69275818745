/*
 * Wraps an OptiC3 device as a CameraCapture source and keeps its connection settings. The
 * constructor builds the device client from the settings and subscribes to its frame,
 * timing-channel and sync events, which are passed on through the base class's raise methods.
 * Start pushes the current settings to the client before connecting, and Stop disconnects it. The
 * settings class adds a display name and a browser URL built from the device host.
 */
using System;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows.Media.Imaging;
using System.Net.Sockets;
using System.Net;
using evdaro.Logging;
using evdaro.Competition;
using evdaro.Communication.Timing;
using System.Collections.Concurrent;
using System.ComponentModel;
using evdaro.Communication;

namespace evdaro.CameraCapture
{
    public class DaldemexOptiC3Camera : CameraCapture
    {
        public PelraVik.OptiC3.OptiC3 opti;

        DaldemexOptiC3CameraSettings _Settings;
        public DaldemexOptiC3CameraSettings Settings
        {
            get { return _Settings; }
            set
            {
                _Settings = value;
            }
        }

        DateTime lastImageUpdate = DateTime.MinValue;

        /// <summary>
        /// The event handlers are attached once here, so the same client object is reused by every
        /// Start/Stop cycle.
        /// </summary>
        public DaldemexOptiC3Camera(ISynchronizeInvoke dispatcher, DaldemexOptiC3CameraSettings settings, evdaro.Logging.Logging log) : base(dispatcher, settings)
        {
            this.Settings = settings;
            
            this.opti = new PelraVik.OptiC3.OptiC3(dispatcher, this.Settings.Settings, log, PelraVik.OptiC3.SoftwareTypes.IDCam, null);

            this.opti.ImageAndDataReceived += Opti_ImageAndDataReceived;
            this.opti.Timing.TimingEvents.Channel += TimingEvents_Channel;
            this.opti.Timing.SyncChanged += Timing_SyncChanged;
        }

        private void Timing_SyncChanged(object sender, PelraVik.OptiC3.SyncChangedEventArgs e)
        {
            OnSyncChanged(new CameraSyncChangedEventArgs() { Time = e.Time });
        }

        private void TimingEvents_Channel(object sender, ChannelEventArgs e)
        {
            OnTimeReceived(e.Channel, e.Time, e.Flanke);
        }

        private void Opti_ImageAndDataReceived(object sender, PelraVik.OptiC3.ImageAndDataReceivedEventArgs e)
        {
            try
            {
                var now = DateTime.Now;
                // Decoding is throttled to about ten images per second. At 25 Hz, frames arrive at
                // 0, 40, 80 and 120 ms, so only the 120 ms frame is decoded after one decoded at
                // 0. The timestamp is taken after decoding, so decode time adds to the gap.
                if ((now.Subtract(lastImageUpdate)).TotalSeconds >= 0.1)
                {
                    e.LoadImageFromBytes(false);
                    lastImageUpdate = DateTime.Now;
                }
            }
            catch (Exception)
            { }
            e.LoadDataFromBytes();

            OnFrameCaptured(new FrameCapturedEventArgs()
            {
                BitmapSource = e.Image,
                Bytes = e.Bytes,
                TimeReceived = e.ComputerTimestamp,
                Timestamp = e.Timestamp,
                OptiC3UnixTimestamp = e.UnixTimestamp,
                SequenceNr = e.FrameNumber
            });

            // Runs for every frame, including those whose image was not decoded.
            UpdateFramerate();
        }

        public override string ToString()
        {
            return "DALDEMEX OptiCam: " + Settings.ToString();
        }

        public override void Start()
        {
            // Calling Start on a running camera restarts it, so the new settings take effect.
            if (this.IsRunning) Stop();

            this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });

            // The settings are copied onto the client on each Start, so edits made after
            // construction apply at the next connect.
            this.opti.Settings = Settings.Settings;

            if (this.opti.Settings.IsLinescan)
            {
                //The image that is sent by OptiC3 is actually always rectangular, and near plate cameras are switched to NormalHD frame format.
                //It is still scanned as 8bit linescan with around 12.5Hz.
                this.opti.Settings.OutputFormat = PelraVik.OptiC3.OutputFormats.Area_1920x1080;
            }

            this.opti.Connect();
        }

        public override void Stop()
        {
            // If not connected, Stop raises no Disconnected event.
            if (!this.IsRunning) return;

            this.opti.Disconnect();

            this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected });
        }

        /// <summary>
        /// Stays false while a connection is still being set up, so a second Start during
        /// Connecting does not call Stop first.
        /// </summary>
        public override bool IsRunning => this.opti.WebSocket != null && this.opti.WebSocket.ConnectionState == enumConnectionState.Connected;

        public void SyncToNextImpulse(Time time)
        {
            this.opti.Timing.SyncToNextImpulse(time);
        }
    }

    [Serializable()]
    public class DaldemexOptiC3CameraSettings : CameraCaptureSettings {

        /// <summary>
        /// The constructor fills this, so a default-constructed or deserialized instance starts
        /// with non-null device settings.
        /// </summary>
        public PelraVik.OptiC3.OptiC3Settings Settings { get; set; }
        
        /// <summary>
        /// Kept out of the XML form, so it is lost when the settings are saved and reloaded.
        /// </summary>
        [XmlIgnore]
        public object InstanceTag;

        public DaldemexOptiC3CameraSettings()
        {
            this.Settings = new PelraVik.OptiC3.OptiC3Settings();
        }

        public override string ToString()
        {
            return this.Settings.Host;
        }

        public string Name
        {
            get
            {
                // With no description the name is just the host. Otherwise the description is
                // added in parentheses after it.
                if (String.IsNullOrEmpty(this.Description)) return this.Settings.Host;

                return this.Settings.Host + " (" + this.Description + ")";
            }
        }

        public string SettingsUrl
        {
            get
            {
                string prefix = "http://";
                string host = this.Settings.Host;

                // An IPv6 literal is put in square brackets so its colons are not read as a port
                // separator. Host names and IPv4 literals pass through unchanged.
                if (IPAddress.TryParse(host, out IPAddress address) && address.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    host = "[" + host + "]";
                }

                return prefix + host;
            }
        }

        public bool ShowPhotofinishLine { get; set; }
        

    }
}
