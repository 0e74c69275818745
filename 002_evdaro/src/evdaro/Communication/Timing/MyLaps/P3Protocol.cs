using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using evdaro.Competition;

namespace evdaro.Communication.Timing.MyLaps
{
    /// <summary>
    /// Binary P3 records: 0x8E, version, length (2), CRC (2), flags (2), record type (2), then
    /// fields (type, length, value, little endian), 0x8F. Inside a record the bytes 0x8A-0x8F are
    /// sent as 0x8D followed by the byte plus 0x20. Record type 1 is a passing.
    /// </summary>
    public class P3Protocol
    {
        const byte SOR = 0x8E, EOR = 0x8F, ESC = 0x8D;
        const int TOR_PASSING = 0x0001, TRANSPONDER = 0x03, RTC_TIME = 0x04;

        static readonly ConditionalWeakTable<TimingEvents, List<byte>> buffers = new ConditionalWeakTable<TimingEvents, List<byte>>();

        /// <summary>
        /// Collects the bytes of one port until a record is complete, so a record may arrive in
        /// several chunks.
        /// </summary>
        internal static void ParseBytes(TimingEvents timing, byte[] bytes)
        {
            List<byte> record = buffers.GetOrCreateValue(timing);
            foreach (byte b in bytes)
            {
                if (b == SOR)
                    record.Clear();
                record.Add(b);
                if (b == EOR && record[0] == SOR)
                {
                    ParseRecord(timing, Unescape(record));
                    record.Clear();
                }
            }
        }

        static byte[] Unescape(List<byte> record)
        {
            var result = new List<byte>(record.Count);
            for (int i = 0; i < record.Count; i++)
                result.Add(record[i] == ESC && i + 1 < record.Count ? (byte)(record[++i] - 0x20) : record[i]);
            return result.ToArray();
        }

        static void ParseRecord(TimingEvents timing, byte[] r)
        {
            if (r.Length < 11 || BitConverter.ToUInt16(r, 8) != TOR_PASSING)
                return;

            uint? transponder = null;
            ulong? rtc = null;
            for (int i = 10; i + 2 <= r.Length - 1;)
            {
                int type = r[i], length = r[i + 1];
                if (i + 2 + length > r.Length - 1)
                    return;
                if (type == TRANSPONDER && length == 4)
                    transponder = BitConverter.ToUInt32(r, i + 2);
                else if (type == RTC_TIME && length == 8)
                    rtc = BitConverter.ToUInt64(r, i + 2);
                i += 2 + length;
            }
            if (transponder == null || rtc == null)
                return;

            // The RTC time counts microseconds since 1970 on the decoder's clock; the time of day
            // is its remainder of one day.
            var timeOfDay = TimeSpan.FromTicks((long)(rtc.Value % 86400000000UL) * 10);
            timing.OnPassing(new PassingEventArgs(transponder.Value.ToString()) { Channel = "P3", Time = Time.FromTimeSpan(timeOfDay) });
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();
                settings.Device = Devices.MyLaps_P3Protocol;
                settings.Layer = CommunicationSettings.enumLayer.TcpClient;
                settings.TcpClientSettings.RemotePort = 5403;
                return settings;
            }
        }
    }
}
