/*
 * Parses one fixed-column line whose bib sits in columns 1-4. "H" lines stage the bib at the
 * finish or select its course. Other lines take a channel type from their first character. They
 * then become a channel event for "|" codes, or otherwise a seconds-or-points event typed by the
 * code in columns 6-8.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class TdC8000_ShowJumping
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length < 5)
                return false;

            int bib;
            // A bib that does not parse rejects the whole line, "H" lines included.
            if (!int.TryParse(line.Substring(1, 4), out bib))
                return false;

            if (line.Substring(0, 1) == "H")
            {
                if (line.Length > 5)
                {
                    // Column 5 picks the course, so "H0012R" selects Red for bib 12; any other
                    // letter only stages the bib.
                    switch (line.Substring(5, 1))
                    {
                        case "R":
                            timing.OnBibCourseSelected(bib, Courses.Red, StageTypes.Finish); break;
                        case "B":
                            timing.OnBibCourseSelected(bib, Courses.Blue, StageTypes.Finish); break;
                        case "L":
                            timing.OnBibCourseSelected(bib, Courses.Left, StageTypes.Finish); break;
                        default:
                            timing.OnBibStaged(bib, StageTypes.Finish); break;
                    }
                }
                else
                    timing.OnBibStaged(bib, StageTypes.Finish);

                return true;
            }

            // Any first character not tested below leaves the type Regular.
            ChannelTypes ct = ChannelTypes.Regular;
            if (line.Substring(0, 1) == "<")
                ct = ChannelTypes.Regular;

            if (line.Substring(0, 1) == "+")
                ct = ChannelTypes.Memory;

            if (line.Substring(0, 1) == "~")
                ct = ChannelTypes.Manually;

            if (line.Substring(0, 1) == "}")
                ct = ChannelTypes.Deleted;

            if (line.Substring(0, 1) == "t")
                ct = ChannelTypes.Duplicated;

            if (line.Substring(0, 1) == "X")
                ct = ChannelTypes.Blocked;
            
            // Columns 10-20 must exist for both the channel time and the value below.
            if (line.Length < 21)
                return false;

            // Codes starting with "|" give a timestamp event, except "|a", which falls through to
            // the value path. The time takes up to 13 characters from column 10, so a 21-character
            // line gives 11.
            if (line.Substring(6, 1) == "|" && line.Substring(6, 2) != "|a")
            {
                timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = line.Substring(6, 2), Time = new Time(line.Substring(10, Math.Min(13, line.Length - 10)), true), ChannelType = ct });
                return false;
            }

            // Drops "+" and swaps "." for the current culture's decimal separator, so "12.34"
            // parses as 12.34 whether the culture uses a point or a comma.
            string str = line.Substring(10, 11).Trim();
            str = str.Replace("+", "");
            string numberDecimalSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            str = str.Replace(".", numberDecimalSeparator);

            decimal decValue;
            if (!decimal.TryParse(str, out decValue))
                return false;

            SecondsOrPointsEventArgs evarg = new SecondsOrPointsEventArgs(bib);
            evarg.Value = decValue;
            evarg.ChannelType = ct;
            // The 3-character code is trimmed, so "F  " matches case "F"; codes not in the switch
            // leave Type at its default.
            evarg.Channel = line.Substring(6, 3).Trim();

            switch (evarg.Channel)
            {
                case "PU":
                    evarg.Type = SecondsOrPointsEventArgs.Types.Countdown; break;
                case "PE":
                    evarg.Type = SecondsOrPointsEventArgs.Types.Timeout; break;
                case "PC":
                    evarg.Type = SecondsOrPointsEventArgs.Types.Runtime; break;
                case "COR":
                    evarg.Type = SecondsOrPointsEventArgs.Types.Runtime; break;
                case "CCO":
                    evarg.Type = SecondsOrPointsEventArgs.Types.RuntimeWithTimePenalties; break;
                case "F":
                    evarg.Type = SecondsOrPointsEventArgs.Types.Fault; break;
                case "CCM":
                    evarg.Type = SecondsOrPointsEventArgs.Types.TimePenalties; break;
                case "COP":
                    evarg.Type = SecondsOrPointsEventArgs.Types.FaultsAndPenalties; break;
                case "COT":
                    evarg.Type = SecondsOrPointsEventArgs.Types.Faults;
                    // Only COT also carries a Time, built from the cleaned value string.
                    evarg.Time = new Time(str, false);
                    break;
            }
            timing.OnSecondsOrPointsReceived(evarg);

            return true;
        }
    }
}
