/*
 * Drives a timing device over a text line protocol on top of the base Timing class. Connection
 * settings come from GetTimingSettings, and each time the port reports Connected a background
 * thread waits one second and sends a start-up sequence of commands. Outgoing commands all pass
 * through SendEncapsulated, which drops them unless the connection is up and the Wtn helper is not
 * initializing its persistent connection. Incoming lines go to OnLineReceived, which routes status
 * lines to TimingStatusChanged, sync-state lines to SyncState, and sync answers to SyncChanged.
 * SyncNow and SyncToNextImpulse set WaitingForSyncImpulseAt, and a matching reply or OnSyncChanged
 * clears it again and sets SyncedTo.
 */
using System;
using System.Threading;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Communication.Tcp;
using evdaro.Competition;
using evdaro.Localization;

namespace PelraVik.OptiC3
{
	public class Timing : evdaro.Communication.Timing.Timing
	{

		#region Events

		public event EventHandler<TimingInfoEventArgs> TimingStatusChanged;
		public event EventHandler<SyncChangedEventArgs> SyncChanged;

		#endregion

        #region Constructor

        internal OptiC3 parent;

		public Wtn Wtn {
		    get {
		        return wtn;
		    }
		    set {
		        wtn = value;
		    }
		}
		Wtn wtn = null;

        /// <summary>
        /// The base settings are computed statically from opti before parent is assigned; Wtn is
        /// created with this instance, and LineReceived is subscribed here, so input handling is
        /// live from construction.
        /// </summary>
        public Timing(OptiC3 opti)
            : base(GetTimingSettings(opti))
        {
            this.parent = opti;
            this.Wtn = new Wtn(opti,this);
            this.LineReceived += OnLineReceived;
        }
		
        #endregion

        #region Overrides

        /// <summary>
        /// Messages are dropped, not queued, while disconnected or while
        /// Wtn.IsPersistentConnectionInitializing is true, so callers get no sign that a command
        /// was lost.
        /// </summary>
        public override void SendEncapsulated(string message)
        {
            if (this.ConnectionState == ConnectionStates.Connected)
            {
                if (!Wtn.IsPersistentConnectionInitializing)
                {
                    base.SendEncapsulated(message);
                }
            }
        }

        #endregion

		#region Sending

		internal void RequestStatusInfo()
		{
            SendEncapsulated("ST1");
		}

		public void QueryDeviceInfo()
		{
			RequestStatusInfo();
		}

		#endregion

        #region Settings

        /// <summary>
        /// An enabled AlternateTimingPort is returned whole; otherwise a TCP client to the
        /// configured Host on port 9999 is built.
        /// </summary>
        internal static TimingSettings GetTimingSettings(OptiC3 a)
        {
            if (a.Settings.AlternateTimingPort.Enabled)
            {
                return a.Settings.AlternateTimingPort;
            }
            TimingSettings ts = new TimingSettings()
            {
                Device = Devices.Daldemex_Timy_Backup,
                Layer = CommunicationSettings.enumLayer.TcpClient,
                TcpClientSettings = new TcpClientSettings()
                {
                    RemoteHost = a.Settings.Host,
                    RemotePort = 9999
                },
            };
            // An empty or null Host falls back to the loopback address, so the client always has a
            // host to connect to.
            if (string.IsNullOrEmpty(ts.TcpClientSettings.RemoteHost))
                ts.TcpClientSettings.RemoteHost = "127.0.0.1";
            return ts;
        }

        #endregion

        #region Events

        /// <summary>
        /// Only a transition to Connected starts initialization; it runs on its own thread so this
        /// handler returns without waiting out the sleeps.
        /// </summary>
        protected override void OnPortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            base.OnPortConnectionStateChanged(sender, e);
            if (e.ConnectionState == ConnectionStates.Connected)
            {
                new Thread(new ThreadStart(this.DelayedInitializeTiming)).Start();
            }
        }

