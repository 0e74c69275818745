using System;

namespace Daldemex.WTN.Slip
{
    /// <summary>
    /// Carries the whole rejected buffer, not just the frame part, for diagnostics.
    /// </summary>
    public class IllegalSlipPacketException : ApplicationException
    {
        /// <summary>
        /// Packet not conform to to the slip conventions. 
        /// </summary>
        public byte[] Packet { get; private set; }

        public IllegalSlipPacketException(byte[] packet)
        {
            Packet = packet;
        }
    }
}
