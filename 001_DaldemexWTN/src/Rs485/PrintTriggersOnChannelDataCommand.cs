/*
 * Builds the command that selects channels for trigger printing through a one-byte mask. Bits 0 to
 * 4 correspond to C0 to C4, and higher bits are masked off on both read and write.
 */
using System;
using Daldemex.WTN.Utils;

namespace Daldemex.WTN.Rs485
{
	[Serializable]
	public class PrintTriggersOnChannelDataCommand : Rs485Command
	{
		private enum Index
		{
			ChannelMask = 0
		}

		public enum Channel
		{
			C0 = 1<<0,
			C1 = 1<<1,
			C2 = 1<<2,
			C3 = 1<<3,
			C4 = 1<<4
		};

		public byte ChannelMask
		{
			get { return (byte)(_data[DataIndex + (int)Index.ChannelMask] & 0x1F); }
			set { _data[DataIndex + (int)Index.ChannelMask] = (byte)(value & 0x1F); }
		}

		protected override int PayloadSize
		{
			get { return 1; }
		}

		public PrintTriggersOnChannelDataCommand(byte[] cmdData = null) : base(cmdData)
		{
			Cmd = (byte)CommandId.PRINT_TRIGGERS_ON_CHANNELDATA_COMMAND;
		}

		public PrintTriggersOnChannelDataCommand(byte addr) : base(addr, CommandId.PRINT_TRIGGERS_ON_CHANNELDATA_COMMAND)
		{
		}

		public void AddChannel(Channel channel)
		{
			// ORs one channel bit into the mask. For example, with mask 0x01, adding C2 (0x04)
			// gives 0x05.
			ChannelMask |= (byte)channel;
		}
	}
}
