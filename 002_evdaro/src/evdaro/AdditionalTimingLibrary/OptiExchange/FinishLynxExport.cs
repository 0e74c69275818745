/*
 * Writes a heat's results as a semicolon-separated text file with an .rtf extension. ExportResults
 * picks the target path, which is either an existing automatic export folder or a folder chosen in
 * a save dialog, and hands it to ExportResultsAsync. ExportResultsAsync writes the file on a
 * background task: one header row from WriteHeader, then one row per competitor from
 * WriteCompetitor. The column layout of each competitor row depends on which mapping flag is set.
 * The settings object captured in the constructor is read throughout and is written back to
 * remember the chosen folder. Write failures are logged through the exchange rather than thrown to
 * the caller.
 */
using evdaro.Assorted;
using evdaro.Competition;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public partial class FinishLynxExport
    {
        /// <summary>
        /// The en-US culture makes the wind value in the header use a dot as decimal separator,
        /// whatever the machine's culture.
        /// </summary>
        private static CultureInfo optiCulture = new CultureInfo("en-US");

        private OptiExchange optiExchange;
        /// <summary>
        /// Captured once in the constructor; ExportResults updates MostRecentDirectory and
        /// AutomaticExportDirectory on this object after a dialog save.
        /// </summary>
        private FinishLynxExportExportSettings settings;

        public FinishLynxExport(OptiExchange optiExchange)
        {
            this.optiExchange = optiExchange;
            this.settings = optiExchange.Settings.FinishLynxExport;
        }

        public void ExportResults(Exchange.OptiHeat heat)
        {
            // When disabled, nothing is written and no dialog appears.
            if (!settings.Enabled)
            {
                return;
            }

            FinishLynxTag tag = FinishLynxTag.FromOptiHeat(heat);
            string fileExtension = "rtf";

            // The default name comes from the tag's event, round and heat ids, passed through the
            // user's filename format.
            string defaultFilename = CreateDefaultFilename(tag.ToResultsFilename());

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Exportieren";
            dlg.Filter = "Results|*." + fileExtension + "|all files|*." + fileExtension;
            dlg.FileName = defaultFilename;
            // GetDirectory yields an empty string when the remembered folder no longer exists,
            // which leaves the dialog on its own starting folder.
            dlg.InitialDirectory = GetDirectory(settings.MostRecentDirectory);

            // The extension is appended after dlg.FileName has been set, so only the
            // automatic-folder path uses the extended name, e.g. "x" becomes "x.rtf".
            if (!defaultFilename.EndsWith(fileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                defaultFilename += "." + fileExtension;
            }

            // There are three cases. An existing automatic folder is written to silently. A
            // configured but missing one opens the dialog and is replaced by the chosen folder.
            // With no automatic folder, the dialog opens and the file is also written to the
            // backup folder when one exists. Cancelling a dialog writes nothing.
            if (!optiExchange.Settings.FinishLynxExport.AutomaticExportDirectory.IsNullOrEmpty())
            {
                if (System.IO.Directory.Exists(optiExchange.Settings.FinishLynxExport.AutomaticExportDirectory))
                {
                    ExportResultsAsync(heat, tag, System.IO.Path.Combine(optiExchange.Settings.FinishLynxExport.AutomaticExportDirectory, defaultFilename));
                    return;
                }
                else if (dlg.ShowDialog() == true)
                {
                    ExportResultsAsync(heat, tag, dlg.FileName);
                    settings.MostRecentDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
                    // Pointing the automatic folder at the picked folder means the next export
                    // skips the dialog.
                    settings.AutomaticExportDirectory = settings.MostRecentDirectory;
                    return;
                }
            }
            else if (dlg.ShowDialog() == true)
            {
                ExportResultsAsync(heat, tag, dlg.FileName);
                settings.MostRecentDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);

                if (!string.IsNullOrEmpty(settings.BackupExportFolder) && Directory.Exists(settings.BackupExportFolder))
                {
                    // The backup copy keeps the file name chosen in the dialog but goes into the
                    // backup folder, as a second, independent write task.
                    string filenameWithoutDirectory = System.IO.Path.GetFileName(dlg.FileName);
                    string backupResultFilename = System.IO.Path.Combine(settings.BackupExportFolder, filenameWithoutDirectory);
                    ExportResultsAsync(heat, tag, backupResultFilename);
                }
            }
        }

        internal string CreateDefaultFilename(string filename)
        {
            // Replacement only happens when the format contains {filename}; any other format, even
            // one with {date}, leaves the name unchanged. {timestamp} becomes local time as
            // yyyyMMdd-HHmmss and {date} becomes yyyyMMdd. Any exception returns filename as built
            // so far.
            try
            {
                if (!string.IsNullOrEmpty(settings.ExportFilenameFormat))
                {
                    if (settings.ExportFilenameFormat.Contains("{filename}"))
                    {
                        filename = settings.ExportFilenameFormat.Replace("{filename}", filename);
                        filename = filename.Replace("{timestamp}", System.DateTime.Now.ToString("yyyyMMdd-HHmmss"));
                        filename = filename.Replace("{date}", System.DateTime.Now.ToString("yyyyMMdd"));
                    }
                }
            }
            catch
            {
                // do nothing
            }
            return filename;
        }

        /// <summary>
        /// Returns the folder only when it is non-empty and exists on disk, otherwise an empty
        /// string. OptiXmlExport uses it too, for its dialog's initial folder.
        /// </summary>
        internal static string GetDirectory(string directory)
        {
            if (!string.IsNullOrEmpty(directory))
            {
                if (Directory.Exists(directory))
                {
                    return directory;
                }
            }
            return string.Empty;
        }

        private void ExportResultsAsync(Exchange.OptiHeat heat, FinishLynxTag tag, string filename)
        {
            // Fire-and-forget: ExportResults returns before the file is written, and the heat and
            // settings are read later on the pool thread. Any exception, including the one
            // GetWindUnit throws, is logged instead of surfacing.
            Task.Run(() =>
            {
                try
                {
                    // The second argument, false, overwrites an existing file of the same name
                    // instead of appending.
                    using (StreamWriter writer = new StreamWriter(filename, false))
                    {
                        WriteHeader(heat, tag, writer);

                        List<Exchange.OptiCompetitorResults> competitors = heat.Competitors;
                        if (settings.AustralianGreyhoundMapping)
                        {
                            // sort DQ competitors to the back (to get the proper order of results for the gallop interface)
                            competitors = competitors.ToList();
                            // ToList above gives a private copy, so this reordering never changes
                            // heat.Competitors. Where keeps the original order, so for example [A,
                            // B(DQ), C, D(DQ)] becomes [A, C, B, D].
                            var competitorsDQ = competitors.Where(competitor => !string.IsNullOrEmpty(competitor.Disqualification)).ToList();
                            foreach (var del in competitorsDQ)
                            {
                                competitors.Remove(del);
                            }

                            competitors.AddRange(competitorsDQ);
                        }

                        foreach (var comp in competitors)
                        {
                            WriteCompetitor(comp, writer);
                        }
                    }
                }
                catch (Exception exc)
                {
                    optiExchange.RaiseLogEvent(LogLevels.Exception, "Unhandled exception while exporting to FinishLynx: " + exc.Message, exc);
                }
            });
        }

        private static void WriteHeader(Exchange.OptiHeat heat, FinishLynxTag tag, StreamWriter output)
        {
            // Header row: event id; round id; heat id; name; wind; wind unit; four empty columns;
            // start time when positive. The heat name is used only when the tag's Name is null.
            string[] headerArr = {
                (tag.EventId ?? NA).ToString(),
                (tag.RoundId ?? NA).ToString(),
                (tag.HeatId ?? NA).ToString(),
                tag.Name ?? heat.HeatName,
                ((heat.Wind != null) ? heat.Wind.Value.ToString("0.#", optiCulture) : ""),
                (heat.Wind != null) ? GetWindUnit(heat.WindUnit) : "",
                "", "", "", "",
                ((heat.Starttime != null && heat.Starttime.Value > 0) ? heat.Starttime.ToString() : "")
            };
            // Wind is formatted with at most one decimal, e.g. 1.5 gives "1.5" and 2.0 gives "2".
            // With no wind, both wind columns stay empty.
            string combined = string.Join(";", headerArr);

            output.WriteLine(combined);
        }

        /// <summary>
        /// Null, or any value outside the three listed units, reaches the NotSupportedException.
        /// WriteHeader calls this only when wind is present.
        /// </summary>
        private static string GetWindUnit(Exchange.WindUnits? windUnit)
        {
            if (windUnit != null)
            {
                switch (windUnit)
                {
                    case Exchange.WindUnits.MilesPerHour:
                        return "mph";
                    case Exchange.WindUnits.MetersPerSecond:
                        return "m/s";
                    case Exchange.WindUnits.FeetsPerSecond:
                        return "ft/s";
                    default:
                        break;
                }
            }
            throw new NotSupportedException();
        }

        private void WriteCompetitor(Exchange.OptiCompetitorResults competitor, StreamWriter output)
        {
            // Rank column: the disqualification text when set. Otherwise the rank, when it lies
            // between 1 and int.MaxValue - 1. Otherwise the null or empty Disqualification, which
            // string.Join writes as an empty field.
            string rank = competitor.Disqualification;
            if (string.IsNullOrEmpty(competitor.Disqualification) && competitor.Rank > 0)
            {
                if (competitor.Rank < int.MaxValue)
                {
                    rank = competitor.Rank.ToString();
                }
            }

            // The time column has its own priority. The disqualification text comes first. Next is
            // the finish time of day, when that setting is on or there is no start time. Then
            // comes the display runtime, when it is positive and its hours are below 24. Otherwise
            // the column is empty.
            string runtimeString = competitor.Disqualification;
            if (string.IsNullOrEmpty(runtimeString))
            {
                if ((settings.ExportTimeOfDayInsteadOfNettime || competitor.Starttime == null) && competitor.Finishtime != null)
                {
                    runtimeString = competitor.Finishtime.ToString(true);
                }
                else if (competitor.RuntimeDisplay != null && competitor.RuntimeDisplay.Value > 0 && competitor.RuntimeDisplay.Hours < 24)
                {
                    runtimeString = competitor.RuntimeDisplay.ToString(competitor.RuntimeDisplayPrecision, false, RoundingMode.Trim);
                }
            }

            if (runtimeString == null)
            {
                runtimeString = "";
            }

            // Every row starts with rank and bib, the bib empty when not positive. The flags are
            // tested in the order HorseRacingAustralia, AustralianGreyhound, Ficc, so the first
            // one set decides the layout. The resulting rows have 11, 11, 19 or 10 columns.
            List<string> arr = new List<string>() { rank, (competitor.Bib > 0) ? competitor.Bib.ToString() : "", };

            if (settings.HorseRacingAustraliaMapping)
            {
                arr.Add(competitor.Reserved1);
                arr.Add(competitor.Lastname);
                arr.Add(competitor.Reserved2);
                arr.Add(competitor.Firstname);
                arr.Add(runtimeString);
                arr.Add(competitor.City);
                arr.Add(competitor.AustralianDelta);
                arr.Add(competitor.Reserved3);
                arr.Add("");
            }
            else if (settings.AustralianGreyhoundMapping) // http://wiki.finishlynx.com/Export_Format#Structure_Row_2,_Results
            {
                // For a disqualified competitor, rank and time hold the same text, so the time is
                // blanked to keep that text only in the rank column.
                if (runtimeString == rank)
                {
                    runtimeString = "";
                }

                arr.Add(competitor.Reserved1.Trim());
                arr.Add(competitor.Lastname.Trim());
                arr.Add(competitor.Reserved2.Trim());
                arr.Add(competitor.Firstname.Trim());
                arr.Add(runtimeString.Trim());
                arr.Add(competitor.City.Trim());
                // Strips the unit markers, e.g. "1.5LEN" becomes "1.5".
                arr.Add(competitor.HorseUnits.Replace("LEN", "").Replace("LGT", "").Trim());
                arr.Add(competitor.Reserved3.Trim());
                arr.Add(competitor.Reserved4.Trim());
            }
            else if (settings.FiccMapping)
            {
                // The Ficc layout repeats the time in columns 7 and 12, and the difference to
                // winner in columns 9, 16 and 17, counted from 1.
                arr.Add((competitor.Lane > 0) ? competitor.Lane.ToString() : "");
                arr.Add(competitor.Lastname);
                arr.Add(competitor.Firstname);
                arr.Add(competitor.Club);
                arr.Add(runtimeString);
                arr.Add("");
                arr.Add(competitor.DifferenceToWinner);
                arr.Add("");
                arr.Add("");
                arr.Add(runtimeString);
                arr.Add("");
                arr.Add("");
                arr.Add("");
                arr.Add(competitor.DifferenceToWinner);
                arr.Add(competitor.DifferenceToWinner);
                arr.Add("");
                arr.Add("");
            }
            else
            {
                // Default layout after rank and bib: lane, last name, first name, club, time,
                // city, difference to winner, Reserved4.
                arr.Add((competitor.Lane > 0) ? competitor.Lane.ToString() : "");
                arr.Add(competitor.Lastname);
                arr.Add(competitor.Firstname);
                arr.Add(competitor.Club);
                arr.Add(runtimeString);
                arr.Add(competitor.City);
                arr.Add(competitor.DifferenceToWinner);
                arr.Add(competitor.Reserved4);
            }

            string combined = string.Join(";", arr);
            output.WriteLine(combined);
        }
    }
}
