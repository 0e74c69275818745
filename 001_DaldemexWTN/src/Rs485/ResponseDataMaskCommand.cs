/*
 * Carries the reply to a data-mask request. Byte 0 holds a 4-bit version and byte 1 a socket
 * number. A 13-bit mask number shares bytes 2–3 with a 3-bit sequence number in the top of byte 3,
 * byte 4 packs data type and length, and variable data starts at offset 5. Data depends on
 * DataLength, so the length must be set before data is written or read.
 */
using System;

namespace Daldemex.WTN.Rs485
{
	[Serializable]
	public class ResponseDataMaskCommand : Rs485Command
	{
		private enum Index
		{
			VersionNumber = 0,
			Socket = 1,
			MaskNumber = 2,
			SequenceNumber = 3,
			DataLength = 4,
			Data = 5
		}

		public enum RspDataType : byte
		{
			NumberInt = 0x0,
			ASCII = 0x1
		}

		public byte VersionNumber
		{
			get { return (byte)(_data[DataIndex + (int)Index.VersionNumber] & 0x0F); }
			set { _data[DataIndex + (int)Index.VersionNumber] |= (byte)(value & 0x0F); }
		}

		public byte Socket
		{
			get { return _data[DataIndex + (int)Index.Socket]; }
			set { _data[DataIndex + (int)Index.Socket] |= value; }
		}

		public byte SequenceNumber
		{
			get { return (byte)((_data[DataIndex + (int)Index.SequenceNumber] & 0xE0) >> 5); }
			set 
			{ 
				// SequenceNumber max is 7 since there are only 3 bits available for this value.
				value &= 0x7;
				value <<= 5;

				_data[DataIndex + (int)Index.SequenceNumber] = (byte)((_data[DataIndex + (int)Index.SequenceNumber] & 0x1F) | (value & 0xE0));
			}
		}

		public UInt16 MaskNumber
		{
			get { return (UInt16)(BitConverter.ToUInt16(_data, DataIndex + (int)Index.MaskNumber)&0x1FFF); }
			set 
			{ 
				// MaskNumber max is 8191, which is 2^13 -1, since there are only 13 bits available for this value.
				value &= 0x1FFF;

				// Byte 3 holds both the mask's high bits and the sequence number, so the sequence
				// bits are carried over before the 16-bit write.
				UInt16 tmp = _data[DataIndex + (int)Index.SequenceNumber];
				tmp <<= 8;
				tmp &= 0xE000;
				value |= tmp;

				Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.MaskNumber, 2); 
			}
		}

		public RspDataType DataType
		{
			get { return (RspDataType)(_data[DataIndex + (int)Index.DataLength] & 0x3); }
			set { _data[DataIndex + (int)Index.DataLength] |= (byte)((byte)value & 0x3); }
		}

		/// <summary>
		/// Uses the upper 6 bits of byte 4, so lengths range from 0 to 63, and the low 2 bits
		/// belong to DataType. Example: length 10 with ASCII type gives 0x29.
		/// </summary>
		public byte DataLength
		{
			get { return (byte)((_data[DataIndex + (int)Index.DataLength] & 0xFC) >> 2); }
			set { _data[DataIndex + (int)Index.DataLength] |= (byte)((value << 2) & 0xFC); }
		}

		public byte[] Data
		{
			get
			{
				// Returns a copy only when the CRC position lies at or past the end of the
				// declared data; otherwise it returns null.
				if (CrcIndex >= DataIndex + (int) Index.Data + DataLength)
				{
					byte[] datafield = new byte[DataLength];
					Array.Copy(_data, DataIndex + (int) Index.Data, datafield, 0, DataLength);
					return datafield;
				}
				else
					return null;
			}
			set
			{
				// Copies exactly DataLength bytes, so a shorter source array makes Array.Copy
				// throw.
				Array.Copy(value, 0, _data, DataIndex + (int) Index.Data, DataLength);
			}
		}

		protected override int PayloadSize
		{
			get { return 6; }
		}

		public ResponseDataMaskCommand(byte[] cmdData = null) : base(cmdData)
		{
			Cmd = (byte)CommandId.RESPONSEDATAMASK_COMMAND;
		}

		public ResponseDataMaskCommand(byte addr) : base(addr, CommandId.RESPONSEDATAMASK_COMMAND)
		{
		}
	}
}
