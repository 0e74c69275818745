/*
 * Decodes the 3-byte send data state item: byte 1 packs two 4-bit counters and byte 2 is a
 * whole-byte counter.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class SendDataState : AliveMessageItemType
    {
        public enum Index
        {
            ZNwkNoNetworks_ZMacFrameTooLong = 1,
            ZMemError = 2,
        }

        public SendDataState(byte[] data) : base(data) { }

        public byte ZNwkNoNetworks
        {
            get
            {
                return (byte)((_data[(int)Index.ZNwkNoNetworks_ZMacFrameTooLong]) & 0x0F);
            }
        }

        public byte ZMacFrameTooLong
        {
            get
            {
                // High nibble of byte 1; e.g. 0x21 gives 1 for ZNwkNoNetworks and 2 here.
                return (byte)((_data[(int)Index.ZNwkNoNetworks_ZMacFrameTooLong] >> 4) & 0x0F);
            }
        }

        public byte ZMemError
        {
            get
            {
                return _data[(int)Index.ZMemError];
            }
        }
    }
}
