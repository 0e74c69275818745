/*
 * Holds the settings for a GazDLine connection, adding the device protocol choice that
 * GazDLine.GetString switches on to the inherited communication settings. A new instance starts on
 * the serial layer at 2400 baud.
 */
using System;
using evdaro.Communication;
using evdaro.Communication.Wpf;

namespace evdaro.Display
{
    [Serializable]
    public class GazDLineSettings : CommunicationSettings
    {
        private DeviceTypes deviceType;
        #region Enumerationen

        public enum DeviceTypes
        {
            Gaz,
            DLine,
            DLineWithCustomProtocol
        }

        #endregion Enumerationen

        [LocalizedCategory("EnhancedSettings"), LocalizedDisplayName("DeviceType")]
        public DeviceTypes DeviceType
        {
            get
            {
                return deviceType;
            }
            set
            {
                deviceType = value;
            }
        }

        public GazDLineSettings()
        {
            this.Layer = CommunicationSettings.enumLayer.Serial;
            this.SerialSettings.Baudrate = 2400;
        }
    }
}
