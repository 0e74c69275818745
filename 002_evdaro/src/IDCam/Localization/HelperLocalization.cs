/*
 * Ties the shared localization base to this assembly's Strings resources, both through the
 * overridden resource manager and through a static GetText that supplies them.
 */
using evdaro.Localization;
using System.Resources;

namespace IDCam.Localization
{
    class HelperLocalization : WpfLocalization
    {
        public override ResourceManager GetResourceManager()
        {
            return IDCam.Localization.Strings.ResourceManager;
        }

        public static new string GetText(string key, params string[] values)
        {
            return WpfLocalization.GetText(Strings.ResourceManager, key, values);
        }


    }
}
