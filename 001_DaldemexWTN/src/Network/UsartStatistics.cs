/*
 * Decodes the 5-byte USART statistics item into two entries, each an error count byte followed by
 * a reserved byte.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class USARTStatistics : AliveMessageItemType
    {
        public class HalUsartStatistics
        {
            public HalUsartStatistics(byte errorCount, byte rfu)
            {
                ErrorCount = errorCount;
                RFU = rfu;
            }

            public byte ErrorCount {
                get;
                set;
            }

            public byte RFU{
                get;
                set;
            }
        }

        public enum Index
        {
            HalUsartStatistics = 1,
        }
        /// <summary>
        /// Serves both as the entry count and as the bytes per entry, so entry i starts at 1 + 2·i:
        /// entry 0 at bytes 1–2 and entry 1 at bytes 3–4.
        /// </summary>
        private const int UsartStatisticsSize = 2;

        public USARTStatistics(byte[] data) : base(data) { }

        /// <summary>
        /// Builds new HalUsartStatistics objects on every read, so changing them leaves the item
        /// bytes as they are.
        /// </summary>
        public HalUsartStatistics[] HalUsarStatistics
        {
            get
            {
                HalUsartStatistics[] stats = new HalUsartStatistics[UsartStatisticsSize];
                for (int i = 0; i < UsartStatisticsSize; i++)
                {
                    byte errorCount = _data[(int)Index.HalUsartStatistics + UsartStatisticsSize * i];
                    byte rfu = _data[(int)Index.HalUsartStatistics + UsartStatisticsSize * i + 1];

                    stats[i] = new HalUsartStatistics(errorCount, rfu);
                }

                return stats;
            }
        }
    }
}
