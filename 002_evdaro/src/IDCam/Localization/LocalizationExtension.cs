/*
 * Turns the key given at construction into text from this assembly's Strings resources when
 * ProvideValue runs, ignoring the service provider.
 */
using evdaro.Localization;
using System;

namespace IDCam.Localization
{
    class LocalizationExtension : WpfLocalizationExtension
    {
        public LocalizationExtension(string localizationKey):base(localizationKey)
        {
            
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return WpfLocalization.GetText(Strings.ResourceManager, LocalizationKey);
        }
    }
}
