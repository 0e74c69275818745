/*
 * Parses fixed-column text lines from a TagHeuer CP540 and raises events on a TimingEvents object.
 * It also builds print commands to send back. ParseLine trims the line, rejects anything under 29
 * characters and dispatches on the leading "$", "IO", "SP" or "SS". Each branch reads a number and
 * a 13-character time from columns 16–28. PrintLine prefixes "P" and appends a checksum only on
 * TCP client connections before sending.
 */
using System;

namespace evdaro.Communication.Timing.TagHeuer
{
    public class Cp540
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Trim();

            // Every branch reads Substring(16, 13), which ends at index 28, so 29 characters is
            // the minimum.
            if (line.Length < 29)
                return false;

            int bibOrCode = 0;

            if (line.Substring(0, 1) == "$")
            {
                // The bib comes from columns 3–6; if it is not a number, TryParse leaves it at 0.
                int.TryParse(line.Substring(3, 4), out bibOrCode);

                var chan = line.Substring(14, 1);
                var tm = line.Substring(16, 13);
                var trimmed = tm.TrimStart(' ');

                // Left-pads with zeros to 13 characters: a trimmed "1:23.456" of 8 characters
                // becomes "000001:23.456".
                if (trimmed.Length < 13)
                    tm = "0000000000000".Substring(0, 13 - trimmed.Length) + trimmed;

                var time = new Competition.Time(tm, true);
                var channtype = ChannelTypes.Regular;

                // The second character is a control code for the channel type; any unmatched code
                // stays Regular.
                if (line.Substring(1, 1) == "\u0002")

                    channtype = ChannelTypes.Regular;

                else if (line.Substring(1, 1) == "\u0000")

                    channtype = ChannelTypes.Deleted;

                else if (line.Substring(1, 1) == "\u0006")

                    channtype = ChannelTypes.Duplicated;

                else if (line.Substring(1, 1) == "\u0001")

                    channtype = ChannelTypes.Manually;

                timing.OnChannel(new ChannelEventArgs(line, bibOrCode) { Channel = chan, Time = time, ChannelType = channtype });

                return true;
            }
            else if (line.Substring(0, 2) == "IO")
            {
                // The bib comes from columns 8–11; the trimmed time is parsed with the flag false
                // and raised as a finish.
                int.TryParse(line.Substring(8, 4), out bibOrCode);

                var tm = line.Substring(16, 13).Trim();
                var time = new Competition.Time(tm, false);

                timing.OnBibFinished(bibOrCode, time);

                return true;
            }
            else if (line.Substring(0, 2) == "SP")
            {
                // The time is parsed here, but only a staged start for the bib is raised.
                int.TryParse(line.Substring(8, 4), out bibOrCode);

                var tm = line.Substring(16, 13).Trim();
                var time = new Competition.Time(tm, false);

                timing.OnBibStaged(bibOrCode, StageTypes.Start);

                return true;
            }
            else if (line.Substring(0, 2) == "SS")
            {
                var inp = 0;

                // The input digit in column 3 is reported as channel inp + 1, so input 0 shows as
                // "1", and a non-digit also gives "1". The bib stays 0.
                int.TryParse(line.Substring(3, 1), out inp);

                var tm = line.Substring(16, 13).Trim();
                var time = new Competition.Time(tm, false);

                timing.OnChannel(new ChannelEventArgs(line, bibOrCode) { Channel = (inp + 1).ToString(), Time = time, ChannelType = ChannelTypes.Regular });

                return true;
            }

            return false;
        }

        #region DefaultTimingSettings

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();

                settings.Device = Devices.TagHeuer_Cp540;
                settings.Layer = CommunicationSettings.enumLayer.TcpClient;
                settings.TcpClientSettings.RemotePort = 7000;
                // TCP client on port 7000, with lines ending in CR only.
                settings.LineEndDelimiter = new int[] { 13 };

                return settings;
            }
        }

        #endregion

        internal static void PrintLine(Timing timing, string text)
        {
            // Example: "ABC" is sent over TCP as "PABC&" followed by the checksum of "PABC".
            text = AppendChecksum(timing, "P" + text);
            timing.SendEncapsulated(text);
        }

        internal static string AppendChecksum(Timing timing, string command)
        {
            if (timing.Settings.Layer == CommunicationSettings.enumLayer.TcpClient)

                return command + "&" + ComputeChecksum(command);

            else
                return command;
        }

        /// <summary>
        /// Sums the character codes with every '{' removed and writes the sum in lowercase hex,
        /// padded to at least four digits. Example: "PA" is 80 + 65 = 145, which gives "0091". Sums
        /// above 0xFFFF produce more than four digits.
        /// </summary>
        private static string ComputeChecksum(string command)
        {
            string str = command.Replace("{", "");
            int num = 0;

            foreach (char ch in str)

                num += ch;

            return num.ToString("x").PadLeft(4, '0');
        }
    }
}
