/*
 * Builds and parses the RS-485 command that pairs a socket number with a compressed address. Its
 * 9-byte payload holds the 5-byte address at offset 0 and a 4-byte unsigned socket number at
 * offset 5. The parsing constructor rebuilds the address object from the received frame, while the
 * field constructor writes both values into the payload itself.
 */
using System;
using Daldemex.WTN.Network;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class AssignSocketNumberCommand : Rs485Command
    {
        private enum Index
        {
            CompressedAddress = 0,
            SocketNumber = 5
        }

        /// <summary>
        /// Plain auto-property: assigning it later does not touch the payload bytes, which only the
        /// field constructor writes.
        /// </summary>
        public CompressedAddress CompressedExtAddr { get; set; }

        public uint SocketNumber
        {
            get { return BitConverter.ToUInt32(_data, DataIndex + (int)Index.SocketNumber); }
            set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.SocketNumber, 4); }
        }

        protected override int PayloadSize
        {
            get { return 9; }
        }

        public AssignSocketNumberCommand(byte[] cmdData = null) : base(cmdData)
        {
            Cmd = (byte)CommandId.ASSIGN_SOCKET_NUMBER_COMMAND;
            if (cmdData != null)
            {
                // When a frame is parsed, the address is rebuilt from the payload at its address
                // offset, not from the socket number bytes.
                CompressedExtAddr = new CompressedAddress(cmdData, DataIndex + (int) Index.CompressedAddress);
            }
        }

        public AssignSocketNumberCommand(byte addr, string hexCompressedAddress, uint socketNumber) : base(addr, CommandId.ASSIGN_SOCKET_NUMBER_COMMAND)
        {
            SocketNumber = socketNumber;
            CompressedExtAddr = new CompressedAddress(hexCompressedAddress);
            // Copies the address's 5 bytes into the payload at offset 0 so the serialized frame
            // carries it alongside the socket number.
            Array.Copy(CompressedExtAddr.GetDataArray(), 0, _data, DataIndex + (int)Index.CompressedAddress, 5);
        }

        public override string ToString()
        {
            return string.Format("AssignSocketNumberCmd socketNumber={0}, CompressedAddress={1}", SocketNumber, CompressedExtAddr);
        }
    }
}
