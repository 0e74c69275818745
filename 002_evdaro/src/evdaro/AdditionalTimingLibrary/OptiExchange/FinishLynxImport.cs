/*
 * Imports a Finish Lynx event file into an OptiMeet. The file is opened as plain text or unwrapped
 * from an XML package, and its tab-separated lines become heats and competitors. Optional
 * companion files with the same base name then add club, code and gender per bib, and a start
 * value per heat. Heats are grouped into sessions by event id and into events by round id, and
 * repeated names get numbered suffixes. FinishLynxImportSettings steers column mapping, grouping
 * and the remembered folder; QueryForEventFile is the interactive entry point and ProcessEventFile
 * does the work for a known path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Competition;
using Microsoft.Win32;
using System.Xml.Linq;
using evdaro.AdditionalTimingLibrary.OptiExchange.Misc;
using evdaro.AdditionalTimingLibrary.OptiExchange.Localization;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class FinishLynxImport
    {
        OptiExchange opti;
        internal FinishLynxImportSettings settings;
        /// <summary>
        /// Split with StringSplitOptions.None, so consecutive tabs yield empty tokens and every
        /// column keeps its index.
        /// </summary>
        string[] St = new string[] { "\t" };

        public FinishLynxImport(OptiExchange optiExchange)
        {
            opti = optiExchange;
            // Holds the same settings object as the OptiExchange settings, so the directory
            // written later is visible there too.
            settings = optiExchange.Settings.FinishLynxImport;
        }
        
        public OptiMeet QueryForEventFile()
        {
            var dialog = new OpenFileDialog();
            dialog.Title = Strings.SelectEventPlainTextFile;
            dialog.Filter = Strings.PlainTextFiles;
            dialog.InitialDirectory = settings.MostRecentDirectory;
            // ShowDialog returns a nullable bool; cancelling or closing the dialog makes this
            // method return null.
            if (dialog.ShowDialog() == true)
            {
                var meet = ProcessEventFile(dialog.FileName);                
                // Stored only after the file parsed without throwing, so a failed import leaves
                // the previous folder in place.
                settings.MostRecentDirectory = Path.GetDirectoryName(dialog.FileName);
                if (settings.IgnoreMeetName)
                    meet.Name = null;
                return meet;
            }                        
            return null;
        }

        public OptiMeet ProcessEventFile(string filename)
        {
            // The reader is only needed for parsing and is disposed before the meet is returned.
            using(var reader = ReaderForFile(filename))
            {
                List<OptiHeat> heats = ExtractOptiHeatsFromEventFile(filename, reader);
                OptiMeet meet = ToOptiMeet(heats, filename);
                return meet;
            }
        }

        private TextReader ReaderForFile(string filename)
        {
            if (filename.EndsWith(".finishlynx-eventfile", StringComparison.InvariantCultureIgnoreCase))
            {
                // Uses the system default encoding unless the file starts with a byte order mark,
                // which then wins.
                return new StreamReader(filename, System.Text.Encoding.Default, true);
            }
            else if (filename.EndsWith(".fxpkg", StringComparison.InvariantCultureIgnoreCase))
            {
                var doc = XDocument.Load(new StreamReader(filename));
                // Takes the text content of the first child element under the document's first
                // node; that text is itself an event file.
                var contents = ((doc.FirstNode as XElement)?.FirstNode as XElement)?.Value;
                return new StringReader(contents);
            }
            else
            {
                throw new NotSupportedException("Unsupported Finish Lynx file format. Please use the standard Finish Lynx import procedure for this type of Finish Lynx file.");
            }
        }

        private List<OptiHeat> ExtractOptiHeatsFromEventFile(string filename, TextReader reader)
        {
            List<OptiHeat> heats = new List<OptiHeat>();
            OptiHeat heat = null;
            // Each line is classified by its start: blank and "$" lines are skipped, competitor
            // lines attach to the latest heat, and anything else is a heat header.
            while (reader.Peek() >= 0)
            {
                string line = reader.ReadLine();
                if (string.IsNullOrEmpty(line.Trim()))
                    continue;
                else if (line.StartsWith("$"))
                    continue;
                else if (line.StartsWith("OptiTrack")
                    || line.StartsWith("OptiStart")
                    || line[0] == '\t')
                {
                    // Competitor lines that appear before any valid header are dropped.
                    if (heat != null)
                        ImportCompetitor(heat, line);
                }
                else
                {
                    heat = NewHeatFromLine(line);
                    // A header with fewer than four columns yields null; heat stays null, so the
                    // competitor lines after it are dropped until the next valid header.
                    if (heat == null) continue;
                    heats.Add(heat);
                }
            }
            // Both companion passes run after all heats exist, because they look up competitors by
            // bib and heats by tag.
            ImportPrecisionTimes(filename, heats);
            ApplyPrecisionStartTimesTo(filename, heats);
            return heats;
        }

        private OptiMeet ToOptiMeet(List<OptiHeat> heats, string filename)
        {

            OptiMeet meet = new OptiMeet();
            meet.Tag = OptiMeetTag.FinishlynxEventFile;
            meet.Name = Path.GetFileName(filename);
            OptiSession session = new OptiSession { Name = "Meet" };
            OptiEvent evt = null;
            FinishLynxTag previousFLtag = null;
            foreach (var heat in heats)
            {
                FinishLynxTag flTag = FinishLynxTag.FromOptiHeat(heat);
                // new session
                if (session == null || previousFLtag == null || previousFLtag.EventId.ToString() != flTag.EventId.ToString())
                {
                    session = new OptiSession { Tag = flTag.ToEventTag() };
                    meet.Sessions.Add(session);
                    session.Name = "Event " + flTag.EventId + " (Events)";
                    // The session date comes from its first heat; an unset date falls back to the
                    // current time.
                    session.Date = heat.Date;
                    if (session.Date == DateTime.MinValue)
                        session.Date = DateTime.Now;
                    evt = null;
                }
                // new opti event
                if (evt == null || previousFLtag == null || previousFLtag.RoundId.ToString() != flTag.RoundId.ToString())
                {
                    // With MapRoundIdsToEvents off, a round change keeps the current event, so
                    // every heat of one event id lands in a single OptiEvent.
                    if (settings.MapRoundIdsToEvents || evt == null)
                    {
                        evt = new OptiEvent { Tag = flTag.ToRoundTag() };
                        session.Events.Add(evt);
                        evt.Name = heat.EventName ?? "Round " + flTag.RoundId + " (Events)";
                    }
                }
                evt.Heats.Add(heat);
                // FullName is built here, so the suffixes added in the next pass do not appear in
                // it.
                heat.FullName = session.Name + " - " + evt.Name + " - " + heat.HeatName;
                previousFLtag = flTag;
            }
            int index = 1;           
            foreach (var opSession in meet.Sessions)
            {
                // Example: two sessions for event ids 5 and 7 become "Event 5 (Events) - Event 1"
                // and "Event 7 (Events) - Event 2"; a lone session keeps its name.
                if (meet.Sessions.Count > 1)
                    opSession.Name += " - Event " + index;
                index++;
                int evtIndex = 1;
                foreach (var opEvent in opSession.Events)
                {
                    if (opSession.Events.Count > 1)
                        opEvent.Name += " - Round " + evtIndex + " (Events)";
                    evtIndex++;
                    int heatIndex = 1;
                    foreach (OptiHeat heat in opEvent.Heats)
                    {
                        // Heats whose tag name equals this heat's name are numbered by their
                        // position in that list, starting at 1.
                        var sameNamedHeats = opEvent.Heats.Where(p => FinishLynxTag.FromOptiHeat(p).Name == heat.HeatName).ToList();
                        if (sameNamedHeats.Count > 1)
                            heat.HeatName += " - Round " + (sameNamedHeats.IndexOf(heat) + 1) + " (Events)";
                        heatIndex++;
                    }
                }
            }
            foreach (var opSession in meet.Sessions)
            {
                foreach (var opEvent in opSession.Events)
                {
                    // set distance
                    var distances = opEvent.Heats.Select(p => p.DistanceMeters).Distinct();
                    // Distance and distance type are copied to the event only when all its heats
                    // agree on one value; otherwise the event keeps its default.
                    if (distances.Count() == 1)
                        opEvent.DistanceMeters = distances.First();
                    var distanceTypes = opEvent.Heats.Select(p => p.DistanceType).Distinct();
                    if (distanceTypes.Count() == 1)
                        opEvent.DistanceType = distanceTypes.First();
                }
            }
            return meet;
        }

        private void ImportPrecisionTimes(string filename, List<OptiHeat> heats)
        {
            // The companion file name is the event file name with its extension swapped for the
            // new one.
            string mdbFile = Path.ChangeExtension(filename, ".finishlynx-mdb");
            if(File.Exists(mdbFile))
            {
                using (StreamReader reader = new StreamReader(mdbFile))
                {
                    // Each data row has at least six tab columns: bib, event, round, club, code
                    // and gender. Only bib, club, code and gender are used.
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        if (string.IsNullOrEmpty(line.Trim()) || line.StartsWith("HeatNumber"))
                            continue;
                        string[] tokens = line.Split(St, System.StringSplitOptions.None);
                        if (tokens.Length < 6)
                            continue;
                        int id = 0;
                        // An unparsable bib leaves id at 0, which then matches any competitor
                        // whose bib is 0.
                        int.TryParse(tokens[0], out id);
                        string heatEvent = tokens[1];
                        string heatRound = tokens[2];
                        string heatClub = tokens[3];
                        string heatCode = tokens[4];
                        string heatGender = tokens[5];
                        IEnumerable<OptiCompetitorResults> results;
                        // The row applies to every heat, so a bib entered in several heats is
                        // updated in all of them.
                        foreach (var heat in heats)
                        {
                            results = heat.Competitors.Where(p => p.Bib == id);
                            foreach(OptiCompetitorResults r in results)
                            {
                                // An existing club from the event file wins, while code and gender
                                // always take the companion values.
                                if (string.IsNullOrEmpty(r.Club))
                                    r.Club = heatClub;
                                r.Code = heatCode;
                                r.Gender = heatGender;
                            }
                        }       
                    }
                }
            }
        }

        private void ApplyPrecisionStartTimesTo(string filename, List<OptiHeat> heats)
        {
            string mdbFile = Path.ChangeExtension(filename, ".finishlynx-smdb");
            if (File.Exists(mdbFile))
            {
                using (StreamReader reader = new StreamReader(mdbFile))
                {
                    // Counts every data row, matched or not, so each heat receives its row's
                    // position in the file, starting at 1.
                    int heatStartNr = 1;
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        if (string.IsNullOrEmpty(line.Trim()) || line.StartsWith("HeatNumber"))
                            continue;
                        string[] tokens = line.Split(St, System.StringSplitOptions.None);
                        FinishLynxTag flTag = FinishLynxTag.HeatFromEventFile(opti, tokens);
                        string tag = flTag.ToHeatTag();
                        // The row is turned into a tag the same way NewHeatFromLine builds heat
                        // tags, so matching is plain string equality.
                        var heat = heats.FirstOrDefault(p => p.Tag == tag);
                        if (heat != null)
                            heat.ScheduledStarttime = new Time(heatStartNr, Precision.p1_10000);
                        heatStartNr++;
                    }
                }
            }
        }

        private OptiHeat NewHeatFromLine(string line)
        {
            OptiHeat heat = new OptiHeat();
            string[] tokens = line.Split(St, System.StringSplitOptions.None);
            if (tokens.Length >= 4)
            {
                FinishLynxTag flTag = FinishLynxTag.HeatFromEventFile(opti, tokens);
                heat.Tag = flTag.ToHeatTag();
                heat.HeatName = tokens[3];
                // The event name is the text before the first double space. Example: "Race 400m
                // 3yo  Heat 1" gives "Race 400m 3yo", whose character five from the end (index 8
                // of 13) is "m", so the heat name becomes "Heat 1".
                string[] tokens2 = heat.HeatName.Split(new string[] { "  " }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens2.Length >= 1)
                {
                    string evtName = tokens2[0];
                    if (evtName.Length >= 8)
                    {
                        if (evtName.Substring(evtName.Length - 5, 1) == "m" || evtName.Substring(evtName.Length - 5, 1) == "M")
                        {
                            heat.EventName = evtName;
                            heat.HeatName = heat.HeatName.Substring(evtName.Length);
                            // When the rest starts with a dash, its first three characters are
                            // removed before trimming.
                            if (heat.HeatName.StartsWith("-"))
                                heat.HeatName = heat.HeatName.Substring(3);
                            heat.HeatName = heat.HeatName.Trim();
                        }
                    }
                }
                if (tokens.Length >= 10)
                {
                    int distance = 0;
                    // Column 9 is the distance; zero, negative or unparsable values leave
                    // DistanceMeters untouched.
                    if (int.TryParse(tokens[9], out distance))
                        if (distance > 0)
                            heat.DistanceMeters = distance;
                }
                return heat;
            }
            return null;
        }

        private void ImportCompetitor(OptiHeat heat, string line)
        {
            // Rewrites the first column to "OptiSelect" for OptiTrack lines and lines starting
            // with a tab, so the later columns sit at fixed positions; OptiStart lines keep their
            // own first column.
            if (line.StartsWith("OptiTrack")
                || line[0] == '\t')
                line = "OptiSelect" + line.Substring(line.IndexOf('\t'));
            string[] tokens = line.Split(St, System.StringSplitOptions.None);
            UnescapeFinishLynxColumns(tokens);
            // Columns used: 1 bib, 2 lane or reserved, 3 last name, then first name and club or
            // the racing fields. Missing optional columns become empty strings.
            if (tokens.Length >= 3)
            {
                OptiCompetitorResults r = new OptiCompetitorResults();
                // The competitor is added even when the bib does not parse, in which case Bib
                // keeps its default.
                heat.Competitors.Add(r);
                int number = 0;
                if (int.TryParse(tokens[1].Trim(), out number))
                {
                    r.Bib = number;
                }

                // This mapping reads no lane and no club; column 2 goes to Reserved1 and column 4
                // to Reserved2.
                if (settings.HorseRacingAustraliaMapping)
                {
                    r.Reserved1 = tokens[2];
                    r.Lastname = tokens.Length >= 4 ? tokens[3] : "";
                    // In this mapping, column 3 is the last name, and columns 3 to 5 are
                    // optional.
                    r.Reserved2 = tokens.Length >= 5 ? tokens[4] : "";
                    r.Firstname = tokens.Length >= 6 ? tokens[5] : "";
                } else
                {
                    if (int.TryParse(tokens[2].Trim(), out number))
                    {
                        r.Lane = number;
                    }
                    r.Lastname = tokens.Length >= 4 ? tokens[3] : "";
                    r.Firstname = tokens.Length >= 5 ? tokens[4] : "";
                    r.Club = tokens.Length >= 6 ? tokens[5] : "";
                }
            }
        }

        private static void UnescapeFinishLynxColumns(string[] tokens)
        {
            // Shortens long separator runs. Replace works left to right without overlap: 90 dashes
            // become 20, and 50 "=" become 10 plus the remaining 20, so 30.
            string less30 = new string('=', 30);
            string less10 = new string('=', 10);
            string less10d = new string('-', 45);
            string less10_ = new string('-', 10);
            for (int i = 0; i < tokens.Length; i++)
            {
                // Dashes are handled before equals signs, and each token is changed in place in
                // the caller's array.
                if (tokens[i].Contains(less10d))
                {
                    tokens[i] = tokens[i].Replace(less10d, less10_);
                }
                if (tokens[i].Contains(less30))
                {
                    tokens[i] = tokens[i].Replace(less30, less10);
                }
            }
        }
    }

    [System.ComponentModel.TypeConverter(typeof(evdaro.Settings.ExpandableConverter<FinishLynxImportSettings>))]
    public class FinishLynxImportSettings
    {
        [System.ComponentModel.ReadOnly(true)]
        public string MostRecentDirectory { get; set; }

        /// <summary>
        /// When set, ImportCompetitor reads racing columns instead of lane, last name, first name
        /// and club.
        /// </summary>
        public bool HorseRacingAustraliaMapping { get; set; }
        public bool AustralianGreyhoundMapping { get; set; }
        /// <summary>
        /// When set, QueryForEventFile clears the meet name taken from the file name.
        /// </summary>
        public bool IgnoreMeetName { get; set; }

        public bool ImportAllHeatsIfContainsSingleRoundOnly { get; set; }

        /// <summary>
        /// Defaults to true, giving one OptiEvent per round; false merges all rounds of an event id
        /// into one OptiEvent.
        /// </summary>
        public bool MapRoundIdsToEvents { get; set; } = true;

        [System.ComponentModel.Description("Imports event/round/heatnr and already formats is FinishLynx standard (e.g. heatnr with leading zero)")]
        public bool ImportStandardFinishLynxHeatNumberFormat { get; set; } = true;

        public override string ToString()
        {
            // Returns an empty string, so no summary text is produced for this object.
            return "";
        }
    }
}
