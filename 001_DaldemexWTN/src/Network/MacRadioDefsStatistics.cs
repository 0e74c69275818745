/*
 * Decodes the 3-byte radio statistics item, whose bytes 1 and 2 each pack two 4-bit counters, with
 * the low nibble named first in the enum.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class MacRadioDefsStatistics : AliveMessageItemType
    {
        public enum Index
        {
            SrfOff_SrxOn = 1,
            StxOn_RFU = 2,
        }

        public MacRadioDefsStatistics(byte[] data) : base(data) { }

        public byte SrfOff
        {
            get
            {
                return (byte)((_data[(int)Index.SrfOff_SrxOn]) & 0x0F);
            }
        }

        public byte SrxOn
        {
            get
            {
                return (byte)((_data[(int)Index.SrfOff_SrxOn] >> 4) & 0x0F);
            }
        }

        public byte StxOn
        {
            get
            {
                return (byte)((_data[(int)Index.StxOn_RFU]) & 0x0F);
            }
        }

        public byte RFU
        {
            get
            {
                // High nibble of byte 2; e.g. byte 0x70 gives StxOn 0 and RFU 7.
                return (byte)((_data[(int)Index.StxOn_RFU] >> 4) & 0x0F);
            }
        }
    }
}
