using System;

namespace evdaro.Assorted
{
	/// <summary>
	/// Build date and display text of an assembly version.
	/// </summary>
	public static class VersionExtensions
	{
		/// <summary>
		/// The build time of a version generated with "*" (AssemblyVersion "1.2.*"): build = days since 1 January 2000,
		/// revision = seconds since midnight divided by two, both local time. A version without build and revision
		/// gives 1 January 2000.
		/// </summary>
		public static DateTime GetCompilationDate(this Version version)
		{
			var date = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Local);
			if (version.Build > 0)
				date = date.AddDays(version.Build);
			if (version.Revision > 0)
				date = date.AddSeconds(version.Revision * 2d);
			return date;
		}

		/// <summary>
		/// "Major.Minor", then ".Build" when set and ".Revision" when not 0, e.g. "2.1.7" or "2.1.7345.1200".
		/// </summary>
		public static string GetFormattedVersionString(this Version version)
		{
			string text = version.Major + "." + version.Minor;
			if (version.Build >= 0)
				text += "." + version.Build;
			if (version.Build >= 0 && version.Revision > 0)
				text += "." + version.Revision;
			return text;
		}
	}
}
