/*
 * Frames an RF_POWER command whose single payload byte, holding an RFPower value, sits at frame
 * index 2 between the address/command bytes and the two CRC bytes.
 */
using System;
using Daldemex.WTN.Command;
using Daldemex.WTN.Utility;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
	public class RFPowerCommand : Rs485Command
	{
    private enum Index { Power = 0 };
    protected override int PayloadSize { get { return sizeof(byte); } }

    public RFPower Power
    {
      get { return (RFPower)_data[DataIndex + (int)Index.Power]; }
      set { _data[DataIndex + (int)Index.Power] = (byte)value; }
    }

    public RFPowerCommand(byte[] cmdData = null)
      : base(cmdData)
		{
      Cmd = (byte)CommandId.RF_POWER; 
		}

    /// <summary>
    /// Neither constructor fills the CRC; those bytes stay zero in a new frame until
    /// CalculateChecksum is called.
    /// </summary>
    public RFPowerCommand(byte addr, RFPower power)
      : base(addr, CommandId.RF_POWER)
    {
      Power = power;
    }

    public override string ToString()
    {
      return base.ToString() + String.Format(", Power: {0}", Power);
    }
	}
}
