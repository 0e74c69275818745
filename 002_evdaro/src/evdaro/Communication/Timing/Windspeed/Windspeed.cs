/*
 * Defines the event data for wind readings and device replies, plus a reader for another wind
 * gauge that talks over a single Communication port. TimetronicWindspeed turns lines that start
 * with "E" into a signed value with two decimals and raises WindReceived through the
 * ISynchronizeInvoke. Its SetMeasurementMode writes a fixed ten-byte frame that carries a delay
 * byte and a checksum byte chosen for each mode. The settings class defaults to a disabled serial
 * port.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using evdaro.Assorted;
using evdaro.Settings;
using evdaro.Communication.Timing.Usb;
using System.Globalization;

namespace evdaro.Communication.Timing.Windspeed
{
    public class WindReceivedEventArgs : EventArgs
    {
        private double wind;
        /// <summary>
        /// Nullable because the wind-only constructor leaves it unset: TimetronicWindspeed events
        /// carry null here, while TimyWindspeed events carry Normal or Result.
        /// </summary>
        private MeasurementTypes? measurementType;

        public double Wind { get { return wind; } set { wind = value; } }
        public MeasurementTypes? MeasurementType { get { return measurementType; } set { measurementType = value; } }

        public WindReceivedEventArgs(MeasurementTypes measurementType, double wind)
        {
            MeasurementType = measurementType;
            Wind = wind;
        }

        public WindReceivedEventArgs(double wind)
        {
            Wind = wind;
        }

        public enum MeasurementTypes
        {
            Normal = 0x00, // Normale Rückgabe ohne spezielle Bedeutung (Vorzeichenvoreinstellung bzw. Abbruch)
            /// <summary>
            /// (nur für Programmierer - entspricht [108.6]): In diesem Messmodus ist die zurückgegebene Wind - Zeichenkette immer das Ergebnis einer Windmessung mit 8 + 2 Sekunden Messdauer, d. h. das Programm reagiert nur auf denWindwert, der am Ende des ersten Messintervalls bereitliegt.
            /// </summary>
            Result = 0x01
        }
    }

    public class ResponseReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// In the code shown, this is true only when TimyWindspeed receives the single character
        /// "."; any other one-character reply gives false.
        /// </summary>
        private bool success;

        public bool Success { get { return success; } set { success = value; } }

        public ResponseReceivedEventArgs(bool success)
        {
            Success = success;
        }
    }

    public class TimetronicWindspeed
    {
        private ISynchronizeInvoke synchronizeInvoke;
        private TimetronicWindspeedSettings settings;
        private Communication port;

        private EventHandler<WindReceivedEventArgs> windReceived;

        public TimetronicWindspeedSettings Settings { get { return settings; } set { settings = value; } }
        public Communication Port { get { return port; } set { port = value; } }

        public event EventHandler<WindReceivedEventArgs> WindReceived
        {
            add { windReceived = (EventHandler<WindReceivedEventArgs>)Delegate.Combine(windReceived, value); }
            remove { windReceived = (EventHandler<WindReceivedEventArgs>)Delegate.Remove(windReceived, value); }
        }

        /// <summary>
        /// Only a port is created here; Connect and Disconnect simply forward to it, and its lines
        /// arrive through Port_LineReceived.
        /// </summary>
        public TimetronicWindspeed(ISynchronizeInvoke synchronizeInvoke, TimetronicWindspeedSettings settings)
        {
            this.synchronizeInvoke = synchronizeInvoke;
            this.Settings = settings;

            Port = new Communication(synchronizeInvoke, settings.PortSettings);
            Port.LineReceived += new EventHandler<LineReceivedEventArgs>(Port_LineReceived);
        }       

        #region Connection
        public void Connect()
        {
            Port.Connect();
        }

        public void Disconnect()
        {
            Port.Disconnect();
        }

        #endregion

        #region Messaging
        private void Port_LineReceived(object sender, LineReceivedEventArgs e)
        {
            ParseLine(e.Line);

        }

        public void ParseLine(string line)
        {
            // Lines that do not start with "E" are ignored, and an empty line also ends here.
            if (!line.StartsWith("E"))
                return;

            //Format: [-]a.bb means: signed float
            //ex.: E-035 = -0.35 m/sec outside/after measurement
            //ex.: E0035xyz = 0.35 m/sec during measurement, xyz are check characters which can be ignored

            double wind;
            try
            {
                // The sign is read from index 1 and the digits from indices 2 to 4, so "E0035"
                // reads 0, 3, 5 into 0.35, and "E-035" reads the same digits and is then negated
                // to -0.35.
                bool isMinus = line[1] == '-';

                // Subtracting 48 turns the characters '0'..'9' into 0..9; the three digits become
                // the integer and the two decimal places.
                int withChar1 = (int)line[2] - 48;
                int withChar2 = (int)line[3] - 48;
                int withChar3 = (int)line[4] - 48;
                // The digits are joined around the culture's decimal separator so double.Parse
                // reads them as intended; 0, 3, 5 give "0,35" under a comma culture and "0.35"
                // under a dot culture, and both parse to 0.35.
                wind = double.Parse(string.Format("{0}{1}{2}{3}", withChar1, System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, withChar2, withChar3));

                if (isMinus)
                    wind = -1 * wind;
            }
            catch
            {
                // Any failure, such as a line shorter than five characters, drops the line without
                // raising an event.
                return;
            }

            WindReceivedEventArgs args = new WindReceivedEventArgs(wind);
            Events.OnEvent(windReceived, this, args, synchronizeInvoke);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each timed mode puts its own delay byte and matching checksum byte into the frame;
        /// EverySecond sends nothing, and unlisted modes throw NotSupportedException.
        /// </summary>
        public void SetMeasurementMode(MeasurementModes mode)
        {
            // Both start at 0xFF, but every path that reaches the send overwrites them.
            byte delay = 0xFF;
            byte checksum = 0xFF;

            switch (mode)
            {
                case MeasurementModes.EverySecond:
                    return;
                case MeasurementModes.Measuring5Seconds:
                    delay = 0x05;
                    checksum = 0xE4;
                    break;
                case MeasurementModes.Measuring8Seconds:
                    delay = 0x08;
                    checksum = 0xE7;
                    break;
                case MeasurementModes.Measuring10Seconds:
                    delay = 0x0A;
                    checksum = 0xE9;
                    break;
                case MeasurementModes.Measuring12Seconds:
                    delay = 0x0C;
                    checksum = 0xEB;
                    break;
                case MeasurementModes.Measuring13Seconds:
                    delay = 0x0D;
                    checksum = 0xEC;
                    break;
                case MeasurementModes.Measuring10SecondsAfter10Seconds:
                    delay = 0x14;
                    checksum = 0xF3;
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Only the second and ninth bytes change with the mode; the rest of the frame is
            // fixed.
            byte[] command = new byte[] { 0x45, delay, 0xBD, 0x34, 0x35, 0x36, 0x37, 0x38, checksum, 0x0D };
            Port.SendBytes(command);
        }

        #endregion
    }

    #region Settings

    [Serializable()]
    [TypeConverter(typeof(ExpandableConverter<TimetronicWindspeedSettings>))]
    public class TimetronicWindspeedSettings
    {
        public CommunicationSettings PortSettings { get; set; }       

        public TimetronicWindspeedSettings()
        {
            // Defaults to a serial port on COM1 with 9600 and the third argument false, and the
            // port is then switched off through Enabled.
            PortSettings = CommunicationSettings.CreateSerial("COM1", 9600, false);
            PortSettings.Enabled = false;
        }

        public override string ToString()
        {
            return "";
        }
    }

    #endregion
}    
