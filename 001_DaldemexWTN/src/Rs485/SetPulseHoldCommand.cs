/*
 * Builds and parses the pulse-hold setting command with a 3-byte payload. Byte 0 packs a 6-bit
 * timing channel with the signal direction in bit 7, and bytes 1–2 hold a 16-bit threshold.
 */
using System;

namespace Daldemex.WTN.Rs485
{
	[Serializable]
	public class SetPulseHoldCommand : Rs485Command
	{
		private enum Index
		{
			TimingChannel = 0,
			Threshold = 1
		}

		public enum SignalDir : byte
		{
			Low = 0,
			High = 1
		}

		public byte TimingChannel
		{
			get { return (byte)(_data[DataIndex + (int)Index.TimingChannel] & 0x3F); }
			set 
			{
				// Clearing only the low 6 bits keeps bits 6 and 7 intact, so setting the channel
				// after the signal does not lose the direction.
				_data[DataIndex + (int)Index.TimingChannel] &= 0xC0;
				_data[DataIndex + (int)Index.TimingChannel] |= (byte)((value & 0x3F));
			}
		}

		public SignalDir Signal
		{
			get { return (SignalDir)((_data[DataIndex + (int)Index.TimingChannel] & 0x80) >> 7); }
			set
			{
				// Bit 7 is cleared first, so Low leaves it 0 and High sets it. Example: channel 3
				// with High gives 0x83.
				_data[DataIndex + (int)Index.TimingChannel] &= 0x7F;
				if (value == SignalDir.High)
				{
					_data[DataIndex + (int)Index.TimingChannel] |= 0x80;
				}
			}
		}

		public ushort Threshold
		{
			get { return BitConverter.ToUInt16(_data, DataIndex + (int)Index.Threshold); }
			set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Threshold, 2); }
		}

		protected override int PayloadSize
		{
			get { return 3; }
		}

		public SetPulseHoldCommand(byte[] cmdData = null) : base(cmdData)
		{
			Cmd = (byte)CommandId.PULSE_HOLD;
		}

		public SetPulseHoldCommand(byte addr, byte timingChannel, SignalDir signal, ushort threshold) : 
			base(addr, CommandId.PULSE_HOLD)
		{
			TimingChannel = timingChannel;
			Signal = signal;
			Threshold = threshold;
		}

		public override string ToString()
		{
		    return base.ToString() + string.Format(", TimingChannel: {0}, Signal: {1}, Threshold: {2}",
		        TimingChannel, Signal, Threshold);
		}

	}
}