        /// <summary>
        /// The connection state is checked again because it may have dropped during the one-second
        /// delay. The order is CF0, status request, channel settings, then Wtn.Initialize after 400
        /// ms of pauses in total.
        /// </summary>
        private void InitializeTiming()
        {
            if (this.ConnectionState == ConnectionStates.Connected)
            {
                SendEncapsulated("CF0");
                Thread.Sleep(100);
                RequestStatusInfo();
                Thread.Sleep(100);
                SendAllChannelSettings();
                Thread.Sleep(100);
                Thread.Sleep(200);
                Wtn.Initialize();
            }
        }

        #endregion

        #region Send Settings

        /// <summary>
        /// Channels are sent in the order of the parent's ChannelSettings collection, each as three
        /// commands.
        /// </summary>
        internal void SendAllChannelSettings()
        {
            foreach (ChannelSettings cs in this.parent.Settings.ChannelSettings)
            {
                SendChannelSettings(cs);
            }
        }

        #endregion

        #region Events handling

        /// <summary>
        /// WaitingForSyncImpulseAt is set before TSC is sent, so a reply that arrives at once can
        /// already be matched in OnLineReceived.
        /// </summary>
        public void SyncNow(Time time)
        {
            this.WaitingForSyncImpulseAt = time;
            SendEncapsulated("TSC" + time.ToDaldemexTime(Precision.p1_10000));
        }

        internal void SendChannelSettings(ChannelSettings cs)
        {
            // Each channel gets a type command (CH), a falling delay (DF) and a rising delay (DR),
            // each prefixed with the channel.
            SendEncapsulated(string.Format("CH{0}{1}", cs.Channel, cs.TypeString));
            SendEncapsulated(string.Format("DF{0}{1}", cs.Channel, cs.DelaytimeFallingString));
            SendEncapsulated(string.Format("DR{0}{1}", cs.Channel, cs.DelaytimeRisingString));
        }

        internal void SendTarget()
        {
            if (this.ConnectionState == ConnectionStates.Connected)
            {
                SendEncapsulated("TA");
            }
        }
        #endregion

        #region Handle Input

        private void OnLineReceived(object sender, LineReceivedEventArgs e)
        {
            // Any exception while handling a line is swallowed, for example a TI0 line shorter
            // than 23 characters making Substring throw, so the line is simply ignored.
            try
            {
                string line = e.Line;

                // The ertn test is case-insensitive and is not part of the else-if chain, so the
                // same line still goes through the checks below.
                if (line.ToLower().StartsWith("ertn"))
                {
                    Disconnect();
                }
                if (line.StartsWith("ITA"))
                {
                    HandleTimingInfo(line);
                }
                else if (e.Line.StartsWith("stat="))
                {
                    HandleSyncState(e.Line);
                }
                else if (e.Line.Contains("unsuccesfull"))
                {
                    // An unsuccessful sync is no sync: null is reported, and OnSyncChanged clears the wait.
                    OnSyncChanged(null);
                }
                else if (WaitingForSyncImpulseAt != null)
                {
                    string temp = e.Line;
                    // For a line starting with TI0, the 13 characters from index 10 are parsed as
                    // a Time; only when its Value equals the awaited Value does the wait end and
                    // SyncedTo take the awaited time.
                    if(temp.StartsWith("TI0") && (new Time(temp.Substring(10, 13), true)).Value == parent.Timing.WaitingForSyncImpulseAt.Value)
                    {
                        SyncedTo = WaitingForSyncImpulseAt;
                        WaitingForSyncImpulseAt = null;
                        OnSyncChanged(SyncedTo);
                    }
                }
            }
            catch
            {
            }
        }

        public SyncStates SyncState
        {
            get
            {
                return this.syncState;
            }
            set
            {
                this.syncState = value;
                OnPropertyChanged("SyncState");
            }
        }
        SyncStates syncState = SyncStates.Unknown;

        /// <summary>
        /// For "stat=2" the text after the prefix, 2, is parsed and cast to SyncStates; non-numeric
        /// text leaves SyncState unchanged, while any integer is cast, even one with no named
        /// member.
        /// </summary>
        private void HandleSyncState(string syncIs)
        {
            string state = syncIs.Substring("stat=".Length);
            int stateCode;
            if (int.TryParse(state, out stateCode))
            {
                SyncStates ss = (SyncStates)stateCode;
                SyncState = ss;
            }
        }

