/*
 * Builds an OptiHeat from a legacy pair of files: a .RACE file of key:value header lines and a
 * same-named .txt file with one semicolon-separated competitor per line. Pairs reach
 * GetAndProcessHeatFromFile from the file dialog in QueryForRaceFile or from a FileSystemWatcher
 * on the configured folder. That method derives the partner name and parses only when both files
 * exist. ReadLegacyDataFile reads a .ddf file with the same line layout, with or without a .RACE
 * file beside it. The settings object comes from the OptiExchange and is shared, and the dialog
 * writes the last used folder back into it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.Xml.Serialization;
using evdaro.Competition;
using evdaro.Assorted;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Settings;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class LegacyRaceFilesImport
    {
        private OptiExchange optiExchange;
        private LegacyRaceFilesImportSettings settings;
        private FileSystemWatcher raceFileWatcher;

        public LegacyRaceFilesImport(OptiExchange optiExchange)
        {
            this.optiExchange = optiExchange;
            // Keeps the settings object present at construction; changes to that object are seen
            // here, but a later replacement of it is not.
            this.settings = optiExchange.Settings.LegacyRaceFilesImport;
        }

        private void InitializeMonitoring()
        {
            // Disposing any earlier watcher first keeps repeated calls from leaving two watchers
            // raising events for the same folder.
            StopMonitoring();

            // When monitoring is off or the folder is missing, raceFileWatcher stays null and
            // nothing is watched.
            if (settings.MonitorForRaceFileChanges)
            {
                if (Directory.Exists(settings.RaceFilesFolder))
                {
                    // No file filter is set, so every file in the folder raises events;
                    // GetAndProcessHeatFromFile drops names not ending in .RACE or txt.
                    raceFileWatcher = new FileSystemWatcher(settings.RaceFilesFolder);               
                    raceFileWatcher.IncludeSubdirectories = false;
                    raceFileWatcher.Changed += RaceFileWatcherOnChanged;
                    raceFileWatcher.Created += RaceFileWatcherOnCreated;
                    raceFileWatcher.Renamed += RaceFileWatcherOnRenamed;
                    raceFileWatcher.EnableRaisingEvents = true;

                    raceFileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite;
                }
            }
        }

        public void StopMonitoring()
        {
            // Handlers are detached and events switched off before disposal; nulling the field
            // makes a second call do nothing.
            if (raceFileWatcher != null)
            {
                raceFileWatcher.Changed -= RaceFileWatcherOnChanged;
                raceFileWatcher.Created -= RaceFileWatcherOnCreated;
                raceFileWatcher.Renamed -= RaceFileWatcherOnRenamed;
                raceFileWatcher.EnableRaisingEvents = false;
                raceFileWatcher.Dispose();
                raceFileWatcher = null;
            }
        }

        #region FileSystem event handling

        /// <summary>
        /// Create and rename events pass true and change events pass false; the flag is carried
        /// through GetAndProcessHeatFromFile into ProcessFileChanges.
        /// </summary>
        private void RaceFileWatcherOnRenamed(object sender, RenamedEventArgs e)
        {
            GetAndProcessHeatFromWatchedFile(e.FullPath, true);
        }

        private void RaceFileWatcherOnCreated(object sender, FileSystemEventArgs e)
        {
            GetAndProcessHeatFromWatchedFile(e.FullPath, true);
        }
        
        private void RaceFileWatcherOnChanged(object sender, FileSystemEventArgs e)
        {         
            GetAndProcessHeatFromWatchedFile(e.FullPath, false);
        }

        /// <summary>
        /// Watcher events run on a pool thread, where an exception would end the process.
        /// </summary>
        private void GetAndProcessHeatFromWatchedFile(string filepath, bool queryForNewHeat)
        {
            try
            {
                GetAndProcessHeatFromFile(filepath, queryForNewHeat);
            }
            catch (Exception)
            {
                // The file may still be locked by its writer or hold unreadable content; a later
                // change event reads the pair again.
            }
        }

        /// <summary>
        /// Finds the partner of either file of a pair by trimming the last four characters and
        /// adding the other extension, then parses only when both exist; any other name, or a
        /// missing partner, gives null.
        /// </summary>
        internal OptiHeat GetAndProcessHeatFromFile(string filepath, bool queryForNewHeat)
        {
            string filenameRace;
            string filenameTxt;
            
            // The suffix tests are case-sensitive. D:\Meet\A.RACE loses four characters to
            // D:\Meet\A. and becomes D:\Meet\A.txt; D:\Meet\A.txt becomes D:\Meet\A plus .RACE.
            if (filepath.EndsWith(".RACE"))
            {
                filenameRace = filepath;
                filenameTxt = filepath.Substring(0, filepath.Length - 4) + "txt";
            }

            else if (filepath.EndsWith("txt"))
            {
                filenameRace = filepath.Substring(0, filepath.Length - 4) + ".RACE";
                filenameTxt = filepath;
            }
            else
                return null;

            // A lone .RACE yields null; when its .txt appears later, the Created event for that
            // file reads the pair.
            if (File.Exists(filenameRace) && File.Exists(filenameTxt))
            {
                return ProcessFileChanges(filenameRace, filenameTxt, queryForNewHeat);
            }
            return null;
        }

        #endregion

        public OptiHeat QueryForRaceFile()
        {
            OpenFileDialog dlg = new OpenFileDialog(); 
            dlg.Title = "Select Legacy Race file"; 
            dlg.Filter = "Legacy Race File |*.RACE|Backup|*.txt";
            dlg.InitialDirectory = settings.MostRecentDirectory;

            // ShowDialog returns a nullable bool and only an explicit true counts, so a cancelled
            // or closed dialog returns null.
            if (Nullable.Equals(dlg.ShowDialog(), true))
            {
                OptiHeat optiHeat = GetAndProcessHeatFromFile(dlg.FileName, true);
                // The folder is remembered after parsing, so a parse that throws leaves it
                // unchanged, while a pair with a missing partner still updates it.
                settings.MostRecentDirectory = Path.GetDirectoryName(dlg.FileName);
                return optiHeat;
            }

            return null;
        }

        private OptiHeat ProcessFileChanges(string raceFilename, string txtFilename, bool queryForNewHeat)
        {
            return GetHeatFromRaceFile(raceFilename, txtFilename);
        }

        public OptiHeat GetHeatFromRaceFile(string raceFilename, string txtFilename)
        {
            // Only the .RACE name is checked, case-sensitively; a missing .txt surfaces later as
            // the StreamReader's FileNotFoundException.
            if (!File.Exists(raceFilename) || !raceFilename.EndsWith(".RACE"))
            {
                throw new FileNotFoundException("Invalid race file name");
            }

            OptiHeat heat = new OptiHeat();
            // Defaults taken before parsing: the name is the file name without extension and Tag
            // is the full .RACE path; a name line replaces the name only when
            // UseFilenameAsHeatName is false.
            heat.HeatName = Path.GetFileNameWithoutExtension(raceFilename);
            heat.Tag = raceFilename;

            string[] friendlyNamesParseLine = new string[] {":"};
            using (StreamReader reader = new StreamReader(raceFilename, Encoding.Default))
            {
                while (reader.Peek() > -1)
                {
                    // A line with no colon yields one part: an unknown key skips it, but a known
                    // key then throws when reading parts[1].
                    string[] parts = reader.ReadLine().Split(friendlyNamesParseLine, 2, StringSplitOptions.None);

                    // Key matching ignores case; the value is everything after the first ":".
                    switch (parts[0].ToLower())
                    {
                        case "ev":
                            heat.Nr = parts[1].ToBib();
                            break;
                        case "st":
                            heat.ScheduledStarttime = new Time(parts[1], true);
                            break;
                        case "wind":
                            // The ToBib result is cast straight to the enum; a number with no
                            // named member reaches the converter's default branch and throws
                            // ArgumentOutOfRangeException.
                            var windMeasurement = (LegacyWindMeasurements) parts[1].ToBib();

                            heat.WindMeasurement = ConvertLegacyWindMeasurementToOptiExchangeWindMeasurement(windMeasurement);
                            break;
                        case "dist":
                            heat.DistanceMeters = parts[1].ToBib();
                            break;
                        case "name":
                            // Reads the flag through optiExchange.Settings on each name line, not
                            // through the settings field captured in the constructor.
                            if (!optiExchange.Settings.LegacyRaceFilesImport.UseFilenameAsHeatName)
                            {
                                heat.HeatName = parts[1];
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            string[] parts2 = new string[] {";"};

            // The competitor file is read as ISO-8859-1, unlike the .RACE file above, which uses
            // Encoding.Default.
            using (StreamReader reader = new StreamReader(txtFilename, Encoding.GetEncoding("iso-8859-1")))
            {
                while (reader.Peek() > -1)
                {
                    string[] parts = reader.ReadLine().Split(parts2, StringSplitOptions.None);

                    // Lines with fewer than seven fields are skipped without notice, and field 0
                    // is never read. For x;12;3;Doe;Jane;Club;1990 the competitor gets bib 12,
                    // lane 3, and the rest in order.
                    if (parts.Length >= 7)
                    {
                        var competitor = new OptiCompetitorResults();
                        heat.Competitors.Add(competitor);

                        int num = 0;
                        // A bib or lane that does not parse as an integer becomes 0.
                        int.TryParse(parts[1], out num);
                        competitor.Bib = num;
                        num = 0;
                        int.TryParse(parts[2], out num);
                        competitor.Lane = num;
                        competitor.Lastname = parts[3];
                        competitor.Firstname = parts[4];
                        competitor.Club = parts[5];
                        competitor.YearOrBirthday = parts[6];

                        // If minimum required parts of txt line are there, include nation.
                        if (parts.Length > 19)
                        {
                            competitor.Nation = parts[19];
                        }
                    }
                }
            }

            return heat;
        }

        /// <summary>
        /// Reads a legacy result file (.ddf): its lines have the layout of the .txt beside a
        /// .RACE file. The heat header comes from a .RACE file of the same name when there is one;
        /// otherwise the heat is named after the file.
        /// </summary>
        internal OptiHeat ReadLegacyDataFile(string filename, bool queryForNewHeat)
        {
            // D:\Meet\A.ddf becomes D:\Meet\A.RACE; when that file exists, GetHeatFromRaceFile
            // reads it with the .ddf taking the place of the .txt half.
            string raceFilename = Path.ChangeExtension(filename, ".RACE");
            if (File.Exists(raceFilename))
            {
                return GetHeatFromRaceFile(raceFilename, filename);
            }

            OptiHeat heat = new OptiHeat { HeatName = Path.GetFileNameWithoutExtension(filename), Tag = filename };
            foreach (string line in File.ReadAllLines(filename, Encoding.GetEncoding("iso-8859-1")))
            {
                string[] parts = line.Split(';');
                if (parts.Length >= 7)
                {
                    // Unlike GetHeatFromRaceFile, bib and lane go through ToBib here, and Nation
                    // is set to an empty string when the line has fewer than twenty fields.
                    heat.Competitors.Add(new OptiCompetitorResults { Bib = parts[1].ToBib(), Lane = parts[2].ToBib(), Lastname = parts[3], Firstname = parts[4], Club = parts[5], YearOrBirthday = parts[6], Nation = parts.Length > 19 ? parts[19] : "" });
                }
            }
            return heat;
        }

        private static WindMeasurements ConvertLegacyWindMeasurementToOptiExchangeWindMeasurement(LegacyWindMeasurements windMeasurement)
        {
            // The four legacy values without a defined duration all become
            // Measurement_AccordingToParameters; TwentySeconds maps to a 10-second measurement
            // after a 10-second delay, 10 + 10 = 20.
            switch (windMeasurement)
            {
                case LegacyWindMeasurements.Unknown:
                case LegacyWindMeasurements.NoFunction1:
                case LegacyWindMeasurements.NoFunction2:
                case LegacyWindMeasurements.NoMeasurement:
                    return WindMeasurements.Measurement_AccordingToParameters;
                
                case LegacyWindMeasurements.TwentySeconds:
                    return WindMeasurements.Measurement_10SecondsWith10SecondsDelay;

                case LegacyWindMeasurements.ThirteenSeconds:
                    return WindMeasurements.Measurement_13Seconds;

                case LegacyWindMeasurements.TenSeconds:
                    return WindMeasurements.Measurement_10Seconds;

                case LegacyWindMeasurements.FiveSeconds:
                    return WindMeasurements.Measurement_5Seconds;

                // Any value not listed, such as an unnamed number cast from the race file, throws.
                default:
                    throw new ArgumentOutOfRangeException(nameof(windMeasurement), windMeasurement, null);
            }
        }
    }

    [TypeConverter(typeof(ExpandableConverter<global::evdaro.AdditionalTimingLibrary.OptiExchange.LegacyRaceFilesImportSettings>))]
    public class LegacyRaceFilesImportSettings
    {
        
        /// <summary>
        /// ReadOnly(true) only marks these three as not editable in a property grid; code still
        /// sets them, as QueryForRaceFile does with MostRecentDirectory.
        /// </summary>
        [ReadOnly(true)]
        public string MostRecentDirectory { get; set; }

        [ReadOnly(true)]
        public bool MonitorForRaceFileChanges { get; set; }

        [ReadOnly(true)]
        public string RaceFilesFolder { get; set; }

        /// <summary>
        /// Defaults to true, so a name line in a .RACE file is ignored unless this is turned off.
        /// </summary>
        public bool UseFilenameAsHeatName { get; set; } = true;

        public override string ToString()
        {
            return "";
        }
    }
}
