using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Daldemex.WTN.Rs485;

namespace WebSocketLibrary
{
    /// <summary>
    /// The "safe" helpers of this library: none of them throws. A failure is written to
    /// DebugWriteLine and gives the documented fallback value instead.
    /// </summary>
    public static class HLib
    {
        /// <summary>
        /// String.Format that never throws: a null format gives "", and a format that does not fit
        /// its arguments (for example a text with braces) is returned unformatted.
        /// </summary>
        public static string SaveFormat(string format, params object[] args)
        {
            if (format == null)
                return "";
            try
            {
                return string.Format(format, args);
            }
            catch (Exception)
            {
                return format;
            }
        }

        public static void DebugWriteLine(string strMessage)
        {
            Debug.WriteLine(strMessage);
        }

        /// <summary>
        /// Removes every carriage return (13). Null gives "".
        /// </summary>
        public static string CutAwayTheReturn(string strText)
        {
            return strText == null ? "" : strText.Replace("\r", "");
        }

        /// <summary>
        /// Removes every line feed (10). Null gives "".
        /// </summary>
        public static string CutAwayTheLF(string strText)
        {
            return strText == null ? "" : strText.Replace("\n", "");
        }

        /// <summary>
        /// Shows each NUL character as the two characters \0, so a log line is not cut at it.
        /// Null gives "".
        /// </summary>
        public static string ReplaceSlashZero(string strText)
        {
            return strText == null ? "" : strText.Replace("\0", "\\0");
        }

        /// <summary>
        /// Decodes the whole array as UTF-8. bRemoveTrailingZeros (Tm.c_bRemoveTrailingZeros)
        /// strips the NUL bytes at the end; false (Tm.c_bAllowingTrailingZeros) keeps them. Null
        /// gives "".
        /// </summary>
        public static string ByteArrayToStringWithEncodingUTF8(byte[] byData, bool bRemoveTrailingZeros)
        {
            return ByteArrayToStringWithEncodingUTF8Num(byData, bRemoveTrailingZeros, byData == null ? 0 : byData.Length);
        }

        /// <summary>
        /// As ByteArrayToStringWithEncodingUTF8, for the first nCount bytes only (at most the
        /// array length).
        /// </summary>
        public static string ByteArrayToStringWithEncodingUTF8Num(byte[] byData, bool bRemoveTrailingZeros, int nCount)
        {
            if (byData == null || nCount <= 0)
                return "";
            string strText = Encoding.UTF8.GetString(byData, 0, Math.Min(nCount, byData.Length));
            return bRemoveTrailingZeros ? strText.TrimEnd('\0') : strText;
        }

        /// <summary>
        /// Reads a NUL-padded text field: UTF-8 up to the first NUL byte. Null gives "".
        /// </summary>
        public static string ByteArrayToStrUTF8(byte[] byData)
        {
            if (byData == null)
                return "";
            int nLength = Array.IndexOf(byData, (byte)0);
            if (nLength < 0)
                nLength = byData.Length;
            return Encoding.UTF8.GetString(byData, 0, nLength);
        }

        /// <summary>
        /// A MAC address as upper-case hex pairs joined by colons, such as "00:1A:2B:3C:4D:5E".
        /// Null gives "".
        /// </summary>
        public static string ByteArrayToHexNotation(byte[] byData)
        {
            if (byData == null)
                return "";
            StringBuilder hBuilder = new StringBuilder();
            for (int i = 0; i < byData.Length; i++)
            {
                if (i > 0)
                    hBuilder.Append(':');
                hBuilder.Append(byData[i].ToString("X2", CultureInfo.InvariantCulture));
            }
            return hBuilder.ToString();
        }

        /// <summary>
        /// Null when the text is null or not an address.
        /// </summary>
        public static IPAddress SaveParseTheIPAddress(string strIPAddress)
        {
            IPAddress hIPAddress = null;
            if (!string.IsNullOrEmpty(strIPAddress) && IPAddress.TryParse(strIPAddress.Trim(), out hIPAddress))
                return hIPAddress;
            return null;
        }

        /// <summary>
        /// Null gives "".
        /// </summary>
        public static string SaveIPAddressToString(IPAddress hIPAddress)
        {
            return hIPAddress == null ? "" : hIPAddress.ToString();
        }

        /// <summary>
        /// The enum value named by byValue, or hFallback when T defines no such value.
        /// </summary>
        public static T ConvertTheEnum<T>(byte byValue, T hFallback) where T : struct, Enum
        {
            try
            {
                object hValue = Enum.ToObject(typeof(T), byValue);
                if (Enum.IsDefined(typeof(T), hValue))
                    return (T)hValue;
            }
            catch (Exception ex)
            {
                DebugWriteLine(ex.Message);
            }
            return hFallback;
        }

        /// <summary>
        /// Waits for the lock. False only when it could not be taken (a null object); the caller
        /// then skips its work and must not call SaveMonitorExit.
        /// </summary>
        public static bool SaveMonitorEnter(object hMonitorObject)
        {
            bool bLockTaken = false;
            if (hMonitorObject != null)
            {
                try
                {
                    Monitor.Enter(hMonitorObject, ref bLockTaken);
                }
                catch (Exception ex)
                {
                    DebugWriteLine(ex.Message);
                }
            }
            return bLockTaken;
        }

