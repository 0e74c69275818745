/*
 * Decodes the 3-byte MAC transmit statistics item into four 4-bit counters, two packed in each of
 * bytes 1 and 2.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class MacTxStatistics : AliveMessageItemType
    {
        public enum Index
        {
            MacTxFrame_MacSleepState_CRCFailure = 1,
            MacTxFrame_MSgtRpsDelayMessage_MsgtRpsDeleteMessage = 2,
        }

        public MacTxStatistics(byte[] data) : base(data) { }

        public byte MacTxFrameMacSleepState
        {
            get
            {
                // Low nibble of byte 1; the enum name lists the nibbles low first, after the
                // shared MacTxFrame prefix.
                return (byte)((_data[(int)Index.MacTxFrame_MacSleepState_CRCFailure]) & 0x0F);
            }
        }

        public byte MacTxFrameCRCFailure
        {
            get
            {
                return (byte)((_data[(int)Index.MacTxFrame_MacSleepState_CRCFailure] >> 4) & 0x0F);
            }
        }

        public byte MacTxFrameMsgtRpsDelayMessage
        {
            get
            {
                return (byte)((_data[(int)Index.MacTxFrame_MSgtRpsDelayMessage_MsgtRpsDeleteMessage]) & 0x0F);
            }
        }

        public byte MacTxFrameMsgtRpsDeleteMessage
        {
            get
            {
                // High nibble of byte 2; e.g. byte 0xC4 gives 4 for the delay count and 12 here.
                return (byte)((_data[(int)Index.MacTxFrame_MSgtRpsDelayMessage_MsgtRpsDeleteMessage] >> 4) & 0x0F);
            }
        }
    }
}
