/*
 * Carries an external sync request as a 9-byte payload: a channel number in the low 5 bits of byte
 * 0, then an 8-byte signed date-time value at offset 1, read and written with BitConverter in host
 * byte order.
 */
using System;
using System.Text;

namespace Daldemex.WTN.Rs485
{
	[Serializable]
	public class ExternalSyncCommand : Rs485Command
	{
		private enum Index
		{
			Channel = 0,
			DateTime = 1
		}

		public byte Channel
		{
			// Only the low 5 bits count on read, so channels run 0 to 31 and the top 3 bits are
			// ignored.
			get { return (byte)(_data[DataIndex + (int)Index.Channel] & 0x1F); }
			set { _data[DataIndex + (int)Index.Channel] |= (byte)(value & 0x1F); }
		}

		public Int64 DateTime
		{
			get { return BitConverter.ToInt64(_data, DataIndex + (int)Index.DateTime); }
			set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.DateTime, 8); }
		}

		protected override int PayloadSize
		{
			get { return 9; }
		}

		public ExternalSyncCommand(byte[] cmdData = null) : base(cmdData)
		{
			Cmd = (byte)CommandId.EXTSYNC;
		}

		public ExternalSyncCommand(byte addr, byte channel, Int64 dateTime)
			: base(addr, CommandId.EXTSYNC)
		{
			Channel = channel;
			DateTime = dateTime;
		}

		public override string ToString()
		{
			StringBuilder str = new StringBuilder();
			str.Append("channel:");
			str.Append(Channel);
			str.Append(" date time:");
			str.Append(DateTime);

			return str.ToString();
		}

	}
}
