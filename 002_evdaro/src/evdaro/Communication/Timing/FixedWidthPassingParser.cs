/*
 * Parses fixed-column lines into passing events. A dot at column 3 is required, column 2 is the
 * channel, columns 5–8 are a numeric id, and columns 9–16 are a time written as HHMMSSCC.
 */
using evdaro.Competition;

namespace evdaro.Communication.Timing
{
    class FixedWidthPassingParser
    {
        /// <summary>
        /// Column offsets used by ParseLine; they are never changed anywhere in this class.
        /// </summary>
        private static int _nStart = 5;
        private static int _nLen = 4;
        private static int _nStartTime = 9;
        private static int _nStartChannel = 2;

        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length < 14) return false;

            // Lines without "." at column 3 are rejected before any number is read.
            if (line.Substring(3, 1) != ".") return false;

            int id;
            if (!int.TryParse(line.Substring(_nStart, _nLen), out id)) return false;
            // The eight time digits are regrouped into hours, minutes, seconds and hundredths:
            // "10304512" becomes "10:30:45.12". This slice reaches column 16, so a valid line
            // needs at least 17 characters.
            string sTime = line.Substring(_nStartTime, 2) + ":" +
                line.Substring(_nStartTime + 2, 2) + ":" +
                line.Substring(_nStartTime + 4, 2) + "." +
                line.Substring(_nStartTime + 6, 2);
            var channelevent = new ChannelEventArgs(line, id)
            {
                Channel = line.Substring(_nStartChannel, 1),
                Time = new Time(sTime, true),
                ChannelType = ChannelTypes.Regular
            };

            // The id parsed from columns 5–8 becomes the passing's bib; all other fields are
            // copied from the staging event.
            timing.OnPassing(new PassingEventArgs(channelevent.Bib)
            {
                ChannelType = channelevent.ChannelType,
                Channel = channelevent.Channel,
                Time = channelevent.Time
            });
            return true;
        }
    }
}
