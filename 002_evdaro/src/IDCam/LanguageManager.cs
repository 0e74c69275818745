using IDCam.Localization;

namespace IDCam
{
	/// <summary>
	/// Texts of the program by key, formatted with their arguments; a missing key gives the key itself.
	/// </summary>
	internal static class LanguageManager
	{
		internal static string GetText(string key, params object[] args)
		{
			return string.Format(Strings.ResourceManager.GetString(key) ?? key, args);
		}
	}
}
