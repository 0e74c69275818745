/*
 * Sends a heat's ranked results to a serial scoreboard as 21 fixed-width rows. The public
 * SendResults filters and sizes the list, and the private overload formats each row and sends it
 * with SendEncapsulated. SendEncapsulated frames each row with the line delimiters from the
 * settings. The connection opens in the constructor, using the same settings object that the class
 * keeps for its display options.
 */
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Assorted;
using evdaro.Competition;
using evdaro.Communication;
using ScreensInternals.Interop.Exchange;
using System;
using System.Collections.Generic;
using System.Linq;


namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class NSWHarnessScoreboardOutput : Communication.Communication
    {
        OptiExchange exchange;
        NSWHarnessScoreboardOutputSettings settings;

        public NSWHarnessScoreboardOutput(OptiExchange optiExchange) : base(optiExchange.Settings.NSWHarnessScoreboardOutput)
        {
            this.exchange = optiExchange;
            this.settings = optiExchange.Settings.NSWHarnessScoreboardOutput;

            this.Connect();
        }


        public void SendResults(OptiHeat heat)
        {
            if (!this.Settings.Enabled)
                return;
            
            // Only ranked competitors are shown, lowest rank first; rank 0 and int.MaxValue count
            // as unranked.
            List<OptiCompetitorResults> list = new List<OptiCompetitorResults>(heat.Competitors.Where(x => x.Rank > 0 && x.Rank < int.MaxValue).OrderBy(x => x.Rank));

            // The board always gets exactly 21 rows: extra competitors are dropped and missing
            // ones become null rows. For example, 5 ranked competitors give 5 filled rows and 16
            // blank ones.
            if (list.Count > 21)
            {
                list = list.Take(21).ToList();
            }
            else
            {
                while (list.Count < 21)
                    list.Add(null);
            }


            this.SendResults(list);
        }

        private void SendResults(List<OptiCompetitorResults> list)
        {
            int rank = 1;
            foreach(var item in list)
            {
                var console1 = "";

                console1 += "1";
                // The row counter runs 1 to 21 whatever the competitor's rank, in two characters.
                console1 += rank.ToString().Trim(2, StringExtensions.enumAlignment.Left, " ");
                // Rank and bib are fitted to two characters each and the runtime to seven; a null
                // row keeps those widths with empty values.
                console1 += ((item != null && item.Rank > 0 && item.Rank < int.MaxValue) ? item.Rank.ToString() : "").Trim(2, StringExtensions.enumAlignment.Right, " ");
                console1 += (item != null ? item.Bib.ToString() : "").Trim(2, StringExtensions.enumAlignment.Right, " ");
                Precision precision = this.settings.DisplayPrecision;
                // The runtime is rounded, not trimmed, to DisplayPrecision, which defaults to
                // tenths.
                console1 += (item?.RuntimeDisplay?.ToString(precision, false, RoundingMode.Round) ?? "").Trim(7, StringExtensions.enumAlignment.Right, " ");
                // With IncludeMargins set, the horse units are appended after the fixed fields
                // with no width limit.
                if (this.settings.IncludeMargins)
                    console1 += item?.HorseUnits;
                else
                    console1 += "";

                this.SendEncapsulated(console1);

                rank++;
            }
        }
    }

    public class NSWHarnessScoreboardOutputSettings : Communication.CommunicationSettings
    {
        public bool IncludeMargins { get; set; }

        public Precision DisplayPrecision { get; set; } = Precision.p1_10;


        /// <summary>
        /// Defaults: disabled, serial at 2400 baud, ISO-8859-15 text, with each line ended by CR
        /// LF.
        /// </summary>
        public NSWHarnessScoreboardOutputSettings()
        {
            this.Enabled = false;
            this.Layer = CommunicationSettings.enumLayer.Serial;
            this.SerialSettings.Baudrate = 2400;

            CommunicationSettings.CreateSerial("COMx", 19200, false);
            this.Encoding = "ISO-8859-15";
            this.LineEndDelimiter = new int[] { 0x0d, 0x0a };
        }


        /// <summary>
        /// Gives only the disabled word when off; otherwise it gives the enabled word followed by
        /// the base summary, joined by a comma.
        /// </summary>
        public override string ToString()
        {
            List<string> parts = new List<string>();


            parts.Add(this.Enabled ? Localization.Strings.Enabled : Localization.Strings.Disabled);
            if (this.Enabled)
            {
                parts.Add(base.ToString());
            }

            return String.Join(", ", parts);
        }
    }
}
