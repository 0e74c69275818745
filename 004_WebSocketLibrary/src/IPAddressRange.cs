using System;
using System.Net;

namespace WebSocketLibrary
{
    /// <summary>
    /// A closed range of addresses of one family, for example 169.254.0.0 to 169.254.255.255.
    /// Both bounds belong to the range.
    /// </summary>
    public class IPAddressRange
    {
        private readonly byte[] m_byLowerBytes;
        private readonly byte[] m_byUpperBytes;

        public IPAddressRange(IPAddress hLower, IPAddress hUpper)
        {
            if (hLower == null || hUpper == null)
                throw new ArgumentNullException(hLower == null ? "hLower" : "hUpper");
            m_byLowerBytes = hLower.GetAddressBytes();
            m_byUpperBytes = hUpper.GetAddressBytes();
        }

        /// <summary>
        /// False for null and for an address of another family (an IPv6 address against an IPv4
        /// range). Bytes compare in network order, the most significant first.
        /// </summary>
        public bool IsThisAddressInRange(IPAddress hAddress)
        {
            if (hAddress == null)
                return false;
            byte[] byAddressBytes = hAddress.GetAddressBytes();
            if (byAddressBytes.Length != m_byLowerBytes.Length || byAddressBytes.Length != m_byUpperBytes.Length)
                return false;
            return CompareBytes(byAddressBytes, m_byLowerBytes) >= 0 && CompareBytes(byAddressBytes, m_byUpperBytes) <= 0;
        }

        private static int CompareBytes(byte[] byLeft, byte[] byRight)
        {
            for (int i = 0; i < byLeft.Length; i++)
            {
                if (byLeft[i] != byRight[i])
                    return byLeft[i] < byRight[i] ? -1 : 1;
            }
            return 0;
        }
    }
}
