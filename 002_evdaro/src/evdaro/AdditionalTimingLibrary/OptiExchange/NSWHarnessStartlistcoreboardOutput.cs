/*
 * Sends a heat's start list to a serial scoreboard: one heat-name line, then one fixed-width line
 * per competitor. Each line goes out through SendEncapsulated, framed by the start byte and end
 * bytes set in the settings defaults. The constructor connects right away.
 */
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Assorted;
using evdaro.Communication;
using System;
using System.Collections.Generic;
using System.Linq;


namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class NSWHarnessStartlistcoreboardOutput : Communication.Communication
    {
        OptiExchange exchange;
        NSWHarnessStartlistScoreboardOutputSettings settings;

        public NSWHarnessStartlistcoreboardOutput(OptiExchange optiExchange) : base(optiExchange.Settings.NSWHarnessStartlistScoreboardOutput)
        {
            this.exchange = optiExchange;
            this.settings = optiExchange.Settings.NSWHarnessStartlistScoreboardOutput;

            this.Connect();
        }

        public void SendStartlist(OptiHeat heat)
        {
            // A disabled output sends nothing, not even the heat name.
            if (!this.Settings.Enabled)
                return;

            this.SendHeatname(heat);
            // All competitors are sent in heat order, with no rank filter and no padding to a
            // fixed row count.
            List<OptiCompetitorResults> list = new List<OptiCompetitorResults>(heat.Competitors);
  
            this.SendStartlist(list);
        }

        void SendHeatname(OptiHeat heat)
        {
            var finishLynxTag = FinishLynxTag.FromOptiHeat(heat);

            // The name from the heat's FinishLynx tag is used when it is set, otherwise the heat
            // name; either is fitted to 65 characters after the (A prefix.
            var output = @"(A" + (finishLynxTag.Name ?? heat.HeatName).Trim(65, StringExtensions.enumAlignment.Left, "1234567890");

            this.SendEncapsulated(output);
        }

        private void SendStartlist(List<OptiCompetitorResults> list)
        {
            int rank = 1;
            foreach(var item in list)
            {
                var console = "";

                // The bib takes 4 characters and is blank when 0 or less; last name and club take
                // 21 each, for 46 characters a line.
                console += (item.Bib > 0 ? item.Bib.ToString() : "").Trim(4, StringExtensions.enumAlignment.Left, " ");
                console += item.Lastname.Trim(21, StringExtensions.enumAlignment.Left, " ");
                console += item.Club.Trim(21, StringExtensions.enumAlignment.Left, " ");

                this.SendEncapsulated(console);
                rank++;
            }
        }
    }


    public class NSWHarnessStartlistScoreboardOutputSettings : Communication.CommunicationSettings
    {
        public bool SendOutOnHeatChange { get; set; }


        /// <summary>
        /// Defaults: disabled, serial at 2400 baud, ISO-8859-15, with each line framed by 0x02 at
        /// the start and 0x03, CR, LF at the end. SendOutOnHeatChange starts as true.
        /// </summary>
        public NSWHarnessStartlistScoreboardOutputSettings()
        {
            this.Enabled = false;
            this.Layer = CommunicationSettings.enumLayer.Serial;
            this.SerialSettings.Baudrate = 2400;

            CommunicationSettings.CreateSerial("COMx", 19200, false);
            this.Encoding = "ISO-8859-15";
            this.LineBeginDelimiter = new int[] { 0x02 };
            this.LineEndDelimiter = new int[] { 0x03, 0x0d, 0x0a };

            this.SendOutOnHeatChange = true;
        }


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
