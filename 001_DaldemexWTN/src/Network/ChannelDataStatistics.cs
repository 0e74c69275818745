/*
 * Decodes the 3-byte channel data statistics item, exposing its two payload bytes at offsets 1 and
 * 2 unchanged as RFU1 and RFU2.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class ChannelDataStatistics : AliveMessageItemType
    {
        public enum Index
        {
            RFU1 = 1,
            RFU2 = 2,
        }

        public ChannelDataStatistics(byte[] data) : base(data) { }

        public byte RFU1
        {
            get
            {
                return _data[(int)Index.RFU1];
            }
        }

        public byte RFU2
        {
            get
            {
                return _data[(int)Index.RFU2];
            }
        }
    }
}
