/*
 * Reads tab-separated lines from a TCP timing feed, skips its named control records, and raises a
 * passing event for every other line. It also records when the last multi-field line arrived and
 * sends an info request each time the connection is established.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Macsha
{
    public class All4One
    {
        /// <summary>
        /// A tab is the only field separator; a line without one is rejected at once.
        /// </summary>
        static string[] LineSeperators = {"\t"};

        /// <summary>
        /// Local time, updated for every line with at least two fields, including skipped control
        /// records.
        /// </summary>
        public static DateTime lastTimeReceived = DateTime.MinValue;

        internal static bool ParseLine(Timing timing, string line)
        {
            string[] parts = line.Split(LineSeperators, StringSplitOptions.None);
            if (parts.Length == 1) return false;
            lastTimeReceived = DateTime.Now;
            switch (parts[0])
            {
                case "ROLL":
                case "AIR":
                case "GENERAL":
                case "TOTAL":
                case "REJECT":
                    // These named records are recognised but produce no event.
                    return false;
                default:
                    // int.Parse throws FormatException on a non-numeric first field, and later
                    // lines need at least five fields, or indexing throws.
                    int number = int.Parse(parts[0]);
                    string channel = parts[1];
                    string colorCode = parts[2];
                    // Field 3 is not read. A decimal comma in field 4 becomes a dot before
                    // parsing, for example "12:03:45,67" becomes "12:03:45.67".
                    Time time = new Time(parts[4].Replace(',', '.'), true);
                    // The colour code goes in as the constructor argument; the numeric first field
                    // is not passed on.
                    timing.TimingEvents.OnPassing(new PassingEventArgs(colorCode)
                    {
                        Channel = channel,
                        Time = time
                    });
                    return true;
            }
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();
                settings.Device = Devices.Macsha_All4One;
                settings.Layer = CommunicationSettings.enumLayer.TcpClient;
                settings.TcpClientSettings.RemotePort = 10002;
                // Lines end with carriage return followed by line feed.
                settings.LineEndDelimiter = new[] { 0x0d, 0x0a };
                return settings;
            }
        }

        /// <summary>
        /// Must be attached to connection-state changes: only the Connected state sends
        /// "&lt;info-request&gt;", and the other states send nothing.
        /// </summary>
        internal static void OnTimingOnOnPortConnectionStateChanged(
            Timing timing, 
            PortConnectionStateChangedEventArgs args)
        {
            switch (args.ConnectionState)
            {
                case enumConnectionState.Connected:
                    timing.SendEncapsulated("<info-request>");
                    break;
                case enumConnectionState.Connecting:
                case enumConnectionState.Disconnected:
                    break;
            }
        }
    }
}
