/*
 * Exception with a fixed message for an invalid hex file; visible only inside its assembly.
 */
using System;

namespace Daldemex.WTN.Utility.Exceptions
{
    class InvalidHexFileException : System.Exception
    {
        public InvalidHexFileException()
            : base("Hex file could not be read because it is invalid.")
        {

        }
    }
}
