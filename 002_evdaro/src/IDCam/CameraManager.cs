using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using evdaro.Assorted;
using evdaro.CameraCapture;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Competition;
using evdaro.Logging;
using evdaro.Settings;
using IDCam.Library;
using IDCam.Packets;

namespace IDCam
{
    /// <summary>
    /// The core of the program: builds the cameras, the timing hub and the ports from the settings,
    /// records the frames around each impulse into the current competition and answers the remote
    /// client on the communication port (TCP 8758, the IDCam.Packets objects).
    /// </summary>
    public class CameraManager : evdaro.Wpf.NotifyPropertyChanged
    {
        internal ISynchronizeInvoke dispatcher;
        readonly object recordLock = new object();
        /// <summary>
        /// Impulse recordings whose End has not been passed by the frames yet.
        /// </summary>
        readonly List<RecordMarker> openRecords = new List<RecordMarker>();
        RecordMarker manualRecord;
        bool isRecording;

        /// <param name="mainWindow">the main window; the manager itself opens no windows</param>
        public CameraManager(ISynchronizeInvoke dispatcher, Settings settings, object mainWindow, Logging logging, bool isDaldemexVersion)
        {
            this.dispatcher = dispatcher;
            Settings = settings;
            Logging = logging;
            IsDaldemexVersion = isDaldemexVersion;
            SyncToNextImpulse = settings.SyncToNextImpulseAfterStartup;

            Cameras = new List<CameraCapture>();
            foreach (var cameraSettings in settings.Cameras)
            {
                var camera = CreateCamera(cameraSettings);
                // A fresh local per camera, so each handler keeps its own index. It equals the
                // camera's position in Cameras and in settings.Cameras.
                int cameraIndex = Cameras.Count;
                camera.FrameCaptured += (sender, e) => OnFrameCaptured(cameraIndex, (CameraCapture)sender, e);
                camera.TimeReceived += Camera_TimeReceived;
                Cameras.Add(camera);
            }

            Timing = new IDCamTiming(dispatcher, settings.Timing);
            // Channel events from both the timing port and the TimyUsb reach the same handler.
            // Passing events come only from the timing port.
            Timing.TimingPort.TimingEvents.Channel += Timing_Channel;
            Timing.TimingPort.TimingEvents.Passing += Timing_Passing;
            Timing.TimyUsb.TimingEvents.Channel += Timing_Channel;
            foreach (var port in Timing.TimingPort.Ports)
                port.LineReceived += TimingPort_LineReceived;

            // The packets cross as whole objects.
            if (settings.CommunicationPort.SerializationMode == StreamSerializationModes.None)
                settings.CommunicationPort.SerializationMode = StreamSerializationModes.Binary;
            // The mode above is changed on the shared settings object itself, not on a copy.
            CommunicationPort = new Communication(dispatcher, settings.CommunicationPort);
            CommunicationPort.ObjectReceived += CommunicationPort_ObjectReceived;
            DaldemexOutputPort = new Communication(dispatcher, settings.TimingOutputPort);
            // The settings hold no exchange port: it stays disabled.
            ExchangePort = new Communication(dispatcher, new CommunicationSettings { Enabled = false });

            // The constructor starts nothing: no camera, port or writer runs until Start.
            FrameBuffer = new FrameBuffer();
            FrameRecord = new FrameRecordManager(this);
            ImageCache = new ImageCache(this);
            Player = new Player(this);
            CommandBindings = new Library.CommandBindings(Path.Combine(Path.GetDirectoryName(settings.SettingsFilename), "IDCamCommandBindings.xml"));
            ApplicationVersion = new ApplicationVersion(this);
        }

        #region Properties and events

