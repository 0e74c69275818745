/*
 * Frames received RS485 bytes between SOH and EOT markers, and stuffs outgoing data with
 * DaldemexSLIPer before queuing it for the base class's send thread. Each byte of a DataReceived
 * read goes through a small state machine. SOH restarts the buffer, and EOT closes a frame, which
 * is unstuffed or copied as is, stamped with the stopwatch time and queued for the receive thread
 * that raises PacketReceivedEvent. The stopwatch starts in the constructor, so RecvTime values
 * count from when the service was created.
 */
using System;
using System.IO.Ports;
using Daldemex.WTN.Rs485;

namespace Daldemex.WTN.Serial
{
    /// <summary>
    /// RS485 SJS-BOK-Protokoll mit embedded Packages (0x01 ... 0x04)
    /// </summary>
    public class Rs485CommunicationService : SerialCommunicationService
    {
        #region Constants
        public const int defaultReceiveBufferSize = 1024;
        /// <summary>
        /// Becomes SendDelayMs, the pause the base send thread takes after each write.
        /// </summary>
        public const int defaultSendDelayMs = 80;
        public const uint maxBlockSize = 16;
        #endregion

        #region Class variables
        /// <summary>
        /// When true, each closed frame goes through DaldemexSLIPer.Unslip and the packet holds
        /// only the unescaped payload; when false, the packet holds the raw bytes including SOH and
        /// EOT.
        /// </summary>
        private bool _unstuffIncomingPackets;
        #endregion

        #region Properties
        public System.Diagnostics.Stopwatch Stopwatch { get; private set; }
        #endregion

        #region Constructor
        public Rs485CommunicationService(bool unstuffIncomingPackets, string port, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsCtsEnable, int receiveBufferSize = defaultReceiveBufferSize, int sendDelayMs = defaultSendDelayMs)
            : base(port, baudRate, parity, dataBits, stopBits, rtsCtsEnable, receiveBufferSize)
        {
            _unstuffIncomingPackets = unstuffIncomingPackets;
            SendDelayMs = (uint)sendDelayMs;

            Stopwatch = new System.Diagnostics.Stopwatch();
            Stopwatch.Start();
        }
        #endregion

        #region Serial Data Received handle function
        protected override void HandleSerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                byte[] data = new byte[_serialPort.BytesToRead];
                _serialPort.Read(data, 0, data.Length);

                for (int i = 0; i < data.Length; ++i)
                {
                    if (_receiveBufferOffset >= _receiveBuffer.Length)
                    {
                        // end of buffer space; should not happen.
                        _receiveBufferOffset = 0;
                    }
                    switch (data[i])
                    {
                        case Daldemex.WTN.Slip.DaldemexSLIPer.SOH: //handle SOH (Start of Header)
                        {
                            // Any bytes collected since the last frame, such as noise or a frame
                            // without EOT, are discarded when a new SOH appears.
                            _receiveBufferOffset = 0;
                            _receiveBuffer[_receiveBufferOffset++] = data[i];
                            break;
                        }
                        // The buffered bytes include SOH and EOT. DaldemexSLIPer.Unslip needs that
                        // trailing EOT to accept the frame.
                        case Daldemex.WTN.Slip.DaldemexSLIPer.EOT: //SJS-BOK end of transmission
                        {
                            _receiveBuffer[_receiveBufferOffset++] = data[i];
                            SerialPacket packet = null;
                            byte[] receiveData = null;
                            // For example, the wire bytes 01 05 10 84 04 become the packet 05 04
                            // when unstuffing, and stay 01 05 10 84 04 otherwise.
                            if (_unstuffIncomingPackets)
                                receiveData = Daldemex.WTN.Slip.DaldemexSLIPer.Unslip(_receiveBuffer, _receiveBufferOffset);
                            else
                            {
                                receiveData = new byte[_receiveBufferOffset];
                                Array.Copy(_receiveBuffer, 0, receiveData, 0, receiveData.Length);
                            }
                            packet = new SerialPacket(receiveData, Stopwatch.Elapsed);
                            AddReceivedPacket(packet); // in seperate thread
                            // The offset is reset after queuing, so bytes that follow EOT start at
                            // the buffer's beginning until the next SOH resets it again.
                            _receiveBufferOffset = 0;
                            break;
                        }
                        default:
                        {
                             // Bytes that arrive before any SOH are also collected here; Unslip
                             // later skips everything up to the last SOH.
                             _receiveBuffer[_receiveBufferOffset++] = data[i];
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // An exception, such as a frame rejected by Unslip, ends processing of the rest of
                // this read and is only written to the console; the buffer offset stays as it was
                // until the next SOH.
                Console.WriteLine(ex.Message);
            }
        }
        #endregion

        #region Send Data
        public override void SendData(byte[] data)
        {
            // Adds SOH and EOT and escapes the payload; for example, 05 04 is queued as 01 05 10
            // 84 04.
            byte[] outData = Daldemex.WTN.Slip.DaldemexSLIPer.Slip(data);
            Console.WriteLine("Stuffed data size: {0}", outData.Length);
            _dataToSend.Add(outData);
        }

        /// <summary>
        /// Queues the bytes unchanged, so any framing and escaping has to come from the caller.
        /// </summary>
        public void SendDataRaw(byte[] data)
        {
            _dataToSend.Add(data);
        }

        #endregion
    }

}
