/*
 * Adds manual control of the DTR and RTS output lines to the SOH/EOT-framed RS485 service, with
 * handshake flow control turned off. Start lets the base class open the port, then sets
 * Handshake.None and forwards the port's pin-change events through PinChangedEvent.
 * SwitchSerialPortPin only takes effect after Start, because the port object is created there.
 */
using System;
using System.IO.Ports;

namespace Daldemex.WTN.Serial
{
    /// <summary>
    /// Carries which input pin changed, copied from the port's pin-changed event.
    /// </summary>
    public class PinChangedArgs
    {
        public SerialPinChange ChangedPin;
    }

    /// <summary>
    /// RS485 SJS-BOK-Protokoll mit Flowkontrolle über Kontrollpin an USB-RS485 Wandler
    /// </summary>
    public class Rs485ManualFlowControlCommunicationService : Rs485CommunicationService
    {
        #region public enum SerialPortPinSwitchable
        /// <summary>
        /// An integer above 1 cast to this enum matches no case in SwitchSerialPortPin and changes
        /// nothing.
        /// </summary>
        public enum SerialPortPinSwitchable
        {
            /// <summary>
            /// Handle Date Terminal Ready Output
            /// </summary>
            DTR = 0,
            /// <summary>
            /// Handle Request to Send Output
            /// </summary>
            RTS = 1
        }
        #endregion

        #region public PinChanged Event Handling
        /// <summary>
        /// Raised with a null sender.
        /// </summary>
        public event PinChangedHandler PinChangedEvent;
        #endregion

        #region Constructor
        /// <summary>
        /// The rtsCtsEnable argument is not passed on; false goes to the base class, so its Start
        /// never selects the RequestToSend handshake.
        /// </summary>
        public Rs485ManualFlowControlCommunicationService(bool unstuffIncomingPackets, string port, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsCtsEnable, int receiveBufferSize = defaultReceiveBufferSize, int sendDelayMs = defaultSendDelayMs)
            : base(unstuffIncomingPackets, port, baudRate, parity, dataBits, stopBits, false, receiveBufferSize, sendDelayMs)
        {
        }
        #endregion

        #region Internal PinChanged Event
        private void SerialPort_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            if (PinChangedEvent != null)
                PinChangedEvent(null, new PinChangedArgs { ChangedPin = e.EventType });
        }
        #endregion

        #region Switch Serial Port DTR and RTS Lines
        /// <summary>
        /// Before Start the port is null, and the resulting exception, like any failure from the
        /// port, is logged as a warning rather than thrown.
        /// </summary>
        public void SwitchSerialPortPin(SerialPortPinSwitchable pin, bool turnOn)
        {
            try
            {
                switch (pin)
                {
                    case SerialPortPinSwitchable.DTR:
                        _serialPort.DtrEnable = turnOn;
                        break;
                    case SerialPortPinSwitchable.RTS:
                        _serialPort.RtsEnable = turnOn;
                        break;
                }
            }
            catch (Exception ex)
            {
                Utility.Log.DefaultLog.Warn("Exception on switching serial port lines. Exception=" + ex);
            }
        }
        #endregion

        #region Start
        public override void Start()
        {
            // base.Start opens the port and throws if it cannot, in which case the lines below are
            // not reached.
            base.Start();
            try
            {
                _serialPort.Handshake = Handshake.None;
                _serialPort.PinChanged += new SerialPinChangedEventHandler(SerialPort_PinChanged); //Internal Event Method SerialPort_PinChanged handles external PinChangedHandler Event
            }
            catch (Exception ex)
            {
                Utility.Log.DefaultLog.Warn("Exception on init _serialPort. Exception=" + ex);
            }
        }
        #endregion
    }
}
