using System;
using System.ComponentModel;
using evdaro.Communication.Timing.Usb;
using evdaro.Settings;

namespace evdaro.Communication.Timing.Windspeed
{
    /// <summary>
    /// Shown as an expandable node in a property grid; ToString returns an empty string so the
    /// collapsed row shows no summary text.
    /// </summary>
    [Serializable, TypeConverter(typeof(ExpandableConverter<TimyWindspeedSettings>))]
    public class TimyWindspeedSettings
    {
        /// <summary>
        /// Gets or sets the communication port settings
        /// </summary>
        public CommunicationSettings PortSettings { get; set; }

        /// <summary>
        /// Gets or sets the settings for the USB Timy
        /// </summary>
        public DaldemexTimyUsbSettings UsbSettings { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimyWindspeedSettings"/> class.
        /// </summary>
        public TimyWindspeedSettings()
        {
            // Both transports start disabled so a new instance opens no port until one is switched
            // on.
            PortSettings = CommunicationSettings.CreateSerial("COM1", 2400, false);
            PortSettings.Enabled = false;

            UsbSettings = new DaldemexTimyUsbSettings();
            UsbSettings.Enabled = false;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return "";
        }
    }
}
