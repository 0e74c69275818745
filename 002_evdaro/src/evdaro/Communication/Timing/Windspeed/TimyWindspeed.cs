/*
 * Reads wind measurements from a Timy device over two channels: a Communication port and a USB
 * DaldemexTimy. Every line from either channel goes to the same parser. Parsed values are raised
 * as WindReceived and single-character replies as ResponseReceived, and both are delivered through
 * the given ISynchronizeInvoke. Mode commands are sent on both channels, while Connect and
 * Disconnect act only on the port.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using evdaro.Assorted;
using evdaro.Settings;
using evdaro.Communication.Timing.Usb;

namespace evdaro.Communication.Timing.Windspeed
{
    /// <summary>
    /// Supported by TimyWLAN and TimyUSB+ &amp; Timy3+
    /// </summary>
    public class TimyWindspeed
    {
        /// <summary>
        /// Passed to every event raise and to both channel objects, so handlers are invoked through
        /// this synchronizer.
        /// </summary>
        private ISynchronizeInvoke synchronizeInvoke;
        private TimyWindspeedSettings settings;
        private Communication port;
        private DaldemexTimy timyUsb;

        private EventHandler<WindReceivedEventArgs> windReceived;
        private EventHandler<ResponseReceivedEventArgs> responseReceived;

        public TimyWindspeedSettings Settings { get { return settings; } set { settings = value; } }
        public Communication Port { get { return port; } set { port = value; } }
        public DaldemexTimy TimyUsb { get { return timyUsb; } set { timyUsb = value; } }

        /// <summary>
        /// Explicit accessors keep the handler list in a private field so ParseLine can hand that
        /// delegate to Events.OnEvent.
        /// </summary>
        public event EventHandler<WindReceivedEventArgs> WindReceived
        {
            add { windReceived = (EventHandler<WindReceivedEventArgs>)Delegate.Combine(windReceived, value); }
            remove { windReceived = (EventHandler<WindReceivedEventArgs>)Delegate.Remove(windReceived, value); }
        }
        public event EventHandler<ResponseReceivedEventArgs> ResponseReceived
        {
            add { responseReceived = (EventHandler<ResponseReceivedEventArgs>)Delegate.Combine(responseReceived, value); }
            remove { responseReceived = (EventHandler<ResponseReceivedEventArgs>)Delegate.Remove(responseReceived, value); }
        }

        public TimyWindspeed(ISynchronizeInvoke synchronizeInvoke, TimyWindspeedSettings settings)
        {
            this.synchronizeInvoke = synchronizeInvoke;
            this.Settings = settings;

            Port = new Communication(synchronizeInvoke, settings.PortSettings);
            Port.LineReceived += new EventHandler<LineReceivedEventArgs>(Port_LineReceived);

            // USB lines reach ParseLine through Timy_LineReceived, just as port lines do through
            // Port_LineReceived, so either channel on its own produces events.
            timyUsb = new DaldemexTimy(synchronizeInvoke, settings.UsbSettings, true);
            timyUsb.LineReceived += Timy_LineReceived;
        }

        private void Timy_LineReceived(object sender, DataReceivedEventArgs e)
        {
            ParseLine(e.Data);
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

        // M: Messwert in 1/10 Meter (Messung seit etwa 2 Sekunden)
        // m: Messwert in 1/10 Meter (Messung während letzter Sekunden)
        // #: Messfehler
        // @: Verfälschter Messwert (verfälschung auf Zeitmanipulationsgerät
        // !: Einschaltmeldung
        // .: Drehzahl außerhalb Messwertebereich
        public void ParseLine(string line)
        {
            // A one-character line is a reply: "." gives Success true, and any other character,
            // such as "#" or "!", gives false.
            if (line.Length == 1)
            {
                Events.OnEvent(responseReceived, this, new ResponseReceivedEventArgs(line == "." ? true : false), synchronizeInvoke);
                return;
            }
            // Lines of two to four characters and empty lines are ignored; for example "M12" is
            // too short even though its prefix is valid.
            if (line.Length < 5)
                return;

            WindReceivedEventArgs.MeasurementTypes type;
            string windString;
            
            // Only the "M" (Result) and "m" (Normal) prefixes produce a measurement; lines
            // starting with "#", "@", "!" or anything else end here.
            string temp = line.Substring(0, 1);
            if (temp == "M")
                type = WindReceivedEventArgs.MeasurementTypes.Result;
            else if (temp == "m")
                type = WindReceivedEventArgs.MeasurementTypes.Normal;
            else
                return;

            // The value is parsed with the current culture, so the device's "." is first swapped
            // for the local decimal separator; for example "M 12.3" becomes "12,3" under a comma
            // culture and parses to 12.3.
            windString = line.Substring(1).Trim();
            string dec = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            windString = windString.Replace(".", dec);

            double wind;
            // Any parse failure drops the line without raising an event.
            try
            {
                wind = double.Parse(windString);
            }
            catch(Exception)
            {
                return;
            }

            WindReceivedEventArgs args = new WindReceivedEventArgs(type, wind);
            Events.OnEvent(windReceived, this, args, synchronizeInvoke);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Builds "#38" plus one mode character and sends it on the port (through SendEncapsulated)
        /// and over USB; for example Measuring10Seconds sends "#38*".
        /// </summary>
        public void SetMeasurementMode(MeasurementModes mode)
        {
            string command = "#38";

            switch (mode)
            {
                case MeasurementModes.EverySecond:
                    command += "0";
                    break;
                case MeasurementModes.Measuring13Seconds:
                    command += ";";
                    break;
                case MeasurementModes.Measuring10Seconds:
                    command += "*";
                    break;
                case MeasurementModes.Measuring5Seconds:
                    command += "-";
                    break;
                // These modes have no command here, so the method returns without sending
                // anything.
                case MeasurementModes.Measuring8Seconds:
                case MeasurementModes.Measuring12Seconds:
                case MeasurementModes.Measuring10SecondsAfter10Seconds:
                    return;
                // Any other mode value throws NotSupportedException.
                default:
                    throw new NotSupportedException();
            }
            Port.SendEncapsulated(command);
            timyUsb.SendCommand(command);           
        }

        #endregion
    }
}
