/*
 * Reads and writes the 3-byte socket mode item: three flags in the low bits of byte 1 and a socket
 * number in byte 2. When the item was built by AliveMessage, writes land in its own copy, not in
 * the parsed buffer.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class SocketModeData : AliveMessageItemType
    {
        public enum Index
        {
            ModuleState = 1,
            AssignedSocketNumber = 2,
        }

        public SocketModeData(byte[] data) : base(data) { }

     public bool SocketEnumerationActive {
         get {
             // Bit 0 of byte 1; bit 1 is the request flag and bit 2 the master flag.
             return Convert.ToBoolean(_data[(int)Index.ModuleState] & 0x01);
         }
        // The setters update single bits in the stored bytes, which are the buffer shared with the item, so
        // assigning false clears the bit.
        set
        {
            _data[(int)Index.ModuleState] = (byte)((_data[(int)Index.ModuleState] & ~0x01) | Convert.ToByte(value));
        }
     }

     public bool SocketEnumerationRequested {
         get {
             return (_data[(int)Index.ModuleState] & 0x02) == 0x02;
         }
        set
        {
            // Clears bit 1, then ORs in 0 or 1 shifted left once; e.g. 0x05 set to true gives
            // 0x07.
            _data[(int)Index.ModuleState] = (byte)((_data[(int)Index.ModuleState] & ~0x02) | (Convert.ToByte(value) << 1));
        }
     }
     public bool IsMaster
     {
         get
         {
             return (_data[(int)Index.ModuleState] & 0x04) == 0x04;
         }
         set
         {
             // Same pattern at bit 2: 0x07 set to false gives 0x03, leaving the other bits as they
             // were.
             _data[(int)Index.ModuleState] = (byte)((_data[(int)Index.ModuleState] & ~0x04) | (Convert.ToByte(value) << 2));
         }
     }
     public byte AssignedSocketNumber
     {
         get
         {
             return _data[(int)Index.AssignedSocketNumber];
         }
         set
         {
             // Replaces the existing value.
             _data[(int)Index.AssignedSocketNumber] = value;
         }
     }
    }

    
}
