/*
 * Remembers the folder of the last opened import file; its text summary is always empty.
 */
using System.ComponentModel;
using evdaro.Settings;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
	[TypeConverter(typeof(ExpandableConverter<OptiXmlImportSettings>))]
	public class OptiXmlImportSettings
	{
		[ReadOnly(true)]
		public string MostRecentDirectory { get; set; }

		public override string ToString()
		{
			return "";
		}

	}
}
