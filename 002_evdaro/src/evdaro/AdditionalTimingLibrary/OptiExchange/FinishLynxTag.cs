using System;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// OptiCX Tag that refers to a Heat/Event in FinishLynx and Heat/Event within the Session.
    /// </summary>
    public partial class FinishLynxTag
    {
        private string eventId; // FinishLynx
        private string roundId; // FinishLynx
        private string heatId; // FinishLynx
        private string name; // Heat Session Name

        public string EventId
        {
            get { return eventId; }
            set { eventId = value; }
        }
        public string RoundId
        {
            get { return roundId; }
            set { roundId = value; }
        }
        public string HeatId
        {
            get { return heatId; }
            set { heatId = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public FinishLynxTag()
        {
            Name = "";
            EventId = "";
            RoundId = "";
            HeatId = "";
        }

        public static FinishLynxTag FromOptiHeat(Exchange.OptiHeat heat)
        {
            FinishLynxTag tag = new FinishLynxTag();

            if (heat.Tag == null)
            {
                return tag;
            }

            // Tag layout: event, round, heat and optional name, split by TAG_SEPARATOR. With fewer
            // than three parts, the defaults are kept.
            string[] arr = heat.Tag.Split(new string[] { TAG_SEPARATOR }, StringSplitOptions.None);
            if (arr.Length >= 3)
            {
                tag.EventId = arr[0];
                tag.RoundId = arr[1];
                tag.HeatId = arr[2];
            }
            if (arr.Length >= 4)
            {
                tag.Name = arr[3];
            }
            return tag;
        }

        public string ToHeatTag()
        {

            return ToRoundTag() + TAG_SEPARATOR + this.HeatId + TAG_SEPARATOR + this.Name;
        }

        public string ToRoundTag()
        {
            return ToEventTag() + EVENT_ROUND_SEPARATOR + this.RoundId;
        }

        public string ToEventTag()
        {
            return this.EventId ?? "";
        }

        public string ToResultsFilename()
        {
            // For example, event "01", round "1" and heat "002" are joined with FILENAME_SEPARATOR
            // between each.
            return "" + this.EventId + FILENAME_SEPARATOR + this.RoundId + FILENAME_SEPARATOR + this.HeatId;
        }
        public FinishLynxTag(Exchange.OptiSession session)
        {
            // A null session tag is replaced with "" on the passed session, so the caller's object
            // is changed.
            if (session.Tag == null)
            {
                session.Tag = "";
            }

            string[] arr = session.Tag.Split(new string[] { EVENT_ROUND_SEPARATOR }, StringSplitOptions.None);
            if (arr.Length >= 1)
            {
                int eventOrdinal = 0;
                // Parsing removes leading zeros from a numeric event, for example "007" becomes
                // "7". Non-numeric text is kept as it is.
                this.EventId = Int32.TryParse(arr[0], out eventOrdinal) ? eventOrdinal.ToString() : arr[0];
            }
        }

        public static FinishLynxTag HeatFromEventFile(OptiExchange optiExchange, string[] arr)
        {
            FinishLynxTag tag = new FinishLynxTag();

            // Needs at least three entries in arr, otherwise indexing throws.
            if (optiExchange.Settings.FinishLynxImport.ImportStandardFinishLynxHeatNumberFormat && !optiExchange.Settings.FinishLynxImport.AustralianGreyhoundMapping)
            {
                // ignore leading 0's in event/round numbers
                Int32 ordinal = 0;
                // Normalizes the numbers to fixed widths. For example "7" becomes "07" for the
                // event and "2" becomes "002" for the heat, while the round loses any padding.
                tag.EventId = (Int32.TryParse(arr[0], out ordinal)) ? ordinal.ToString("00") : arr[0];
                tag.RoundId = (Int32.TryParse(arr[1], out ordinal)) ? ordinal.ToString() : arr[1];
                tag.HeatId = (Int32.TryParse(arr[2], out ordinal)) ? ordinal.ToString("000") : arr[2];

                if (arr.Length >= 4)
                {
                    // some extra info in the tag like a name will be added from the FinishLynx file
                    tag.Name = arr[3];
                }
            }
            else
            {
                // for example in the australian format we have names in the second and third column => take them as they are
                tag.EventId = arr[0];
                tag.RoundId = arr[1];
                tag.HeatId = arr[2];

                if (arr.Length >= 4)
                {
                    // some extra info in the tag like a name will be added from the FinishLynx file
                    tag.Name = arr[3];
                }
            }
            return tag;
        }
    }
}
