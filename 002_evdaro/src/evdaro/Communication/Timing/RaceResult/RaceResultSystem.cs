/*
 * Parses semicolon-separated lines from a RaceResult decoder. A status line "RR_STOPPUHR 1;count"
 * reports how many passings the decoder holds. That count is compared with the last passing number
 * this Timing received, and the missing range is requested through SendEncapsulated. Passing lines
 * raise either a channel event or a transponder passing, and they advance that number, which
 * closes the request loop. Per-Timing numbers live in a weak table, while the public static fields
 * are overwritten by whichever Timing reported last.
 */
using System;
using System.Runtime.CompilerServices;

namespace evdaro.Communication.Timing.RaceResult
{
    /// <summary>
    /// The public state here is static, so it is shared by every Timing that uses this parser.
    /// The passing numbers used for requests are kept for each Timing separately.
    /// </summary>
    public class RaceResultSystem
    {
        private static string[] rrs_Stoppuhr1_infoparts = { "RR_STOPPUHR 1" };
        /// <summary>
        /// Shared by all Timings; it holds the count from the most recent status line of any
        /// decoder.
        /// </summary>
        public static int PassingsCountInDecoder = 0;
        public static int RecentPassingNumberReceivedFromDecoder = 0;
        public static DateTime lastTimeReceived = DateTime.MinValue;

        /// <summary>
        /// Weak keys do not keep a Timing alive. StrongBox gives each Timing a mutable int that can
        /// be updated in place.
        /// </summary>
        private static readonly ConditionalWeakTable<Timing, StrongBox<int>> recentPassingNumbers = new ConditionalWeakTable<Timing, StrongBox<int>>();

        private static StrongBox<int> RecentPassingFor(Timing timing)
        {
            // The first lookup for a Timing creates a box holding 0.
            return recentPassingNumbers.GetValue(timing, t => new StrongBox<int>());
        }

        internal static bool ParseRaceResultLine(Timing timing, string line)
        {
            string[] parts = line.Split(new string[] { ";" }, StringSplitOptions.None);

            // A line without ';' is rejected before lastTimeReceived is touched.
            if (parts.Length == 1)
                return false;

            // Every line with a ';' counts as received, even if it is rejected further down.
            lastTimeReceived = DateTime.Now;

            if (parts[0] == "RR_STOPPUHR 1")
            {
                // A non-numeric count throws FormatException out of this method.
                int passingsCount = int.Parse(parts[1]);
                PassingsCountInDecoder = passingsCount;
                StrongBox<int> recent = RecentPassingFor(timing);

                // Example: the decoder holds 10 and recent is 7, so 3 are missing and "8:10" is
                // sent.
                int missingPassings = passingsCount - recent.Value;

                // The decoder holds fewer passings than were received, as after a reset, so
                // everything is requested again. With a count of 4 and recent at 9, the request is
                // "1:4".
                if (missingPassings < 0)
                {
                    recent.Value = 0;
                    RecentPassingNumberReceivedFromDecoder = 0;
                    missingPassings = passingsCount;
                }

                if (missingPassings > 0)
                    timing.SendEncapsulated((recent.Value + 1).ToString() + ":" + passingsCount.ToString());

                return true;
            }
            else if (parts.Length >= 6)
            {
                // An optional leading "RR" field shifts all later fields by one.
                int index = parts[0] == "RR" ? 1 : 0;

                int passingNumber = 0;

                // If the passing number is not an integer, the line is rejected and no event is
                // raised.
                if (int.TryParse(parts[index++], out passingNumber))
                {
                    RecentPassingFor(timing).Value = passingNumber;
                    RecentPassingNumberReceivedFromDecoder = passingNumber;

                    // Field order after the number: transponder, one skipped field, time, one
                    // skipped field, status, then up to five optional skipped fields and a stored
                    // flag.
                    string transponder = parts[index++];
                    index++;
                    Competition.Time time = new Competition.Time(parts[index++], true);
                    index++;
                    string status = parts[index++];

                    // Each optional field is consumed only if present. Without the prefix, the
                    // stored flag therefore sits at parts[11], and a shorter line counts as not
                    // stored.
                    if (parts.Length > index)
                        index++;

                    if (parts.Length > index)
                        index++;

                    if (parts.Length > index)
                        index++;

                    if (parts.Length > index)
                        index++;

                    if (parts.Length > index)
                        index++;

                    bool isStoredDetection = (parts.Length > index ? parts[index++] : "") == "S";

                    // Status "K" or empty becomes a channel event with an empty bib; any other
                    // status becomes a passing for the transponder. Both go on channel "St".
                    if (status == "K" || status == "")
                    {
                        timing.TimingEvents.OnChannel(new ChannelEventArgs(line) { Bib = "", Channel = "St", Time = time });
                    }
                    else
                    {
                        PassingEventArgs e = new PassingEventArgs(transponder);
                        e.Channel = "St";
                        e.Time = time;
                        e.IsStoredDetection = isStoredDetection;

                        timing.TimingEvents.OnPassing(e);
                    }

                    return true;
                }

                return false;
            }

            return false;
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();
                settings.Device = Devices.RaceResult_RaceResultSystem;
                // TCP client on port 3601, with lines ending in CR LF.
                settings.Layer = CommunicationSettings.enumLayer.TcpClient;
                settings.TcpClientSettings.RemotePort = 3601;
                settings.LineEndDelimiter = new int[] { 13, 10 };

                return settings;
            }
        }
    }
}
