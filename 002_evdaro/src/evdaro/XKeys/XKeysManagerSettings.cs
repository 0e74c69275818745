using System;
using System.ComponentModel;
using evdaro.Settings;

namespace evdaro.XKeys
{
    /// <summary>
    /// Represents the settings to initialize an <see cref="evdaro.XKeys.XKeysManager"/> with.
    /// </summary>
    [Serializable, TypeConverter(typeof(ExpandableConverter<XKeysManagerSettings>))]
    public class XKeysManagerSettings
    {
        /// <summary>
        /// Gets or sets the devices the <see cref="evdaro.XKeys.XKeysManager"/> will listen for events.
        /// </summary>
        /// <value>
        /// The devices.
        /// </value>
        public XKeysDeviceSettings[] Devices { get; set; } = new XKeysDeviceSettings[]{};
    }
}
