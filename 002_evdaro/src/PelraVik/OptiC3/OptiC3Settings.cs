/*
 * Holds the configuration of an image-capture device as a plain settings object with defaults:
 * network host and preview port, output format and image processing options, motion-detection
 * bounds, wireless timing network parameters, per-channel trigger settings and an alternate timing
 * port. Two read-only properties derive the scan kind from OutputFormat. The constructor installs
 * a default three-channel trigger table. Apart from host normalization and the format switch, no
 * value is checked.
 */
using System;
using System.ComponentModel;
using Daldemex.WTN.Rs485;
using PelraVik.OptiC3.Rendita;
using evdaro.Communication.Timing;
using evdaro.Settings;
using TimingSettings = evdaro.Communication.Timing.TimingSettings;
using Screens.Visuals.Exchange;

namespace PelraVik.OptiC3
{
	[TypeConverter(typeof(ExpandableConverter<OptiC3Settings>))]
	public class OptiC3Settings
	{
        /// <summary>
        /// Stored trimmed and never null; an empty value means no host was set, and Host then
        /// reports localhost.
        /// </summary>
        private string _host = "";

        public int Gain { get; set; }

		public string Host
        {
            get
            {
                // Example: assigning "  " stores "" so reading yields "localhost", while assigning
                // " cam1 " yields "cam1".
                return !string.IsNullOrEmpty(_host)
                        ? _host
                        : "localhost";
            }
            set
            {
                // Null is turned into an empty string before trimming, so Trim is never called on
                // null.
                _host = ( value ?? "" ).Trim();
            }
        }

        public int ImageQuality { get; set; } = 80;

        public int LinescanRate { get; set; } = 100;

        public int PreviewImagePort { get; set; } = WebSocketLibrary.Def.c_DefZMQReadPort;

        public OutputFormats OutputFormat { get; set; } = OutputFormats.Linescan_2016;

        public bool IsLinescan
        {
            get
            {
                // Any OutputFormats value not listed, such as an integer cast to the enum, throws
                // ArgumentOutOfRangeException, so every new format needs a case here.
                switch (this.OutputFormat)
                {
                    case OutputFormats.Linescan_1920: return true;
                    case OutputFormats.Linescan_2016: return true;
                    case OutputFormats.Linescan_4176: return true;
                    case OutputFormats.Linescan_HiRes_3616: return true;
                    case OutputFormats.Area_1024x768_Highspeed: return false;
                    case OutputFormats.Area_2016x360_Highspeed: return false;
                    case OutputFormats.Area_1920x1080: return false;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public bool Binning { get; set; }
		
		public bool LinerateDoubling { get; set; }

		public Rotations Rotation { get; set; } = Rotations.Rotate;

		public Gammas Gamma { get; set; }

		public int ImageSharpening { get; set; }
		
		public bool NoiseReduction { get; set; }

        public bool FlickerReduction { get; set; }

		public int Brightness { get; set; }

		public bool AutoIris { get; set; }

        public bool WtnPoweredOn { get; set; }

        public bool QueryDeviceInfo { get; set; }

        public bool UseMotionDetection { get; set; }

        public int MotionDetectionPixelBottom { get; set; }

        /// <summary>
        /// True only for the two area-scan high-speed formats.
        /// </summary>
        public bool IsHighSpeed2D => OutputFormat == OutputFormats.Area_1024x768_Highspeed || OutputFormat == OutputFormats.Area_2016x360_Highspeed;

        public Arrivals Arrival { get; set; } = Arrivals.RightToLeft;

        public int LineOffset { get; set; }

		public bool AutoGain { get; set; } = true;

        public bool AutoShutter { get; set; } = true;

		#region Camera settings
		public bool AutoExposure { get; set; } = true;
		#endregion
        #region Preview and finish image settings
        /// <summary>
        /// Nullable, unlike the automatic interval, so the manual interval can be left unset; it
        /// starts at 1.
        /// </summary>
        public int? ManualPreviewImageInterval { get; set; } = 1;
		/// <summary>
		/// Hidden from property-grid browsing, so it is not offered for editing there.
		/// </summary>
		[Browsable(false)]
		public int AutomaticPreviewImageInterval { get; set; } = 1;

        #endregion
        #region Wireless timing network settings
        public RadioChannel WtnChannel { get; set; } = RadioChannel.ChannelE;

        public Team WtnTeam { get; set; } = Team.Team1;

        public EdgeMode WtnEdgeMode { get; set; } = EdgeMode.Global;

        public RFPower WtnPower { get; set; } = RFPower.Full;
        #endregion

        /// <summary>
        /// Starts empty so the constructor sees it as unset and replaces it with the default table.
        /// </summary>
        public ChannelSettings[] ChannelSettings { get; set; } = new ChannelSettings[0];

		public bool HasAutomaticGearhead { get; set; } = true;

		/// <summary>
		/// The default bounds are bottom 0 and top 1920.
		/// </summary>
		public int MotionDetectionPixelTop { get; set; } = 1920;

        public bool AllowWebSocketCommunication { get; set; } = true;

        /// <summary>
        /// The backup port names a device but is disabled by default.
        /// </summary>
        public TimingSettings AlternateTimingPort { get; set; } = new TimingSettings
                                                                            {
                                                                                Enabled = false,
                                                                                Device = Devices.Daldemex_Timy_Backup
                                                                            };

		public OptiC3Settings()
		{
			// Property initializers run before this body, so ChannelSettings is still the empty
			// array here and the default table is always installed on construction; a value
			// assigned later replaces it.
			if (this.ChannelSettings == null || this.ChannelSettings.Length == 0)
            {
                // Channels 0 and 2 react to falling edges with 0.5 s rising and falling delays;
                // channel 1 reacts to both edges with no delay.
                this.ChannelSettings = new []
                {
                    new ChannelSettings { Channel = 0, Type = ChannelTypes.Falling, DelaytimeRising = evdaro.Competition.Time.FromSeconds(0.5f), DelaytimeFalling = evdaro.Competition.Time.FromSeconds(0.5f) },
                    new ChannelSettings { Channel = 1, Type = ChannelTypes.Both, DelaytimeRising = evdaro.Competition.Time.FromSeconds(0f), DelaytimeFalling = evdaro.Competition.Time.FromSeconds(0f) },
                    new ChannelSettings { Channel = 2, Type = ChannelTypes.Falling, DelaytimeRising = evdaro.Competition.Time.FromSeconds(0.5f), DelaytimeFalling = evdaro.Competition.Time.FromSeconds(0.5f) }
			};
            }
        }
    }
}
