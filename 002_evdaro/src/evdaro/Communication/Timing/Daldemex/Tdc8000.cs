/*
 * Two stateless parsers for fixed-column lines; both strip NUL characters and read the bib from
 * columns 1-4, using 0 when it does not parse. Tdc8000.ParseLine tries "N" course selection, then
 * "G" staging at start, then timestamp lines with "t" or "T" at column 6. It then tries speed
 * codes, finish codes in columns 5-8 and G0 or G1, stopping at the first branch that returns.
 * Tdc8000_Parallel raises a channel event for every line of 20 or more characters that is not an
 * "N" or "G" line. It then maps some codes to finish calls with the same time.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    public class Tdc8000
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Replace("\x00", "");
            if(line.Length < 2) return false;

            if (line.Length < 5)
                return false;

            int bib;
            // Unlike the show jumping parser, an unreadable bib does not reject the line; it
            // becomes 0.
            if (!int.TryParse(line.Substring(1, 4), out bib))
                bib = 0;
            
            if (line.Substring(0, 1) == "N")
            {
                // Column 5 picks the course: "N0042B" selects Blue for bib 42 at the finish, while
                // "N0042" or any other letter only stages it.
                if (line.Length > 5)
                {
                    switch (line.Substring(5, 1))
                    {
                        case "R":
                            timing.OnBibCourseSelected(bib, Courses.Red, StageTypes.Finish); break;
                        case "B":
                            timing.OnBibCourseSelected(bib, Courses.Blue, StageTypes.Finish); break;
                        case "L":
                            timing.OnBibCourseSelected(bib, Courses.Left, StageTypes.Finish); break;
                        default:
                            timing.OnBibStaged(bib, StageTypes.Finish); break;
                    }
                }
                else
                    timing.OnBibStaged(bib, StageTypes.Finish);

                return true;    
            }

            if (line.Substring(0, 1) == "G")
            {
                timing.OnBibStaged(bib, StageTypes.Start);
                return true;
            }

            if (line.Substring(0, 1) == "N")
                bib = 0;

            if (line.Length < 7)
                return false;
            // Column 6 in either case marks a timestamp line. It needs 23 characters so that the
            // 13-character time at columns 10-22 exists; that time goes to Timy.ParseTimeOfDay
            // with the channel from columns 6-7.
            if (line.Substring(6, 1).ToLower() == "t")
            {
                if (line.Length < 23)
                    return false;
                ChannelTypes ct = ChannelTypes.Regular;
                // The first character sets the channel type; an unlisted one leaves it Regular.
                switch (line.Substring(0, 1))
                {
                    case "<":
                    case "I":
                    case "L":
                        ct = ChannelTypes.Regular; break;
                    case "N":
                        ct = ChannelTypes.Memory; break;
                    case "M":
                        ct = ChannelTypes.Manually; break;
                    case "t":
                    case "S":
                        ct = ChannelTypes.Deleted; break;
                    case "m":
                        ct = ChannelTypes.Duplicated; break;
                    case "R":
                        ct = ChannelTypes.Blocked;break;
                }
                timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = line.Substring(6, 2), Time = Timy.ParseTimeOfDay(line.Substring(10, 13), true), ChannelType = ct });
                // Returns false even though a channel event was raised.
                return false;
            }

            //Speed
            if (line.Substring(0, 1) == "<")
            {
                // Same speed reading as TdC8000_Speed, but this branch does not return, so the
                // line still reaches the finish-code checks below.
                if (line.Substring(6, 3) == "St1" || line.Substring(6, 3) == "St2" || line.Substring(6, 3) == "St3")
                {
                    SpeedEventArgs sp = new SpeedEventArgs(bib, line.Substring(6, 3));
                    decimal d = 0;
                    decimal.TryParse(line.Substring(13, 8).Replace(@"f", System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator), out d);
                    sp.Speed = d;
                    timing.OnSpeed(sp);
                }
            }

            if (line.Substring(0, 1) == "<" || line.Substring(0, 1) == "M")
            {
                // Columns 5-8 are compared with their spaces, so "DR" only matches when followed
                // by two spaces; each matching code reads its time from columns 10-21.
                switch (line.Substring(5, 4))
                {
                    case "DR  ":
                    case "mR  ":
                    case "8R  ":
                    case "hR  ":
                    case "mB  ":
                    case "DB  ":
                    case "8B  ":
                    case "hB  ":
                        timing.OnBibFinished(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;

                    case "LT  ":
                    case "IT  ":
                    case "ITD ":
                    
                        // LT, IT and ITD go to OnBibFinished_2; "ITD " is the only code here whose
                        // third column is not a space.
                        timing.OnBibFinished_2(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;

                    case "LP  ":
                        timing.OnChannel_2_Start(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;

                    case "LS  ":
                        timing.OnChannel_2_Finish(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;

                    case "<D  ":
                    case "SD  ":
                        timing.OnBibFinished_3(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;
                }
            }

            // G0 and G1 at columns 6-7 reparse the bib and raise OnBibFinished_4 only when it
            // parses, with an 11-character time at columns 10-20.
            if (line.Substring(6, 2) == "G0" || line.Substring(6, 2) == "G1")
            {
                if (int.TryParse(line.Substring(1, 4), out bib))
                {
                    timing.OnBibFinished_4(bib, Timy.ParseTimeOfDay(line.Substring(10, 11), false));
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Handles leading "N" and "G" lines as Tdc8000 does, but every other line of at least 20
    /// characters raises a channel event before any finish call.
    /// </summary>
    public class Tdc8000_Parallel
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Replace("\x00", "");

            // Lines under 20 characters are dropped before any event, so short "N" and "G" lines
            // are ignored here.
            if (line.Length < 20)
                return false;

            if (line.Length < 5)
                return false;

            int bib;
            if (!int.TryParse(line.Substring(1, 4), out bib))
                bib = 0;

            if (line.Substring(0, 1) == "N")
            {
                if (line.Length > 5)
                {
                    switch (line.Substring(5, 1))
                    {
                        case "R":
                            timing.OnBibCourseSelected(bib, Courses.Red, StageTypes.Finish); break;
                        case "B":
                            timing.OnBibCourseSelected(bib, Courses.Blue, StageTypes.Finish); break;
                        case "L":
                            timing.OnBibCourseSelected(bib, Courses.Left, StageTypes.Finish); break;
                        default:
                            timing.OnBibStaged(bib, StageTypes.Finish); break;
                    }
                }
                else
                    timing.OnBibStaged(bib, StageTypes.Finish);

                return true;
            }

            if (line.Substring(0, 1) == "G")
            {
                timing.OnBibStaged(bib, StageTypes.Start);
                return true;
            }

            if (line.Substring(0, 1) == "N")
                bib = 0;

            // Mapped exactly as in Tdc8000; an unlisted first character leaves Regular.
            ChannelTypes ct = ChannelTypes.Regular;
            switch (line.Substring(0, 1))
            {
                case "<":
                case "I":
                case "L":
                    ct = ChannelTypes.Regular; break;
                case "N":
                    ct = ChannelTypes.Memory; break;
                case "M":
                    ct = ChannelTypes.Manually; break;
                case "t":
                case "S":
                    ct = ChannelTypes.Deleted; break;
                case "m":
                    ct = ChannelTypes.Duplicated; break;
                case "R":
                    ct = ChannelTypes.Blocked; break;
            }

            // The channel starts as columns 6-7 trimmed. For C, D, R or T at column 6 the column 5
            // character is appended unless it is "<", so "<0007bR  " gives channel "Rb".
            string channel = line.Substring(6, 2).Trim();
            string c = line.Substring(6, 1);
            Time time = null;
 
            switch (c)
            {
                case "C":
                case "D":
                case "R":
                case "T": c = line.Substring(5, 1);
                    if (c != "<")
                        channel += c;
                    // At most 13 characters are read from column 10, so a 20-character line yields
                    // 10.
                    time = new Time(line.Substring(10, Math.Min(13, line.Length - 10)).Trim(), true); 
                    break;
                // For b, l or r at column 6, the channel is that letter alone and the time is
                // everything from column 10, trimmed.
                case "b":
                case "l":
                case "r":
                    time = new Time(line.Substring(10).Trim(), true);
                    channel = c;

                    break;
                default:
                    break;
            }

            // Every other code reads the time from up to 13 characters at column 10.
            if (time is null)
                time = new Time(line.Substring(10, Math.Min(13, line.Length - 10)).Trim(), true);
            
            timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = channel, Time = time, ChannelType = ct });


            // The finish calls receive the same Time instance already sent with the channel event;
            // for example "bR  " in columns 5-8 goes to OnBibFinished and "bT  " to
            // OnBibFinished_2.
            if (line.Substring(0, 1) == "<" || line.Substring(0, 1) == "M")
            {
                switch (line.Substring(5, 4))
                {
                    case "  R1":
                    case "  B1":
                    case "rL  ":
                    case "bL  ":
                    case "lL  ":
                    case "rR  ":
                    case "bR  ":
                    case "lR  ":
                        timing.OnBibFinished(bib, time);
                        return true;

                    case "rT  ":
                    case "bT  ":
                    case "lT  ":
                        timing.OnBibFinished_2(bib, time);
                        return true;
                }
            }

            return false;
        }
    }
}
