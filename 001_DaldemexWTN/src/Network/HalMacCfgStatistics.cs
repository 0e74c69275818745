/*
 * Decodes the 7-byte HAL MAC configuration item: a 16-bit frame-done count at bytes 1–2, two bytes
 * that each hold a pair of 4-bit counters, then two plain bytes.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class HalMacCfgStatistics : AliveMessageItemType
    {
        public enum Index
        {
            TxFrameDone = 1,
            /// <summary>
            /// Offset 2 is skipped because TxFrameDone occupies bytes 1 and 2.
            /// </summary>
            CatastrophicException_Count_Type = 3,
            LostTxFrameCount_TxUnderflowCount = 4,
            SendSync = 5,
            RFU = 6,
        }

        public HalMacCfgStatistics(byte[] data) : base(data) { }

        public UInt16 TxFrameDone
        {
            get
            {
                return BitConverter.ToUInt16(_data, (int)Index.TxFrameDone);
            }
        }

        public byte CatastrophicExceptionCount
        {
            get
            {
                // The low nibble of byte 3 is the count, and the high nibble, read by
                // CatastrophicExceptionType, is the type; e.g. 0x21 gives count 1 and type 2.
                return (byte)((_data[(int)Index.CatastrophicException_Count_Type]) & 0x0F);
            }
        }

        public byte CatastrophicExceptionType
        {
            get
            {
                return (byte)((_data[(int)Index.CatastrophicException_Count_Type] >> 4) & 0x0F);
            }
        }

        public byte LostTxFrameCount
        {
            get
            {
                return (byte)((_data[(int)Index.LostTxFrameCount_TxUnderflowCount]) & 0x0F);
            }
        }

        public byte TxUnderflowCount
        {
            get
            {
                return (byte)((_data[(int)Index.LostTxFrameCount_TxUnderflowCount] >> 4) & 0x0F);
            }
        }

        public byte SendSync
        {
            get
            {
                // Full byte values 0–255, unlike the nibble counters above.
                return _data[(int)Index.SendSync];
            }
        }
        public byte RFU
        {
            get
            {
                return _data[(int)Index.RFU];
            }
        }
    }
}
