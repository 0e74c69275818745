using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.MyLaps
{
    /// <summary>
    /// The exporter sends records "name@Store@passing@passing...@number@" ended by "$", each passing
    /// "key=value|key=value..." (c = chip code, t = time of day); a Store message is acknowledged with "name@AckStore@number@$".
    /// </summary>
    public class ToolkitTcpIpExporter
    {
        internal static bool ParseLine(Timing timing, string line)
        {
            string[] parts = line.Trim().Split('@');
            if (parts.Length < 4 || (parts[1] != "Store" && parts[1] != "Passing"))
                return false;

            // For "n@Store@p1@p2@7@" Split gives n, Store, p1, p2, 7 and a last part after the
            // final '@', so passings are parts 2 to Length-3.
            for (int i = 2; i < parts.Length - 2; i++)
            {
                string code = null, time = null;
                foreach (string field in parts[i].Split('|'))
                {
                    if (field.StartsWith("c="))
                        code = field.Substring(2);
                    else if (field.StartsWith("t="))
                        time = field.Substring(2);
                }
                // Passings before a faulty one were already raised, and no ack goes out for the
                // line.
                if (code == null || time == null)
                    return false;

                timing.TimingEvents.OnPassing(new PassingEventArgs(code) { Channel = parts[0], Time = new Time(time, true) });
            }
            // The ack repeats the message number, the part before the last one.
            if (parts[1] == "Store")
                timing.SendPlain(parts[0] + "@AckStore@" + parts[parts.Length - 2] + "@$");
            return true;
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();
                settings.Device = Devices.MyLaps_ToolkitTcpIpExporter;
                settings.Layer = CommunicationSettings.enumLayer.TcpClient;
                settings.TcpClientSettings.RemotePort = 3097;
                settings.LineEndDelimiter = new[] { (int)'$' };
                return settings;
            }
        }
    }
}
