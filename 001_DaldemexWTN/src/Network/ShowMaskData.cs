/*
 * Decodes the 5-byte mask item into two 16-bit masks at bytes 1–2 and 3–4, each read in host byte
 * order.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class ShowMaskData : AliveMessageItemType
    {
        public enum Index
        {
            Mask1 = 1,
            Mask2 = 3,
        }

        public ShowMaskData(byte[] data) : base(data) { }

        public UInt16 Mask1
        {
            get
            {
                return BitConverter.ToUInt16(_data, (int)Index.Mask1);
            }
        }

        public UInt16 Mask2
        {
            get
            {
                return BitConverter.ToUInt16(_data, (int)Index.Mask2);
            }
        }

    }
}
