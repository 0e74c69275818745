/*
 * Frames a SOCKETS_ENUMERATION command with a five-byte payload: an OnOff byte at offset 0 and a
 * 32-bit device category mask at offset 1, kept in host byte order. The list methods convert
 * between that mask and DeviceCategory values through DeviceCategory's helpers.
 */
using System;
using System.Collections.Generic;
using Daldemex.WTN.Command;
using Daldemex.WTN.Utility;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
  public class SocketsEnumerationCommand : Rs485Command
	{
    private enum Index { On = 0, DeviceCategories };
    protected override int PayloadSize { get { return sizeof(byte) + sizeof(UInt32); } }

    public OnOff On
    {
      get { return (OnOff)_data[DataIndex + (int)Index.On]; }
      set { _data[DataIndex + (int)Index.On] = (byte)value; }
    }
    public UInt32 DeviceCategoryBitMask
    {
        get { return BitConverter.ToUInt32(_data, DataIndex+(int)Index.DeviceCategories); }
        set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex+(int)Index.DeviceCategories, sizeof(UInt32));}
    }

    public void SetDeviceCategories(List<DeviceCategory.DeviceCategories> deviceCategories)
    {
        DeviceCategoryBitMask = DeviceCategory.GetBitMask(deviceCategories);
    }
    public List<DeviceCategory.DeviceCategories> GetDeviceCategories()
    {
        return DeviceCategory.GetList(DeviceCategoryBitMask);
    }

    public SocketsEnumerationCommand(byte[] cmdData = null)
      : base(cmdData)
		{
      Cmd = (byte)CommandId.SOCKETS_ENUMERATION; 
		}


    /// <summary>
    /// Only On is set here; the category mask stays zero until DeviceCategoryBitMask or
    /// SetDeviceCategories writes it.
    /// </summary>
    public SocketsEnumerationCommand(byte addr, OnOff on)
      : base(addr, CommandId.SOCKETS_ENUMERATION)
    {
        On = on;
    }

    /// <summary>
    /// The category mask is left out of this text.
    /// </summary>
    public override string ToString()
    {
      return base.ToString() + String.Format(", On: {0}", On);
    }
	}
}
