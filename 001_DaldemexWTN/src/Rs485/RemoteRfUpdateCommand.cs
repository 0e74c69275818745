/*
 * Builds and parses the remote RF update control command. Its 6-byte payload holds a version byte,
 * a part-size byte, a 16-bit part count at offsets 2–3, a state in the low nibble of byte 4 and a
 * baud-rate byte at offset 5.
 */
using System;

namespace Daldemex.WTN.Rs485
{
	[Serializable]
	public class RemoteRfUpdateCommand : Rs485Command
	{
		private enum Index
		{
			Version = 0,
			PartSize = 1,
			NrOfParts = 2,
			State = 4,
			Baudrate = 5
		}

		public enum RemoteRfUpdateState : byte
		{
			Start = 0x01, Cancel = 0x02, Finish = 0x03
		}

		public const byte CMD_VERSION = 0;

		public byte Version
		{
			get { return _data[DataIndex + (int)Index.Version]; }
			set { _data[DataIndex + (int)Index.Version] = value; }
		}

		public byte PartSize
		{
			get { return _data[DataIndex + (int)Index.PartSize]; }
			set { _data[DataIndex + (int)Index.PartSize] = value; }
		}

		public ushort NrOfParts
		{
			get { return BitConverter.ToUInt16(_data, DataIndex + (int)Index.NrOfParts); }
			set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.NrOfParts, 2); }
		}

		public RemoteRfUpdateState State
		{
			// Only the low 4 bits are returned, so any nibble the device sends is cast to the
			// enum, including values other than Start, Cancel and Finish.
			get { return (RemoteRfUpdateState)(_data[DataIndex + (int)Index.State] & 0xF); }
			set
			{
				// Read-modify-write keeps the upper nibble of byte 4. Example: with 0xA0 stored,
				// setting Finish (0x03) yields 0xA3.
				byte state = _data[DataIndex + (int)Index.State];
				state &= 0xF0;
				state |= (byte) (((byte) value) & 0xF);
				_data[DataIndex + (int)Index.State] = state;
			}
		}

		public SerialBaudrate Baudrate
		{
			get { return (SerialBaudrate)_data[DataIndex + (int)Index.Baudrate]; }
			set { _data[DataIndex + (int)Index.Baudrate] = (byte)value; }
		}

		protected override int PayloadSize
		{
			get { return 6; }
		}

		public RemoteRfUpdateCommand(byte[] cmdData = null) : base(cmdData)
		{
			Cmd = (byte) CommandId.REMOTE_RF_UPDATE;
		}

		public RemoteRfUpdateCommand(byte addr, byte version, byte partSize, ushort nrOfParts, RemoteRfUpdateState state, SerialBaudrate baudrate) : 
			base(addr, CommandId.REMOTE_RF_UPDATE)
		{
			Version = version;
			PartSize = partSize;
			NrOfParts = nrOfParts;
			State = state;
			// This constructor never stores Off; it substitutes B9600 before writing the byte.
			if (baudrate == SerialBaudrate.Off)
				baudrate = SerialBaudrate.B9600;
			Baudrate = baudrate;
		}

		public override string ToString()
		{
		    return base.ToString() + string.Format(", Version: {0}, PartSize: {1}, NrOfParts: {2}, State: {3}",
		        Version, PartSize, NrOfParts, State);
		}
	}
}
