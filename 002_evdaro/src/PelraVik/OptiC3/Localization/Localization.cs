/*
 * Points the shared WPF localization base at this assembly's Strings resources, for both instance
 * and static text lookups.
 */
using System.Linq.Expressions;
using System.Resources;

namespace PelraVik.OptiC3.Localization
{
    public class Localization : evdaro.Localization.WpfLocalization
    {
        public override ResourceManager GetResourceManager()
        {
            return Strings.ResourceManager;
        }

        /// <summary>
        /// Extra arguments are passed unchanged to the base lookup.
        /// </summary>
        public static string GetText(string key, params string[] arr)
        {
            return evdaro.Localization.WpfLocalization.GetText(Strings.ResourceManager, key, arr);
        }
    }
}
