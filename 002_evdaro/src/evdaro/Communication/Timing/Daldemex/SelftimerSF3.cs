/*
 * Strips NUL characters from the line and from the previous line, then ignores an exact repeat or
 * anything under 24 characters. With "D" at column 3, a " ME" line raises a course A channel event
 * and a " MS" line a course A speed event for bib 0. The result is always false.
 */
using evdaro.Competition;
using System;

namespace evdaro.Communication.Timing.Daldemex
{
    public class SelftimerSF3
    {
        const string COURSE_A = "A";
        const string COURSE_B = "B";

        public static bool ParseLine(TimingEvents timing, string line, string lastLineReceived)
        {
            line = line.Replace("\x00", "");
            lastLineReceived = (lastLineReceived ?? "").Replace("\x00", "");

            if (lastLineReceived == line)
                return false;

            if (line.Length < 24)
                return false;

            if (line.Substring(3, 1) == "D")
            {
                if (line.StartsWith(" ME"))
                {
                    Time time = new Time(line.Substring(9, 11), false);
                    timing.OnChannel(new ChannelEventArgs(line) { Time = time, Channel = COURSE_A });
                }
                else if (line.StartsWith(" MS"))
                {
                    Time time = new Time(line.Substring(15, 5), false);
                    // The speed value is the TotalSeconds of a Time built from columns 15-19.
                    timing.OnSpeed(new SpeedEventArgs(0, SelftimerSF3.COURSE_A) { Speed = time.TotalSeconds });
                }
            }
            return false;    
        }
    }
}