        public ISynchronizeInvoke Dispatcher => dispatcher;
        public Settings Settings { get; }
        public Logging Logging { get; }
        public bool IsDaldemexVersion { get; }
        public List<CameraCapture> Cameras { get; }
        public Competition Competition { get; private set; }
        public IDCamTiming Timing { get; }
        /// <summary>
        /// TCP server for the remote client (Settings.CommunicationPort, 8758).
        /// </summary>
        public Communication CommunicationPort { get; }
        /// <summary>
        /// Timing lines and evaluation markers go out here (Settings.TimingOutputPort, 4448).
        /// </summary>
        public Communication DaldemexOutputPort { get; }
        public Communication ExchangePort { get; }
        public ApplicationVersion ApplicationVersion { get; }
        public Library.CommandBindings CommandBindings { get; }
        public Player Player { get; }
        public ImageCache ImageCache { get; }
        public FrameRecordManager FrameRecord { get; }
        public FrameBuffer FrameBuffer { get; }
        /// <summary>
        /// False: impulses and record keys are ignored.
        /// </summary>
        public bool AllowRecording { get; set; } = true;
        public bool IsManualEnduranceRecording { get; set; }
        /// <summary>
        /// The next timing impulse sets the clock to its time.
        /// </summary>
        public bool SyncToNextImpulse { get; set; }

        public event EventHandler<RecordStateChangedEventArgs> RecordStateChanged;
        public event EventHandler Synchronized;
        public event EventHandler<CompetitionLoadingEventArgs> CompetitionLoading;
        public event EventHandler CompetitionLoaded;
        /// <summary>
        /// Every packet from the remote client, after this class has handled its own.
        /// </summary>
        public event Action<object, object> PacketReceived;

        #endregion

        CameraCapture CreateCamera(CameraCaptureSettings settings)
        {
            switch (settings)
            {
                case AxisMjpegCameraCaptureSettings axis: return new AxisMjpegCameraCapture(dispatcher, axis);
                case DaldemexOptiC3CameraSettings opti: return new DaldemexOptiC3Camera(dispatcher, opti, Logging);
                case H264CameraCaptureSettings h264: return new H264CameraCapture(dispatcher, h264);
                case AircamCameraCaptureSettings aircam: return new AircamCameraCapture(dispatcher, aircam);
                case MjpegCameraCaptureSettings mjpeg: return new MjpegCameraCapture(dispatcher, mjpeg);
                case StaticJpegCameraCaptureSettings jpeg: return new StaticJpegCameraCapture(dispatcher, jpeg);
                case DirectShowCameraCaptureSettings directShow: return new DirectShowCameraCapture(dispatcher, directShow);
                case NdiStreamCaptureSettings ndi: return new NdiStreamCapture(dispatcher, ndi);
            }
            throw new NotSupportedException(settings.GetType().Name);
        }

        public void Start()
        {
            // The frame writer starts before the cameras, so the first captured frames have
            // somewhere to go.
            FrameRecord.Start();
            foreach (var camera in Cameras)
                camera.Start();
            Timing.Connect();
            if (Settings.Timing.TimyUsb.Enabled)
                Timing.TimyUsb.Start();
            CommunicationPort.Connect();
            DaldemexOutputPort.Connect();
        }

        public void Stop()
        {
            // Cameras and ports stop before the wait below, so no new frames are queued during it.
            // The wait lasts at most 100 * 50 ms = 5 s.
            Player.Stop();
            foreach (var camera in Cameras)
                camera.Stop();
            Timing.Disconnect();
            CommunicationPort.Disconnect();
            DaldemexOutputPort.Disconnect();
            // The writer gets a few seconds to store the frames still queued.
            for (int i = 0; i < 100 && FrameRecord.Records.Count > 0; i++)
                System.Threading.Thread.Sleep(50);
            // The writer stops only after the wait. Any frames still queued then are not waited
            // for.
            FrameRecord.Stop();
            Competition?.Save();
            Competition?.Close();
        }

        public void PersistSettings()
        {
            Settings.Save();
        }

        #region Competition

        /// <summary>
        /// Opens the last competition, or a new one in CompetitionLocation when there is none.
        /// </summary>
        public void InitializeDefaultCompetition()
        {
            var filename = Settings.LastLoadedCompetition;
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                // Hyphens replace the colons of the time, which Windows does not allow in file
                // names. The folder and the file share the name. Two calls within the same second
                // give the same file.
                var name = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
                filename = Path.Combine(Settings.CompetitionLocation, name, name + ".idCamCompetition");
            }
            LoadCompetition(filename);
        }

