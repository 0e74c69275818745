/*
 * Parses lines sent by a Timy in backup mode, with the first character choosing the line kind. "n"
 * and "s" lines of at most five characters stage a bib for finish or start. Measurement lines need
 * at least 23 characters. From a measurement line the parser reads the bib (columns 1-4), the
 * channel (columns 6-7), an edge flag (column 8) and the time (columns 10-22), and passes them to
 * TimingEvents.OnChannel. The method returns true exactly when an event was raised.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class TimyBackup
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length < 1) return false;
            int bib = 0;
            switch (line.Substring(0, 1))
            {
                case "n":
                    // Staging lines longer than five characters are rejected. "n123" stages bib
                    // 123, while "n12345" is ignored.
                    if (line.Length > 5)
                    {
                        return false;
                    }
                    // The rest of the line is trimmed before parsing, so "n 42" gives bib 42, and
                    // text that is not numeric stages bib 0.
                    if (!int.TryParse(line.Substring(1).Trim(), out bib))
                    {
                        bib = 0;
                    }
                    // The "s" case calls OnBibStaged as well, but with StageTypes.Start.
                    timing.OnBibStaged(bib, StageTypes.Finish);
                    return true;
                case "s":
                    if (line.Length > 5)
                    {
                        return false;
                    }
                    if (!int.TryParse(line.Substring(1).Trim(), out bib))
                    {
                        bib = 0;
                    }
                    timing.OnBibStaged(bib, StageTypes.Start);
                    return true;
                case " ":
                case "\u0000":
                case "*":
                case "?":
                case "i":
                case "m":
                case "t":
                case "x":
                    // Lines beginning with a space or NUL always report bib 0 and skip the bib
                    // columns. Every other marker reads the bib from columns 1-4, where blanks or
                    // text give 0.
                    if (line.Substring(0, 1) == " " || line.Substring(0, 1) == "\u0000")     // skip start time of line
                    {
                        bib = 0;
                    }
                    else
                    {
                        if (line.Length < 5) return false;
                        if (!int.TryParse(line.Substring(1, 4).Trim(), out bib))
                        {
                            bib = 0;
                        }
                    }
                    // The channel is read once eight characters are present, but the event still
                    // needs the full 23-character record checked next.
                    if (line.Length < 8) return false;
                    string channel = line.Substring(6, 2).Trim();

                    if (line.Length < 23) return false;

                    ChannelTypes fragmentCode;
                    // A space means Regular, "m" means Manually and NUL means Memory. Every other
                    // marker that got this far ("*", "?", "i", "t", "x") is reported as
                    // Duplicated.
                    switch (line.Substring(0, 1))
                    {
                        case " ":
                            fragmentCode = ChannelTypes.Regular;
                            break;
                        case "m":
                            fragmentCode = ChannelTypes.Manually;
                            break;
                        case "\u0000":
                            fragmentCode = ChannelTypes.Memory;
                            break;
                        default:
                            fragmentCode = ChannelTypes.Duplicated;
                            break;
                    }
                    // Only an uppercase "F" in column 8 sets the Flanke flag.
                    bool isFlanke = line.Substring(8, 1) == "F";

                    timing.OnChannel(new ChannelEventArgs(line, bib)
                    {
                        Channel = channel,
                        Time = Timy.ParseTimeOfDay(line.Substring(10, 13).TrimEnd(), true),
                        ChannelType = fragmentCode,
                        Flanke = isFlanke
                    });
                    return true;
            }
            // Lines starting with a character not handled above return false without raising any
            // event.
            return false;
        }
    }
}
