using evdaro.Settings;
using System.ComponentModel;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    [TypeConverter(typeof(ExpandableConverter<FinishLynxExportExportSettings>))]
    public class FinishLynxExportExportSettings
    {
        public bool Enabled { get; set; }

        [ReadOnly(true)]
        public string MostRecentDirectory { get; set; }

        public string AutomaticExportDirectory { get; set; }

        public bool HorseRacingAustraliaMapping { get; set; }

        public bool AustralianGreyhoundMapping { get; set; }

        public string BackupExportFolder { get; set; }

        public bool FiccMapping { get; set; }

        /// <summary>
        /// Used to export TOD instead of timing data in the results file to be compatible 
        /// to photo finish systems that take timing data from a 3rd party live timing software
        /// </summary>
        public bool ExportTimeOfDayInsteadOfNettime { get; set; }

        /// <summary>
        /// Format export filename
        /// </summary>
        /// <example>{filename} = 0107-0107-002 (YYMMDD-SESS-RACE)</example>
        /// <example>{date} = 20170107 (YYYYMMDD-SESS-RACE)</example>
        public string ExportFilenameFormat { get; set; } = "{filename}";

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
