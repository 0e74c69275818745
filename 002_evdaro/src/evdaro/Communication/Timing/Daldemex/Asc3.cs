/*
 * Turns one fixed-column text line from a timing device into channel events on the supplied
 * TimingEvents and reports whether the line was recognised. Lines with "NR" at the start raise a
 * start event, plus a finish event when they also contain "ET". Lines with "SN" at columns 5–6
 * raise a start event and remember their index. Any other line is read as a signed finish time and
 * is tagged with the index of the most recent "SN" line. That index is kept in a static field, so
 * "SN" lines must arrive before the lines that depend on them.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class Asc3
    {
        /// <summary>
        /// Index of the last "SN" line, shared by every caller of ParseLine; it stays 0 until such
        /// a line is parsed, and "NR" lines never change it.
        /// </summary>
        private static int _LastIndex;

        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length < 14) return false;
            // The length check runs before the optional "X" is removed, so a 14-character line
            // keeps only 13 characters here; every slice below still fits in that length.
            if (line.StartsWith("X")) line = line.Substring(1);

            if (line.Substring(0, 2) == "NR")
            {
                int lastIndex = 0;
                // A missing or non-numeric index in columns 2–5 falls back to 0 rather than
                // rejecting the line.
                if (!int.TryParse(line.Substring(2, 4).Trim(), out lastIndex))
                {
                    lastIndex = 0;
                }
                // Reads at most 13 characters from column 10, so shorter lines still parse: a
                // 20-character line yields the 10 characters from column 10 to the end.
                Time timeFromStart = Timy.ParseTimeOfDay(line.Substring(10, Math.Min(13, line.Length - 10)).TrimEnd(), true);
                timing.OnChannel(new ChannelEventArgs(line, lastIndex)
                {
                    Channel = "S",
                    Time = timeFromStart,
                    ChannelType = ChannelTypes.Regular,
                    Flanke = false
                });
                // The same line can carry a second time at columns 27–33, which is raised as a
                // separate "Z" event after the "S" event.
                if (line.Contains("ET"))
                {
                    Time timeToStart = Timy.ParseTimeOfDay(line.Substring(27, 7).TrimEnd(), true);
                    timing.OnChannel(new ChannelEventArgs(line, lastIndex)
                    {
                        Channel = "Z",
                        Time = timeToStart,
                        ChannelType = ChannelTypes.Regular,
                        Flanke = false
                    });
                }
                return true;
            }
            else if (line.Substring(5, 2) == "SN")
            {
                int lastIndex = 0;
                if (!int.TryParse(line.Substring(0, 4).Trim(), out lastIndex))
                {
                    lastIndex = 0;
                }

                // The time runs from column 8 to the end of the line, so its length is not fixed.
                Time timeOfDay = Timy.ParseTimeOfDay(line.Substring(8).TrimEnd(), true);
                timing.OnChannel(new ChannelEventArgs(line, lastIndex)
                {
                    Channel = "S",
                    Time = timeOfDay,
                    ChannelType = ChannelTypes.Regular,
                    Flanke = false
                });
                // Stored only after the event is raised, so later lines without an index of their
                // own are tied to this one.
                _LastIndex = lastIndex;
                return true;
            }
            else
            {
                // With no "+" the time is made negative.
                bool plus = line.Contains("+");
                // Both signs are removed before parsing. For example, "+" followed by 12.3456
                // gives 12.3456, while the same digits with "-" or no sign are negated on the next
                // lines to -12.3456 at 1/10000 precision.
                Time time = Timy.ParseTimeOfDay(line.Substring(8).Replace("+", "").Replace("-", "").TrimEnd(), true);
                if (!plus)
                {
                    time = new Time(time.Value * -1, Precision.p1_10000);
                }
                // Uses the stored index rather than anything read from this line.
                timing.OnChannel(new ChannelEventArgs(line, _LastIndex)
                {
                    Channel = "Z",
                    Time = time,
                    ChannelType = ChannelTypes.Regular,
                    Flanke = false
                });
                return true;
            }
        }
    }
}
