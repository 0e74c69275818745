/*
 * Splits the incoming serial byte stream into packets, each ending at one chosen delimiter byte,
 * and hands each packet to the base class's receive thread, which raises PacketReceivedEvent.
 * Bytes build up in the shared receive buffer across DataReceived calls until the delimiter
 * arrives. Outgoing data is queued for the send thread unchanged, with no delimiter added.
 */
using System;
using System.IO.Ports;

namespace Daldemex.WTN.Serial
{
    public class DelimiterCommunicationService : SerialCommunicationService
    {
        private byte _delimiter;

        public DelimiterCommunicationService(byte delimiter, string port, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsCtsEnable, int receiveBufferSize = 1024)
            : base(port, baudRate, parity, dataBits, stopBits, rtsCtsEnable, receiveBufferSize)
        {
            _delimiter = delimiter;
        }

        protected override void HandleSerialDataReceived(object sender, SerialDataReceivedEventArgs e)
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
                _receiveBuffer[_receiveBufferOffset++] = data[i];
                if (data[i] == _delimiter)
                {
                    // The packet keeps the delimiter. For example, with delimiter 0x0A, the bytes
                    // 41 42 0A give the packet 41 42 0A, and the buffer restarts at offset 0.
                    byte[] result = new byte[_receiveBufferOffset];
                    Array.Copy(_receiveBuffer, 0, result, 0, _receiveBufferOffset);

                    SerialPacket packet = new SerialPacket(result);
                    _receiveBufferOffset = 0;

                    AddReceivedPacket(packet); // in separate thread
                }
            }
        }

        public override void SendData(byte[] data)
        {  
            _dataToSend.Add(data);
        }
    }

}
