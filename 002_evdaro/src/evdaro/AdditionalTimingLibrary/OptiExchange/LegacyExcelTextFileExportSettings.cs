/*
 * Holds the settings for the manual text file export: an on/off switch and the last folder saved
 * to, which is marked read-only for property editors.
 */
using System.ComponentModel;
using evdaro.AdditionalTimingLibrary.Localization;
using evdaro.Settings;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
	[TypeConverter(typeof(ExpandableConverter<LegacyExcelTextFileExportSettings>))]
	public class LegacyExcelTextFileExportSettings
	{
		public bool Enabled { get; set; }

		[ReadOnly(true)]
		public string MostRecentDirectory { get; set; }

		public override string ToString()
		{
			if (!Enabled)
			{
				return Strings.Disabled;
			}
			return Strings.Enabled;
		}

	}
}
