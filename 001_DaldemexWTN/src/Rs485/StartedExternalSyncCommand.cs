/*
 * Carries the notice that external sync has started on a channel, held in the low 5 bits of a
 * one-byte payload. ToString prints just that channel number.
 */
using System;
using System.Text;

namespace Daldemex.WTN.Rs485
{
	[Serializable]
	public class StartedExternalSyncCommand : Rs485Command
	{
		private enum Index
		{
			Channel = 0
		}

		public byte Channel
		{
			// Bits above the low 5 are masked off on read, so channels read back as 0 to 31.
			get { return (byte)(_data[DataIndex + (int)Index.Channel] & 0x1F); }
			set { _data[DataIndex + (int)Index.Channel] |= (byte)((value & 0x1F)); }
		}

		protected override int PayloadSize
		{
			get { return 1; }
		}

		public StartedExternalSyncCommand(byte[] cmdData = null) : base(cmdData)
		{
			Cmd = (byte)CommandId.EXTSYNCSTARTED;
		}

		public StartedExternalSyncCommand(byte addr, byte channel)
			: base(addr, CommandId.EXTSYNCSTARTED)
		{
			Channel = channel;
		}

		public override string ToString()
		{
			StringBuilder str = new StringBuilder();
			str.Append("channel:");
			str.Append(Channel);

			return str.ToString();
		}

	}
}
