/*
 * Represents a pulse-hold detection report with a 5-byte payload. Byte 0 packs a 7-bit
 * timing-device number with a terminal-type flag in its top bit. Bytes 1 and 2 hold the channel
 * and pulse-hold state, and Index names offset 3 as reserved.
 */
using System;

namespace Daldemex.WTN.Rs485
{
	[Serializable]
	public class PulseHoldDetectedCommand : Rs485Command
	{
		private enum Index
		{
			Terminal = 0,
			Channel = 1,
			PulseHoldState = 2,
			Rfu = 3
		}

		public byte TimingDevice
		{
			get { return (byte)(_data[DataIndex + (int)Index.Terminal] & 0x7F); }
			set 
			{
				// Clearing the low 7 bits first lets a new value replace the old one while the
				// top-bit flag survives.
				_data[DataIndex + (int)Index.Terminal] &= 0x80;
				_data[DataIndex + (int)Index.Terminal] |= (byte)((value & 0x7F));
			}
		}

		/// <summary>
		/// The flag is returned and stored in place as 0 or 0x80, not shifted to 0 or 1, so passing
		/// 1 stores 0. Example: TimingDevice 5 with TerminalType 0x80 gives byte 0x85.
		/// </summary>
		public byte TerminalType
		{
			get { return (byte)(_data[DataIndex + (int)Index.Terminal] & 0x80); }
			set 
			{
				_data[DataIndex + (int)Index.Terminal] &= 0x7F;
				_data[DataIndex + (int)Index.Terminal] |= (byte)((value & 0x80));
			}
		}

		public byte Channel
		{
			get { return _data[DataIndex + (int)Index.Channel]; }
			set { _data[DataIndex + (int)Index.Channel] = value; }
		}

		public byte PulseHoldState
		{
			get { return _data[DataIndex + (int)Index.PulseHoldState]; }
			set { _data[DataIndex + (int)Index.PulseHoldState] = value; }
		}

		protected override int PayloadSize
		{
			get { return 5; }
		}

		public PulseHoldDetectedCommand(byte[] cmdData = null) : base(cmdData)
		{
			Cmd = (byte)CommandId.PULSE_HOLD_DETECTED;
		}

		public PulseHoldDetectedCommand(byte addr, byte timingDevice, byte terminalType, byte channel, byte pulseHoldState) : 
			base(addr, CommandId.PULSE_HOLD_DETECTED)
		{
			TimingDevice = timingDevice;
			TerminalType = terminalType;
			Channel = channel;
			PulseHoldState = pulseHoldState;
		}

		public override string ToString()
		{
		    return base.ToString() + string.Format("TimingDevice: {0}, TerminalType: {1}, Channel: {2}, PulseHoldState: {3}",
		        TimingDevice, TerminalType, Channel, PulseHoldState);
		}
	}
}
