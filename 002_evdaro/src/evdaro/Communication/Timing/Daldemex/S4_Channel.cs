/*
 * Parses one trimmed fixed-column line, with the bib in columns 0-3 (0 if unreadable) and the time
 * in columns 9-20. A finish, split or start code at column 5 raises two channel events for the
 * same time, one with the raw code and one with an I-numbered alias. A line starting with "T"
 * raises a finish for bib 0. The first matching branch returns true.
 */
using System;
using System.Linq;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class S4_Channel
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Trim();

            // Finish (I04)
            if (line.Substring(5, 2) == "C0")
            {
                int bib = 0;
                int.TryParse(line.Substring(0, 4), out bib);
                timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = "C0", Time = new Time(line.Substring(9, 12), false), ChannelType = ChannelTypes.Regular });
                timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = "I04", Time = new Time(line.Substring(9, 12), false), ChannelType = ChannelTypes.Regular });
                return true;
            }

            // Split (I03)
            if (line.Substring(5, 1) == "I")
            {
                int bib = 0;
                int.TryParse(line.Substring(0, 4), out bib);
                timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = line.Substring(5, 3), Time = new Time(line.Substring(9, 12), false), ChannelType = ChannelTypes.Regular });
                timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = "S" + int.Parse(line.Substring(6, 2)).ToString(), Time = new Time(line.Substring(9, 12), false), ChannelType = ChannelTypes.Regular });
                return true;
            }

            //Start (I01)
            if (line.Substring(5, 2) == "E0")
            {
                int bib = 0;
                int.TryParse(line.Substring(0, 4), out bib);
                timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = "E0", Time = new Time(line.Substring(9, 12), false), ChannelType = ChannelTypes.Regular });
                timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = "I01", Time = new Time(line.Substring(9, 12), false), ChannelType = ChannelTypes.Regular });
                return true;
            }

            // Starttime from PC
            if (line.Substring(0, 1) == "T")
            {
                timing.OnBibFinished(0, new Time(line.Substring(2, 12), false));
                return true;
            }

            return false;
        }
    }
}
