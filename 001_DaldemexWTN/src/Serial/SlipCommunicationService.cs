using System;
using System.IO.Ports;
using Daldemex.WTN.Slip;

namespace Daldemex.WTN.Serial
{
    /// <summary>
    /// Communication based on the SLIP protocol (<seealso cref="SLIPer"/>).
    /// </summary>
    public class SlipCommunicationService : SerialCommunicationService
    {
        public SlipCommunicationService(string port, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsCtsEnable, int receiveBufferSize = 1024)
            : base(port, baudRate, parity, dataBits, stopBits, rtsCtsEnable, receiveBufferSize)
        {
            
        }

        /// <summary>
        /// Collects bytes until SLIP END, then decodes. A frame that overruns the decoder is dropped;
        /// other invalid frames throw here, on the serial event thread, with the buffer offset not reset.
        /// </summary>
        protected override void HandleSerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            byte[] data = new byte[_serialPort.BytesToRead];
            _serialPort.Read(data, 0, data.Length);

            for (int i = 0; i < data.Length; ++i)
            {
                if (_receiveBufferOffset >= _receiveBuffer.Length)
                {
                    // end of buffer space; reset buffer
                    _receiveBufferOffset = 0;
                }
                _receiveBuffer[_receiveBufferOffset++] = data[i];
                if (data[i] == SLIPer.END) {
                    byte[] unslipped;
                    try
                    {
                        unslipped = SLIPer.Unslip(_receiveBuffer, _receiveBufferOffset);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // malformed frame; drop it and continue with the next one
                        _receiveBufferOffset = 0;
                        continue;
                    }
                    SerialPacket packet = new SerialPacket(unslipped);
                    _receiveBufferOffset = 0;
                    AddReceivedPacket(packet); // in seperate thread
                }
            }
        }

        /// <summary>
        /// SLIP-encodes the payload and queues it for the send thread.
        /// </summary>
        public override void SendData(byte[] data)
        {
            byte[] outData = SLIPer.Slip(data);
            _dataToSend.Add(outData);
        }
    }
}
