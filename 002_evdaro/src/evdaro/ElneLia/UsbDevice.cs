/*
 * Holds a USB device's display name and serial number, and prints as its serial.
 */
namespace evdaro.ElneLia
{
    internal class UsbDevice
    {
        public string DisplayName { get; set; }
        public string SerialNumber { get; set; }

        public override string ToString()
        {
            return SerialNumber;
        }
    }
}