        /// <summary>
        /// Opens (or creates) the competition file, closes the previous one and remembers it as the last one.
        /// </summary>
        public void LoadCompetition(string filename)
        {
            // The directory must exist before loading or creating the file. The previous
            // competition is saved and closed before the new one opens. If loading or opening
            // throws, Competition still refers to the closed previous one.
            OnCompetitionLoading(filename);
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            Competition?.Save();
            Competition?.Close();
            var competition = XMLSettings.LoadFromFile<Competition>(filename);
            competition.OpenOrCreate(this);
            competition.Save();
            Competition = competition;
            OnPropertyChanged(nameof(Competition));
            // The file is remembered as the last one only after it opened successfully.
            Settings.LastLoadedCompetition = filename;
            PersistSettings();
            CompetitionLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void OnCompetitionLoading(string message)
        {
            CompetitionLoading?.Invoke(this, new CompetitionLoadingEventArgs { Message = message });
        }

        /// <summary>
        /// Selects the current frame again, so the views show the changed markers.
        /// </summary>
        public void UpdateCurrentFrame()
        {
            if (Competition != null)
                Competition.SelectedFrameMarker = Competition.SelectedFrameMarker;
        }

        internal void AddEvaluationMarker(EvaluationMarker marker)
        {
            // A loaded Competition is required here, or this throws.
            Competition.AddEvaluationMarker(marker);
            Competition.Save();
            // The line sent is "-", the padded bib, "-", the padded channel, "-", the time to
            // 1/10000 and a closing "a". A null bib or channel counts as empty text.
            if (Settings.SendOutEvaluationToTimingOutputPort)
                DaldemexOutputPort.SendEncapsulated("-" + (marker.Bib ?? "").Trim(4, StringExtensions.enumAlignment.Right, "0", false) + "-" +
                    (marker.Channel ?? "").Trim(3, StringExtensions.enumAlignment.Left, "-", false) + "-" + marker.Timestamp.ToDaldemexTime(Precision.p1_10000) + "a");
        }

        #endregion

        #region Recording

        void OnFrameCaptured(int cameraIndex, CameraCapture camera, FrameCapturedEventArgs e)
        {
            // The camera's own timestamp is preferred, then the time the frame was received, and
            // only then the current clock.
            var frame = new RecordableFrame
            {
                CameraIndex = cameraIndex,
                Timestamp = e.Timestamp ?? e.TimeReceived ?? Clock.CurrentTime,
                SequenceNr = e.SequenceNr,
                Bytes = e.Bytes,
                Bitmap = e.Bitmap,
            };
            // The impulse runs before AddFrame, so the frame that triggered it already falls
            // inside the new recording. While any recording is open, motion adds no further
            // markers.
            if (camera.BaseSettings.EnableMotionDetection && e.MotionLevel >= camera.BaseSettings.MotionDetectionTriggerLevel && !isRecording)
                Impulse(RecordMarker.RecordReasons.MotionDetected, null, frame.Timestamp);
            AddFrame(frame);
        }

        /// <summary>
        /// Records the frame when it falls into a running recording, otherwise keeps it in the
        /// FrameBuffer for a later impulse.
        /// </summary>
        internal void AddFrame(RecordableFrame frame)
        {
            bool record;
            lock (recordLock)
            {
                DropEndedRecords();
                // During a manual recording every frame is recorded, whatever its timestamp.
                // Without a competition, frames only go to the buffer.
                record = Competition != null && (manualRecord != null || openRecords.Any(r => r.Begin <= frame.Timestamp && frame.Timestamp <= r.End));
                if (!record)
                    FrameBuffer.Add(frame, Settings.PreImpulseRecordTime + Settings.PostImpulseRecordTime);
            }
            if (record)
                Record(frame);
            // This runs for every frame, but RecordStateChanged fires only when the state flips.
            UpdateRecordState();
        }

        /// <summary>
        /// A recording stays open a little past its end, so late frames of a slower camera still fall into it.
        /// </summary>
        void DropEndedRecords()
        {
            // The lock is re-entrant, so calling this from AddFrame, which already holds it, is
            // fine. Example: Pre 2 s and End at 10 s means the record is dropped once the clock
            // passes 12 s.
            lock (recordLock)
                openRecords.RemoveAll(r => r.End < Clock.CurrentTime - Settings.PreImpulseRecordTime);
        }

        void Record(RecordableFrame frame)
        {
            frame.DestinationFilename = Competition.GetCameraFilename(frame.CameraIndex, frame);
            FrameRecord.EnqueueFrame(frame);
        }

        /// <summary>
        /// Records from PreImpulseRecordTime before the impulse to PostImpulseRecordTime after it.
        /// </summary>
        internal RecordMarker Impulse(RecordMarker.RecordReasons reason, string channel, Time time, string runtime = null)
        {
            if (!AllowRecording || Competition == null)
                return null;
            // Example: Pre 2 s, Post 3 s and an impulse at 10 s give a recording from 8 s to 13 s.
            // The marker is stored even if no frame falls inside it.
            var marker = new RecordMarker { Timestamp = time, Begin = time - Settings.PreImpulseRecordTime, End = time + Settings.PostImpulseRecordTime, Channel = channel, Reason = reason, Runtime = runtime };
            Competition.AddRecordMarker(marker);
            Competition.Save();
            List<RecordableFrame> frames;
            lock (recordLock)
            {
                openRecords.Add(marker);
                // The record is added and the buffer taken under one lock. A frame arriving
                // meanwhile is therefore either taken from the buffer or matched to the open
                // record, never both and never neither.
                frames = FrameBuffer.Take(marker.Begin, marker.End);
            }
            frames.ForEach(Record);
            UpdateRecordState();
            // The recording ends even when no frame arrives after it (a little margin for the clock's resolution).
            var delay = (marker.End + Settings.PreImpulseRecordTime - Clock.CurrentTime).ToTimeSpan() + TimeSpan.FromMilliseconds(100);
            // Example: End 13 s, Pre 2 s, clock at 10 s gives a delay of 5.1 s. Task.Delay throws
            // on a negative delay, hence the clamp for impulses far in the past. The cleanup runs
            // back on the dispatcher.
            System.Threading.Tasks.Task.Delay(delay > TimeSpan.Zero ? delay : TimeSpan.Zero)
                .ContinueWith(t => dispatcher.BeginInvoke(new Action(() => { DropEndedRecords(); UpdateRecordState(); }), null));
            return marker;
        }

        /// <summary>
        /// Starts a recording that lasts until StopRecord; takeMemoryFrames also records the
        /// buffered frames of PreImpulseRecordTime before it.
        /// </summary>
        public void StartRecord(RecordMarker.RecordReasons reason, Time timestamp, bool takeMemoryFrames)
        {
            // Only one manual recording can run at a time. A second start is ignored and does not
            // change the endurance flag.
            if (!AllowRecording || Competition == null || manualRecord != null)
                return;
            var time = timestamp ?? Clock.CurrentTime;
            // End stays unset until StopRecord. Unlike an impulse, the marker is not saved here.
            var marker = new RecordMarker { Timestamp = time, Begin = takeMemoryFrames ? time - Settings.PreImpulseRecordTime : time, Reason = reason };
            Competition.AddRecordMarker(marker);
            List<RecordableFrame> frames;
            lock (recordLock)
            {
                manualRecord = marker;
                // Only the buffered frames between Begin and the start time are taken. Later
                // frames are caught by manualRecord in AddFrame.
                frames = takeMemoryFrames ? FrameBuffer.Take(marker.Begin, time) : new List<RecordableFrame>();
            }
            frames.ForEach(Record);
            UpdateRecordState();
        }

        public void StopRecord()
        {
            // While the endurance flag is set, StopRecord is ignored, including the remote
            // StopRecording packet. Only the StopRecord key clears the flag first.
            if (manualRecord == null || IsManualEnduranceRecording)
                return;
            lock (recordLock)
            {
                manualRecord.End = Clock.CurrentTime;
                manualRecord = null;
            }
            // The marker's End is set by now, so the save stores the finished recording.
            Competition.Save();
            UpdateRecordState();
        }

        void UpdateRecordState()
        {
            bool recording;
            lock (recordLock)
                recording = manualRecord != null || openRecords.Count > 0;
            if (recording == isRecording)
                return;
            isRecording = recording;
            RecordStateChanged?.Invoke(this, new RecordStateChangedEventArgs { IsRecording = recording });
        }

        #endregion

        #region Timing

        void Timing_Channel(object sender, ChannelEventArgs e)
        {
            if (SyncToNextImpulse)
            {
                // The clock is set before Impulse, so Impulse measures its cleanup delay on the
                // synchronised clock.
                Clock.Set(e.Time);
                // With OnlySyncToFirstImpulseAfterStartup set, syncing stops after this first
                // impulse. Otherwise every impulse resets the clock.
                SyncToNextImpulse = !Settings.OnlySyncToFirstImpulseAfterStartup;
                Logging.Log("Clock synchronized to the impulse at " + e.Time, false);
                Synchronized?.Invoke(this, EventArgs.Empty);
            }
            Impulse(RecordMarker.RecordReasons.Impulse, e.Channel, e.Time, e.Runtime?.ToString(Settings.RuntimePrecision, false));
            // A marker is added for the configured evaluation channel, or for any impulse that
            // carries a non-zero bib.
            if (Competition != null && (e.Channel == Settings.Timing.EvaluationMarkerChannel || e.BibInteger != 0))
                AddEvaluationMarker(new EvaluationMarker { Timestamp = e.Time, Bib = e.Bib, Channel = e.Channel, Runtime = e.Runtime?.ToString(Settings.RuntimePrecision, false), Source = EvaluationSources.Impulse });
        }

        /// <summary>
        /// A transponder passing: the bib comes from Settings.TransponderMapping (Code to Bib), else from the device.
        /// </summary>
        void Timing_Passing(object sender, PassingEventArgs e)
        {
            if (Competition == null)
                return;
            // Only string cells in "Code" can match, and the first matching row wins. A missing or
            // non-string "Bib" cell falls back to the device's bib.
            var row = Settings.TransponderMapping.Rows.Cast<DataRow>().FirstOrDefault(r => r["Code"] as string == e.Code);
            AddEvaluationMarker(new EvaluationMarker { Timestamp = e.Time, Transponder = e.Code, Bib = row?["Bib"] as string ?? e.Bib, Channel = e.Channel, Source = EvaluationSources.Impulse });
        }

        void TimingPort_LineReceived(object sender, LineReceivedEventArgs e)
        {
            if (Settings.ForwardTimingLinesToTimingOutputPort)
                DaldemexOutputPort.SendEncapsulated(e.Line);
        }

        /// <summary>
        /// An impulse from the OptiC3 camera's own timing input.
        /// </summary>
        void Camera_TimeReceived(object sender, TimeReceivedEventArgs e)
        {
            Impulse(RecordMarker.RecordReasons.OptiImpulse, e.Channel, e.Timestamp);
        }

        #endregion

        #region Remote client

        void CommunicationPort_ObjectReceived(object sender, object packet)
        {
            switch (packet)
            {
                case SetMarker setMarker:
                    var marker = new EvaluationMarker
                    {
                        Timestamp = Time.FromTimeSpan(setMarker.Timestamp),
                        Description = setMarker.Description, Source = setMarker.Source, Competition = setMarker.Competition, Heat = setMarker.Heat, Lane = setMarker.Lane,
                        Speed = setMarker.Speed, Touch = setMarker.Touch, Transponder = setMarker.Transponder, Runtime = setMarker.Runtime, Channel = setMarker.Channel, Bib = setMarker.Bib,
                    };
                    AddEvaluationMarker(marker);
                    break;
                case RequestFrame _:
                    SendFrame();
                    break;
                case StartRecording startRecording:
                    // A packet without a timestamp passes null, so StartRecord uses the current
                    // clock.
                    StartRecord(RecordMarker.RecordReasons.Manual, startRecording.Timestamp.HasValue ? Time.FromTimeSpan(startRecording.Timestamp.Value) : null, Settings.TakeMemoryFramesWhenManuallyRecording);
                    break;
                case StopRecording _:
                    StopRecord();
                    break;
                case StartAutomaticRecording _:
                    Impulse(RecordMarker.RecordReasons.Impulse, null, Clock.CurrentTime);
                    break;
                case SeekTimestamp seekTimestamp:
                    // The configured offset is added to the requested time before the seek.
                    Competition?.GoToNextFrame(Time.FromTimeSpan(seekTimestamp.Timestamp) + Settings.JumpToTimestampOffset);
                    SendFrame();
                    break;
                case SeekFrame seekFrame:
                    if (seekFrame.GoToNextFrame)
                        Competition?.GoToNextFrame(false);
                    else
                        Competition?.GoToPreviousFrame(false);
                    SendFrame();
                    break;
                case SeekBib seekBib:
                    Competition?.GoToFirstEvaluationMarker(seekBib.Bib);
                    SendFrame();
                    break;
                case Sync sync:
                    // The clock is set whatever SyncToNextImpulse says.
                    Clock.Set(Time.FromTimeSpan(sync.CurrentTime));
                    Synchronized?.Invoke(this, EventArgs.Empty);
                    break;
            }
            // Every packet is passed on here, including types this switch does not know.
            PacketReceived?.Invoke(this, packet);
        }

        /// <summary>
        /// Sends the selected frames with the selected evaluation marker to the remote client.
        /// </summary>
        void SendFrame()
        {
            // Nothing is sent when the current application is missing or is not an App.
            if (Competition != null)
                (System.Windows.Application.Current as App)?.SendFrameWithEvaluationMarker(Competition.SelectedEvaluationMarker);
        }

        #endregion

        #region Keyboard

        public KeyboardMeanings GetKeyboardMeaning(System.Windows.Input.KeyEventArgs e)
        {
            return CommandBindings.GetCommand(e);
        }

        public KeyboardMeanings GetKeyboardMeaning(System.Windows.Input.Key key)
        {
            return CommandBindings.GetCommand(key);
        }

        /// <summary>
        /// The meanings that act on the competition and the recording; the main window handles the others.
        /// </summary>
        public void ProcessKeyboard(KeyboardMeanings meaning)
        {
            // The meanings in this first switch work without a competition. The navigation below
            // needs one.
            switch (meaning)
            {
                case KeyboardMeanings.Record:
                    StartRecord(RecordMarker.RecordReasons.Manual, null, Settings.TakeMemoryFramesWhenManuallyRecording);
                    return;
                case KeyboardMeanings.StartRecord:
                    IsManualEnduranceRecording = true;
                    StartRecord(RecordMarker.RecordReasons.Manual, null, Settings.TakeMemoryFramesWhenManuallyRecording);
                    return;
                case KeyboardMeanings.StopRecord:
                    // The flag must be cleared first, or StopRecord returns without stopping.
                    IsManualEnduranceRecording = false;
                    StopRecord();
                    return;
                case KeyboardMeanings.ImpulseRecord:
                    Impulse(RecordMarker.RecordReasons.Impulse, null, Clock.CurrentTime);
                    return;
                case KeyboardMeanings.ToggleAutomaticShowLastRecording:
                    Settings.ShowLastRecordingAutomatically = !Settings.ShowLastRecordingAutomatically;
                    return;
                case KeyboardMeanings.ToggleJumpToNextRecordingOnly:
                    Settings.ShowNextRecordingOnly = !Settings.ShowNextRecordingOnly;
                    return;
                case KeyboardMeanings.ToggleAllowRecording:
                    // This only blocks new recordings. A recording already running goes on.
                    AllowRecording = !AllowRecording;
                    return;
            }
            if (Competition == null)
                return;
            switch (meaning)
            {
                case KeyboardMeanings.FirstFrame: Competition.GoToFirstFrame(); break;
                case KeyboardMeanings.LeftFrame: Competition.GoToPreviousFrame(); break;
                case KeyboardMeanings.RightFrame: Competition.GoToNextFrame(); break;
                case KeyboardMeanings.LastFrame: Competition.GoToLastFrame(); break;
                case KeyboardMeanings.FirstRecordMarker: Competition.GoToFirstRecordMarker(); break;
                case KeyboardMeanings.LeftRecordMarker: Competition.GoToPreviousRecordMarker(); break;
                case KeyboardMeanings.RightRecordMarker: Competition.GoToNextRecordMarker(); break;
                case KeyboardMeanings.LastRecordMarker: Competition.GoToLastRecordMarker(); break;
                case KeyboardMeanings.FirstEvaluationMarker: Competition.GoToFirstEvaluationMarker(); break;
                case KeyboardMeanings.LeftEvaluationMarker: Competition.GoToPreviousEvaluationMarker(); break;
                case KeyboardMeanings.RightEvaluationMarker: Competition.GoToNextEvaluationMarker(); break;
                case KeyboardMeanings.LastEvaluationMarker: Competition.GoToLastEvaluationMarker(); break;
            }
        }

        #endregion
    }
}
