/*
 * Parses Timy PC-timer lines into three kinds of event, chosen by line length. A line that is
 * exactly 10 characters after trimming is a heartbeat time. A raw line of exactly 25 characters
 * carries the states of 10 channels in its last two characters. Any other line is a bib staging
 * line or a measurement line. The channel states are decoded into the static channelStates array,
 * which is overwritten on every status line and handed to OnChannelStatesReceived.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class TimyPcTimer
    {
        private static bool[] channelStates = new bool[10];

        public static bool ParseLine(TimingEvents timing, string line)
        {
            string trimmedLine = line.Trim();
            // Heartbeats return false after raising OnHeartbeat.
            if (trimmedLine.Length == 10)
            {
                Time heartbeat = new Time(trimmedLine.Substring(0, 10), true);
                timing.OnHeartbeat(heartbeat);
                return false;
            }

            if (line.Length == 25)
            {
                // current channel states
                int channelBlock1 = line[23] - 64;
                // The second character covers channels 6 to 9. For example, 'B' (66) gives 2,
                // which sets only channel 7.
                int channelBlock2 = line[24] - 64;
                for (int i = 0; i <= 5; i++)
                {
                    // The mask is 2 to the power i, which tests bit i of the first character's
                    // value.
                    int filter = (int)Math.Pow(2, i);
                    channelStates[i] = (channelBlock1 & filter) == filter;
                }

                for (int i = 6; i <= 9; i++)
                {
                    int filter = (int)Math.Pow(2, i - 6);
                    channelStates[i] = (channelBlock2 & filter) == filter;
                }

                // After this event the method falls through to the final return false.
                timing.OnChannelStatesReceived(new ChannelStatesEventArgs()
                {
                    TimeOfDay = Timy.ParseTimeOfDay(line.Substring(0, 10), true),
                    Channels = channelStates
                });
            }
            else
            {
                if (line.Length < 5) return false;
                // The bib stays as trimmed text and is passed to the ChannelEventArgs constructor
                // as a string, not as a number.
                string fragment = line.Substring(1, 4).Trim();
                switch (line.Substring(0, 1))
                {
                    case "n":
                        int bib = 0;
                        if (!int.TryParse(line.Substring(1, 4).Trim(), out bib))
                        {
                            bib = 0;
                        }
                        timing.OnBibStaged(bib, StageTypes.Finish);
                        return true;
                    case " ":   // normal authorized measurement
                    case "*":
                    case "?":
                    case "i":
                    case "m":
                    case "t":
                    case "x":
                        if (line.Length < 10) return false;
                        if (line.Substring(0, 1) == " " || line.Substring(0, 1) == "\u0000")
                        {
                            // Lines with a leading space report "0" as the bib text, whatever
                            // columns 1-4 contain.
                            fragment = "0";
                        }

                        if (line.Length < 8) return false;
                        string channel = line.Substring(6, 2).Trim();

                        if (line.Length < 23) return false;

                        bool isFlanke = line.Substring(8, 1) == "F";

                        timing.OnChannel(new ChannelEventArgs(line, fragment)
                        {
                            Channel = channel,
                            Time = Timy.ParseTimeOfDay(line.Substring(10, 13).TrimEnd(), true),
                            ChannelType = ChannelTypes.Regular,
                            Flanke = isFlanke
                        });

                        return true;
                }
            }
            return false;
        }
    }
}
