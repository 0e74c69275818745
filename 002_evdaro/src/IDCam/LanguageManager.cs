namespace IDCam
{
	/// <summary>
	/// The licence texts' name for Translation: the entry of that key in Strings, with its values filled in.
	/// </summary>
	internal static class LanguageManager
	{
		internal static string GetText(string key, object[] args)
		{
			return Translation.GetText(key, args);
		}
	}
}
