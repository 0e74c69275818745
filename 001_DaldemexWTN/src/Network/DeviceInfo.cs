/*
 * Decodes the 5-byte device info item into version strings and a device type name.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class DeviceInfo : AliveMessageItemType
    {
        public enum Index
        {
            MajorVersion = 1,
            MinorVersion = 2,
            DeviceType = 3,
        }

        public DeviceInfo(byte[] data) : base(data) { }

        public string MajorVersion
        {
            get
            {
                // Decimal text without padding, e.g. 13 gives "13"; AliveMessage compares this
                // string to pick the DeviceState size.
                return string.Format("{0}", _data[(int)Index.MajorVersion]);
            }
        }

        public string MinorVersion
        {
            get
            {
                // Two-digit lowercase hex, e.g. 10 gives "0a".
                return string.Format("{0:x2}", _data[(int)Index.MinorVersion]);
            }
        }

        public string DeviceType
        {
            get
            {
                // Reads bytes 3–4 as a 16-bit value in host byte order, casts it to DeviceTypeId
                // and passes it to DeviceType.ToString for the text.
                return Daldemex.WTN.Network.DeviceType.ToString((DeviceType.DeviceTypeId)BitConverter.ToUInt16(_data, (int)Index.DeviceType));
            }
        }
    }
}
