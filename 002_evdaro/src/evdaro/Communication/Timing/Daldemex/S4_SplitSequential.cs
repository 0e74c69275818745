/*
 * Raises a finish when column 6 of the trimmed line is X, N or C, using the bib in columns 0-3 (0
 * if unreadable) and the time in columns 9-20; always returns false.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class S4_SplitSequential
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Trim();

            if (line.Substring(6, 1) == "X" || line.Substring(6, 1) == "N" || line.Substring(6,1) == "C")
            {
                int bib = 0;
                int.TryParse(line.Substring(0, 4), out bib);
                timing.OnBibFinished(bib, new Time(line.Substring(9, 12), false));
            }

            return false;
        }
    }
}
