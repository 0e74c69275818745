using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Matrix
{
    /// <summary>
    /// Reads passing lines "tag;time of day[;antenna]"; other lines are ignored.
    /// </summary>
    public class Powertag
    {
        internal static bool Produce(Timing timing, string line)
        {
            // Trim removes surrounding blanks and any CR or LF left by framing;
            // "0421;10:15:30.12;2" gives tag "0421" on channel "2".
            string[] parts = line.Trim().Split(';');
            if (parts.Length < 2 || parts[0].Length == 0)
                return false;

            Time time;
            try
            {
                time = new Time(parts[1], true);
            }
            catch (Exception)
            {
                // A time that cannot be parsed means the line is not a passing; it is ignored, not
                // reported.
                return false;
            }
            timing.TimingEvents.OnPassing(new PassingEventArgs(parts[0]) { Channel = parts.Length > 2 ? parts[2] : "", Time = time });
            return true;
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();
                settings.Device = Devices.Matrix_Powertag;
                settings.Layer = CommunicationSettings.enumLayer.TcpClient;
                // The remote host keeps its TcpClientSettings default; only port and CR LF framing
                // are preset.
                settings.TcpClientSettings.RemotePort = 10000;
                settings.LineEndDelimiter = new[] { 13, 10 };
                return settings;
            }
        }
    }
}
