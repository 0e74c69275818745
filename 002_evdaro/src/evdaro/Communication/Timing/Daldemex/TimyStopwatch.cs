/*
 * Parses Timy stopwatch lines. The bib comes from columns 1-4 and is 0 when not numeric. Lines
 * beginning "n" or "s" only stage the bib for finish or start and return true. Other lines raise
 * OnChannel when the channel in columns 6-7 starts with "n"/"N" or matches one of the listed
 * start/finish tags and the status character is accepted. Otherwise the two-character tag picks
 * OnBibFinished ("St"/"st"), OnIntermediate plus OnIntermediateReceived ("SI") or OnRuntime
 * ("rt"). All these paths return false.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class TimyStopwatch
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length < 5) return false;
            if (!int.TryParse(line.Substring(1, 4).Trim(), out int bib))
            {
                bib = 0;
            }
            if (line.StartsWith("n"))
            {
                timing.OnBibStaged(bib, StageTypes.Finish);
                return true;
            }

            if (line.StartsWith("s"))
            {
                timing.OnBibStaged(bib, StageTypes.Start);
                return true;
            }

            if (line.Length < 7) return false;
            string channel = line.Substring(6, 2);
            string channelD3 = line.Substring(6, 3);

            // When the two-character channel reads "Sf", the three-character tag from columns 6-8
            // replaces it.
            if (channelD3 == "S1" || channelD3 == "F2" || channel == "Sf")
            {
                channel = channelD3;
            }
            if (channel.Substring(0, 1).ToLower() == "n" || channel == "S1" || channel == "F2" || channel.Substring(0, 2) == "Sf")
            {
                switch (line.Substring(0, 1))
                {
                    case " ":   // normale gültige Zeitbestätigung
                    case "?":
                    case "c":
                    case "i":
                    case "m":
                    case "n":
                    case "t":
                    case "x":
                        if (!int.TryParse(line.Substring(1, 4).Trim(), out bib))
                        {
                            bib = 0;
                        }
                        if (line.Substring(0, 1) == "\u0000")     // skip start/finish time of line
                        {
                            bib = 0;
                        }
                        // Status characters without their own case here, such as "i", "t" and "x",
                        // stay Regular.
                        ChannelTypes fragmentCode = ChannelTypes.Regular;
                        switch (line.Substring(0, 1))
                        {
                            case " ":
                            case "?":
                            case "c":
                                fragmentCode = ChannelTypes.Regular;
                                break;
                            case "\u0000":
                                fragmentCode = ChannelTypes.Memory;
                                break;
                            case "m":
                                fragmentCode = ChannelTypes.Manually;
                                break;
                            case "n":
                                fragmentCode = ChannelTypes.Deleted;
                                break;
                            case "*":
                                fragmentCode = ChannelTypes.Duplicated;
                                break;
                        }
                        timing.OnChannel(new ChannelEventArgs(line, bib)
                        {
                            Channel = channel,
                            Time = Timy.ParseTimeOfDay(line.Substring(10, Math.Min(13, line.Length-10)), true),
                            ChannelType = fragmentCode
                        });
                        return false;
                }
            }

            if (line.Substring(6, 2) == "St" || line.Substring(6, 2) == "st")
            {
                // The time is read as a run time (time of day false), and lines with status "n" or
                // "*" raise no finish event.
                if (line.Substring(0, 1) != "n" && line.Substring(0, 1) != "*")
                {
                    timing.OnBibFinished(bib, Timy.ParseTimeOfDay(line.Substring(10, 13), false));
                }
            }
            if (line.Substring(6, 2) == "SI" && line.Substring(0, 1) != "n" && line.Substring(0, 1) != "*")
            {
                // For an accepted "SI" line, OnIntermediate is raised before
                // OnIntermediateReceived below.
                timing.OnIntermediate(bib, Timy.ParseTimeOfDay(line.Substring(10, 13), false));
            }
            if (line.Substring(6, 2) == "rt" && line.Substring(0, 1) != "n" && line.Substring(0, 1) != "*")
            {
                timing.OnRuntime(bib, Timy.ParseTimeOfDay(line.Substring(10, 13), false));
            }
            if (line.Substring(6, 2) == "SI")
            {
                // OnIntermediateReceived is raised for every "SI" line, whatever its status
                // character.
                timing.OnIntermediateReceived(bib, Timy.ParseTimeOfDay(line.Substring(10, 13), false));
            }
            return false;
        }
    }
}
