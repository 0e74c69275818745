/*
 * Carries a start-external-sync request as a 10-byte payload: a channel in the low 5 bits of byte
 * 0, a timeout byte at offset 1, and an 8-byte signed date-time at offsets 2–9.
 */
using System;
using System.Text;

namespace Daldemex.WTN.Rs485
{
	[Serializable]
	public class StartExternalSyncCommand : Rs485Command
	{
		private enum Index
		{
			Channel = 0,
			Timeout = 1,
			DateTime = 2
		}

		public byte Channel
		{
			get { return (byte)(_data[DataIndex + (int)Index.Channel] & 0x1F); }
			set { _data[DataIndex + (int)Index.Channel] |= (byte)(value & 0x1F); }
		}

		public byte Timeout
		{
			get { return _data[DataIndex + (int)Index.Timeout]; }
			set { _data[DataIndex + (int)Index.Timeout] = value; }
		}

		public Int64 DateTime
		{
			get { return BitConverter.ToInt64(_data, DataIndex + (int)Index.DateTime); }
			// Uses host byte order through BitConverter, and the 8 bytes end exactly at the
			// 10-byte payload boundary.
			set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.DateTime, 8); }
		}

		protected override int PayloadSize
		{
			get { return 10; }
		}

		public StartExternalSyncCommand(byte[] cmdData = null) : base(cmdData)
		{
			Cmd = (byte)CommandId.STARTEXTSYNC;
		}

		public StartExternalSyncCommand(byte addr, byte channel, byte timeout, Int64 dateTime)
			: base(addr, CommandId.STARTEXTSYNC)
		{
			Channel = channel;
			Timeout = timeout;
			DateTime = dateTime;

		}

		/// <summary>
		/// The text form lists channel, timeout and date-time as raw numbers, without the base
		/// class description.
		/// </summary>
		public override string ToString()
		{
			StringBuilder str = new StringBuilder();
			str.Append("channel:");
			str.Append(Channel);
			str.Append(" timeout:");
			str.Append(Timeout);
			str.Append(" date time:");
			str.Append(DateTime);

			return str.ToString();
		}

	}
}
