/*
 * Event data that pairs a received packet with the serial port it arrived on; both are fixed at
 * construction.
 */
using System;
using System.IO.Ports;

namespace Daldemex.WTN.Serial
{
    public class PacketReceivedEventArgs :EventArgs
    {
        public SerialPacket Packet { get; private set; }
        public SerialPort Port { get; private set; }

        public PacketReceivedEventArgs(SerialPacket packet, SerialPort port)
        {
            Packet = packet;
            Port = port;
        }

    }
}
