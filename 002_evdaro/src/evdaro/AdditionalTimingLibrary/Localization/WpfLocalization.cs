/*
 * Points the shared WPF localization base at this library's Strings resources, so instance lookups
 * and the static GetText helper both read from the same resource manager.
 */
using System.Resources;

namespace evdaro.AdditionalTimingLibrary.Localization
{
    class WpfLocalization : evdaro.Localization.WpfLocalization
    {
        override public System.Resources.ResourceManager GetResourceManager()
        {
            return Strings.ResourceManager;
        }

        new public static string GetText(string key, params string[] args)
        {
            return Localization.WpfLocalization.GetText(Strings.ResourceManager, key, args);
        }
    }
}
