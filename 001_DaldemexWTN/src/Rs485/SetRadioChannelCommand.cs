/*
 * Frames a SET_RADIO_CHANNEL command whose one payload byte, at frame index 2, holds a
 * RadioChannel; the setter writes any value without a range check.
 */
using System;
using Daldemex.WTN.Command;
using Daldemex.WTN.Utility;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
	public class SetRadioChannelCommand : Rs485Command
	{
    private enum Index { Value = 0 };
    protected override int PayloadSize { get { return sizeof(byte); } }

    public RadioChannel Value
    {
      get { return (RadioChannel)_data[DataIndex + (int)Index.Value]; }
      set { _data[DataIndex + (int)Index.Value] = (byte)value; }
    }

    /// <summary>
    /// Forces the id byte to SET_RADIO_CHANNEL, so a copied frame's ack bit is lost until
    /// ParseCommand restores it.
    /// </summary>
    public SetRadioChannelCommand(byte[] cmdData = null)
      : base(cmdData)
		{
      Cmd = (byte)CommandId.SET_RADIO_CHANNEL; 
		}

    public SetRadioChannelCommand(byte addr, RadioChannel value)
      : base(addr, CommandId.SET_RADIO_CHANNEL)
    {
      Value = value;
    }

    public override string ToString()
    {
      return base.ToString() + String.Format(", Value: {0}", Value);
    }
	}
}
