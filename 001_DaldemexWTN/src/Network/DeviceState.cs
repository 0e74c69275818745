/*
 * Decodes the device state item: a 16-bit value at bytes 1–2, a power state byte at 3 and a
 * transmit power mode byte at 4.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class DeviceState : AliveMessageItemType
    {
        public enum Index
        {
            MemAlo = 1,
            PowerState = 3,
            TransmitPowerMode = 4,
        }

        public DeviceState(byte[] data) : base(data) { }

     public UInt16 MemAlo {
         get {
             return BitConverter.ToUInt16(_data, (int)Index.MemAlo);
         }
     }

     public byte PowerState {
         get {
             return _data[(int)Index.PowerState];
         }
     }

     /// <summary>
     /// Offset 4 exists only in the 5-byte layout; for major version 13 the item has 4 bytes and
     /// this read throws IndexOutOfRangeException.
     /// </summary>
     public byte TransmitPowerMode {
         get {
             return _data[(int)Index.TransmitPowerMode];
         }
     }
    }  
}
