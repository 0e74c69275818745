/*
 * Camera frames are queued by callers and stored on one background thread, either as two database
 * records per frame (full bytes and an Id/Timestamp record) in per-camera collections, or as a
 * file named by the frame's destination filename, after which the competition is told the frame
 * was recorded. FrameMarker points back at a stored frame through its Filename and CameraIndex and
 * loads the image from the image cache, the database or disk, in that order of preference.
 * EvaluationMarker and RecordMarker carry timing and recording details and build display strings
 * from them. FrameRecordManager.Start must run before queued frames are written, and all queue
 * access from both sides takes a lock on the queue object.
 */
using evdaro.Assorted;
using evdaro.Competition;
using IDCam.Library;
using IDCam.Localization;
using LiteDB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace IDCam
{
    /// <summary>
    /// A producer/consumer pair: EnqueueFrame and EnqueueFrames add frames under a lock, and the
    /// Work thread drains them in batches; frames enqueued before Start simply wait in the queue.
    /// </summary>
    public class FrameRecordManager
    {
        CameraManager cameraManager;
        Queue<RecordableFrame> queue;
        Thread thread;

        /// <summary>
        /// Every lock in this class is taken on the object this property returns, so assigning a
        /// new queue also changes the object that producers and the worker synchronize on.
        /// </summary>
        public Queue<RecordableFrame> Records
        {
            get { return queue; }
            set { queue = value; }
        }

        public FrameRecordManager(CameraManager cameraManager)
        {
            this.cameraManager = cameraManager;
            this.Records = new Queue<RecordableFrame>();
        }

        /// <summary>
        /// Each call creates a new thread; as a background thread it does not keep the process
        /// alive when the foreground threads end.
        /// </summary>
        public void Start()
        {
            thread = new Thread(Work);
            thread.IsBackground = true;
            thread.Name = "FrameRecordManager";
            thread.Start();
        }

        /// <summary>
        /// Requires a prior Start, since thread is only assigned there. The abort is caught inside
        /// Work; frames still queued stay in the queue, and frames already moved into the current
        /// batch but not yet stored are not written.
        /// </summary>
        public void Stop()
        {
            thread.Abort();
        }

        /// <summary>
        /// Polls the queue, takes the whole backlog at once under the lock, then stores the frames
        /// outside the lock so producers can keep enqueuing during the database or disk writes.
        /// </summary>
        void Work()
        {
            while (true)
            {
                try
                {
                    if (Records.Count > 0)
                    {
                        List<RecordableFrame> copy = new List<RecordableFrame>();
                        lock (Records) { while (Records.Count > 0) { copy.Add(Records.Dequeue()); } }
                        // Each frame has its own try block, so a frame that throws is skipped and
                        // the rest of the batch continues; OnFrameRecorded is not called for the
                        // failed frame.
                        foreach (RecordableFrame record in copy)
                        {
                            try
                            {
                                // The constructor supplies JPEG bytes when the record holds only a
                                // bitmap, so both storage modes below always have a byte array to
                                // write.
                                DatabaseFrame dbFrame = new DatabaseFrame(record);

                                // In file mode the frame Id, which is the record's
                                // DestinationFilename, is used directly as the file path.
                                if (cameraManager.Competition.UsesDatabaseForImages)
                                {
                                    // Both inserts use the record's CameraIndex to pick the
                                    // camera's collections, and the second record shares
                                    // dbFrame.Id, so a frame can later be found by the same key in
                                    // either collection.
                                    cameraManager.Competition.bytesCollections[record.CameraIndex].Insert(dbFrame);
                                    cameraManager.Competition.metadataCollections[record.CameraIndex].Insert(new ReducedDatabaseFrame() { Id = dbFrame.Id, Timestamp = dbFrame.Timestamp });

                                    // The cache is filled only when caching is on (a timeout above
                                    // zero) and fill-on-recording is also set; otherwise the frame
                                    // is stored without touching the cache.
                                    if (cameraManager.Settings.CacheTimeoutSeconds > 0 && cameraManager.Settings.CacheFillOnRecording)
                                    {
                                        // Waiting here finishes filling the cache for this frame
                                        // before the next frame in the batch is stored, so frames
                                        // are still handled in queue order.
                                        Task.Run(() =>
                                        {
                                            var entry = cameraManager.ImageCache.GetCachedEntry(record.CameraIndex, dbFrame.Id);
                                            // A bitmap that already exists is converted directly;
                                            // otherwise the stored JPEG bytes are decoded, which
                                            // gives the same image the database now holds.
                                            if (record.HasBitmapCreated)
                                            {
                                                entry.CachedImage = (BitmapImage)record.Bitmap.ToImageSource();
                                                // The image is built on a thread-pool thread;
                                                // freezing it lets other threads, such as the UI
                                                // thread, read it from the cache.
                                                entry.CachedImage.Freeze();
                                            }
                                            else
                                            {
                                                load();

                                                void load()
                                                {
                                                    MemoryStream strm = new MemoryStream(dbFrame.Bytes);
                                                    strm.Seek(0, SeekOrigin.Begin);
                                                    BitmapImage image = new BitmapImage();
                                                    image.BeginInit();
                                                    image.StreamSource = strm;
                                                    // OnLoad makes EndInit read the whole stream, so the
                                                    // finished image no longer depends on the
                                                    // MemoryStream.
                                                    image.CacheOption = BitmapCacheOption.OnLoad;
                                                    image.EndInit();
                                                    image.Freeze();
                                                    entry.CachedImage = image;
                                                }
                                            }
                                        }).Wait();
                                    }                                    
                                }
                                else
                                    File.WriteAllBytes(dbFrame.Id, dbFrame.Bytes);

                                // Reached after storage succeeded in either mode, so listeners
                                // only hear about frames that were actually written.
                                cameraManager.Competition.OnFrameRecorded(record.CameraIndex, dbFrame);
                            }
                            catch (ThreadAbortException) { return; }
                            catch (Exception) { }
                        }
                    }
                }
                catch (ThreadAbortException) { break; }
                catch (Exception) { }

                // With a 10 ms sleep, a newly enqueued frame waits at most about 10 ms plus the
                // time spent on the batch in progress.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Counts only frames not yet taken by the worker; frames in the batch being stored are no
        /// longer included.
        /// </summary>
        public int FrameCount
        {
            get
            {
                int result = 0;
                lock(Records) { result = Records.Count; }
                return result;
            }
        }

        internal void EnqueueFrame(RecordableFrame record)
        {
            lock (Records)
                Records.Enqueue(record);
        }

        /// <summary>
        /// Holding the lock for the whole list keeps these frames contiguous in queue order, with
        /// no frames from other producers in between.
        /// </summary>
        internal void EnqueueFrames(List<RecordableFrame> recordings)
        {
            lock (Records)
                foreach (var record in recordings)
                    Records.Enqueue(record);
        }
    }

    /// <summary>
    /// The storable form of a frame; Id is the destination filename and is the key used by FindById
    /// in FrameMarker.
    /// </summary>
    public class DatabaseFrame : ReducedDatabaseFrame
    {
        public byte[] Bytes { get; set; }

        public DatabaseFrame() { }

        /// <summary>
        /// Bytes come from the frame's own array when present (the reference is assigned, not
        /// copied), else from the bitmap encoded as JPEG, else an empty array, so Bytes is never
        /// null after this constructor.
        /// </summary>
        public DatabaseFrame(RecordableFrame frame)
        {
            Id = frame.DestinationFilename;
            Timestamp = frame.Timestamp.Value;

            if (frame.Bytes != null)
                Bytes = frame.Bytes;
            else if (frame.Bitmap != null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    frame.Bitmap.Save(stream, ImageFormat.Jpeg);
                    Bytes = stream.ToArray();
                }
            }
            else
                Bytes = new byte[0];
        }
    }

    public class ReducedDatabaseFrame
    {
        public string Id { get; set; }
        public int Timestamp { get; set; }
    }

    [Serializable]
    public class Marker
    {
        public Time Timestamp { get; set; }

        /// <summary>
        /// Frame markers use the configured time-of-day precision with trimming; every other marker
        /// uses Time's default formatting.
        /// </summary>
        public string TimestampString
        {
            get
            {
                if (this is FrameMarker)
                    return Timestamp.ToString(Settings.LastSettings.TimeOfDayPrecision, true, RoundingMode.Trim);
                else
                    return Timestamp.ToString();
            }
        }
    }

    /// <summary>
    /// Filename matches the stored frame's Id and CameraIndex selects the camera's collection and
    /// cache, so both must be set before GetBytes or LoadImage.
    /// </summary>
    public class FrameMarker : Marker, INotifyPropertyChanged
    {
        public int SequenceNr { get; set; }
        public String Filename { get; set; }
        public int CameraIndex { get; set; }

        public override string ToString()
        {
            return Strings.FrameMarkerString.Format(CameraIndex.ToString(), Summary);
        }

        /// <summary>
        /// The sequence number is appended only when above zero; for example SequenceNr 3 appends "
        /// (3)", while 0 appends nothing.
        /// </summary>
        public string Summary
        {
            get
            {
                return Strings.FrameMarkerSummary.Format(Timestamp.ToString(Precision.p1_10000, true, RoundingMode.Trim)) + (SequenceNr > 0 ? " (" + SequenceNr.ToString() + ")" : "");
            }
        }

        BitmapImage image;
        /// <summary>
        /// The setter raises PropertyChanged, so views bound to Image update when LoadImage or
        /// UnloadImage runs.
        /// </summary>
        public BitmapImage Image
        {
            get { return image; }
            set
            {
                image = value;
                OnPropertyChanged("Image");
            }
        }

        public void UnloadImage()
        {
            this.Image = null;
        }

        /// <summary>
        /// Returns an empty array when there is no current competition, when its RecordMarker list
        /// is null, when the database has no frame with this Filename, or when reading the file
        /// fails; in database mode exceptions from FindById are not caught here.
        /// </summary>
        public byte[] GetBytes()
        {
            if (Competition.CurrentCompetition == null || Competition.CurrentCompetition.RecordMarker == null)
                return new byte[0];

            if (Competition.CurrentCompetition.UsesDatabaseForImages)
            {
                var frame = Competition.CurrentCompetition.bytesCollections[CameraIndex].FindById(this.Filename);
                if (frame != null)
                    return frame.Bytes;
                else
                    return new byte[0];
            }
            else
            {
                try { return File.ReadAllBytes(Filename); }
                catch (Exception) { return new byte[0]; }
            }            
        }

        /// <summary>
        /// Database mode checks the image cache first and returns on a hit; on a miss it decodes
        /// the stored bytes and, when caching is on, puts the result in the cache entry. A cached
        /// null does not count as a hit, so the next call reads the database again.
        /// </summary>
        public void LoadImage()
        {
            if (Competition.CurrentCompetition == null || Competition.CurrentCompetition.RecordMarker == null)
                return;

            if (Competition.CurrentCompetition.UsesDatabaseForImages)
            {
                var cacheEntry = Competition.CurrentCompetition.cameraManager.ImageCache.GetCachedEntry(CameraIndex, this.Filename);
                if (cacheEntry.CachedImage != null)
                {
                    Image = cacheEntry.CachedImage;
                    return;
                }

                var frame = Competition.CurrentCompetition.bytesCollections[CameraIndex].FindById(this.Filename);
                if (frame != null)
                {
                    try
                    {
                        MemoryStream strm = new MemoryStream(frame.Bytes);
                        strm.Seek(0, SeekOrigin.Begin);
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.StreamSource = strm;
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.EndInit();
                        image.Freeze();
                        Image = image;
                    }
                    catch (Exception e)
                    {
                        // A decoding failure is logged with the byte count and leaves Image null
                        // rather than throwing to the caller.
                        Competition.CurrentCompetition.cameraManager.Logging.Log(string.Format("Unable to turn {0} bytes into ImageSource", frame.Bytes?.Length), e, null, true);
                        Image = null;
                    }                    
                }

                if (Competition.CurrentCompetition.cameraManager.Settings.CacheTimeoutSeconds > 0)
                    cacheEntry.CachedImage = Image;
            }
            else
            {
                try
                {
                    // Disposing the FileStream right after EndInit works because OnLoad has
                    // already read all pixel data; failures such as a missing file leave Image
                    // null.
                    using (FileStream stream = new FileStream(Filename, FileMode.Open))
                    {
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.StreamSource = stream;
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.EndInit();
                        image.Freeze();
                        Image = image;
                    }
                }
                catch (Exception)
                {
                    Image = null;
                }
            }
        }

        /// <summary>
        /// A frame marker at 10000 with an interval of 500 matches an evaluation marker at 10400
        /// but not one at 10500, since the difference must be strictly smaller. The Where is
        /// deferred, so the current competition and the interval are read when the result is
        /// enumerated, and null is returned instead of an empty sequence when there is nothing to
        /// search.
        /// </summary>
        public IEnumerable<EvaluationMarker> MatchingEvaluationMarker
        {
            get
            {
                if (Competition.CurrentCompetition == null || Competition.CurrentCompetition.EvaluationMarker == null)
                    return null;
                return Competition.CurrentCompetition.EvaluationMarker.Where(e => Math.Abs(e.Timestamp.Value - Timestamp.Value) < Competition.CurrentCompetition.cameraManager.Settings.EvaluationMarkerToFrameMarkerMatchingInterval.Value);
            }
        }

        /// <summary>
        /// Uses the same matching interval setting as MatchingEvaluationMarker, with the same
        /// strict comparison and the same null result.
        /// </summary>
        public IEnumerable<RecordMarker> MatchingRecordMarker
        {
            get
            {
                if (Competition.CurrentCompetition == null || Competition.CurrentCompetition.RecordMarker == null)
                    return null;
                return Competition.CurrentCompetition.RecordMarker.Where(e => Math.Abs(e.Timestamp.Value - Timestamp.Value) < Competition.CurrentCompetition.cameraManager.Settings.EvaluationMarkerToFrameMarkerMatchingInterval.Value);
            }
        }

        /// <summary>
        /// Reads Competition.CurrentCompetition without a null check, so a competition must be
        /// current. A runtime becomes null when the target or start time is not set, and both
        /// setters raise the notifications the bound strings need.
        /// </summary>
        public void UpdateTargetAndStartTime()
        {
            var targetTime = Competition.CurrentCompetition.TargetTime;
            this.RuntimeToTargetTime = targetTime != null ? Timestamp.Subtract(targetTime, Settings.LastSettings.RuntimePrecision) : null;

            var startTime = Competition.CurrentCompetition.Starttime;
            this.RuntimeToStartTime = startTime != null ? Timestamp.Subtract(startTime, Settings.LastSettings.RuntimePrecision) : null;
        }

        Time _runtimeToTargetTime;
        public Time RuntimeToTargetTime
        {
            get { return _runtimeToTargetTime; }
            // The string property is derived from this value, so its change is raised too or bound
            // text would keep the old runtime.
            set { _runtimeToTargetTime = value; OnPropertyChanged("RuntimeToTargetTime"); OnPropertyChanged("RuntimeToTargetTimeString"); }
        }
        public string RuntimeToTargetTimeString
        {
            get
            {
                return RuntimeToTargetTime?.ToDifferenceString(Settings.LastSettings.RuntimePrecision);
            }
        }

        Time _runtimeToStartTime;
        public Time RuntimeToStartTime
        {
            get { return _runtimeToStartTime; }
            set { _runtimeToStartTime = value; OnPropertyChanged("RuntimeToStartTime"); OnPropertyChanged("RuntimeToStartTimeString"); }
        }
        public string RuntimeToStartTimeString
        {
            get
            {
                // The start runtime uses the plain Time format with trimming, while the target
                // runtime above uses the difference format.
                return RuntimeToStartTime?.ToString(Settings.LastSettings.RuntimePrecision, false, RoundingMode.Trim);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The constructor gives Timestamp a fresh Time, so Summary and the matching on FrameMarker do
    /// not start from a null timestamp.
    /// </summary>
    [Serializable]
    public class EvaluationMarker : Marker
    {
        public string Description { get; set; }
        public EvaluationSources Source { get; set; }
        public string Competition { get; set; }
        public string Heat { get; set; }
        public string Lane { get; set; }
        public string Speed { get; set; }
        public string Touch { get; set; }
        public string Transponder { get; set; }
        public string Runtime { get; set; }
        public string Channel { get; set; }
        public string Bib { get; set; }

        public EvaluationMarker()
        {
            this.Timestamp = new Time();
        }

        public override string ToString()
        {
            return Strings.EvaluationMarkerString.Format(Summary);
        }

        public string Summary
        {
            get
            {
                return Strings.EvaluationMarkerSummary.Format(Timestamp.ToString(Precision.p1_10000, true, RoundingMode.Trim), Source.ToString(), Bib);
            }
        }

        
        /// <summary>
        /// Picks one format by priority: Touch set, then Speed set, then any of Competition, Heat
        /// or Lane set; otherwise Bib and Runtime. In the last case Bib "12", Runtime "1:02.3" and
        /// Channel "C1", with "C0" configured as the evaluation channel, give "12/1:02.3 (C1)".
        /// </summary>
        public string InfoString
        {
            get
            {
                if (!String.IsNullOrEmpty(Touch)) return TouchInfoString;
                if (!String.IsNullOrEmpty(Speed)) return SpeedInfoString;

                if (!String.IsNullOrEmpty(Competition) || !String.IsNullOrEmpty(Heat) || !String.IsNullOrEmpty(Lane)) return HeatInfoString;

                string result = Bib != null ? Bib : "";
                if (!String.IsNullOrEmpty(Runtime))
                {
                    if (result.Length > 0) result += "/";
                    result += Runtime;
                }                
                if (Settings.Current.Timing.EvaluationMarkerChannel != Channel && !String.IsNullOrEmpty(Channel))
                    result += " (" + Channel + ")";
                return result;
            }
        }
        /// <summary>
        /// Non-empty parts are joined with "/", and the separator is added only after existing
        /// text, so empty parts leave no leading or doubled slashes; Competition "", Heat "2", Lane
        /// "5" gives "2/5".
        /// </summary>
        public string HeatInfoString
        {
            get
            {
                string result = "";

                result += this.Competition;

                if (!String.IsNullOrEmpty(Heat))
                {
                    if (result.Length > 0) result += "/";
                    result += Heat;
                }
                if (!String.IsNullOrEmpty(Lane))
                {
                    if (result.Length > 0) result += "/";
                    result += Lane;
                }
                if (!String.IsNullOrEmpty(Bib))
                {
                    if (result.Length > 0) result += "/";
                    result += Bib;
                }
                if (!String.IsNullOrEmpty(Runtime))
                {
                    if (result.Length > 0) result += "/";
                    result += Runtime;
                }
                return result;
            }
        }
        /// <summary>
        /// Same joining as HeatInfoString, with Touch placed between Lane and Bib.
        /// </summary>
        public string TouchInfoString
        {
            get
            {
                string result = "";

                result += this.Competition;

                if (!String.IsNullOrEmpty(Heat))
                {
                    if (result.Length > 0) result += "/";
                    result += Heat;
                }
                if (!String.IsNullOrEmpty(Lane))
                {
                    if (result.Length > 0) result += "/";
                    result += Lane;
                }
                if (!String.IsNullOrEmpty(Touch))
                {
                    if (result.Length > 0) result += "/";
                    result += Touch;
                }
                if (!String.IsNullOrEmpty(Bib))
                {
                    if (result.Length > 0) result += "/";
                    result += Bib;
                }
                if (!String.IsNullOrEmpty(Runtime))
                {
                    if (result.Length > 0) result += "/";
                    result += Runtime;
                }
                return result;
            }
        }
        /// <summary>
        /// Starts from Speed and adds only Bib and Runtime; competition, heat and lane are left out
        /// here.
        /// </summary>
        public string SpeedInfoString
        {
            get
            {
                string result = "";

                result += Speed;

                if (!String.IsNullOrEmpty(Bib))
                {
                    if (result.Length > 0) result += "/";
                    result += Bib;
                }
                if (!String.IsNullOrEmpty(Runtime))
                {
                    if (result.Length > 0) result += "/";
                    result += Runtime;
                }
                return result;
            }
        }
    }

    [Serializable]
    public class RecordMarker : Marker
    {
        public string Description { get; set; }
        public Time Begin { get; set; }
        public Time End { get; set; }
        public string Channel { get; set; }
        public string Runtime { get; set; }
        public RecordReasons Reason { get; set; }

        /// <summary>
        /// Begin and End start at Time.Zero rather than null, so code reading the interval always
        /// has a value.
        /// </summary>
        public RecordMarker()
        {
            Begin = Time.Zero;
            End = Time.Zero;
        }
        public override string ToString()
        {
            return Strings.RecordingMarkerString.Format(Summary);
        }

        public string ReasonOrChannel
        {
            get
            {
                // An enum name is never empty, so when Runtime is set the " / " separator is
                // always added; Impulse with Channel "C1" and Runtime "12.3" gives "Impulse (C1) /
                // 12.3".
                string result = Reason.ToString() + (String.IsNullOrEmpty(Channel) ? "": " (" + Channel + ")");
                if (!String.IsNullOrEmpty(Runtime))
                {
                    if (result.Length > 0) result += " / ";
                    result += Runtime;
                }
                return result;
            }
        }
        public string Summary
        {
            get
            {
                string reasonString = Reason.ToString();
                // OptiManual is shown as "Opti", and a non-null Description follows a comma; for
                // example Manual with Description "lap" gives "<timestamp> (Manual, lap)".
                if (Reason == RecordReasons.OptiManual)
                    reasonString = "Opti";
                return this.Timestamp.ToString() + " (" + reasonString + (this.Description != null ? ", " + this.Description : "") + ")";
            }
        }

        /// <summary>
        /// Values count up from Manual = 0 in declaration order, so OptiManual is 2 and
        /// TimyChannelState is 5; reordering or inserting members changes those numbers.
        /// </summary>
        public enum RecordReasons { Manual = 0, Impulse, OptiManual, OptiImpulse, MotionDetected, TimyChannelState }
    }
}
