/*
 * Builds and parses the data-mask request, a 7-byte payload. It holds a 4-bit version at byte 0
 * and a 32-bit socket field at bytes 1–4. Bytes 5–6 are shared between a 13-bit mask number and a
 * 3-bit sequence number in the top of byte 6.
 */
using System;

namespace Daldemex.WTN.Rs485
{
	[Serializable]
	public class RequestDataMaskCommand : Rs485Command
	{
		private enum Index
		{
			VersionNumber = 0,
			Sockets = 1,
			MaskNumber = 5,
			SequenceNumber = 6
		}

		public byte VersionNumber
		{
			get { return (byte)(_data[DataIndex + (int)Index.VersionNumber] & 0x0F); }
			set { _data[DataIndex + (int)Index.VersionNumber] |= (byte)(value & 0x0F); }
		}

		public uint Sockets
		{
			get { return BitConverter.ToUInt32(_data, DataIndex + (int)Index.Sockets); }
			set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Sockets, 4); }
		}

		public byte SequenceNumber
		{
			get { return (byte)((_data[DataIndex + (int)Index.SequenceNumber] & 0xE0) >> 5); }
			set
			{
				// SequenceNumber max is 7 since there are only 3 bits available for this value.
				value &= 0x7;
				value <<= 5;

				_data[DataIndex + (int)Index.SequenceNumber] = (byte) ((_data[DataIndex + (int)Index.SequenceNumber] & 0x1F) | (value & 0xE0));
			}
		}

		public UInt16 MaskNumber
		{
			get { return (UInt16)(BitConverter.ToUInt16(_data, DataIndex + (int)Index.MaskNumber)&0x1FFF); }
			set 
			{ 
				// MaskNumber max is 8191, which is 2^13 -1, since there are only 13 bits available for this value.
				value &= 0x1FFF;

				// Keeps the sequence bits already in byte 6 by copying them into the top of the
				// 16-bit value before both bytes are written. Example: sequence 5 leaves byte 6 at
				// 0xA0, and setting mask 0x1234 gives 0xB234. On a little-endian host that is
				// written as 0x34, 0xB2, so both fields read back unchanged.
				UInt16 tmp = _data[DataIndex + (int)Index.SequenceNumber];
				tmp <<= 8;
				tmp &= 0xE000;
				value |= tmp;

				Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.MaskNumber, 2); 
			}
		}

		protected override int PayloadSize
		{
			get { return 7; }
		}

		public RequestDataMaskCommand(byte[] cmdData = null) : base(cmdData)
		{
			Cmd = (byte)CommandId.REQUESTDATAMASK_COMMAND;
		}

		public RequestDataMaskCommand(byte addr) : base(addr, CommandId.REQUESTDATAMASK_COMMAND)
		{
		}
	}
}
