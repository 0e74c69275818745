/*
 * Frames an RF_UPDATE command carrying one OnOff byte as payload; the getter only casts the raw
 * byte, so a received value outside OnOff comes through unchanged.
 */
using System;
using Daldemex.WTN.Command;
using Daldemex.WTN.Utility;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
	public class RFUpdateCommand : Rs485Command
	{
    private enum Index { On = 0 };
    protected override int PayloadSize { get { return sizeof(byte); } }

    public OnOff On
    {
      get { return (OnOff)_data[DataIndex + (int)Index.On]; }
      set { _data[DataIndex + (int)Index.On] = (byte)value; }
    }

    /// <summary>
    /// Cmd is overwritten with RF_UPDATE whatever id the copied frame held.
    /// </summary>
    public RFUpdateCommand(byte[] cmdData = null)
      : base(cmdData)
		{
      Cmd = (byte)CommandId.RF_UPDATE; 
		}

    public RFUpdateCommand(byte addr, OnOff on)
      : base(addr, CommandId.RF_UPDATE)
    {
      On = on;
    }

    public override string ToString()
    {
      return base.ToString() + String.Format(", On: {0}", On);
    }
	}
}
