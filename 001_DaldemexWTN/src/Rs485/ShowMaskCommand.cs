/*
 * Packs a SHOWMASK command: a fixed 17-byte payload of bit-packed and 16/32-bit fields, then a
 * text of TextLength bytes and an additional data tail running up to the CRC. Fields are read and
 * written in place, multi-byte values in host byte order through BitConverter. Several setters OR
 * their bits into a byte, so the address constructor starts from a zeroed frame, writes each field
 * once, and sets TextLength before Text and AdditionalData, whose offset and length depend on it.
 */
using System;
using System.Text;

using Daldemex.WTN.Command;
using Daldemex.WTN.Utility;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
  public class ShowMaskCommand : Rs485Command
  {

    /// <summary>
    /// Payload offsets; MaskNumber and SequenceNumber share byte 6, and two bytes each pack two
    /// fields.
    /// </summary>
    private enum Index { VersionNumberMaskType = 0, Sockets = 1, MaskNumber = 5, SequenceNumber = 6, Maximum = 7, Minimum = 9, InitialValue = 11, CommaShiftTextStyle = 13, Increment = 14, TextLength = 16, Text = 17 };    
    protected override int PayloadSize { get { return 17; } }

    public byte MaskType
    {
      get { return (byte)((_data[DataIndex + (int)Index.VersionNumberMaskType] & 0xF0) >> 4); }
      set
      {
        // Keeps the low nibble and moves it to the high nibble; being ORed in, it only sets bits,
        // so the high nibble must start at zero.
        value &= 0x0F;
        value <<= 4;
        _data[DataIndex + (int)Index.VersionNumberMaskType] |= (byte)(value & 0xF0);
      }
    }

    public byte VersionNumber
    {
      get { return (byte)(_data[DataIndex + (int)Index.VersionNumberMaskType] & 0x0F); }
      set { _data[DataIndex + (int)Index.VersionNumberMaskType] |= (byte)(value & 0x0F); }
    }

    public UInt32 Sockets
    {
      get { return BitConverter.ToUInt32(_data, DataIndex + (int)Index.Sockets); }
      set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Sockets, sizeof(UInt32)); }
    }

    public byte SequenceNumber
    {
      // Top 3 bits of byte 6, values 0 to 7; the low 5 bits belong to MaskNumber and the setter
      // keeps them.
      get { return (byte)((_data[DataIndex + (int)Index.SequenceNumber] & 0xE0) >> 5); }
      set
      {
        value &= 7;
        value <<= 5;
        _data[DataIndex + (int)Index.SequenceNumber] = (byte)((_data[DataIndex + (int)Index.SequenceNumber] & 0x1F) | (value & 0xE0));
      }
    }

    public UInt16 MaskNumber
    {
      // Low 13 bits of the 16-bit value at bytes 5-6, range 0 to 8191.
      get { return (UInt16)( BitConverter.ToUInt16(_data, DataIndex + (int)Index.MaskNumber) & 0x1FFF); }
      set 
      {
        value &= 0x1FFF;
        // Keeps the sequence number bits of byte 6: e.g. sequence 5 makes byte 6 0xA0, so mask
        // 0x1234 is written as 0xB234, stored as 0x34, 0xB2.
        UInt16 temp = _data[DataIndex + (int)Index.SequenceNumber];
        temp <<= 8;
        temp &= 0xE000;
        value |= temp;
        Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.MaskNumber, sizeof(UInt16)); 
      }
    }

    public Int16 Maximum
    {
      get { return BitConverter.ToInt16(_data, DataIndex + (int)Index.Maximum); }
      set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Maximum, sizeof(Int16)); }
    }

    public Int16 Minimum
    {
      get { return BitConverter.ToInt16(_data, DataIndex + (int)Index.Minimum); }
      set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Minimum, sizeof(Int16)); }
    }

    public Int16 InitialValue
    {
      get { return BitConverter.ToInt16(_data, DataIndex + (int)Index.InitialValue); }
      set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.InitialValue, sizeof(Int16)); }
    }

    public byte CommaShift
    {
      get { return (byte)((_data[DataIndex + (int)Index.CommaShiftTextStyle] & 0xE0) >> 5); }
      set
      {
        // Only the low 3 bits of the value survive the shift into bits 5-7, e.g. 2 becomes 0x40;
        // bits 3 and 4 of the byte belong to neither field.
        value &= 0x1F;
        value <<= 5;
        _data[DataIndex + (int)Index.CommaShiftTextStyle] |= (byte)(value & 0xE0);
      }
    }

    public byte TextStyle
    {
      get { return (byte)(_data[DataIndex + (int)Index.CommaShiftTextStyle] & 0x07); }
      set { _data[DataIndex + (int)Index.CommaShiftTextStyle] |= (byte)(value & 0x07); }
    }

    public UInt16 Increment
    {
      get { return BitConverter.ToUInt16(_data, DataIndex + (int)Index.Increment); }
      set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Increment, sizeof(UInt16)); }
    }

    public byte TextLength
    {
      // Only the low 6 bits, so lengths 0 to 63; also ORed in, so it assumes a zero byte.
      get { return (byte)(_data[DataIndex + (int)Index.TextLength] & 0x3F); }
      set { _data[DataIndex + (int)Index.TextLength] |= (byte)(value & 0x3F); }
    }

    public String Text
    {
      get 
      {
        byte[] temp = new byte[TextLength];
        Array.Copy(_data, DataIndex + (int)Index.Text, temp, 0, TextLength);
        return Encoding.ASCII.GetString(temp);
      }
      // Copies exactly TextLength bytes, so TextLength must be set first; a shorter string makes
      // Array.Copy throw and extra characters are dropped.
      set { Array.Copy(Encoding.ASCII.GetBytes(value), 0, _data, DataIndex + (int)Index.Text, TextLength); }
    }

    public String AdditionalData
    {
      get
      {
        // The tail begins right after the text and ends at the CRC; e.g. a 29-byte frame with text
        // length 5 gives bytes 24 to 26.
        int start = DataIndex + (int)Index.Text + TextLength;
        byte[] temp = new byte[CrcIndex - start];
        Array.Copy(_data, start, temp, 0, CrcIndex - start);
        return Encoding.ASCII.GetString(temp);
      }
      set 
      {
        // Null leaves the zeroed tail untouched; otherwise the string must cover the whole tail or
        // Array.Copy throws.
        if (value != null)
          {
            int start = DataIndex + (int)Index.Text + TextLength;
            Array.Copy(Encoding.ASCII.GetBytes(value), 0, _data, start, CrcIndex - start); 
          }
      }
    }

    public ShowMaskCommand(byte[] cmdData = null)
      : base(cmdData)
    {
      Cmd = (byte)CommandId.SHOWMASK_COMMAND;
    }


    /// <summary>
    /// Enlarges the frame by textLength plus additionalDataLen, e.g. 5 and 3 give 4 + 17 + 8 = 29
    /// bytes; terminalNumber is written into Sockets.
    /// </summary>
    public ShowMaskCommand(byte addr,  
      byte versionNumber, byte maskType,
      UInt32 terminalNumber,
      byte sequenceNumber, UInt16 maskNumber, Int16 maximum, Int16 minimum, Int16 initialValue, byte commaShift, byte textStyle, UInt16 increment,
      byte textLength, String text, String additionalData, int additionalDataLen)
      : base(addr, CommandId.SHOWMASK_COMMAND, textLength + additionalDataLen)
    {
      this.VersionNumber = versionNumber;
      this.MaskType = maskType;
      this.Sockets = terminalNumber;
      this.SequenceNumber = sequenceNumber;
      this.MaskNumber = maskNumber;
      this.Maximum = maximum;
      this.Minimum = minimum;
      this.InitialValue = initialValue;
      this.CommaShift = commaShift;
      this.TextStyle = textStyle;
      this.Increment = increment;
      this.TextLength = textLength;
      this.Text = text;
      this.AdditionalData = additionalData;
    }

    public override string ToString()
    {
      StringBuilder Result = new StringBuilder();

      Result.Append("MaskType:");
      Result.Append(this.MaskType);
      Result.Append(" sockets:");
      Result.Append(String.Format("{0:X}", Sockets));
      Result.Append(" mask number:");
      Result.Append(this.MaskNumber);
      Result.Append(" text: ");
      Result.Append(this.Text);


      return Result.ToString();
    }
  }
}
