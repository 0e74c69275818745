/*
 * Holds one competition's recorded camera frames and its timing markers, persisted as XML
 * settings, and keeps one selection across them for data binding. OpenOrCreate must run first. It
 * checks whether the Camera0 folder exists to decide where frames are stored: as JPEG files in
 * per-camera folders, or in one LiteDB file per camera. It then opens those databases and rebuilds
 * the in-memory Frames, Timeline and photo-finish lists, adding the saved record and evaluation
 * markers. Frames recorded later arrive through OnFrameRecorded and are inserted in timestamp
 * order on the dispatcher thread. Each Selected* setter moves the other selections to the latest
 * marker at or before the chosen time, and gives each camera its first frame at or after that
 * time.
 */
using evdaro.CameraCapture;
using evdaro.Competition;
using IDCam.Library;
using LiteDB;
using LiteDB.Engine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration.Assemblies;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Windows.Input;

namespace IDCam
{
    [Serializable]
    public class Competition : evdaro.Settings.XMLSettings, INotifyPropertyChanged
    {
        /// <summary>
        /// Creates all four marker collections so that none is null before loading. Only
        /// EvaluationMarker and RecordMarker are serialized; Timeline and Frames are rebuilt by
        /// OpenOrCreate.
        /// </summary>
        public Competition()
        {
            Timeline = new ObservableCollection<Marker>();
            Frames = new ObservableCollection<FrameMarker>();
            EvaluationMarker = new ObservableCollection<EvaluationMarker>();
            RecordMarker = new ObservableCollection<RecordMarker>();
        }

        /// <summary>
        /// Set at the end of OpenOrCreate, once the lists are loaded, so it only points at a
        /// competition whose frames and markers are ready.
        /// </summary>
        public static Competition CurrentCompetition;
        [XmlIgnore]
        public string CompetitionPath { get; set; }
        [XmlIgnore]
        public ObservableCollection<Marker> Timeline { get; set; }
        /// <summary>
        /// Serialized, but OpenOrCreate recomputes it from the folder layout on every open, so the
        /// stored value is overwritten.
        /// </summary>
        public bool UsesDatabaseForImages { get; set; }

        /// <summary>
        /// These three arrays run in parallel and are indexed by camera index. They stay empty in
        /// file mode and have MaximumCameras entries in database mode.
        /// </summary>
        internal LiteDB.LiteDatabase[] cameraDatabases = new LiteDB.LiteDatabase[0];
        internal ILiteCollection<DatabaseFrame>[] bytesCollections = new LiteDB.ILiteCollection<DatabaseFrame>[0];
        internal ILiteCollection<ReducedDatabaseFrame>[] metadataCollections = new LiteDB.ILiteCollection<ReducedDatabaseFrame>[0];
        [XmlIgnore]
        internal CameraManager cameraManager;
        [XmlIgnore]
        public List<PhotofinishFrame> PhotofinishFrames { get; set; } = new List<PhotofinishFrame>();
        public void OpenOrCreate(CameraManager cameraManager)
        {
            this.cameraManager = cameraManager;

            // dispose old db's
            if (cameraDatabases.Length > 0)
            {
                foreach (LiteDatabase ldb in cameraDatabases)
                {
                    ldb.Dispose();
                }
                cameraDatabases = new LiteDB.LiteDatabase[0];
                bytesCollections = new LiteCollection<DatabaseFrame>[0];
                metadataCollections = new LiteCollection<ReducedDatabaseFrame>[0];
            }

            // SettingsFilename comes from the XML settings base class, so the settings file must
            // be set before this call; every camera folder and database is resolved relative to
            // it.
            CompetitionPath = Path.GetDirectoryName(SettingsFilename);

            string foldername = MainCameraPath;
            // Presence of the Camera0 folder selects file storage; without it, frames are read
            // from and written to LiteDB files.
            UsesDatabaseForImages = (Directory.Exists(foldername) == false);

            // find max camera number
            int maxCameramanagerCam = cameraManager.Settings.Cameras.Length;
            int maxCameraPath;
            if (UsesDatabaseForImages)
            {
                // Counts the camera database files while skipping LiteDB side files whose names
                // contain "-journal" or "-log". For example, Camera0.litedb, Camera1.litedb and
                // Camera0-log.litedb give 2.
                maxCameraPath = Directory.GetFiles(CompetitionPath, "*.litedb")
                    .Where(d => d.ToLower().Contains("-journal") == false && d.ToLower().Contains("-log") == false)
                    .Count();
            }
            else
            {
                if (!Directory.Exists(MainCameraPath))
                    Directory.CreateDirectory(MainCameraPath);
                maxCameraPath = Directory.GetDirectories(CompetitionPath, "Camera*").Length;
            }
            // Takes the larger of the configured camera count and the stored camera count. With 2
            // configured cameras and 3 database files, 3 databases are opened, so frames of a
            // camera no longer configured still load.
            MaximumCameras = Math.Max(maxCameramanagerCam, maxCameraPath);

            if (UsesDatabaseForImages)
            {
                cameraDatabases = new LiteDatabase[MaximumCameras];
                bytesCollections = new ILiteCollection<DatabaseFrame>[MaximumCameras];
                metadataCollections = new ILiteCollection<ReducedDatabaseFrame>[MaximumCameras];
                for (int cameraIndex = 0; cameraIndex < cameraDatabases.Length; cameraIndex++)
                {
                    // Opens or creates Camera{n}.litedb. Upgrade = true lets LiteDB convert a file
                    // in an older data format when it is opened.
                    var ldb = new LiteDatabase(new ConnectionString() { Filename = Path.Combine(CompetitionPath, $"Camera{cameraIndex}.litedb"), Upgrade = true });
                    cameraDatabases[cameraIndex] = ldb;
                    var col = ldb.GetCollection<DatabaseFrame>();
                    var cold = ldb.GetCollection<ReducedDatabaseFrame>();
                    cameraManager.OnCompetitionLoading($"Opening collection with {col.Count()} frames in camera {cameraIndex + 1} of {cameraDatabases.Length}...");
                    // Both the full-frame collection and the metadata collection are indexed on
                    // Timestamp, which the timestamp-ordered loading in InitLists relies on.
                    col.EnsureIndex(x => x.Timestamp);
                    bytesCollections[cameraIndex] = col;
                    cold.EnsureIndex(x => x.Timestamp);
                    metadataCollections[cameraIndex] = cold;
                }
            }

            // Must be allocated before InitLists, because that loop takes its camera count from
            // this array's length, and SyncCameraFrameMarkers fills one slot per camera.
            selectedCameraFrameMarkers = new FrameMarker[MaximumCameras];

            InitLists();

            CurrentCompetition = this;
            // Selecting the first frame runs the SelectedFrameMarker setter, which also sets the
            // per-camera frames and the matching record and evaluation markers.
            SelectedMarker = Frames.FirstOrDefault();
        }

