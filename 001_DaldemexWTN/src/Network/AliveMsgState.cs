/*
 * Decodes the 3-byte alive-message state item, whose only field is a 16-bit sequence number at
 * bytes 1 and 2, read in host byte order.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class AliveMsgState : AliveMessageItemType
    {
        public enum Index
        {
            SeqNr = 1,
        }

        public AliveMsgState(byte[] data) : base(data) { }

        public UInt16 SeqNr
        {
            get
            {
                return BitConverter.ToUInt16(_data, (int)Index.SeqNr);
            }
        }
    }
}
