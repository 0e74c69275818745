/*
 * Frames a SOCKETS_LISTENING command whose payload is a single 32-bit socket mask at frame index
 * 2, eight bytes in all with address, id and CRC.
 */
using System;
using Daldemex.WTN.Command;
using Daldemex.WTN.Utility;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
	public class SocketsListeningCommand : Rs485Command
	{
    public static UInt32 BROADCAST_MASK;

    private enum Index { SocketsMask }
    protected override int PayloadSize { get { return sizeof(UInt32); } }

    public UInt32 SocketsMask
    {
      // Host byte order via BitConverter; ParseCommand only runs on little-endian systems, so
      // parsed frames are read low byte first.
      get { return BitConverter.ToUInt32(_data, DataIndex); }
      set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex, sizeof(UInt32)); }
    }

    public SocketsListeningCommand(byte[] cmdData = null)
      : base(cmdData)
		{
      Cmd = (byte)CommandId.SOCKETS_LISTENING; 
		}

    public SocketsListeningCommand(byte addr, UInt32 socketsMask)
      : base(addr, CommandId.SOCKETS_LISTENING)
    {
      SocketsMask = socketsMask;
    }

    public override string ToString()
    {
      return base.ToString() + String.Format(", SocketsMask: {0:x4}", SocketsMask);
    }
	}
}
