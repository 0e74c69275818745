/*
 * Holds the switches for the Daldemex output: which kinds of lines are sent, and whether a
 * received channel time triggers a recording, on which channel and for how many milliseconds. The
 * output starts disabled, on the serial layer, with port "COMx" at 9600 baud.
 */
using evdaro.Communication;
using evdaro.Settings;
using System.Collections.Generic;
using System.ComponentModel;
using evdaro.AdditionalTimingLibrary.Localization;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    [TypeConverter(typeof(ExpandableConverter<DaldemexOutputSettings>))]
    public class DaldemexOutputSettings : CommunicationSettings
    {
        public bool TriggerRecordingOnChanneltime { get; set; } = false;

        public bool SendChanneltime { get; set; } = true;

        public string RecordingChannelIn { get; set; } = "C1";

        public bool SendRuntime { get; set; } = true;

        public int RecordingDuration { get; set; } = 800;

        public bool SendHeatStart { get; set; } = true;
        public bool SendHeatFinish { get; set; } = true;
        public bool SendHeatIntermediate { get; set; } = true;

        public DaldemexOutputSettings() : base()
        {
            Enabled = false;
            Layer = enumLayer.Serial;
            SerialSettings.Port = "COMx";
            SerialSettings.Baudrate = 9600;
        }

        /// <summary>
        /// While disabled, shows only the Disabled label. When enabled, it shows the Enabled label
        /// followed by the base description, joined by ", ".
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