        /// <summary>
        /// Rebuilds the in-memory lists from storage; the persisted RecordMarker and
        /// EvaluationMarker collections are not cleared, only added back into the Timeline.
        /// </summary>
        private void InitLists()
        {
            PhotofinishFrames.Clear();
            Frames.Clear();
            Timeline.Clear();
            for (int cameraIndex = 0; cameraIndex < selectedCameraFrameMarkers.Length; cameraIndex++)
            {
                if (UsesDatabaseForImages)
                {
                    var col = bytesCollections[cameraIndex];
                    var cold = metadataCollections[cameraIndex];
                    int fullCount = col.Count();
                    int metadataCount = metadataCollections[cameraIndex].Count();
                    int index = 0;
                    cameraManager.OnCompetitionLoading($"Loading {fullCount} frames for camera {cameraIndex + 1}...");
                    // Each stored frame should have one metadata entry. A count mismatch means the
                    // metadata collection is incomplete, and loading from it would lose frames.
                    if (fullCount != metadataCount)
                    {
                        if (MessageBox.Show($"The database file seems to be corrupted ({fullCount} images are present but only {metadataCount} metadata). Do you want to repair the database? Warning: This may take a long time!", "Corrupt database", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            cameraManager.OnCompetitionLoading($"Corrupt database, repair will run..");
                            Thread.Sleep(1000);
                            // collection needs to be reset (recrated in litedb 5.0.8)
                            cameraDatabases[cameraIndex].DropCollection(cold.Name);
                            cold = cameraDatabases[cameraIndex].GetCollection<ReducedDatabaseFrame>();
                            cold.EnsureIndex(x => x.Timestamp); // recreate indices!
                            metadataCollections[cameraIndex] = cold;
                            // Builds nothing used below; the repair inserts each metadata entry
                            // directly into the new collection.
                            var metadatacollection = new List<ReducedDatabaseFrame>();
                            index = 0;
                            try
                            {
                                // need to go through every frame, since find by query only works for indexed columns and timestamp is not used for the _id...
                                foreach (var frame in col.FindAll())
                                {
                                    var md = new ReducedDatabaseFrame() { Id = frame.Id, Timestamp = frame.Timestamp };
                                    cold.Insert(md);
                                    // Because index is incremented after the test, progress is
                                    // reported and the settings are saved on the 1st, 101st, 201st
                                    // frame and so on.
                                    if (index++ % 100 == 0)
                                    {
                                        cameraManager.OnCompetitionLoading($"Repaired {index}/{fullCount} frames in camera {cameraIndex + 1} of {selectedCameraFrameMarkers.Length}...");
                                        // Save takes the instance lock, so this periodic save
                                        // cannot overlap another Save call on the same
                                        // competition.
                                        Save();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message + "\n" + ex.StackTrace, "");
                                // Rethrowing after the message box stops the whole open, so the
                                // competition is never left half loaded without the caller
                                // knowing.
                                throw;
                            }
                            cameraManager.OnCompetitionLoading($"Repaired {fullCount} frames in camera {cameraIndex + 1} of {selectedCameraFrameMarkers.Length}...");
                            Thread.Sleep(1000);
                        }
                    }

                    index = 0;
                    // Metadata is read in timestamp order, so AddFrame can append with
                    // frameIsInOrder instead of searching for a position for every frame.
                    foreach (ReducedDatabaseFrame frame in cold.FindAll().OrderBy(o=>o.Timestamp))
                    {
                        AddFrame(cameraIndex, frame, true);
                        if (index++ % 1000 == 0)
                        {
                            cameraManager.OnCompetitionLoading($"Loading frame {index}/{metadataCount} in camera {cameraIndex + 1} of {selectedCameraFrameMarkers.Length}...");
                        }
                    }
                }
                else
                {
                    string camerapath = GetCameraPath(cameraIndex);
                    if (Directory.Exists(camerapath))
                    {
                        foreach (string filename in Directory.GetFiles(camerapath, "*.jpg"))
                        {
                            AddFrame(cameraIndex, filename);
                        }
                    }
                }
            }

            if (UsesDatabaseForImages)
            {
                // Each camera was appended on its own, so the cameras are merged by timestamp here.
                var sortedFrames = Frames.OrderBy(f => f.Timestamp.Value).ToList();
                Frames.Clear();
                foreach (var sortedFrame in sortedFrames)
                {
                    Frames.Add(sortedFrame);
                }
            }

            cameraManager.OnCompetitionLoading($"Loading markers...");
            // The saved markers are inserted into Timeline by timestamp (frameIsInOrder false),
            // because the Timeline already holds the frames.
            foreach (var recordmarker in RecordMarker)
            {
                AddMarker(recordmarker, false);
            }
            foreach (var evaluationMarker in EvaluationMarker)
            {
                AddMarker(evaluationMarker, false);
            }
        }

        /// <summary>
        /// In database mode the FrameMarker's Filename holds the document id that AddFrame took
        /// from the metadata, so it is used directly as the key.
        /// </summary>
        public DatabaseFrame GetDatabaseFrame(FrameMarker marker)
        {
            return GetDatabaseFrame(marker.CameraIndex, marker.Filename);
        }
        public DatabaseFrame GetDatabaseFrame(int cameraIndex, string filename)
        {
            // Returns whatever FindById yields for that id in the camera's full-frame collection,
            // which is the only place the image bytes are read.
            var frame = bytesCollections[cameraIndex].FindById(filename);
            return frame;
        }

        public void Save()
        {
            // Serializes writes of the settings file, because Save is also called from the repair
            // loop during loading.
            lock (this)
            {
                base.Save();
            }
        }

        public void Close()
        {
            // Only database mode holds open resources; in file mode there is nothing to release.
            if (UsesDatabaseForImages)
            {
                for (int cameraIndex = 0; cameraIndex < cameraDatabases.Length; cameraIndex++)
                {
                    cameraDatabases[cameraIndex].Dispose();
                }
            }
        }

        #region Evaluation Markers
        /// <summary>
        /// Raises change events for every selection, then recomputes 1-based positions. IndexOf
        /// returns -1 for a missing or null selection, so the position becomes 0, and binding shows
        /// "1" for the first entry.
        /// </summary>
        private void OnAllMarkerChanged()
        {
            OnPropertyChanged(nameof(SelectedFrameMarker));
            OnPropertyChanged(nameof(SelectedCameraFrameMarkers));
            OnPropertyChanged(nameof(SelectedRecordMarker));
            OnPropertyChanged(nameof(SelectedEvaluationMarker));
            OnPropertyChanged(nameof(SelectedMarker));

            SelectedMarkerIndex = Timeline.IndexOf(selectedMarker) + 1;
            SelectedFrameMarkerIndex = Frames.IndexOf(selectedFrameMarker) + 1;
            SelectedEvaluationMarkerIndex = EvaluationMarker.IndexOf(selectedEvaluationMarker) + 1;
            SelectedRecordMarkerIndex = RecordMarker.IndexOf(selectedRecordMarker) + 1;

            OnPropertyChanged(nameof(SelectedFrameMarkerIndex));
            OnPropertyChanged(nameof(SelectedRecordMarkerIndex));
            OnPropertyChanged(nameof(SelectedEvaluationMarkerIndex));
            OnPropertyChanged(nameof(SelectedMarkerIndex));
        }

        private EvaluationMarker selectedEvaluationMarker = null;
        private RecordMarker selectedRecordMarker = null;
        private FrameMarker selectedFrameMarker = null;
        private RecordMarker lastAutoShownRecordMarker = null;
        private FrameMarker[] selectedCameraFrameMarkers = null;
        private Marker selectedMarker = null;

        [XmlIgnore]
        public EvaluationMarker SelectedEvaluationMarker
        {
            get => selectedEvaluationMarker;
            // Writes the backing fields, not the other setters, so changing one selection does not
            // recurse through the others.
            set
            {
                selectedEvaluationMarker = value;
                this.selectedMarker = value;

                if (value != null)
                {
                    // LastOrDefault over a list kept sorted by timestamp gives the latest record
                    // and frame at or before the evaluation; if none is that early, the result is
                    // null.
                    selectedRecordMarker = RecordMarker.LastOrDefault(e => e.Timestamp <= value.Timestamp);
                    selectedFrameMarker = Frames.LastOrDefault(e => e.Timestamp <= value.Timestamp);
                }
                else
                {
                    selectedRecordMarker = null;
                    selectedFrameMarker = null;
                }

                // Runs even for null, which clears every per-camera frame together with the frame
                // and record selections.
                SyncCameraFrameMarkers(value);
                OnAllMarkerChanged();
            }
        }
        public int SelectedEvaluationMarkerIndex { get; set; }
        public ObservableCollection<EvaluationMarker> EvaluationMarker { get; set; }
        /// <summary>
        /// Inserts in timestamp order, but a marker with the same timestamp and bib as an existing
        /// one is dropped entirely, including from the Timeline.
        /// </summary>
        public void AddEvaluationMarker(EvaluationMarker evaluationMarker)
        {
            // only add evaluation if it is not already added - as timestamp is measured at 1/1000!!!
            bool added = false;
            // Scans from the end, since new markers are usually the latest. The test is a strict
            // <, so entries with an equal timestamp are passed over and all of them are checked
            // for a duplicate bib. Example: [1.0, 5.0/A, 5.0/B] plus 5.0/C is inserted at index 1,
            // before the equal ones.
            for (int i = EvaluationMarker.Count - 1; i >= 0; i--)
            {
                if (EvaluationMarker[i].Timestamp.Value == evaluationMarker.Timestamp.Value && EvaluationMarker[i].Bib == evaluationMarker.Bib)
                {
                    return;
                }

                if (EvaluationMarker[i].Timestamp < evaluationMarker.Timestamp)
                {
                    EvaluationMarker.Insert(i + 1, evaluationMarker);
                    added = true;
                    break;
                }
            }
            // Reached when the list is empty or every marker is later, so the new marker goes
            // first.
            if (!added)
            {
                EvaluationMarker.Insert(0, evaluationMarker);
            }
            AddMarker(evaluationMarker);
        }
        public void GoToFirstEvaluationMarker()
        {
            SelectedEvaluationMarker = EvaluationMarker.FirstOrDefault();
        }
        public void GoToLastEvaluationMarker()
        {
            SelectedEvaluationMarker = EvaluationMarker.LastOrDefault();
        }
        /// <summary>
        /// Compacts each camera database in turn; a failure on one camera is reported and the loop
        /// continues with the next.
        /// </summary>
        public void ShrinkDatabase()
        {
            for (int i = 0; i < cameraDatabases.Length; i++)
            {
                ShrinkDatabase(i);
            }
        }
        public void ShrinkDatabase(int cameraIndex)
        {
            try
            {
                // LiteDB's Rebuild rewrites the data file to reclaim space left by deleted
                // documents such as removed frames.
                this.cameraDatabases[cameraIndex].Rebuild();
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to shrink database for images on camera " + (cameraIndex + 1), "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// With nothing selected this starts at the first marker; at the last marker it does
        /// nothing rather than wrap around.
        /// </summary>
        public void GoToNextEvaluationMarker()
        {
            int index = EvaluationMarker.IndexOf(SelectedEvaluationMarker);
            if (index < 0)
            {
                GoToFirstEvaluationMarker();
            }
            else if (index < EvaluationMarker.Count - 1)
            {
                SelectedEvaluationMarker = EvaluationMarker[index + 1];
            }
        }
        public void GoToPreviousEvaluationMarker()
        {
            int index = EvaluationMarker.IndexOf(SelectedEvaluationMarker);
            if (index < 0)
            {
                GoToLastEvaluationMarker();
            }
            else if (index > 0)
            {
                SelectedEvaluationMarker = EvaluationMarker[index - 1];
            }
        }
        public void GoToNextEvaluationMarker(string bib)
        {
            // SelectedEvaluationMarkerIndex is the 1-based position, so Skip starts just after the
            // current marker. With the third marker selected (index 2, position 3), the search
            // starts at index 3. With nothing selected the position is 0, and the search covers
            // the whole list. If no later marker has this bib, the selection is cleared.
            var evaluationMarker = EvaluationMarker.Skip(SelectedEvaluationMarkerIndex).FirstOrDefault(m => m.Bib == bib);
            SelectedEvaluationMarker = evaluationMarker;
        }
        #endregion
        #region Record Markers
        [XmlIgnore]
        public RecordMarker SelectedRecordMarker
        {
            get => selectedRecordMarker;
            set
            {
                selectedRecordMarker = value;
                this.selectedMarker = value;

                // Unlike the evaluation setter, a null record marker leaves the frame, evaluation
                // and per-camera selections unchanged.
                if (value != null)
                {
                    Time timestamp = value.Timestamp;
                    selectedEvaluationMarker = EvaluationMarker.LastOrDefault(e => e.Timestamp <= timestamp);
                    selectedFrameMarker = Frames.LastOrDefault(e => e.Timestamp <= timestamp);
                    SyncCameraFrameMarkers(value);
                }
                OnAllMarkerChanged();
            }
        }
        public int SelectedRecordMarkerIndex { get; set; }
        public ObservableCollection<RecordMarker> RecordMarker { get; set; }
        /// <summary>
        /// Inserts after every marker with an equal or earlier timestamp, so equal timestamps keep
        /// arrival order. No duplicate check is made here.
        /// </summary>
        internal void AddRecordMarker(RecordMarker recordMarker)
        {
            bool added = false;
            for (int i = RecordMarker.Count - 1; i >= 0; i--)
            {
                if (RecordMarker[i].Timestamp <= recordMarker.Timestamp)
                {
                    RecordMarker.Insert(i + 1, recordMarker);
                    added = true;
                    break;
                }
            }
            if (!added)
            {
                RecordMarker.Insert(0, recordMarker);
            }
            AddMarker(recordMarker);
        }

        /// <summary>
        /// Removes the frame from the lists before choosing a new selection, so the search over
        /// Frames can no longer return the deleted frame.
        /// </summary>
        public void DeleteFrame(FrameMarker frame)
        {
            Frames.Remove(frame);
            Timeline.Remove(frame);
            // The selection is touched only if the deleted frame was shown anywhere, including as
            // one camera's synchronized frame.
            if (selectedMarker == frame || selectedFrameMarker == frame || selectedCameraFrameMarkers.Contains(frame))
            {
                // If the deleted frame was the main selection, or nothing was selected, the latest
                // remaining frame at or before it is selected. Otherwise the current marker is
                // reassigned, which re-runs its setter and replaces the stale per-camera frame.
                SelectedMarker = (selectedMarker == frame || selectedMarker == null) ? Frames.LastOrDefault(e => e.Timestamp <= frame.Timestamp) : selectedMarker;
            }
            // In database mode both the metadata entry and the image document are deleted by the
            // same id. Removing only one would make the counts differ, which triggers the repair
            // prompt on the next open.
            if (UsesDatabaseForImages)
            {
                var cold = metadataCollections[frame.CameraIndex];
                cold.Delete(frame.Filename);
                var col = bytesCollections[frame.CameraIndex];
                col.Delete(frame.Filename);
            }
            else
            {
                File.Delete(frame.Filename);
            }
        }
        public void GoToFirstRecordMarker()
        {
            SelectedRecordMarker = RecordMarker.FirstOrDefault();
        }
        public void GoToLastRecordMarker()
        {
            SelectedRecordMarker = RecordMarker.LastOrDefault();
        }
        public void GoToNextRecordMarker()
        {
            int index = RecordMarker.IndexOf(SelectedRecordMarker);
            if (index < 0)
            {
                GoToFirstRecordMarker();
            }
            else if (index < RecordMarker.Count - 1)
            {
                SelectedRecordMarker = RecordMarker[index + 1];
            }
        }
        public void GoToPreviousRecordMarker()
        {
            int index = RecordMarker.IndexOf(SelectedRecordMarker);
            if (index < 0)
            {
                GoToLastRecordMarker();
            }
            else if (index > 0)
            {
                SelectedRecordMarker = RecordMarker[index - 1];
            }
        }
        #endregion
        #region Frames
        [XmlIgnore]
        public FrameMarker SelectedFrameMarker
        {
            get => selectedFrameMarker;
            // A null frame clears the per-camera frames, but the evaluation and record selections
            // stay as they were.
            set
            {
                selectedFrameMarker = value;
                this.selectedMarker = value;
                SyncCameraFrameMarkers(value);
                if (value != null)
                {
                    selectedEvaluationMarker = EvaluationMarker.LastOrDefault(e => e.Timestamp <= value.Timestamp);
                    selectedRecordMarker = RecordMarker.LastOrDefault(e => e.Timestamp <= value.Timestamp);
                }
                OnAllMarkerChanged();
            }
        }

        /// <summary>
        /// Frames is sorted by timestamp, so FirstOrDefault gives each camera's earliest frame at
        /// or after the marker. Example: a marker at 10.500 with camera 0 frames at 10.480 and
        /// 10.520 selects 10.520. A camera with no later frame gets null.
        /// </summary>
        private void SyncCameraFrameMarkers(Marker value)
        {
            if (value != null)
            {
                for (int cameraIndex = 0; cameraIndex < selectedCameraFrameMarkers.Length; cameraIndex++)
                    selectedCameraFrameMarkers[cameraIndex] = Frames.FirstOrDefault(e => e.CameraIndex == cameraIndex && e.Timestamp >= value.Timestamp);
            }
            else
            {
                for (int cameraIndex = 0; cameraIndex < selectedCameraFrameMarkers.Length; cameraIndex++)
                    selectedCameraFrameMarkers[cameraIndex] = null;
            }
        }

        public int SelectedFrameMarkerIndex { get; set; }

        [XmlIgnore]
        public ObservableCollection<FrameMarker> Frames { get; set; }

        public void SetTargetTimeMarker(Marker marker)
        {
            SetTargetTime(marker.Timestamp);
        }
        /// <summary>
        /// Stores the new target time, then asks each shown per-camera frame to refresh its target
        /// and start times; empty slots are skipped.
        /// </summary>
        public void SetTargetTime(Time time)
        {
            TargetTime = time;
            foreach (var m in selectedCameraFrameMarkers)
                m?.UpdateTargetAndStartTime();
        }
        /// <summary>
        /// Adds a database frame. Loading passes frameIsInOrder to append directly, while live
        /// recording inserts by timestamp. Afterwards the frame may select itself, following the
        /// auto-show settings or a scheduled timestamp.
        /// </summary>
        private void AddFrame(int cameraIndex, ReducedDatabaseFrame databaseFrame, bool frameIsInOrder = false)
        {
            // The id is read like a file name: extension removed, '-' replaced by ':', then split
            // on ';'. Example: "10-15-30;7" becomes "10:15:30;7", so the time text is "10:15:30"
            // and the sequence is 7. Without a ';' part the sequence stays 0, and an unparsable
            // one also gives 0.
            string fileTimestamp = Path.GetFileNameWithoutExtension(databaseFrame.Id).Replace("-", ":");
            var fileparts = fileTimestamp.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            Time timestamp = new Time(fileparts[0], true);
            int sequence = 0;
            if (fileparts.Length > 1)
            {
                int.TryParse(fileparts[1], out sequence);
            }
            var frame = new FrameMarker()
            {
                Filename = databaseFrame.Id,
                Timestamp = timestamp,
                CameraIndex = cameraIndex,
                SequenceNr = sequence,
            };

            // added for photofinish
            var photoFinishCamera = cameraManager.Cameras.FirstOrDefault(c => c is DaldemexOptiC3Camera);
            // Frames from a camera index beyond the configured cameras get no camera, so they are
            // never treated as photo-finish frames.
            CameraCapture cam = null;
            if (cameraIndex < cameraManager.Cameras.Count)
                cam = cameraManager.Cameras[cameraIndex];
            {
                if (frameIsInOrder)
                {
                    Frames.Add(frame);
                    if (cam != null && cam == photoFinishCamera)
                    {
                        PhotofinishFrames.Add(new PhotofinishFrame(this, frame));
                    }
                }
                else
                {
                    // Scans back from the end to the last frame not later than this one, so a
                    // frame that arrives in order costs one comparison. Equal timestamps keep
                    // arrival order.
                    bool added = false;
                    for (int i = Frames.Count - 1; i >= 0; i--)
                    {
                        if (Frames[i].Timestamp <= frame.Timestamp)
                        {
                            Frames.Insert(i + 1, frame);
                            if (cam != null && cam == photoFinishCamera)
                            {
                                // Counting the photo-finish frames not later than the new one
                                // gives its sorted position. Example: with frames at 1, 2 and 4, a
                                // frame at 3 gets count 2 and is inserted at index 2.
                                PhotofinishFrames.Insert(PhotofinishFrames.Count(f => f.Timestamp <= frame.Timestamp), new PhotofinishFrame(this, frame));
                            }
                            added = true;
                            break;
                        }
                    }
                    if (!added)
                    {
                        Frames.Insert(0, frame);
                        if (cam == photoFinishCamera)
                        {
                            PhotofinishFrames.Insert(PhotofinishFrames.Count(f => f.Timestamp <= frame.Timestamp), new PhotofinishFrame(this, frame));
                        }
                    }
                }
            }
            // The Timeline is always updated by timestamp, even while Frames is being appended in
            // order during loading.
            AddMarker(frame);
            // A scheduled timestamp takes priority. Until it is reached, the automatic jump to a
            // new recording is not evaluated.
            if (ScheduleShowSelectedFrameForTimestamp == null)
            {
                // Auto-show acts once per record marker: only when a record marker is selected,
                // and only when it is not the one last shown this way.
                if ((cameraManager.Settings.ShowLastRecordingAutomatically || cameraManager.Settings.ShowNextRecordingOnly) &&
                    selectedRecordMarker != lastAutoShownRecordMarker &&
                    selectedRecordMarker != null)
                {
                    // Jumps only if the view has not yet moved past the record marker, and only to
                    // the first frame recorded after it.
                    if (selectedFrameMarker == null || selectedFrameMarker.Timestamp < selectedRecordMarker.Timestamp)
                    {
                        if (frame.Timestamp > selectedRecordMarker.Timestamp)
                        {
                            lastAutoShownRecordMarker = selectedRecordMarker;
                            SelectedFrameMarker = frame;
                            // ShowNextRecordingOnly is single-use: it clears itself and also turns
                            // off continuous auto-show. With only ShowLastRecordingAutomatically
                            // set, auto-show stays on for later record markers.
                            if (cameraManager.Settings.ShowNextRecordingOnly)
                            {
                                cameraManager.Settings.ShowLastRecordingAutomatically = false;
                            }
                            cameraManager.Settings.ShowNextRecordingOnly = false;
                        }
                    }
                }
            }
            else if (frame.Timestamp >= ScheduleShowSelectedFrameForTimestamp)
            {
                // The first frame at or after the scheduled timestamp is selected and the schedule
                // is cleared, so it fires once; the same single-use settings reset follows.
                cameraManager.Logging.Log($"Showing offset frame at {frame.Timestamp}.", false);
                SelectedFrameMarker = frame;
                ScheduleShowSelectedFrameForTimestamp = null;
                if (cameraManager.Settings.ShowNextRecordingOnly)
                {
                    cameraManager.Settings.ShowLastRecordingAutomatically = false;
                }
                cameraManager.Settings.ShowNextRecordingOnly = false;
            }
        }

        /// <summary>
        /// Adds a frame read from a JPEG file, using the same name parsing as the database variant.
        /// It always inserts by timestamp, because Directory.GetFiles gives no guaranteed order,
        /// and it has no scheduled-timestamp branch.
        /// </summary>
        private void AddFrame(int cameraIndex, string filename)
        {
            string fileTimestamp = Path.GetFileNameWithoutExtension(filename).Replace("-", ":");
            var fileparts = fileTimestamp.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            Time timestamp = new Time(fileparts[0], true);
            int sequence = 0;
            if (fileparts.Length > 1)
            {
                int.TryParse(fileparts[1], out sequence);
            }

            var frame = new FrameMarker() { Filename = filename, Timestamp = timestamp, CameraIndex = cameraIndex, SequenceNr = sequence };

            var photoFinishCamera = cameraManager.Cameras.FirstOrDefault(c => c is DaldemexOptiC3Camera);
            CameraCapture cam = null;
            if (cameraIndex < cameraManager.Cameras.Count)
                cam = cameraManager.Cameras[cameraIndex];

            {
                bool added = false;
                for (int i = Frames.Count - 1; i >= 0; i--)
                {
                    if (Frames[i].Timestamp <= frame.Timestamp)
                    {
                        Frames.Insert(i + 1, frame);
                        if (cam != null && cam == photoFinishCamera)
                        {
                            PhotofinishFrames.Insert(PhotofinishFrames.Count(f => f.Timestamp <= frame.Timestamp), new PhotofinishFrame(this, frame));
                        }
                        added = true;
                        break;
                    }
                }
                if (!added)
                {
                    Frames.Insert(0, frame);
                    if (cam == photoFinishCamera)
                    {
                        PhotofinishFrames.Insert(PhotofinishFrames.Count(f => f.Timestamp <= frame.Timestamp), new PhotofinishFrame(this, frame));
                    }
                }
            }
            AddMarker(frame);
            // The same once-per-record-marker auto-show rule as in the database variant, including
            // the single-use reset of ShowNextRecordingOnly.
            if ((cameraManager.Settings.ShowLastRecordingAutomatically || cameraManager.Settings.ShowNextRecordingOnly) &&
                selectedRecordMarker != lastAutoShownRecordMarker &&
                selectedRecordMarker != null)
            {
                if (selectedFrameMarker == null || selectedFrameMarker.Timestamp < selectedRecordMarker.Timestamp)
                {
                    if (frame.Timestamp > selectedRecordMarker.Timestamp)
                    {
                        lastAutoShownRecordMarker = selectedRecordMarker;
                        SelectedFrameMarker = frame;
                        if (cameraManager.Settings.ShowNextRecordingOnly)
                        {
                            cameraManager.Settings.ShowLastRecordingAutomatically = false;
                        }
                        cameraManager.Settings.ShowNextRecordingOnly = false;
                    }
                }
            }
        }
        public void GoToFirstFrame()
        {
            SelectedFrameMarker = Frames.FirstOrDefault();
        }
        public void GoToLastFrame()
        {
            SelectedFrameMarker = Frames.LastOrDefault();
        }
        public void GoToNextFrame(bool useKeyboardModifiers = true)
        {
            // Holding left Shift steps by 10 frames unless the caller disables keyboard modifiers,
            // for example for programmatic stepping.
            int increment = (useKeyboardModifiers && Keyboard.IsKeyDown(Key.LeftShift)) ? 10 : 1;
            int index = Frames.IndexOf(SelectedFrameMarker);
            if (index < 0)
            {
                GoToFirstFrame();
            }
            else if (index < Frames.Count - increment)
            {
                // The guard prevents a step past the end instead of clamping. With 25 frames at
                // index 16 and a step of 10, nothing moves; at index 14 the step lands on index
                // 24.
                SelectedFrameMarker = Frames[index + increment];
            }
        }
        public void GoToPreviousFrame(bool useKeyboardModifiers = true)
        {
            int increment = (useKeyboardModifiers && Keyboard.IsKeyDown(Key.LeftShift)) ? 10 : 1;
            int index = Frames.IndexOf(SelectedFrameMarker);
            if (index < 0)
            {
                GoToLastFrame();
            }
            else if (index > increment - 1)
            {
                // Moves back only if a full step fits: index must be at least the step size, so
                // from index 7 a 10-frame step does nothing.
                SelectedFrameMarker = Frames[index - increment];
            }
        }
        /// <summary>
        /// Selects the earliest frame at or after the given time. If every frame is earlier, the
        /// result is null, which clears the frame selection.
        /// </summary>
        public void GoToNextFrame(Time time)
        {
            var frameMarker = Frames.FirstOrDefault(f => f.Timestamp >= time);
            SelectedFrameMarker = frameMarker;
        }
        public void GoToNextFrameWithRuntime(Time runtime)
        {
            // Frames without a computed runtime are skipped. Null again clears the selection when
            // no frame reaches the runtime.
            var frameMarker = Frames.FirstOrDefault(f => f.RuntimeToStartTime != null && f.RuntimeToStartTime >= runtime);
            SelectedFrameMarker = frameMarker;
        }
        #endregion
        #region CurrentMarker
        [XmlIgnore]
        public FrameMarker[] SelectedCameraFrameMarkers { get => selectedCameraFrameMarkers; set => selectedCameraFrameMarkers = value; }
        [XmlIgnore]
        public Marker SelectedMarker
        {
            get => selectedMarker;
            set
            {
                // Routes by marker type to the matching setter, which sets selectedMarker again
                // and updates the related selections. Null goes down the frame branch, which
                // clears only the frame and per-camera selections.
                this.selectedMarker = value;
                if (selectedMarker is FrameMarker || selectedMarker == null)
                {
                    SelectedFrameMarker = selectedMarker as FrameMarker;
                }
                else if (selectedMarker is RecordMarker || selectedMarker == null)
                {
                    SelectedRecordMarker = selectedMarker as RecordMarker;
                }
                else if (selectedMarker is EvaluationMarker || selectedMarker == null)
                {
                    SelectedEvaluationMarker = selectedMarker as EvaluationMarker;
                }
                OnPropertyChanged(nameof(SelectedMarker));
            }
        }
        public int SelectedMarkerIndex { get; set; }

        /// <summary>
        /// Keeps the Timeline sorted by timestamp. It appends when the caller guarantees order, and
        /// otherwise inserts after the last marker with an equal or earlier time; an empty list
        /// gets the marker at index 0.
        /// </summary>
        private void AddMarker(Marker marker, bool frameIsInOrder = false)
        {
            if (frameIsInOrder)
            {
                Timeline.Add(marker);
            }
            else
            {
                for (int i = Timeline.Count - 1; i >= 0; i--)
                {
                    if (Timeline[i].Timestamp <= marker.Timestamp)
                    {
                        Timeline.Insert(i + 1, marker);
                        return;
                    }
                }
                Timeline.Insert(0, marker);
            }
        }
        public void GoToFirstMarker()
        {
            SelectedMarker = Timeline.FirstOrDefault();
        }
        public void GoToLastMarker()
        {
            SelectedMarker = Timeline.LastOrDefault();
        }
        /// <summary>
        /// The Timeline mixes frames, record markers and evaluation markers, so this steps through
        /// all of them in time order. It stops at the end without wrapping.
        /// </summary>
        public void GoToNextMarker()
        {
            int index = Timeline.IndexOf(SelectedMarker);
            if (index < 0)
            {
                GoToFirstMarker();
            }
            else if (index < Timeline.Count - 1)
            {
                SelectedMarker = Timeline[index + 1];
            }
        }
        public void GoToPreviousMarker()
        {
            int index = Timeline.IndexOf(SelectedMarker);
            if (index < 0)
            {
                GoToLastMarker();
            }
            else if (index > 0)
            {
                SelectedMarker = Timeline[index - 1];
            }
        }
        #endregion
        /// <summary>
        /// Builds the path for a recorded frame as Camera{n}/&lt;time&gt;;&lt;sequence&gt;.jpg, the
        /// form that AddFrame splits back into timestamp and sequence. The folder is created only
        /// in file mode.
        /// </summary>
        internal string GetCameraFilename(int cameraIndex, RecordableFrame recordableFrame)
        {
            string folder = Path.Combine(CompetitionPath, "Camera" + cameraIndex);
            if (UsesDatabaseForImages == false && !Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            return Path.Combine(folder, recordableFrame.Timestamp.ToFileString() + ";" + recordableFrame.SequenceNr + ".jpg");
        }
        /// <summary>
        /// Returns each direct subfolder that holds at least one .idCamCompetition file, with paths
        /// as GetDirectories returned them.
        /// </summary>
        internal static List<string> GetCompetitions(string competitionPath)
        {
            var folders = Directory.GetDirectories(competitionPath);
            List<string> competitionFolders = new List<string>();
            foreach (var folder in folders)
            {
                if (Directory.GetFiles(Path.Combine(competitionPath, folder), "*.idCamCompetition").Length > 0)
                {
                    competitionFolders.Add(folder);
                }
            }
            return competitionFolders;
        }
        /// <summary>
        /// Whether this folder exists decides between file and database storage in OpenOrCreate.
        /// </summary>
        public string MainCameraPath => GetCameraPath(0);
        /// <summary>
        /// When set, AddFrame selects the first incoming frame at or after this time and then
        /// clears it back to null.
        /// </summary>
        public Time ScheduleShowSelectedFrameForTimestamp { get; set; }

        private Time _starttime;

        /// <summary>
        /// Raises a change event under the name "Starttime". Use SetStarttime to also refresh the
        /// shown per-camera frames.
        /// </summary>
        public Time Starttime
        {
            get => _starttime;
            set
            {
                _starttime = value;
                OnPropertyChanged("Starttime");
            }
        }
        public Time TargetTime { get; set; }
        [XmlIgnore]
        public int MaximumCameras { get; set; }
        public string GetCameraPath(int cameraIndex)
        {
            return Path.Combine(CompetitionPath, "Camera" + cameraIndex);
        }

        /// <summary>
        /// Same pattern as SetTargetTime: store the value, then refresh every shown per-camera
        /// frame that is not null.
        /// </summary>
        public void SetStarttime(Time time)
        {
            Starttime = time;
            foreach (var m in selectedCameraFrameMarkers)
            {
                m?.UpdateTargetAndStartTime();
            }
        }

        internal void OnFrameRecorded(int cameraIndex, DatabaseFrame databaseFrame)
        {
            // Dispatcher.Invoke runs AddFrame synchronously on the dispatcher thread, so the bound
            // collections change on that thread while the recording thread waits.
            cameraManager.dispatcher.Invoke(new Action(() =>
            {
                AddFrame(cameraIndex, databaseFrame, false);
            }), null);
        }
        /// <summary>
        /// Searches from the start of the list, unlike GoToNextEvaluationMarker(bib). If no marker
        /// has the bib, the selection is cleared.
        /// </summary>
        public void GoToFirstEvaluationMarker(string bib)
        {
            SelectedEvaluationMarker = EvaluationMarker.FirstOrDefault(m => m.Bib == bib);
        }
    }
}