        public static void SaveMonitorExit(object hMonitorObject)
        {
            try
            {
                if (hMonitorObject != null)
                    Monitor.Exit(hMonitorObject);
            }
            catch (Exception ex)
            {
                DebugWriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Substring clipped to the text, never null: a start or length outside the text gives
        /// the part that lies inside, possibly "".
        /// </summary>
        public static string GetSaveSubstring(string strText, int nStart, int nLength)
        {
            if (strText == null || nStart < 0 || nLength <= 0 || nStart >= strText.Length)
                return "";
            return strText.Substring(nStart, Math.Min(nLength, strText.Length - nStart));
        }

        /// <summary>
        /// The text after the first occurrence of strSubstring, for example "2" for
        /// ("SYNCSTATE:2", "SYNCSTATE:"); null when it does not occur.
        /// </summary>
        public static string GetRestStringIfContainingTheSubstring(string strText, string strSubstring)
        {
            if (strText == null || string.IsNullOrEmpty(strSubstring))
                return null;
            int nIndex = strText.IndexOf(strSubstring, StringComparison.Ordinal);
            if (nIndex < 0)
                return null;
            return strText.Substring(nIndex + strSubstring.Length);
        }

        /// <summary>
        /// The number an object holds; a text is read without surrounding blanks, line ends and
        /// NULs. -1 when there is none, so it never looks like a valid sync state (0 to 2).
        /// </summary>
        public static int SaveObjectToInt32(object hValue)
        {
            try
            {
                string strValue = hValue as string;
                if (strValue != null)
                    return int.Parse(strValue.Trim(' ', '\t', '\r', '\n', '\0'), NumberStyles.Integer, CultureInfo.InvariantCulture);
                if (hValue != null)
                    return Convert.ToInt32(hValue, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                DebugWriteLine(ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// A zeroed array of nSize bytes; null for a negative size or when memory runs out.
        /// </summary>
        public static byte[] CreateSaveByteArray(int nSize)
        {
            try
            {
                return new byte[nSize];
            }
            catch (Exception ex)
            {
                DebugWriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Same as CreateSaveByteArray.
        /// </summary>
        public static byte[] SaveCreateAByteArray(int nSize)
        {
            return CreateSaveByteArray(nSize);
        }

        /// <summary>
        /// ASCII bytes of the text, each non-ASCII character as '?'. Null gives null.
        /// </summary>
        public static byte[] TransformTheUCStringToAsciiBytes(string strText)
        {
            return strText == null ? null : Encoding.ASCII.GetBytes(strText);
        }

        /// <summary>
        /// Same as TransformTheUCStringToAsciiBytes.
        /// </summary>
        public static byte[] ConvertUnicodeToAsciiByteArray(string strText)
        {
            return TransformTheUCStringToAsciiBytes(strText);
        }

        /// <summary>
        /// Array.Copy of the first nLength bytes; a bad argument copies nothing.
        /// </summary>
        public static void ArrayCopyData(byte[] bySource, byte[] byDestination, int nLength)
        {
            ArrayCopyInData(bySource, 0, byDestination, 0, nLength);
        }

        public static void ArrayCopyData(byte[] bySource, int nSourceIndex, byte[] byDestination, int nDestinationIndex, int nLength)
        {
            ArrayCopyInData(bySource, nSourceIndex, byDestination, nDestinationIndex, nLength);
        }

        public static void ArrayCopyInData(byte[] bySource, long nSourceIndex, byte[] byDestination, long nDestinationIndex, long nLength)
        {
            try
            {
                Array.Copy(bySource, nSourceIndex, byDestination, nDestinationIndex, nLength);
            }
            catch (Exception ex)
            {
                DebugWriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Turns TCP keep-alive on: the first probe after ulTimeMs idle, then one every
        /// ulIntervalMs. Under Mono the Windows KeepAliveValues control code is skipped: only the
        /// keep-alive option is set and the system's timings apply. False when it failed.
        /// </summary>
        public static bool SetKeepAlive(Socket hSocket, ulong ulTimeMs, ulong ulIntervalMs)
        {
            if (hSocket == null)
                return false;
            try
            {
                hSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                if (Type.GetType("Mono.Runtime") == null)
                {
                    // tcp_keepalive: on/off, time and interval, each a 32-bit value.
                    byte[] byInValue = new byte[12];
                    BitConverter.GetBytes((uint)1).CopyTo(byInValue, 0);
                    BitConverter.GetBytes((uint)Math.Min(ulTimeMs, uint.MaxValue)).CopyTo(byInValue, 4);
                    BitConverter.GetBytes((uint)Math.Min(ulIntervalMs, uint.MaxValue)).CopyTo(byInValue, 8);
                    hSocket.IOControl(IOControlCode.KeepAliveValues, byInValue, null);
                }
                return true;
            }
            catch (Exception ex)
            {
                DebugWriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The Winsock code of the exception (for example 10054); 0 for null.
        /// </summary>
        public static int GiveMeTheNativeErrorCode(SocketException hSocketException)
        {
            return hSocketException == null ? 0 : hSocketException.NativeErrorCode;
        }

        /// <summary>
        /// Maps the edge byte of the PC/timer protocol to the bus edge: '/' (Tm.c_Slash) is the
        /// falling edge, ' ' (Tm.c_Space) and any other byte the rising edge.
        /// </summary>
        public static EdgeType ConvertFromAsciiEdgeToWTN(byte byAsciiEdge)
        {
            return byAsciiEdge == Tm.c_Slash ? EdgeType.FallingEdge : EdgeType.RisingEdge;
        }
    }
}
