/*
 * Exports a heat as an OptiCX XML result file. ExportResults chooses the path the same way as the
 * FinishLynx export: an existing automatic folder or a save dialog. ExportResultsAsync then
 * converts the heat and serializes it on a background task. ConvertToExchangeHeat maps heat-level
 * values and calls ConvertToExchange for each competitor. ConvertToExchange fills the
 * result-specific fields and then the shared competitor fields through its overload. Values are
 * copied only when present or positive, so absent data stays unset, and folder choices are written
 * back to the OptiXmlExport settings.
 */
using evdaro.Assorted;
using evdaro.Competition;
using Microsoft.Win32;
using OptiCx.Exchange.Xml;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class OptiXmlExport
    {
        private OptiExchange optiExchange;

        public OptiXmlExport(OptiExchange optiExchange)
        {
            this.optiExchange = optiExchange;
        }

        public void ExportResults(Exchange.OptiHeat heat)
        {
            // Logged on every call, at Error level with no exception, before the Enabled check.
            optiExchange.RaiseLogEvent(LogLevels.Error, "Trace", null);

            if (!optiExchange.Settings.OptiXmlExport.Enabled)
            {
                return;
            }

            // The name is built from the DefaultFilename template, made safe and given the result
            // extension.
            string defaultFilename = CreateDefaultFilename(heat);

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Heat Export Speichern unter";
            dlg.Filter = "OptiCX result files|*" + ExchangeHeatResult.FileExtension + "|all files|*" + ExchangeHeatResult.FileExtension;
            dlg.FileName = defaultFilename;
            // Reuses FinishLynxExport.GetDirectory, so a folder that no longer exists gives an
            // empty initial directory.
            dlg.InitialDirectory = FinishLynxExport.GetDirectory(optiExchange.Settings.OptiXmlExport.MostRecentDirectory);

            // Same three cases as the FinishLynx export, but with no backup copy. An existing
            // automatic folder is written to without a dialog. A missing one opens the dialog and
            // is replaced by the chosen folder. With none set, the dialog's folder is remembered
            // only as MostRecentDirectory.
            if (!optiExchange.Settings.OptiXmlExport.AutomaticExportDirectory.IsNullOrEmpty())
            {
                if (System.IO.Directory.Exists(optiExchange.Settings.OptiXmlExport.AutomaticExportDirectory))
                {
                    ExportResultsAsync(heat, System.IO.Path.Combine(optiExchange.Settings.OptiXmlExport.AutomaticExportDirectory, defaultFilename));
                    return;
                }
                else if (dlg.ShowDialog() == true)
                {
                    ExportResultsAsync(heat, dlg.FileName);
                    optiExchange.Settings.OptiXmlExport.MostRecentDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
                    optiExchange.Settings.OptiXmlExport.AutomaticExportDirectory = optiExchange.Settings.OptiXmlExport.MostRecentDirectory;
                    return;
                }
            }
            else if (dlg.ShowDialog() == true)
            {
                ExportResultsAsync(heat, dlg.FileName);
                optiExchange.Settings.OptiXmlExport.MostRecentDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
            }
        }

        private string CreateDefaultFilename(Exchange.OptiHeat heat)
        {
            // Example: the default "Heat {name} {nr}" with heat name "Final" and number 3 becomes
            // "Heat Final 3" before GetSafeFilename and the extension are applied.
            string filename = optiExchange.Settings.OptiXmlExport.DefaultFilename;

            // Replace currently supported variables in the file name
            filename = filename
                .Replace("{name}", heat.HeatName)
                .Replace("{nr}", heat.Nr.ToString())
                .Replace("{tag}", heat.Tag?.ToString() ?? "");

            // The substituted heat name, number and tag go through GetSafeFilename too.
            filename = evdaro.Assorted.Environment.GetSafeFilename(filename, heat.HeatName, '_');

            // The case-insensitive check avoids doubling the extension when the template already
            // ends with it.
            if (!filename.EndsWith(ExchangeHeatResult.FileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                filename += ExchangeHeatResult.FileExtension;
            }

            return filename;
        }

        private XmlWriterSettings GetSettings()
        {
            return new XmlWriterSettings() { Indent = true };
        }

        private void ExportResultsAsync(Exchange.OptiHeat heat, string filename)
        {
            // Conversion also runs on the pool thread, so the heat is read after ExportResults has
            // returned. Any error in conversion, opening the file or serialization is logged, not
            // thrown.
            Task.Run(() =>
            {
                try
                {
                    ExchangeHeatResult exchangeResult = ConvertToExchangeHeat(heat);
                    // The file is written in UTF-8 and overwritten, and the serializer is built
                    // for the runtime type of the result object.
                    using (StreamWriter writer = new StreamWriter(filename, false, Encoding.UTF8))
                    {
                        var xmlSerializer = new XmlSerializer(exchangeResult.GetType());
                        xmlSerializer.Serialize(writer, exchangeResult);
                    }
                }
                catch (Exception exc)
                {
                    optiExchange.RaiseLogEvent(LogLevels.Exception, "Unhandled exception while exporting to OptiCx xml: " + exc.Message, exc);
                }
            });
        }

        /// <summary>
        /// Static and internal, so it needs no instance state and can be called without a file
        /// export.
        /// </summary>
        internal static ExchangeHeatResult ConvertToExchangeHeat(Exchange.OptiHeat optiHeat)
        {
            ExchangeHeatResult exchangeHeat = new ExchangeHeatResult();

            // NAME / ID
            exchangeHeat.Name = optiHeat.HeatName;
            // The tag fills both Id and HeatId; an empty tag leaves both unset.
            if (!string.IsNullOrEmpty(optiHeat.Tag))
            {
                // tag is optional in OptiCX format
                exchangeHeat.Id = optiHeat.Tag;
                exchangeHeat.HeatId = optiHeat.Tag;
            }

            // SESSION, EVENT and RUNTIME
            if (!string.IsNullOrEmpty(optiHeat.SessionTag))
            {
                exchangeHeat.SessionId = optiHeat.SessionTag;
            }
            if (!string.IsNullOrEmpty(optiHeat.EventTag))
            {
                exchangeHeat.EventId = optiHeat.EventTag;
            }
            // A positive runtime is written with the heat's own precision, trimmed rather than
            // rounded.
            if (optiHeat.Runtime != null && optiHeat.Runtime.Value > 0)
            {
                exchangeHeat.Runtime = optiHeat.Runtime.ToString(optiHeat.RuntimePrecision, false, RoundingMode.Trim);
            }
            if (optiHeat.Starttime != null && optiHeat.Starttime.Value > 0)
            {
                exchangeHeat.Starttime = optiHeat.Starttime.ToString();
            }

            // WIND & DISTANCE
            if (optiHeat.Wind != null)
            {
                // Wind gets three fixed decimals in invariant culture, e.g. 1.5 becomes "1.500".
                // The unit is the enum name, such as "MetersPerSecond", not the "m/s" abbreviation
                // used in the FinishLynx header.
                exchangeHeat.Wind = optiHeat.Wind.Value.ToString("0.000", OptiExchange.InvariantCulture);
                exchangeHeat.WindUnit = optiHeat.WindUnit.ToString();
            }
            if (optiHeat.DistanceMeters != null && optiHeat.DistanceMeters > 0)
            {
                exchangeHeat.DistanceMeters = optiHeat.DistanceMeters.Value.ToString(OptiExchange.InvariantCulture);
            }

            // COMPETITORS
            foreach (var compRes in optiHeat.Competitors)
            {
                // One result entry per competitor, in the heat's own order, without the
                // disqualified-last sort of the FinishLynx greyhound export.
                exchangeHeat.Results.Add(ConvertToExchange(compRes));
            }

            return exchangeHeat;
        }


        internal static ExchangeCompetitorHeatResult ConvertToExchange(Exchange.OptiCompetitorResults competitor)
        {
            // Unlike the FinishLynx row, rank, state and disqualification go to separate fields.
            // Rank is kept only for values from 1 to int.MaxValue - 1, and state only when it is
            // not OK.
            ExchangeCompetitorHeatResult res = new ExchangeCompetitorHeatResult();

            // RANK/STATE
            if (competitor.Rank > 0 && competitor.Rank < int.MaxValue)
            {
                res.Rank = competitor.Rank.ToString();
            }
            if (competitor.State != Exchange.States.OK)
            {
                res.State = competitor.State.ToString();
            }
            if (!string.IsNullOrEmpty(competitor.Disqualification))
            {
                // DQ
                res.Disqualification = competitor.Disqualification;
            }

            // TIMES
            if (competitor.RuntimeDisplay != null && competitor.RuntimeDisplay.Value > 0 && competitor.RuntimeDisplay.TotalHours < 24)
            {
                // Each time is kept only when positive and under 24 total hours. The display
                // runtime keeps its own precision, while RuntimeFullPrecision is always written to
                // 1/10000.
                res.Runtime = competitor.RuntimeDisplay.ToString(competitor.RuntimeDisplayPrecision, false, RoundingMode.Trim);
            }
            if (competitor.RuntimeInternal != null && competitor.RuntimeInternal.Value > 0 && competitor.RuntimeInternal.TotalHours < 24)
            {
                res.RuntimeFullPrecision = competitor.RuntimeInternal.ToString(Precision.p1_10000, false, RoundingMode.Trim);
            }
            if (competitor.Starttime != null && competitor.Starttime.Value > 0 && competitor.Starttime.TotalHours < 24)
            {
                // Start and finish use the ToString(true) form, the same form the FinishLynx
                // time-of-day column uses.
                res.Starttime = competitor.Starttime.ToString(true);
            }
            if (competitor.Finishtime != null && competitor.Finishtime.Value > 0 && competitor.Finishtime.TotalHours < 24)
            {
                res.Finishtime = competitor.Finishtime.ToString(true);
            }
            if (competitor.Distance > 0)
            {
                res.Distance = competitor.Distance.ToString(OptiExchange.InvariantCulture);
            }

            // DIFFERENCES
            if (!string.IsNullOrEmpty(competitor.DifferenceToWinner))
            {
                res.DifferenceToWinner = competitor.DifferenceToWinner;
            }
            if (!string.IsNullOrEmpty(competitor.DifferenceToPrevious))
            {
                res.DifferenceToPrevious = competitor.DifferenceToPrevious;
            }
            if (!string.IsNullOrEmpty(competitor.Reserved4))
            {
                // Reserved4 is exported as the reaction value; the overload below copies Reserved1
                // to 3 and Reserved5, but not Reserved4.
                res.Reaction = competitor.Reserved4;
            }

            // HORSE UNITS (override)
            if (!string.IsNullOrEmpty(competitor.HorseUnits))
            {
                ((ExchangeCompetitor)res).HorseUnits = competitor.HorseUnits;
            }

            // Shared competitor fields are filled last. The overload never sets rank, state,
            // times, differences or HorseUnits, so nothing set above is overwritten.
            ConvertToExchange(competitor, res);

            return res;
        }

        
        /// <summary>
        /// Copies identity, name, club, horse and reserved fields, each only when positive or
        /// non-empty. YearOrBirthday maps to Year and Reserved5 maps to Comment.
        /// </summary>
        internal static void ConvertToExchange(Exchange.OptiCompetitor competitor, ExchangeCompetitor exchange)
        {
            // Bib & ID
            if (competitor.Id > 0)
            {
                exchange.Id = competitor.Id.ToString();
            }
            if (competitor.Bib > 0)
            {
                exchange.Bib = competitor.Bib.ToString();
            }
            if (competitor.Lane > 0)
            {
                exchange.Lane = competitor.Lane.ToString();
            }

            // Cat, Name, Club
            if (!string.IsNullOrEmpty(competitor.Class))
            {
                exchange.Class = competitor.Class;
            }
            if (!string.IsNullOrEmpty(competitor.Lastname))
            {
                exchange.Lastname = competitor.Lastname;
            }
            if (!string.IsNullOrEmpty(competitor.Firstname))
            {
                exchange.Firstname = competitor.Firstname;
            }
            if (!string.IsNullOrEmpty(competitor.Nation))
            {
                exchange.Nation = competitor.Nation;
            }
            if (!string.IsNullOrEmpty(competitor.Club))
            {
                exchange.Club = competitor.Club;
            }
            if (!string.IsNullOrEmpty(competitor.Team))
            {
                exchange.Team = competitor.Team;
            }
            if (!string.IsNullOrEmpty(competitor.YearOrBirthday))
            {
                exchange.Year = competitor.YearOrBirthday;
            }
            if (!string.IsNullOrEmpty(competitor.Gender))
            {
                exchange.Gender = competitor.Gender;
            }
            if (!string.IsNullOrEmpty(competitor.City))
            {
                exchange.City = competitor.City;
            }
            if (!string.IsNullOrEmpty(competitor.Code))
            {
                exchange.Code = competitor.Code;
            }

            // HORSE
            if (!string.IsNullOrEmpty(competitor.HorseDriver))
            {
                exchange.HorseDriver = competitor.HorseDriver;
            }
            if (!string.IsNullOrEmpty(competitor.HorseOwner))
            {
                exchange.HorseOwner = competitor.HorseOwner;
            }
            if (!string.IsNullOrEmpty(competitor.Horse))
            {
                exchange.Horse = competitor.Horse;
            }

            // RESERVED
            if (!string.IsNullOrEmpty(competitor.Reserved1))
            {
                exchange.Reserved1 = competitor.Reserved1;
            }
            if (!string.IsNullOrEmpty(competitor.Reserved2))
            {
                exchange.Reserved2 = competitor.Reserved2;
            }
            if (!string.IsNullOrEmpty(competitor.Reserved3))
            {
                exchange.Reserved3 = competitor.Reserved3;
            }
            if (!string.IsNullOrEmpty(competitor.Reserved5))
            {
                exchange.Comment = competitor.Reserved5;
            }
        }
    }
}
