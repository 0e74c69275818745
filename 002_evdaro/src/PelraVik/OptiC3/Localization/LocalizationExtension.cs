/*
 * Markup extension that looks up its key in this assembly's Strings resources whenever XAML asks
 * for a value.
 */
using System;

namespace PelraVik.OptiC3.Localization
{
    public class LocalizationExtension : evdaro.Localization.WpfLocalizationExtension
    {
        public LocalizationExtension(string localizationKey) : base(localizationKey)
        {
        }

        /// <summary>
        /// The service provider is never consulted.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return evdaro.Localization.WpfLocalization.GetText(Strings.ResourceManager, LocalizationKey);
        }
    }
}
