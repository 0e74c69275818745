/*
 * Builds and parses the request for alive messages from selected device categories. It uses a
 * 6-byte layout: a 32-bit category mask at offset 0 and a 16-bit reserved field at offset 4. The
 * list helpers translate between category values and the mask through DeviceCategory, so setting
 * either the mask or the list ends up in the same four bytes.
 */
using System;
using System.Collections.Generic;
using Daldemex.WTN.Rs485.WtnLog;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class RequestAliveMessageCommand : Rs485Command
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
            // Bytes are written in host order through BitConverter; on a little-endian host, 0xFF
            // sets only the first payload byte.
            get { return BitConverter.ToUInt32(_data, DataIndex + (int)Index.DeviceCategories); }
            set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.DeviceCategories, 4);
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

        public RequestAliveMessageCommand(byte[] cmdData = null) : base(cmdData)
        {
            Cmd = (byte)CommandId.REQUEST_ALIVE_MSG_COMMAND;
        }

        public RequestAliveMessageCommand(byte addr, uint deviceCategoryBitMask, ushort rfu) : base(addr, CommandId.REQUEST_ALIVE_MSG_COMMAND)
        {
            DeviceCategoryBitMask = deviceCategoryBitMask;
            RFU = rfu;
        }
    }
}
