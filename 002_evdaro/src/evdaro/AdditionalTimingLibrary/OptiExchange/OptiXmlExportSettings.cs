/*
 * Holds the OptiCX XML export options shown as an expandable property-grid entry. Export is
 * enabled by default, and ToString shows the enabled or disabled label.
 */
using evdaro.Settings;
using System.ComponentModel;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    [TypeConverter(typeof(ExpandableConverter<OptiXmlExportSettings>))]
    public class OptiXmlExportSettings
    {
        public bool Enabled { get; set; } = true;

        [ReadOnly(true)]
        public string MostRecentDirectory { get; set; } = ""; // store the most recent directory

        public string AutomaticExportDirectory { get; set; }
        /// <summary>
        /// OptiXmlExport replaces the {name}, {nr} and {tag} tokens in this template.
        /// </summary>
        public string DefaultFilename { get; set; } = "Heat {name} {nr}";

        public OptiXmlExportSettings()
        { }

        public override string ToString()
        {
            if (!Enabled)
            {
                return Localization.Strings.DisabledOverlay;
            }
            return Localization.Strings.Enabled;
        }
    }
}
