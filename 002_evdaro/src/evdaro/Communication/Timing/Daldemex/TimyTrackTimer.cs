/*
 * Parses Timy track-timer lines of at least 26 characters that start with a space or "°". Channel
 * "90" stores its time in the static currentStart field. The field persists across calls and is
 * added to the times of later lines. Each other channel raises two OnChannel events. The lowercase
 * channel carries the measured time, and the uppercase channel carries that time plus
 * currentStart. Both events carry the group number from columns 24-25 and use the measured time as
 * Runtime.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class TimyTrackTimer
    {
        public static Time currentStart = new Time();
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length <= 25)
            {
                return false;
            }
            if (line.Substring(0, 1) == " " || line.Substring(0, 1) == "°")
            {
                // int.Parse is used here, so a non-numeric bib field throws FormatException out of
                // ParseLine instead of being skipped.
                var bib = int.Parse(line.Substring(1, 4));
                var channel = line.Substring(6, 2);
                var actTime = Timy.ParseTimeOfDay(line.Substring(10, 13).TrimEnd(), true);
                int intValue = 0;
                // A group field that is not numeric leaves intValue at 0.
                int.TryParse(line.Substring(24, 2), out intValue);
                Time brutto = actTime;

                if (channel == "90")
                {
                    // A "90" line only records the start time. It then raises just the uppercase
                    // event, whose time is that start time.
                    currentStart = brutto;
                }
                else
                {
                    timing.OnChannel(new ChannelEventArgs(line, bib)
                    {
                        Channel = channel.ToLower(),
                        Time = actTime,
                        Group = intValue,
                        Runtime = actTime,
                        ChannelType = ChannelTypes.Regular
                    });
                    // For example, with currentStart at 10:00:00 and a measured 01:23.4, the
                    // uppercase event carries 10:01:23.4.
                    brutto += currentStart;
                }
                timing.OnChannel(new ChannelEventArgs(line, bib)
                {
                    Channel = channel.ToUpper(),
                    Time = brutto,
                    Group = intValue,
                    Runtime = actTime,
                    ChannelType = ChannelTypes.Regular
                });

                return true;
            }
            return false;
        }
    }
}
