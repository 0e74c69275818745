/*
 * Frames an RS232_BAUD_RATE command whose single payload byte holds a Baudrate; unlike the sibling
 * commands, its setter checks the range before writing.
 */
using System;
using Daldemex.WTN.Command;
using Daldemex.WTN.Utility;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
	public class Rs232BaudrateCommand : Rs485Command
	{
    private enum Index { Baudrate = 0 };
    protected override int PayloadSize { get { return sizeof(byte); } }

    public Baudrate Baudrate
    {
      get { return (Baudrate)_data[DataIndex + (int)Index.Baudrate]; }
      set 
      {
        // Only raw values 0 to 55 are stored; anything above throws ArgumentException, which the
        // address constructor passes on. The byte[] constructor never goes through this check.
        if ((byte)value >= 0 && (byte)value <= 55)
        {
          _data[DataIndex + (int)Index.Baudrate] = (byte)value;
        }
        else
        {
          throw new ArgumentException();
        }
      }
    }

    public Rs232BaudrateCommand(byte[] cmdData = null)
      : base(cmdData)
		{
      Cmd = (byte)CommandId.RS232_BAUD_RATE; 
		}

    public Rs232BaudrateCommand(byte addr, Baudrate baudrate)
      : base(addr, CommandId.RS232_BAUD_RATE)
    {
      this.Baudrate = baudrate;
    }

    public override string ToString()
    {
      return base.ToString() + String.Format(", Baudrate: {0}", Baudrate);
    }
	}
}