        private void HandleTimingInfo(string a)
        {
            float voltage = 0.0f;
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-us");
            string[] s = a.Split(new string[] { "\t" }, StringSplitOptions.None);
            foreach (string p in s)
            {
                string VIN = "VIN=";
                if (p.StartsWith(VIN))
                {
                    // For the field "VIN=12.5V" the text between the prefix and the last character
                    // is parsed with en-us rules, giving 12.5; the last character is always
                    // dropped.
                    float.TryParse(p.Substring(VIN.Length, p.Length - VIN.Length - 1), System.Globalization.NumberStyles.Number, ci, out voltage);
                }
            }
            // Voltage stays 0 when no VIN field is present or parsing fails, so such a line always
            // raises the alarm; otherwise the alarm is raised below 12.0.
            bool alert = voltage < 12.0;
            TimingInfoEventArgs args = new TimingInfoEventArgs()
            {
                HasAlarm = alert,
                Voltage = voltage,
                Temperature = this.parent.BoardTemperature
            };
            this.TimingStatusChanged?.Invoke(this, args);
        }
        #endregion

        #region Sync to...

        public Time WaitingForSyncImpulseAt
        {
            get
            {
                return waitingForSyncImpulseAt;
            }

            set
            {
                this.waitingForSyncImpulseAt = value;
                OnPropertyChanged("WaitingForSyncImpulseAt");
            }
        }
        Time waitingForSyncImpulseAt = null;

        public Time SyncedTo
        {
            get
            {
                return syncedTo;
            }

            set
            {
                this.syncedTo = value;
                OnPropertyChanged("SyncedTo");
            }
        }
        Time syncedTo = null;

        /// <summary>
        /// SyncedTo is cleared first, so until the matching TI0 line or a failure report arrives,
        /// the instance shows a pending wait and no current sync.
        /// </summary>
        public void SyncToNextImpulse(Time time)
        {
            this.SyncedTo = null;
            this.WaitingForSyncImpulseAt = time;
            SendEncapsulated("TSD" + time.ToDaldemexTime(Precision.p1_10000));
        }

        #endregion

        #region InfoEvent

        /// <summary>
        /// Called with null for a failed sync; the log message is still written with that null
        /// time.
        /// </summary>
        public void OnSyncChanged(Time time)
        {
            this.WaitingForSyncImpulseAt = null;
            this.SyncedTo = time;
            evdaro.Assorted.Events.OnEvent(this.SyncChanged, this, new SyncChangedEventArgs() { Time= time });
            parent.Log.Log(Localization.Strings.hjp.Localize(time), false);
        }

        #endregion

        #region Initialize
        /// <summary>
        /// Runs on the thread started by OnPortConnectionStateChanged; the one-second sleep happens
        /// before any command is sent.
        /// </summary>
        void DelayedInitializeTiming()
        {
            Thread.Sleep(1000);
            InitializeTiming();
        }
        #endregion
    }

    /// <summary>
    /// Carries one status report: the parsed voltage, the under-voltage flag and the parent's board
    /// temperature, which may be null.
    /// </summary>
    public class TimingInfoEventArgs : EventArgs
    {
        float voltage;
        bool hasAlarm;
        int? temperature;

        public float Voltage
        {
            get
            {
                return voltage;
            }

            set
            {
                voltage = value;
            }
        }

        public bool HasAlarm
        {
            get
            {
                return hasAlarm;
            }

            set
            {
                hasAlarm = value;
            }
        }

        public int? Temperature
        {
            get
            {
                return temperature;
            }

            set
            {
                temperature = value;
            }
        }
    }

    public class SyncChangedEventArgs : EventArgs
    {
        Time time;

        public Time Time
        {
            get
            {
                return time;
            }

            set
            {
                time = value;
            }
        }
    }
}
