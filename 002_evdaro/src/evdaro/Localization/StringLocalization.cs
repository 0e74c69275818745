using System.Globalization;

namespace evdaro.Localization
{
	/// <summary>
	/// The string.Localize(args) extension for texts read from a string table.
	/// </summary>
	public static class StringLocalization
	{
		/// <summary>
		/// Fills the {0}, {1}... placeholders of a looked-up text with args, formatted in the current culture.
		/// Without args the text is returned unchanged, so literal braces and texts without placeholders stay as
		/// they are; a null text (key missing from the table) stays null.
		/// </summary>
		public static string Localize(this string text, params object[] args)
		{
			if (text == null || args == null || args.Length == 0)
				return text;

			return string.Format(CultureInfo.CurrentCulture, text, args);
		}
	}
}
