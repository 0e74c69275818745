/*
 * Parses Timy parallel-difference lines after removing NUL characters. Only lines that start with
 * a space or "*" and have at least 23 characters are used. The code reads the bib (columns 1-4, or
 * 0 if not numeric) and the time of day (columns 10-22, trimmed), then derives the channel from
 * column 6. Every accepted line raises OnChannel as Regular and returns true, even when the
 * channel could not be derived and is left as an empty string.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class TimyParallelDiff
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Replace(((char)0).ToString(), "");
            if (line.Length < 2) return false;

            switch (line.Substring(0, 1))
            {
                case " ":   // normal authorized measurement
                case "*":
                    if (line.Length < 23) return false;
                    if (!int.TryParse(line.Substring(1, 4), out int bib))
                    {
                        bib = 0;
                    }
                    var channel = "";
                    var channelPre = line.Substring(6, 1);
                    // The time is read before the channel is checked.
                    var time = new Time(line.Substring(10, 13).Trim(), true);
                    switch (channelPre)
                    {
                        case "F":
                            // An "F" in column 6 means the channel digit sits in column 5. For
                            // example, "2" in column 5 and "F" in column 6 give channel "2F".
                            channelPre = line.Substring(5, 1);
                            channel = channelPre + "F";
                            break;
                        case "1":
                        case "2":
                        case "3":
                            // The digits 1 to 3 in column 6 are taken as the channel itself. Any
                            // other character leaves the channel empty.
                            channel = channelPre;
                            break;
                    }
                    timing.OnChannel(new ChannelEventArgs(line, bib)
                    {
                        Channel = channel,
                        Time = time,
                        ChannelType = ChannelTypes.Regular
                    });
                    return true;
            }
            return false;
        }
    }
}
