using System;

namespace Daldemex.WTN.Network
{
    /// <summary>
    /// Item bytes: type, RSSI, LQI, transmit power mode; 4 bytes in total.
    /// </summary>
    [Serializable]
    public class RFState : AliveMessageItemType
    {
        public RFState(byte[] data) : base(data) { }
        public byte RSSI { get { return _data[(int)Index.Rssi]; } }
        public byte LQI { get { return _data[(int)Index.Lqi]; } }
        public byte TransmitPowerMode { get { return _data[(int)Index.TransmitPowerMode]; } }

        public enum Index 
        {
            Rssi = 1,
            Lqi = 2,
            TransmitPowerMode = 3
        }
    }
}
