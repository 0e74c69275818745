using System.Globalization;

namespace evdaro.Assorted
{
	/// <summary>
	/// String.Format called on the format text itself, e.g. Strings.SerialNumber.Format(serial).
	/// </summary>
	public static class FormatExtensions
	{
		/// <summary>
		/// string.Format with the current culture; a null format gives an empty text.
		/// </summary>
		public static string Format(this string format, params object[] args)
		{
			return format == null ? "" : string.Format(CultureInfo.CurrentCulture, format, args);
		}
	}
}
