/*
 * Frames a SET_TEAM command of five bytes: address, id 0x15, one Team byte and the CRC.
 */
using System;
using Daldemex.WTN.Command;
using Daldemex.WTN.Utility;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
	public class SetTeamCommand : Rs485Command
	{
    private enum Index { Team = 0 };
    protected override int PayloadSize { get { return sizeof(byte); } }

    public Team Team
    {
      get { return (Team)_data[DataIndex + (int)Index.Team]; }
      set { _data[DataIndex + (int)Index.Team] = (byte)value; }
    }

    public SetTeamCommand(byte[] cmdData = null)
      : base(cmdData)
		{
      Cmd = (byte)CommandId.SET_TEAM; 
		}

    /// <summary>
    /// Only this constructor writes the Team byte; the byte[] constructor keeps whatever the copied
    /// frame holds there.
    /// </summary>
    public SetTeamCommand(byte addr, Team team)
      : base(addr, CommandId.SET_TEAM)
    {
      this.Team = team;
    }

    public override string ToString()
    {
      return base.ToString() + String.Format(", Team: {0}", Team);
    }
	}
}
