/*
 * Parses one fixed-column TED2 record line into a channel event. NUL characters are stripped
 * first, and lines under 23 characters are dropped. The status character at column 0 and the bib
 * in columns 1-4 are read, and only lines with "s" or "S" at column 6 raise
 * TimingEvents.OnChannel, using channel columns 6-7, time columns 10-22 and a channel type chosen
 * from the status character. Every path returns false, even after an event has been raised.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class Ted2
    {
        public const string QueryDeviceNrCommand = "DEVNR?";
        public const string QueryDeviceNrResponse = "DEVNR";

        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Replace("\0", "");
            if (line.Length < 2) return false;
            // Lengths below 23 are rejected here, because the later reads at columns 6 and 10-22
            // need the full record.
            if (line.Length < 23) return false;

            int bib;
            // A bib field that is not an integer becomes 0: "  12" parses to 12 because leading
            // blanks are allowed, but "    " fails and gives 0.
            if (!int.TryParse(line.Substring(1, 4), out bib))
            {
                bib = 0;
            }
            string status = line.Substring(0, 1);

            // These three status characters always report bib 0, whatever columns 1-4 hold; the
            // switch below maps them to Memory, Duplicated and Blocked.
            if (status == "!" || status == "©" || status == "«")
            {
                bib = 0;
            }

            if (line.Substring(6, 1).ToLower() == "s")
            {
                // Status characters that are not listed in the switch keep Regular.
                var fragmentCode = ChannelTypes.Regular;
                switch (status)
                {
                    case " ":   // normal authorized measurement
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
                    case "©":
                        fragmentCode = ChannelTypes.Duplicated;
                        break;
                    case "«":
                        fragmentCode = ChannelTypes.Blocked;
                        break;
                }
                timing.OnChannel(new ChannelEventArgs(line, bib)
                {
                    Channel = line.Substring(6, 2),
                    Time = new Time(line.Substring(10, 13), true),
                    ChannelType = fragmentCode
                });
                return false;
            }
            return false;
        }
    }
}
