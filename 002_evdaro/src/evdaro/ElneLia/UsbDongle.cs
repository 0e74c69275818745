/*
 * Pairs a serial number with an integer key, and ToString prints them as serial -> key.
 */
using evdaro.Encryption;
using Microsoft.Win32;

namespace evdaro.ElneLia
{
    /// <summary>
    /// Rückgabewert
    /// </summary>
    public class UsbDongle
    {
        public string SerialNumber { get; set; }
        public int Key { get; set; }

        public override string ToString()
        {
            return $"{SerialNumber} -> {Key}";
        }
    }
}
