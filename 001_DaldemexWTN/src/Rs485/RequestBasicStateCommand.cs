/*
 * Frames a REQUEST_BASIC_STATE query with no payload, four bytes of address, id 0x13 and CRC;
 * ParseCommand turns the reply id 0x93 into BasicStateCommandResponse.
 */
using System;
using Daldemex.WTN.Command;
using Daldemex.WTN.Utility;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
	public class RequestBasicStateCommand : Rs485Command
	{
    protected override int PayloadSize { get { return 0; } }

    public RequestBasicStateCommand(byte[] cmdData = null)
      : base(cmdData)
		{
      Cmd = (byte)CommandId.REQUEST_BASIC_STATE; 
		}

    public RequestBasicStateCommand(byte addr)
      : base(addr, CommandId.REQUEST_BASIC_STATE)
    {
    }

    public override string ToString()
    {
      return base.ToString();
    }
	}
}
