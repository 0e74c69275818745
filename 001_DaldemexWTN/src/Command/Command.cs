using System;

using log4net;

using Daldemex.WTN.Network;
using Daldemex.WTN.Rs485;
using Daldemex.WTN.Utility;
using Daldemex.WTN.Serial;

namespace Daldemex.WTN.Command
{
    /// <summary>
    /// Exception that indicates that a command packet has an invalid format.
    /// </summary>
    public class InvalidCommandPacketException : ApplicationException
    {
        /// <summary>
        /// Holds the cause separately; the base InnerException is not set by these constructors.
        /// </summary>
        public Exception OriginalException;

        public InvalidCommandPacketException()
        {
            OriginalException = null;           
        }

        public InvalidCommandPacketException(Exception originalException)
        {
            this.OriginalException = originalException;
        }
    }

    /// <summary>
    /// Exception that indicates that a serial Received command does not have a matching CRC16
    /// </summary>
    public class InvalidCommandPacketCRCException : InvalidCommandPacketException
    {
        /// <summary>
        /// Always has a null OriginalException.
        /// </summary>
        public InvalidCommandPacketCRCException() : base()
        {
        }
    }
}
