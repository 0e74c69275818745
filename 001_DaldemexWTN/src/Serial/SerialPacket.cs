/*
 * Holds the bytes of one received packet and, when the framing service supplies it, the stopwatch
 * time at which the packet was completed.
 */
using System;

namespace Daldemex.WTN.Serial
{
    public class SerialPacket
    {
        public byte[] Data { get; set; }
        public TimeSpan RecvTime { get; set; }

        public SerialPacket(byte[] data, TimeSpan recvTime) : this(data)
        {
            RecvTime = recvTime;
        }

        public SerialPacket (byte[] data)
        {
            Data = data;
        }
    }
}
