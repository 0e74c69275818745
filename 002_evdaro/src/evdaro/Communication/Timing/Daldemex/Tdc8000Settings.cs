/*
 * Supplies two ready-made serial configurations for one timing device: 9600 baud with 8 data bits
 * and one stop bit, or 9600 baud with 7 data bits and two stop bits. Neither uses parity or
 * handshake.
 */
using System.IO.Ports;

namespace evdaro.Communication.Timing.Daldemex
{
    class Tdc8000Settings
    {
        internal static TimingSettings DefaultTimingSettings
        {
            get
            {
                // A new object is built on each read, so a caller can change the result without
                // affecting later defaults. The nested SerialSettings initializer has no "new", so
                // it sets values on the instance the TimingSettings object already holds.
                return new TimingSettings
                    {
                        Device = Devices.Daldemex_Tdc_8000,
                        Layer = CommunicationSettings.enumLayer.Serial,
                        SerialSettings =
                            {
                                Baudrate = 9600,
                                Databits = 8,
                                Handshake = Handshake.None,
                                Parity = Parity.None,
                                Stopbits = StopBits.One
                            }
                    };
            }
        }

        /// <summary>
        /// Differs from the default above only in data bits (7 instead of 8) and stop bits (two
        /// instead of one).
        /// </summary>
        internal static TimingSettings DefaultS3TimingSettings
        {
            get
            {
                return new TimingSettings
                    {
                        Device = Devices.Daldemex_Tdc_8000,
                        Layer = CommunicationSettings.enumLayer.Serial,
                        SerialSettings =
                            {
                                Baudrate = 9600,
                                Databits = 7,
                                Handshake = Handshake.None,
                                Parity = Parity.None,
                                Stopbits = StopBits.Two
                            }
                    };
            }
        }
    }
}
