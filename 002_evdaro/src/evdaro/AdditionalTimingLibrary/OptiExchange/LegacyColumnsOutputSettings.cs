/*
 * Holds the default setup for sending heat results over a serial line: disabled, serial layer,
 * ISO-8859-15 text, and a summary that shows connection details only when enabled.
 */
using System.Collections.Generic;
using evdaro.AdditionalTimingLibrary.Localization;
using evdaro.Communication;
using evdaro.Settings;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
	public class LegacyColumnsOutputSettings : CommunicationSettings
	{
		public LegacyColumnsOutputSettings()
		{
			Enabled = false;
			Layer = enumLayer.Serial;
			this.SerialSettings.Baudrate = 2400;
			CreateSerial("COMx", 9600, false);
			Encoding = "ISO-8859-15";
			// 13 and 10 are carriage return and line feed, which end each sent line.
			LineEndDelimiter = new[] { 13, 10 };

		}
		public override string ToString()
		{
			List<string> parts = new List<string>();
			parts.Add(Enabled ? Strings.Enabled : Strings.Disabled);
			if (Enabled)
			{
				parts.Add(base.ToString());
			}
			return string.Join(", ",parts);
		}
	}
}
