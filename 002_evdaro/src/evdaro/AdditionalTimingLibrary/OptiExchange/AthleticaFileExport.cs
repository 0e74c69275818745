/*
 * Writes a heat's results to tab-separated text files and can first rewrite a template file so it
 * carries the heat's wind. ExportResults runs on the caller's thread. It takes the template path
 * from the heat's Tag or asks the user for one, then asks where to save. It then hands off to
 * exportAthleticaXmlFile, which runs the template rewrite and two result writes on a worker task.
 * The settings object is the same instance held in the exchange's Settings, so MostRecentDirectory
 * written here is visible there too.
 */
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Assorted;
using evdaro.Competition;
using evdaro.Settings;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class AthleticaFileExport
    {
        OptiExchange exchange;
        AthleticaFileExportSettings settings;

        public AthleticaFileExport(OptiExchange optiExchange)
        {
            this.exchange = optiExchange;
            // The exchange's own settings instance is kept, so a change to Enabled elsewhere takes
            // effect on the next call.
            this.settings = optiExchange.Settings.AthleticaFileExport;
        }

        public void ExportResults(OptiHeat heat)
        {
            // A disabled export returns before any dialog is shown.
            if (!this.settings.Enabled)
                return;


            // The heat's Tag is used as the template file path; a null or empty Tag brings up the
            // file picker below.
            string templatePath = heat.Tag;

            if (String.IsNullOrEmpty(templatePath))
            {
                // Ask user to select file for template
                this.exchange.RaiseLogEvent(LogLevels.Warning, "Timy1 Tag is not set. Will ask user for selecting an xsl file.");

                var dlg = new OpenFileDialog();
                dlg.Title = "Select template for result publishing. Export is set to DALDEMEX Timy compatible xml file.";
                dlg.Filter = "xls files (*.xls)|*.xls";
                dlg.InitialDirectory = FinishLynxExport.GetDirectory(this.settings.MostRecentDirectory);
                // ShowDialog returns a nullable bool and only an explicit true accepts the choice.
                // Cancelling leaves templatePath empty, so the next block is skipped and nothing
                // is written.
                if (dlg.ShowDialog() == true)
                    templatePath = dlg.FileName;
            }

            if (!String.IsNullOrEmpty(templatePath))
            {
                string defaultDirectory = System.IO.Path.GetDirectoryName(templatePath);

                SaveFileDialog dlg2 = new SaveFileDialog();
                dlg2.Title = "Please select file to save results";
                dlg2.Filter = "txt files (*.txt)|*.txt";
                dlg2.FileName = System.IO.Path.GetFileNameWithoutExtension(templatePath).Trim(3, StringExtensions.enumAlignment.Left, "_");
                // The template's own folder is preferred when it exists; otherwise the last folder
                // used for saving is the starting point.
                dlg2.InitialDirectory = System.IO.Directory.Exists(defaultDirectory) ? defaultDirectory : this.settings.MostRecentDirectory;

                if (dlg2.ShowDialog() == true)
                {
                    this.exportAthleticaXmlFile(heat, dlg2.FileName, templatePath);
                    // The folder is stored as soon as the task is started, not after the files are
                    // written, so it changes even if the writes later fail.
                    this.settings.MostRecentDirectory = System.IO.Path.GetDirectoryName(dlg2.FileName);
                }
            }
        }

        private void exportAthleticaXmlFile(OptiHeat heat, string fileNameOrigin, string templatePath)
        {
            // Runs on a worker thread so the dialogs return at once; the three writes run in
            // order, and errors from the template rewrite are logged before the results are written.
            Task.Run(() =>
            {
                try
                {
                    this.exportAthleticaXlsFileInternalSpellchecker(heat, templatePath);
                }
                catch (Exception ex)
                {
                    this.exchange.RaiseLogEvent(LogLevels.Exception, "Error while writing wind to template file: " + ex.Message, ex);
                }
            this.exportAthleticaXmlFileInternal(heat, fileNameOrigin);

                // Export for Timy1
                string fileNameTimy1 = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fileNameOrigin), System.IO.Path.GetFileNameWithoutExtension(fileNameOrigin) + "-timy1you.res");
                // The second copy sits next to the first with a fixed suffix and a .res extension,
                // e.g. results\heat3.txt also yields results\heat3-timy1you.res, and both get the
                // same rows.
                this.exportAthleticaXmlFileInternal(heat, fileNameTimy1);
            });
        }


        /// <summary>
        /// Rewrites the template file in place so it holds a wind line for the heat. The file is
        /// left untouched when it is missing or the heat has no wind. Lines are buffered in memory
        /// in ISO-8859-1, the same encoding used to read them, so non-ASCII header text survives
        /// the round trip.
        /// </summary>
        private void exportAthleticaXlsFileInternalSpellchecker(OptiHeat heat, string templatePath)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            var sw = new System.IO.StreamWriter(ms, System.Text.Encoding.GetEncoding("ISO-8859-1"));

            if (System.IO.File.Exists(templatePath))
            {
                // Write target file
                if (heat.Wind != null)
                {
                    // Read source-file-lines and write wind-delta if target does not exist.
                    var sourceLines = System.IO.File.ReadAllLines(templatePath, System.Text.Encoding.GetEncoding("ISO-8859-1"));
                    // Matching is case-insensitive on the start of the line, so both 'Wind: 0.3'
                    // and 'WIND' count as an existing wind line.
                    bool bWindFound = sourceLines.FirstOrDefault(x => x.ToLower().StartsWith("wind")) != null;

                    foreach (var line in sourceLines)
                    {
                        // In replace mode, every line starting with wind becomes the new value and
                        // the other lines are copied unchanged. For example, a wind of 1.5 gives
                        // 'wind:1.50', using the current culture's decimal separator.
                        if (bWindFound)
                        {
                            // Wind is in header collection
                            //  -> Change line if starts with Wind
                            if (line.ToLower().StartsWith("wind"))
                                sw.WriteLine("wind:" + heat.Wind.Value.ToString("0.00"));
                            else
                                sw.WriteLine(line);

                        }
                        else
                        {
                            // Wind is not in header collection
                            //  -> Add Wind line to header
                            sw.WriteLine(line);
                            // In insert mode, the wind line goes directly after each line starting
                            // with events. A template with neither a wind nor an events line is
                            // rewritten with unchanged content.
                            if (line.ToLower().StartsWith("events"))
                                sw.WriteLine("wind:" + heat.Wind.Value.ToString("0.00"));
                        }

                    }

                    // The flush pushes the writer's buffered text into the memory stream before
                    // ToArray copies it; without it the end of the file could be lost.
                    sw.Flush();
                    ms.Position = 0;
                    var content = ms.ToArray();
                    // The whole template is overwritten with the rebuilt content in one call.
                    System.IO.File.WriteAllBytes(templatePath, content);
                }
            }
            else
            {
                this.exchange.RaiseLogEvent(LogLevels.Warning, "Destination file '" + templatePath + "' does not exist. Will not save file, to keep custom header");
            }
        }

        /// <summary>
        /// Overwrites fileNameTarget with one line per competitor, in the order of
        /// heat.Competitors. Any exception is logged and swallowed, so a failure on the first file
        /// does not stop the second write.
        /// </summary>
        private void exportAthleticaXmlFileInternal(OptiHeat heat, string fileNameTarget)
        {
            try
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileNameTarget, false, System.Text.Encoding.GetEncoding("ISO-8859-1")))
                {
                    foreach (var result in heat.Competitors)
                            this.prepareResultsExportLine(result, sw);
                }
            }
            catch (Exception ex)
            {
                this.exchange.RaiseLogEvent(LogLevels.Exception, "Error while exporting Daldemex Timy1 Excel file: " + ex.Message, ex);
            }
        }
        
        /// <summary>
        /// Builds one tab-separated row. The eighth field holds the disqualification text when
        /// there is one, and otherwise the display runtime formatted at RuntimeDisplayPrecision
        /// with RoundingMode.Trim.
        /// </summary>
        private void prepareResultsExportLine(OptiCompetitorResults result, System.IO.StreamWriter sw)
        {
            string disqualification = result.Disqualification;

            if (String.IsNullOrEmpty(result.Disqualification) && (result.RuntimeDisplay != null))
            {
                // Result-status contains no dsq or dnf-message & runtime is available
                if ((result.RuntimeDisplay.Value > 0) && (result.RuntimeDisplay.TotalHours < 24))
                    disqualification = result.RuntimeDisplay.ToString(result.RuntimeDisplayPrecision, false, RoundingMode.Trim);
            }
            if (disqualification == null)
                disqualification = "";

            // Rank 0 and int.MaxValue both mean unranked and give an empty field, and DNS is
            // written as ABD. The list holds 20 fields, so the loop below adds one empty field,
            // giving 21 fields joined by 20 tabs.
            var parts = new List<string>() 
            { 
                (result.Rank > 0 && result.Rank < int.MaxValue) ? result.Rank.ToString() : "", 
                result.Bib.ToString(), 
                result.Lane.ToString(), 
                result.Lastname,
                result.Firstname, 
                result.Club,
                result.YearOrBirthday, 
                disqualification.Replace("DNS", "ABD"), // Ersetze DNS mit ABD
                "",
                result.RuntimeInternal?.Value.ToString() ?? "",
                "",
                result.AthleticaStatus.ToString(),
                result.Distance.ToString(OptiExchange.CultureInfoNumberSep),
                result.KilometerTime,  
                result.AverageSpeed, 
                result.DifferenceToWinner,
                "",
                result.HorseUnits, 
                result.MissingLaps.ToString(),
                "" //Points
            };

            // Pads the row to 21 columns; a list already at 21 or more is left as it is.
            while (parts.Count < 21)
                parts.Add("");

            var line = String.Join("\t", parts);

            sw.WriteLine(line);
        }
    }


    /// <summary>
    /// Export settings shown as an expandable object through ExpandableConverter.
    /// MostRecentDirectory is marked read-only for the property grid but is still set by
    /// ExportResults.
    /// </summary>
    [TypeConverter(typeof(ExpandableConverter<AthleticaFileExportSettings>))]
    public class AthleticaFileExportSettings
    {
        public bool Enabled { get; set; }


        [ReadOnly(true)]
        public string MostRecentDirectory { get; set; }


        /// <summary>
        /// The summary text is only the localized word for enabled or disabled.
        /// </summary>
        public override string ToString()
        {
            if (!this.Enabled)
                return Localization.Strings.Disabled;

            return Localization.Strings.Enabled;
        }
    }
}
