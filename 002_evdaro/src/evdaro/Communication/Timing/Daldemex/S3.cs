/*
 * Reads fixed columns of one line. R0 or R1 at columns 5-6 raises a channel I05 or I06 event, and
 * DT or UT at columns 1-2 raises a finish for bib 0. The result is always false.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class S3
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Substring(5, 2) == "R0")
                timing.OnChannel(new ChannelEventArgs(line, 0) { Channel = "I05", Time = new Time(line.Substring(9, 12), true), ChannelType = ChannelTypes.Regular });

            if (line.Substring(5, 2) == "R1")
                timing.OnChannel(new ChannelEventArgs(line, 0) { Channel = "I06", Time = new Time(line.Substring(9, 12), true), ChannelType = ChannelTypes.Regular });

            // Stop/Event
            if (line.Substring(1, 2) == "DT" || line.Substring(1, 2) == "UT")
            {
                timing.OnBibFinished(0, new Time(line.Substring(8, 11).Trim(), false));
            }

            return false;
        }
    }
}
