using evdaro.Assorted;
using IDCam.Localization;

namespace IDCam
{
    /// <summary>
    /// Texts of the main window: the entry of the same name in Strings when there is one, else the
    /// text itself, with the values filled in.
    /// </summary>
    internal static class Translation
    {
        internal static string GetText(string text, params object[] values)
        {
            return (Strings.ResourceManager.GetString(text) ?? text).Format(values);
        }
    }
}
