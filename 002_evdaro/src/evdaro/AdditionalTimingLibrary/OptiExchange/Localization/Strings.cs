using System.Globalization;
using System.Resources;

namespace evdaro.AdditionalTimingLibrary.OptiExchange.Localization
{
    /// <summary>
    /// Texts of the OptiExchange dialogs and settings (Strings.resx beside this file).
    /// </summary>
    internal class Strings
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        /// <summary>
        /// The base name must match this namespace plus the resource file name. The manager is
        /// built on first use.
        /// </summary>
        internal static ResourceManager ResourceManager => resourceMan ?? (resourceMan = new ResourceManager("evdaro.AdditionalTimingLibrary.OptiExchange.Localization.Strings", typeof(Strings).Assembly));

        /// <summary>
        /// resourceCulture is never set here, so lookups use the current UI culture. A missing key
        /// gives null.
        /// </summary>
        internal static string Disabled => ResourceManager.GetString("Disabled", resourceCulture);

        internal static string DisabledOverlay => ResourceManager.GetString("DisabledOverlay", resourceCulture);

        internal static string Enabled => ResourceManager.GetString("Enabled", resourceCulture);

        internal static string ExportResultsFilter => ResourceManager.GetString("ExportResultsFilter", resourceCulture);

        internal static string Exporting_Results => ResourceManager.GetString("Exporting_Results", resourceCulture);

        internal static string FileIsInUse => ResourceManager.GetString("FileIsInUse", resourceCulture);

        internal static string OpenEventFile => ResourceManager.GetString("OpenEventFile", resourceCulture);

        internal static string OpenEventFileFilter => ResourceManager.GetString("OpenEventFileFilter", resourceCulture);

        internal static string OpenHeatFile => ResourceManager.GetString("OpenHeatFile", resourceCulture);

        internal static string OpenHeatFileFilter => ResourceManager.GetString("OpenHeatFileFilter", resourceCulture);

        internal static string PlainTextFiles => ResourceManager.GetString("PlainTextFiles", resourceCulture);

        internal static string SelectEventPlainTextFile => ResourceManager.GetString("SelectEventPlainTextFile", resourceCulture);
    }
}
