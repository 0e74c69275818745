/*
 * Decodes the 16-byte time state item: a compressed address, a time split into a 32-bit and a
 * 16-bit part, two start/stop counters and a 16-bit sequence number.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class TimeState : AliveMessageItemType
    {
        public enum Index
        {
            CompressedExtAddr = 1,
            MicroSecTimeMs = 6,
            MicroSecTimeUs = 10,
            SynchronizationStatisticsTimeserverStarts = 12,
            SynchronizationStatisticsTimeserverStops = 13,
            SynchronizationStatisticsLastSyncSeqNr = 14,
        }

        private const int CompressedExtAddrSize = 5;

     /// <summary>
     /// Copies bytes 1–5 into a separate CompressedAddress at construction; the property can later
     /// be replaced without touching the item bytes.
     /// </summary>
     public TimeState(byte[] data) : base(data)
     {
         this.CompressedExtAddr = new CompressedAddress(data, (int)Index.CompressedExtAddr);
     }

     public CompressedAddress CompressedExtAddr {
         get;
         set;
     }

     public int MicroSecTimeMs
     {
         get
         {
             // Signed 32-bit value from bytes 6–9, while MicroSecTimeUs is a signed 16-bit value
             // from bytes 10–11, both in host byte order.
             return BitConverter.ToInt32(_data, (int)Index.MicroSecTimeMs);
         }
     }

     public short MicroSecTimeUs
     {
         get
         {
             return BitConverter.ToInt16(_data, (int)Index.MicroSecTimeUs);
         }
     }

     public byte SynchronizationStatisticsTimeserverStarts
     {
         get
         {
             return _data[(int)Index.SynchronizationStatisticsTimeserverStarts];
         }
     }

     public byte SynchronizationStatisticsTimeserverStops
     {
         get
         {
             return _data[(int)Index.SynchronizationStatisticsTimeserverStops];
         }
     }

     public UInt16 SynchronizationStatisticsLastSyncSeqNr
     {
         get
         {
             // Bytes 14–15, the last two of the item.
             return BitConverter.ToUInt16(_data, (int)Index.SynchronizationStatisticsLastSyncSeqNr);
         }
     }
    }
}
