/*
 * Parses Timy lap-timer lines after removing NUL characters. A line needs at least 7 characters,
 * and the bib comes from columns 1-4, or 0 when that field is not numeric. A line with "s" at
 * column 6 is a pipe-mode channel line of at least 23 characters. It raises OnChannel with a
 * channel type mapped from the status character and returns false. Otherwise, a line starting with
 * a space or "o" and at least 22 characters long is dispatched on the four-character tag in
 * columns 5-8. That dispatch raises OnBibFinished or OnDisturbance and returns true.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class TimyLapTimer
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Replace("\0", "");
            if (line.Length < 2) return false;
            // Seven characters are the minimum for the column-6 test below.
            if (line.Length < 7) return false;

            if (!int.TryParse(line.Substring(1, 4), out int bib))
            {
                bib = 0;
            }

            // LapTimer Pipe Mode Start
            if (line.Substring(6, 1) == "s")
            {
                if (line.Length < 23) return false;
                // Status characters that are not listed in the switch keep Regular.
                var fragmentCode = ChannelTypes.Regular;
                switch (line.Substring(0, 1))
                {
                    case " ":   // normale gültige Zeitbestätigung
                    case "+":
                    case "½":
                        fragmentCode = ChannelTypes.Regular;
                        break;
                    case "!":
                        fragmentCode = ChannelTypes.Memory;
                        break;
                    case "o":
                        fragmentCode = ChannelTypes.Manually;
                        break;
                    case "-":   // gelöscht
                    case "s":
                        fragmentCode = ChannelTypes.Deleted;
                        break;
                    case "*":
                        fragmentCode = ChannelTypes.Duplicated;
                        break;
                    case "»":
                        fragmentCode = ChannelTypes.Blocked;
                        break;
                }
                timing.OnChannel(new ChannelEventArgs(line, bib)
                {
                    Channel = line.Substring(6, 2),
                    Time = Timy.ParseTimeOfDay(line.Substring(10, 13), true),
                    ChannelType = fragmentCode
                });
                // The result is false even though a channel event was raised.
                return false;
            }

            // LapTimer Start
            if (line.Substring(0, 1) == " " || line.Substring(0, 1) == "o")
            {
                if (line.Length < 22) return false;
                // For example, a line whose columns 5-8 read "0BIB" finishes the bib, and one
                // reading " DEL" reports a disturbance. Any other tag falls through to return
                // false.
                switch (line.Substring(5, 4))
                {
                    case "0SET":
                    case "0BIB":
                        // The 12 characters in columns 10-21 are parsed as a run time, not a time
                        // of day.
                        timing.OnBibFinished(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;
                    case " RES":
                    case " DEL":
                        timing.OnDisturbance(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;
                }
            }
            return false;
        }
    }
}
