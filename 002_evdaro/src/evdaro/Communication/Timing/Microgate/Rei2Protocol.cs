using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Microgate
{
    /// <summary>
    /// Reads impulse lines "[bib] channel time of day" separated by blanks, e.g. "  12 C1
    /// 10:15:30.1234"; a line without a bib gives a channel impulse with an empty bib.
    /// </summary>
    public class Rei2Protocol
    {
        internal static bool ParseLine(TimingEvents timing, string line, byte[] bytes)
        {
            string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || parts.Length > 3)
                return false;

            Time time;
            try
            {
                time = new Time(parts[parts.Length - 1], true);
            }
            catch (Exception)
            {
                return false;
            }
            string bib = parts.Length == 3 ? parts[0] : "";
            timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = parts[parts.Length - 2], Time = time, ChannelType = ChannelTypes.Regular });
            return true;
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();
                settings.Device = Devices.Microgate_Rei2;
                settings.Layer = CommunicationSettings.enumLayer.Serial;
                settings.SerialSettings.Baudrate = 9600;
                settings.LineEndDelimiter = new[] { 13, 10 };
                return settings;
            }
        }
    }
}
