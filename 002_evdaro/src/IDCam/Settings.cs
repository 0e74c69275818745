/*
 * Holds the application's user settings as one XML-serializable object derived from XMLSettings,
 * with defaults assigned in the constructor and property initializers. Because XmlSerializer
 * builds the object through the parameterless constructor, these defaults remain for any property
 * a saved file has no element for. The constructor records each new instance in the static
 * LastSettings, while Current is a separate static slot. Other code reads these values directly;
 * ImageCache, for one, reads the cache timeout and the separate-loading switch on its background
 * thread.
 */
using evdaro.CameraCapture;
using evdaro.Communication;
using evdaro.Competition;
using evdaro.PropertyGrid;
using evdaro.UserInterface;
using IDCam.Library;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using evdaro.Settings;

namespace IDCam
{
    [Serializable()]
    public class Settings : XMLSettings
    {
        /// <summary>
        /// Not assigned in this class; unlike LastSettings, it does not change when another
        /// instance is constructed.
        /// </summary>
        public static Settings Current { get; set; }

        public Settings()
        {
            // Every construction, including an instance XmlSerializer creates while reading a
            // file, replaces LastSettings.
            LastSettings = this;
            // Starts empty rather than null, so IsOptiC3Configured returns false on a fresh
            // object.
            Cameras = new CameraCaptureSettings[] { };
            PreImpulseRecordTime = Time.FromTimeSpan(TimeSpan.FromSeconds(1.0));
            PostImpulseRecordTime = Time.FromTimeSpan(TimeSpan.FromSeconds(0.5));
            EvaluationMarkerToFrameMarkerMatchingInterval = Time.FromTimeSpan(TimeSpan.FromSeconds(1.0));
            Timing = new IDCamTimingSettings();

            //Server, weil ein anderes Programm als Sensor mit GDP fungiert
            CommunicationPort = CommunicationSettings.CreateTcpServer(8758, true);
            TimingOutputPort = CommunicationSettings.CreateTcpServer(4448, false);
            ShowLivePreviewDuringRecording = true;
            ArrivalDirection = ArrivalDirections.ArrivalFromLeft;
            ExportLogoFilename = "";
            ExportLogoHeight = 20;
            ExportLogoBackgroundBarColor = Colors.Black;
            AskBeforeExit = true;

            // The table is named and given two string columns, Code and Bib; a DataTable needs a
            // name before it can be written as XML.
            TransponderMapping = new System.Data.DataTable("TransponderMapping");
            TransponderMapping.Columns.Add("Code", typeof(string));
            TransponderMapping.Columns.Add("Bib", typeof(string));

            ShowMatchingRecordMarker = true;
            SyncToNextImpulseAfterStartup = true;
            OnlySyncToFirstImpulseAfterStartup = true;
            Language = "";

            ForwardTimingLinesToTimingOutputPort = true;
            SendOutEvaluationToTimingOutputPort = true;

            AddEvaluationMakerWindow = new WindowPositionSettings();

            TakeMemoryFramesWhenManuallyRecording = false;

            ShowFrameTimeOfDay = true;
            TimeOfDayPrecision = Precision.p1_10;

            CheckDiskspaceInterval = Time.FromTimeSpan(TimeSpan.FromMinutes(1.0));
            // Defaults to a one-minute check interval and a 500 megabyte warning threshold.
            CheckDiskspaceWarningBelowMegabytes = 500;
        }

        /// <summary>
        /// Each concrete camera settings type must be listed so XmlSerializer can write and read
        /// it. Items appear inline under their type names, and a camera object of an unlisted type
        /// makes serialization fail.
        /// </summary>
        [XmlElement(Type = typeof(DirectShowCameraCaptureSettings))]
        [XmlElement(Type = typeof(MjpegCameraCaptureSettings))]
        [XmlElement(Type = typeof(StaticJpegCameraCaptureSettings))]
        [XmlElement(Type = typeof(H264CameraCaptureSettings))]
        [XmlElement(Type = typeof(AxisMjpegCameraCaptureSettings))]
        [XmlElement(Type = typeof(DaldemexOptiC3CameraSettings))]
        [XmlElement(Type = typeof(NdiStreamCaptureSettings))]
        [XmlElement(Type = typeof(AircamCameraCaptureSettings))]
        public CameraCaptureSettings[] Cameras { get; set; }
        public Time PreImpulseRecordTime { get; set; }
        public Time PostImpulseRecordTime { get; set; }
        public Time EvaluationMarkerToFrameMarkerMatchingInterval { get; set; }
        public string CompetitionLocation { get; set; }

        /// <summary>
        /// Hidden from the property grid but still serialized.
        /// </summary>
        [Browsable(false)]
        public string LastLoadedCompetition { get; set; }
        public CommunicationSettings CommunicationPort { get; set; }
        public CommunicationSettings TimingOutputPort { get; set; }
        public IDCamTimingSettings Timing { get; set; }

        public MouseButton SendClickedPointButton { get; set; }

        public int MouseWheelIncrement { get; set; }

