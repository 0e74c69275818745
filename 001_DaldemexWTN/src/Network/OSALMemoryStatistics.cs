/*
 * Decodes the 267-byte memory statistics item: a failure count, a 256-byte block returned as a
 * copy, a reserved byte and two 32-bit garbage-collection counters.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class OSALMemoryStatistics : AliveMessageItemType
    {
        public enum Index
        {
            HeapAllocFailure = 1,
            HeapAllocObjects = 2,
            HeapRFU = 258,
            GcAttempts = 259,
            GcSuccess = 263
        }

        /// <summary>
        /// The block spans offsets 2–257, which places HeapRFU at 258.
        /// </summary>
        private int HeapAllocObjectsSize = 256;

        public OSALMemoryStatistics(byte[] data) : base(data) { }

        public byte HeapAllocFailure
        {
            get
            {
                return _data[(int)Index.HeapAllocFailure];
            }
        }

        public byte[] HeapAllocObjects
        {
            get
            {
                byte[] objects = new byte[HeapAllocObjectsSize];
                Array.Copy(_data, (int)Index.HeapAllocObjects, objects, 0, HeapAllocObjectsSize);
                return objects;
            }
        }

        public byte HeapRFU
        {
            get
            {
                return _data[(int)Index.HeapRFU];
            }
        }

        public UInt32 GcAttempts
        {
            get
            {
                // Bytes 259–262 in host byte order; GcSuccess follows at 263–266, the last four
                // bytes of the item.
                return BitConverter.ToUInt32(_data, (int)Index.GcAttempts);
            }
        }

        public UInt32 GcSuccess
        {
            get
            {
                return BitConverter.ToUInt32(_data, (int)Index.GcSuccess);
            }
        }
    }
}
