/*
 * Parses lines whose bib is in columns 0-2 and whose code is at column 3 or columns 4-5. The last
 * nonzero bib and the last stop time live in static fields shared by every call. A line with bib 0
 * or an unreadable bib therefore inherits the previous bib, and the order of calls decides the
 * outcome.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class Tdc4000
    {
        static int lastbib = 0;
        static Time lasttime = new Time(0, Precision.p1_10000);

        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Replace("\x00", "");
            // A line shorter than 7 characters holds no time.
            if (line.Length < 7) return false;

            int bib = 0;
            int.TryParse(line.Substring(0, 3), out bib);

            // Captured before the update so the duplicate check compares with the previous line's
            // bib: after bib 5 stops, a "000H" line with the same time resolves to bib 5 and is
            // dropped.
            int previousbib = lastbib;
            if (bib != 0)
                lastbib = bib;
            else
                bib = lastbib;

            switch (line.Substring(3, 1))
            {
                case "H": // Stop (?)
                    // Needs at least 20 characters so columns 8-19 hold the time.
                    if (line.Length < 20)
                        return false;

                    string time_string = line.Substring(8, 12);

                    if (time_string.Trim() == "")
                        return false;

                    Time dt = new Time(time_string, false);

                    if (lasttime.Value == dt.Value && previousbib == bib)
                        return false; // filter unusual duplicate encoples

                    timing.OnBibFinished(bib, dt);
                    // Only an "H" finish updates lasttime; the other codes leave it unchanged.
                    lasttime = dt;
                    return true;
                default:

                    switch (line.Substring(4, 2))
                    {
                        case "TO":
                        case "KD":
                        case "LC":
                        case "RN":
                        case "RU":
                            // The rest of the line after column 7 is the time.
                            timing.OnBibFinished(bib, new Time(line.Substring(7, line.Length - 7), false));
                            return true;

                        case "YD":
                            timing.OnBibFinished_4(bib, new Time(line.Substring(7, line.Length - 7), false));
                            return true;
                    }

                    break;
            }

            return false;
        }
    }
}