        /// <summary>
        /// Unlike the auto-properties, this one and ShowNextRecordingOnly call OnPropertyChanged on
        /// every set, even when the value is unchanged.
        /// </summary>
        bool _showLastRecordingAutomatically = false;
        public bool ShowLastRecordingAutomatically
        {
            get { return _showLastRecordingAutomatically; }
            set { _showLastRecordingAutomatically = value; OnPropertyChanged("ShowLastRecordingAutomatically"); }
        }

        bool _showNextRecordingOnly = false;
        public bool ShowNextRecordingOnly
        {
            get { return _showNextRecordingOnly; }
            set { _showNextRecordingOnly = value; OnPropertyChanged("ShowNextRecordingOnly"); }
        }
        public bool ShowLivePreviewDuringRecording { get; set; }

        /// <summary>
        /// The property grid edits this with ImageFileNameEditor; the constructor's empty string
        /// leaves no logo file set.
        /// </summary>
        [Editor(typeof(ImageFileNameEditor), typeof(UITypeEditor))]
        public string ExportLogoFilename { get; set; }
        public double ExportLogoHeight { get; set; }
        public Color ExportLogoBackgroundBarColor { get; set; }

        public bool AskBeforeExit { get; set; }

        public OperatingModes OperatingMode { get; set; }

        public ArrivalDirections ArrivalDirection { get; set; }
        /// <summary>
        /// Integer view of ArrivalDirection: 0 is ArrivalFromLeft and 1 is ArrivalFromRight. Any
        /// other int is cast without a check and yields an undefined enum value. Both properties
        /// are public read-write, so both are serialized.
        /// </summary>
        public int ArrivalDirectionIndex { get => (int)ArrivalDirection; set => ArrivalDirection = (ArrivalDirections)value; }

        public DataTable TransponderMapping { get; set; }

        public bool ShowMatchingRecordMarker { get; set; }
        public bool SyncToNextImpulseAfterStartup { get; set; }
        public bool OnlySyncToFirstImpulseAfterStartup { get; set; }

        public string Language { get; set; }

        public WindowPositionSettings AddEvaluationMakerWindow { get; set; }

        public bool SendOutEvaluationToTimingOutputPort { get; set; }
        public bool ForwardTimingLinesToTimingOutputPort { get; set; }

        public bool PrintEvaluationMarkerOnTimingDevices { get; set; }

        public bool TakeMemoryFramesWhenManuallyRecording { get; set; }

        public bool ShowFrameTimeOfDay { get; set; }
        public Precision TimeOfDayPrecision { get; set; }

        public enum ArrivalDirections
        {
            ArrivalFromLeft,
            ArrivalFromRight,
        }

        /// <summary>
        /// Property initializers run before the constructor body, so these defaults are also in
        /// place before deserialization assigns values.
        /// </summary>
        public bool PreventSystemFromSleeping { get; set; } = true;

        public Time FrameTimeOffset { get; set; } = new Time(4000, Precision.p1_10000);

        public Time JumpToTimestampOffset { get; set; } = new Time();

        public bool ExportMultipleEvaluationMarkers { get; set; } = true;

        public static Settings LastSettings { get; set; }

        public int PhotofinishOffsetXFromCenter { get; set; }
        public bool PhotofinishBinning { get; set; }

        /// <summary>
        /// Get-only, so XmlSerializer does not write it; it throws if Cameras has been set to null.
        /// </summary>
        public bool IsOptiC3Configured => Cameras.Any(c => c is DaldemexOptiC3CameraSettings);


        // Photofinish
        public float PhotofinishScaleY { get; set; } = 1f;
        public Precision RuntimePrecision { get; set; } = Precision.p1_100;

        public bool EnableOptiC3Photofinish { get; set; }
        public bool AutomaticallySetTargetTimeToSingleMatchingRecordMarker { get; set; }
        public bool UseSingleMatchingRecordMarkerForAddNewEvaluationMarker { get; set; } = true;
        public string PhotofinishCursorColor { get; set; } = "#FF90EE90";
        public string PhotofinishLineColor { get; set; } = "#FFF5F5F5";
        public int PhotofinishLineWidth { get; set; } = 1;
        /// <summary>
        /// No initializer, so this stays 0 unless a file sets it. ImageCache drops any entry
        /// holding an image once it has been unused for this many seconds, so 0 empties the cache
        /// at every sweep.
        /// </summary>
        public int CacheTimeoutSeconds { get; set; }
        public bool CacheFillOnRecording { get; set; }
        public bool UseGlobalKeyboardHook { get; set; }
        /// <summary>
        /// Read by ImageCache's background loop on every pass, so a change applies within one
        /// iteration.
        /// </summary>
        public bool UseSeperareThreadForLoadingImages { get; set; }
        public bool ShowSlideshow { get; set; }
        public bool ExportFramesWithLogo { get; set; }
        public bool ExportFramesWithMarkers { get; set; }
        /// <summary>
        /// Created up front so the nested settings object is not null on a fresh instance.
        /// </summary>
        public evdaro.XKeys.XKeysManagerSettings XKeysKeyboard { get; set; } = new evdaro.XKeys.XKeysManagerSettings();

        public Time CheckDiskspaceInterval { get; set; }
        public int CheckDiskspaceWarningBelowMegabytes { get; set; }

        public bool UseDarkTheme { get; set; }
        public bool UseCompactTheme { get; set; } = true;
    }
}
