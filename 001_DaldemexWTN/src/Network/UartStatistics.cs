/*
 * Decodes the 6-byte UART statistics item: a UART count at byte 1 and four bytes at offsets 2–5.
 * Each of those bytes is split into a pair of 4-bit counters returned as
 * OsalUartWriteMsgStatistics.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class UartStatistics : AliveMessageItemType
    {
        /// <summary>
        /// A plain holder for one decoded byte; setting its properties does not write back to the
        /// item.
        /// </summary>
        public class OsalUartWriteMsgStatistics
        {
            public OsalUartWriteMsgStatistics(byte ignoredDueToMaxListSize, byte ignoredDueToSeqNr)
            {
                IgnoredDueToMaxListSize = ignoredDueToMaxListSize;
                IgnoredDueToSeqNr = ignoredDueToSeqNr;
            }

            public byte IgnoredDueToMaxListSize {
                get;
                set;
            }

            public byte IgnoredDueToSeqNr {
                get;
                set;
            }
        }

        public enum Index
        {
            NrOfUarts = 1,
            OsalUartWriteMsgStatistics = 2,
        } 
        
        /// <summary>
        /// A number of entries, one byte each, not a byte size; offsets 2–5 fill the rest of the
        /// item.
        /// </summary>
        private const int OsalUartWriteMsgStatisticsSize = 4;

        public UartStatistics(byte[] data) : base(data) { }

        public byte NrOfUarts
        {
            get
            {
                return _data[(int)Index.NrOfUarts];
            }
        }

        public OsalUartWriteMsgStatistics[] UartWriteMsgStatistics
        {
            get
            {
                // Always builds four entries, whatever NrOfUarts says, and entry i comes from byte
                // 2 + i; e.g. byte 0x41 gives 1 ignored for list size and 4 for sequence number.
                OsalUartWriteMsgStatistics[] stats = new OsalUartWriteMsgStatistics[OsalUartWriteMsgStatisticsSize];
                for (int i = 0; i < OsalUartWriteMsgStatisticsSize; i++)
                {
                    byte ignoredDueToMaxListSize = (byte)((_data[(int)Index.OsalUartWriteMsgStatistics + i]) & 0x0F);
                    byte ignoredDueToSeqNr = (byte)((_data[(int)Index.OsalUartWriteMsgStatistics + i] >> 4) & 0x0F);

                    stats[i] = new OsalUartWriteMsgStatistics( ignoredDueToMaxListSize, ignoredDueToSeqNr );
                }

                return stats;
            }
        }
    }
}
