/*
 * Builds and parses the command that ends socket mode for selected device categories. Its 6-byte
 * payload holds a 32-bit category bit mask at offset 0 and a 16-bit reserved field at offset 4.
 * The list helpers convert between that mask and category values through DeviceCategory, and the
 * raw-mask property is the only place those four bytes are written.
 */
using System;
using System.Collections.Generic;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class LeaveSocketModeCommand : Rs485Command
    {
        private enum Index
        {
            DeviceCategories = 0,
            RFU = 4
        }

        protected override int PayloadSize
        {
            get { return 6; }
        }

        public uint DeviceCategoryBitMask
        {
            get { return BitConverter.ToUInt32(_data, DataIndex + (int)Index.DeviceCategories); }
            set
            {
                Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.DeviceCategories, 4);
            }
        }

        public ushort RFU
        {
            get { return BitConverter.ToUInt16(_data, DataIndex + (int)Index.RFU); }
            set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.RFU, 2); }
        }

        public void SetDeviceCategories(List<DeviceCategory.DeviceCategories> deviceCategories)
        {
            DeviceCategoryBitMask = DeviceCategory.GetBitMask(deviceCategories);
        }

        public List<DeviceCategory.DeviceCategories> GetDeviceCategories()
        {
            return DeviceCategory.GetList(DeviceCategoryBitMask);
        }

        public LeaveSocketModeCommand(byte[] cmdData = null) : base(cmdData)
        {
            Cmd = (byte)CommandId.LEAVESOCKETMODE_COMMAND;
        }

        /// <summary>
        /// The byte rfu is widened to the 16-bit reserved field, so its upper byte is written as
        /// zero.
        /// </summary>
        public LeaveSocketModeCommand(byte addr, uint deviceCategoryBitMask, byte rfu) : base(addr, CommandId.LEAVESOCKETMODE_COMMAND)
        {
            DeviceCategoryBitMask = deviceCategoryBitMask;
            RFU = rfu;
        }
    }
}
