/*
 * Decodes the 9-byte data confirmation item: a 16-bit success count at bytes 1–2, then six bytes
 * at offsets 3–8 that each pack two 4-bit counters. The enum names each packed byte after its two
 * counters, low nibble first. Each getter masks or shifts out one counter, so each of those
 * counters ranges 0–15.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class DataConfirmationState : AliveMessageItemType
    {
        /// <summary>
        /// Offset 2 is absent because MacSuccess spans bytes 1 and 2.
        /// </summary>
        public enum Index
        {
            MacSuccess = 1,
            MacChannelAccessFailure_MacNoAck = 3,
            MacTransactionExpired_MacTxAborted = 4,
            MacTransactionOverflow_MacFramTooLong = 5,
            MacInvalidParameter_Default = 6,
            DeleteOutOfOrder_PurgeEmpty = 7,
            PurgeCnfLostFrameDone_PurgeConfirmPacketStuck = 8,
        }

        public DataConfirmationState(byte[] data) : base(data) { }

        public UInt16 MacSuccess
        {
            get
            {
                // Read in host byte order with BitConverter; on a little-endian host, bytes 10 02
                // give 0x0210 = 528.
                return BitConverter.ToUInt16(_data, (int)Index.MacSuccess);
            }
        }

        public byte MacChannelAccessFailure
        {
            get
            {
                // Low nibble of byte 3; e.g. byte 0x3A gives 10 here and 3 for MacNoAck.
                return (byte)((_data[(int)Index.MacChannelAccessFailure_MacNoAck]) & 0x0F);
            }
        }

        public byte MacNoAck
        {
            get
            {
                // Shifting right by 4 brings the high nibble down, and the mask keeps the result
                // in 0–15.
                return (byte)((_data[(int)Index.MacChannelAccessFailure_MacNoAck] >> 4) & 0x0F);
            }
        }

        public byte MacTransactionExpired
        {
            get
            {
                return (byte)((_data[(int)Index.MacTransactionExpired_MacTxAborted]) & 0x0F);
            }
        }

        public byte MacTxAborted
        {
            get
            {
                return (byte)((_data[(int)Index.MacTransactionExpired_MacTxAborted] >> 4) & 0x0F);
            }
        }

        public byte MacTransactionOverflow
        {
            get
            {
                return (byte)((_data[(int)Index.MacTransactionOverflow_MacFramTooLong]) & 0x0F);
            }
        }

        public byte MacFrameTooLong
        {
            get
            {
                return (byte)((_data[(int)Index.MacTransactionOverflow_MacFramTooLong] >> 4) & 0x0F);
            }
        }

        public byte MacInvalidParameter
        {
            get
            {
                return (byte)((_data[(int)Index.MacInvalidParameter_Default]) & 0x0F);
            }
        }

        /// <summary>
        /// High nibble of byte 6, paired with MacInvalidParameter in the low nibble.
        /// </summary>
        public byte Default
        {
            get
            {
                return (byte)((_data[(int)Index.MacInvalidParameter_Default] >> 4) & 0x0F);
            }
        }

        public byte DeleteOutOfOrder
        {
            get
            {
                return (byte)((_data[(int)Index.DeleteOutOfOrder_PurgeEmpty]) & 0x0F);
            }
        }

        public byte PurgeEmpty
        {
            get
            {
                return (byte)((_data[(int)Index.DeleteOutOfOrder_PurgeEmpty] >> 4) & 0x0F);
            }
        }

        public byte PurgeCnfLostFrameDone
        {
            get
            {
                return (byte)((_data[(int)Index.PurgeCnfLostFrameDone_PurgeConfirmPacketStuck]) & 0x0F);
            }
        }

        public byte PurgeConfirmPacketStuck
        {
            get
            {
                // High nibble of offset 8, the last byte of the 9-byte item.
                return (byte)((_data[(int)Index.PurgeCnfLostFrameDone_PurgeConfirmPacketStuck] >> 4) & 0x0F);
            }
        }
    }
}
