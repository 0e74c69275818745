/*
 * Handles Timy speed-measurement lines and passes every other line to TimyStopwatch.ParseLine. A
 * line must be longer than 12 characters, and columns 1-4 must form an integer bib. If the status
 * character is "c" or "i" and columns 6-8 hold one of three speed tags, the parser reads the speed
 * from columns 13-20, raises OnSpeed and returns true.
 */
using System;
using evdaro.Competition;
using System.Threading;

namespace evdaro.Communication.Timing.Daldemex
{
    public class TimySpeed
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length <= 12) return false;

            int bib = 0;
            if (line.Length < 5) return false;
            if (!int.TryParse(line.Substring(1, 4), out bib))
            {
                // Unlike the other parsers, a non-numeric bib here rejects the line outright. Such
                // lines never reach TimyStopwatch.
                return false;
            }
            switch (line.Substring(0, 1))
            {
                case "c":
                case "i":
                    if (line.Substring(6, 3) == "OPT" || line.Substring(6, 3) == "SXA" || line.Substring(6, 3) == "ACA")
                    {   // speed measurement
                        var ti = new SpeedEventArgs(bib, line.Substring(6, 3));
                        decimal speed = 0;
                        // The dot is replaced by the thread culture's separator before parsing. If
                        // parsing fails, speed stays 0 because TryParse sets its out value to 0.
                        // For example, " 123.45" becomes 123.45.
                        decimal.TryParse(line.Substring(13, 8).Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator), out speed);
                        ti.Speed = speed;
                        timing.OnSpeed(ti);
                        return true;
                    }
                    break;
            }
            return TimyStopwatch.ParseLine(timing, line);
        }
    }
}
