/*
 * Holds a 5-byte compressed address, built either from a slice of a byte buffer or from its
 * hyphenated hex text, and compares by content.
 */
using System;
using System.Linq;
using System.Globalization;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class CompressedAddress : IEquatable<CompressedAddress>
    {
        /// <summary>
        /// Copies 5 bytes from startIndex; with fewer than 5 bytes remaining, the address stays all
        /// zeros.
        /// </summary>
        public CompressedAddress(byte[] data, int startIndex) 
        {
            _data = new byte[CompressedAddressSize];
            if (data.Length - startIndex >= _data.Length)
            {
                Array.Copy(data, startIndex, _data, 0, _data.Length);
            }
        }

        /// <summary>
        /// Produces uppercase hex pairs joined by hyphens, e.g. "01-A2-00-FF-10", the same form the
        /// string constructor parses.
        /// </summary>
        public override string ToString()
        {
            return BitConverter.ToString(_data);
        }

        /// <summary>
        /// Accepts exactly five hyphen-separated hex parts, and any other count leaves all zeros. A
        /// part that fails to parse (e.g. "1FF" overflows a byte) resets every byte to zero, as
        /// does a null string through the catch.
        /// </summary>
        public CompressedAddress(string hexCompressedAddress)
        {
            _data = new byte[CompressedAddressSize];
            try
            {
                if (hexCompressedAddress.Length > 0)
                {
                    string[] data = hexCompressedAddress.Split( new char[] {'-'} );
                    if (data.Length == 5)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            _data[i] = byte.Parse(data[i], NumberStyles.HexNumber);
                        }
                    }
                }
            }
            catch (Exception)
            {
                _data = new byte[CompressedAddressSize];
            }
        }

        /// <summary>
        /// Returns a copy, so changes to the returned array do not alter this address.
        /// </summary>
        public byte[] GetDataArray()
        {
            byte[] clone = new byte[CompressedAddressSize];
            Array.Copy(_data, clone, CompressedAddressSize);
            return clone;
        }

        public override bool Equals(object other)
        {
            CompressedAddress otherAddress = other as CompressedAddress;
            return otherAddress != null && _data.SequenceEqual(otherAddress.GetDataArray());
        }

        public bool Equals(CompressedAddress other)
        {
            return other != null && _data.SequenceEqual(other.GetDataArray());
        }

        /// <summary>
        /// Every instance gives the same hash, which agrees with Equals since equal addresses share
        /// it; hash-based collections then place all addresses in one bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return 1;
        }

        public const int CompressedAddressSize = 5;
        private byte[] _data;
    }
}
