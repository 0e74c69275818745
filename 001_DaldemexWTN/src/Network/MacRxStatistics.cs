/*
 * Decodes the 7-byte MAC receive statistics item. Bytes 1, 2 and 4 each pack two 4-bit counters,
 * named low nibble first in the enum. Bytes 3, 5 and 6 are whole-byte counters.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class MacRxStatistics : AliveMessageItemType
    {
        public enum Index
        {
            UnwantedMsgs_FromOtherNetwork_DstNotAsDefined = 1,
            UnwantedMsgs_FilterApplied_RfuNotZero = 2,
            BadCrc = 3,
            Errors_FifoOverflow_ReceivedHeaderCRCFailure = 4,
            Syncs_Received = 5,
            Syncs_Discarded = 6,
        }

        public MacRxStatistics(byte[] data) : base(data) { }

        /// <summary>
        /// Low nibble of byte 1; e.g. byte 0x52 gives 2 here and 5 from
        /// UnwantedMsgsDstNotAsDefined.
        /// </summary>
        public byte UnwantedMsgsFromOtherNetwork
        {
            get
            {
                return (byte)((_data[(int)Index.UnwantedMsgs_FromOtherNetwork_DstNotAsDefined]) & 0x0F);
            }
        }

        public byte UnwantedMsgsDstNotAsDefined
        {
            get
            {
                return (byte)((_data[(int)Index.UnwantedMsgs_FromOtherNetwork_DstNotAsDefined] >> 4) & 0x0F);
            }
        }

        public byte UnwantedMsgsFilterApplied
        {
            get
            {
                return (byte)((_data[(int)Index.UnwantedMsgs_FilterApplied_RfuNotZero]) & 0x0F);
            }
        }

        public byte UnwantedMsgsRfuNotZero
        {
            get
            {
                return (byte)((_data[(int)Index.UnwantedMsgs_FilterApplied_RfuNotZero] >> 4) & 0x0F);
            }
        }


        /// <summary>
        /// A whole byte, so bad-CRC counts reach 255 rather than 15.
        /// </summary>
        public byte BadCRC
        {
            get
            {
                return _data[(int)Index.BadCrc];
            }
        }

        /// <summary>
        /// Byte 4 splits into FIFO overflows in the low nibble and header CRC failures in the high
        /// nibble.
        /// </summary>
        public byte ErrorsFifoOverflow
        {
            get
            {
                return (byte)((_data[(int)Index.Errors_FifoOverflow_ReceivedHeaderCRCFailure]) & 0x0F);
            }
        }

        public byte ErrorsReceivedHeaderCRCFailure
        {
            get
            {
                return (byte)((_data[(int)Index.Errors_FifoOverflow_ReceivedHeaderCRCFailure] >> 4) & 0x0F);
            }
        }

        /// <summary>
        /// Bytes 5 and 6 are the last two of the item and are read whole.
        /// </summary>
        public byte SyncsReceived
        {
            get
            {
                return _data[(int)Index.Syncs_Received];
            }
        }

        public byte SyncsDiscarded
        {
            get
            {
                return _data[(int)Index.Syncs_Discarded];
            }
        }

    }
}
