/*
 * Turns a "<" line coded St1, St2 or St3 at columns 6-8 into a speed event. Any other line of at
 * least 23 characters becomes a channel event for columns 6-7, typed Regular for "<" and
 * Duplicated otherwise.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class TdC8000_Speed
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length <= 12)
                return false;

            int bib = 0;            
            if (line.Length < 5)
                return false;

            if (!int.TryParse(line.Substring(1, 4), out bib))
                return false;

            if (line.Substring(0, 1) == "<")
            {
                if (line.Substring(6, 3) == "St1" || line.Substring(6, 3) == "St2" || line.Substring(6, 3) == "St3")
                {
                    SpeedEventArgs sp = new SpeedEventArgs(bib,line.Substring(6, 3));
                    decimal d = 0;
                    // Columns 13-20 hold the speed, with "f" replaced by the decimal separator, so
                    // "0012f500" reads as 12.5; an unparsable field leaves 0.
                    decimal.TryParse(line.Substring(13, 8).Replace(@"f", System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator), out d);
                    sp.Speed = d;
                    timing.OnSpeed(sp);
                    return true;
                }                   
            }
            
            string t = line.Substring(0, 1);
            string channel = line.Substring(6, 2);
            Time time;

            if (line.Length < 23)
                return false;

            time = new Time(line.Substring(10, 13).TrimEnd(), true);
            ChannelTypes cht = ChannelTypes.Duplicated;
            if (t == "<") cht = ChannelTypes.Regular;

            timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = channel, Time = time, ChannelType = cht });

            // False is returned even though a channel event was raised.
            return false;
        }
    }
}
