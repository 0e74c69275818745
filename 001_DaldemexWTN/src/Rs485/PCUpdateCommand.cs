/*
 * Frames a PC_UPDATE command whose one-byte payload carries a SerialBaudrate, giving a five-byte
 * frame of address, command id, baud byte and two CRC bytes.
 */
using System;
using Daldemex.WTN.Command;
using Daldemex.WTN.Utility;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
	public class PCUpdateCommand : Rs485Command
	{
    private enum Index { Serial = 0 };
    protected override int PayloadSize { get { return sizeof(byte); } }

    public SerialBaudrate Serial
    {
      get { return (SerialBaudrate)_data[DataIndex + (int)Index.Serial]; }
      set { _data[DataIndex + (int)Index.Serial] = (byte)value; }
    }

    /// <summary>
    /// Copies a received frame, or zero-fills five bytes when null, then forces the id byte to
    /// PC_UPDATE, which clears any acknowledge bit the frame carried.
    /// </summary>
    public PCUpdateCommand(byte[] cmdData = null)
      : base(cmdData)
		{
      Cmd = (byte)CommandId.PC_UPDATE; 
		}

    public PCUpdateCommand(byte addr, SerialBaudrate serial)
      : base(addr, CommandId.PC_UPDATE)
    {
      this.Serial = serial;
    }

    public override string ToString()
    {
      return base.ToString() + String.Format(", Serial: {0}", Serial);
    }
	}
}
