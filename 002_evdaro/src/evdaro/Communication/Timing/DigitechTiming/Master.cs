/*
 * Parses comma-separated lines from a serial timing device into channel events and provides its
 * default serial settings. A line needs at least five fields, but only the first three are read:
 * packet number, sensor id and a compact time.
 */
using System;
using evdaro.Communication.Timing;
using evdaro.Competition;

namespace evdaro.Communication.Timing.DigitechTiming
{
    public class Master
    {
        internal static bool ParseLine(Timing timing, String line)
        {
            line = line.Trim();
            string[] parts = line.Split(new[] { "," }, StringSplitOptions.None);
            // Fewer than five fields rejects the line, yet fields 3 and 4 are never read
            // afterwards.
            if (parts.Length < 5) return false;

            // int.Parse throws FormatException when the first two fields are not integers, so such
            // lines end in an exception instead of returning false.
            int packetNumber = int.Parse(parts[0]);
            int sensorId = int.Parse(parts[1]);
            Time time = null;
            // Only a 9-digit time is accepted: "123456789" becomes "12:34:56.789". Any other
            // length gives a default Time.
            if (parts[2].Length == 9) {
                string timeParts = parts[2];
                time = new Time(timeParts.Substring(0, 2) + ":" +
                                timeParts.Substring(2, 2) + ":" +
                                timeParts.Substring(4, 2) + "." +
                                timeParts.Substring(6, 3), true);
            }
            else { 
                time = new Time();
            }
            // The sensor id goes in as the event's id argument, and the packet number, as text,
            // becomes the channel name.
            timing.TimingEvents.OnChannel(
                new ChannelEventArgs(line, sensorId)   
                    {
                        Channel = packetNumber.ToString(),
                        Time = time
                    });

            return true;
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();
                // Lines are split on carriage return alone (0x0d).
                settings.LineEndDelimiter = new[] { 0x0d };
                settings.Device = Devices.DigitechTiming_Master;
                settings.Layer = CommunicationSettings.enumLayer.Serial;
                settings.SerialSettings.Baudrate = 19200;
                return settings;
            }
        }
    }
}
