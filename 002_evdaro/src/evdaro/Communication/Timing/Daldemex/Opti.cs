/*
 * Turns one space-separated result line into a bib, a time number and a time. It then raises a
 * channel "M" event, a finish with time number and a plain finish, in that order. A line that
 * fails these checks raises nothing and returns false.
 */
using System;
using System.Linq;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class Opti
    {
        public static bool TimesAreTimeOfDays = false;

        public static bool ParseLine(TimingEvents timing, string line)
        {
            int bib = 0;
            int time_no = 0;
            Time time = new Time();
            string[] arr = line.Split(new string[] { " " }, StringSplitOptions.None);
            if (arr.Length < 3) return false;

            if (!int.TryParse(arr[0], out time_no)) return false;

            // With ':' or '#' in the second field the layout is number, time, bib, so "12 1:23.45
            // 7" gives time number 12 and bib 7; otherwise the bib is second and the time eighth.
            if (arr[1].Contains(":") || arr[1].Contains("#"))
            {
                time = new Time(arr[1], TimesAreTimeOfDays);
                
                if (!int.TryParse(arr[2], out bib)) return false;
            }
            else
            {
                if (!int.TryParse(arr[1], out bib)) return false;
                if (arr.Length < 8) return false;
                time = new Time(arr[7], TimesAreTimeOfDays);
            }

            timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = "M", Time = time, ChannelType = ChannelTypes.Regular });
            timing.OnBibFinishedWithTimeNumber(bib, time_no, time);
            timing.OnBibFinished(bib, time);
            
            return true;
        }
    }
}
