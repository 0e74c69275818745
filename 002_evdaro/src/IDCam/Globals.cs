using System.Collections.Generic;
using evdaro.Assorted;
using IDCam.Localization;

namespace IDCam
{
    /// <summary>
    /// Names of a competition's files, as Competition writes them: the settings file, the main
    /// camera's JPEG folder or its LiteDB file.
    /// </summary>
    internal static class Globals
    {
        internal const string CompetitionFilenameExtension = ".idCamCompetition";
        internal const string FrameFolderName = "Camera0";
        internal const string FrameFilenameExtension = ".jpg";
        internal const string DatabaseName = "Camera0.litedb";
    }

    internal enum TextCode
    {
        NoFrames,
        OneFrame,
        FramesCount,
        SearchingFinished,
    }

    /// <summary>
    /// The texts of the competition list, read once from Strings (key = the TextCode name).
    /// </summary>
    internal static class Texts
    {
        internal static Dictionary<TextCode, string> CachedTexts { get; } = new Dictionary<TextCode, string>();

        internal static string GetText(TextCode code, params string[] values)
        {
            string text;
            lock (CachedTexts)
            {
                if (!CachedTexts.TryGetValue(code, out text))
                    CachedTexts[code] = text = Strings.ResourceManager.GetString(code.ToString()) ?? code.ToString();
            }
            return text.Format(values);
        }
    }
}
