/*
 * Holds the settings for the versatile exchange outputs: a flag for sending the result list when
 * heat data changes, and an array with one settings object per output port. Each port starts
 * enabled, on the serial layer, with port "COMx" at 9600 baud, unlike the Daldemex output, which
 * starts disabled.
 */
using evdaro.Communication;
using evdaro.Settings;
using System.Collections.Generic;
using System.ComponentModel;
using evdaro.AdditionalTimingLibrary.Localization;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    [TypeConverter(typeof(ExpandableConverter<DaldemexVersatileExchangeOutputSettings>))]
    public class DaldemexVersatileExchangeOutputSettings
    {
        public bool SendResultlistOnHeatDataChanged { get; set; }

        /// <summary>
        /// Starts as an empty array rather than null, so code that iterates the ports sees none
        /// until some are configured.
        /// </summary>
        public DaldemexVersatileExchangeOutputPortSettings[] Ports { get; set; } = new DaldemexVersatileExchangeOutputPortSettings[0];
    }

    [TypeConverter(typeof(ExpandableConverter<DaldemexVersatileExchangeOutputPortSettings>))]
    public class DaldemexVersatileExchangeOutputPortSettings : CommunicationSettings
    {
        public DaldemexVersatileExchangeOutputPortSettings() : base()
        {
            Enabled = true;
            Layer = enumLayer.Serial;
            SerialSettings.Port = "COMx";
            SerialSettings.Baudrate = 9600;
        }

        /// <summary>
        /// For a disabled port, shows only the Disabled label. When enabled, it appends the base
        /// description after the Enabled label, joined by ", ".
        /// </summary>
        public override string ToString()
        {
            List<string> str = new List<string>();
            str.Add(Enabled ? Strings.Enabled : Strings.Disabled);
            if (Enabled)
            {
                str.Add(base.ToString());
            }

            return string.Join(", ", str);
        }
    }
}
