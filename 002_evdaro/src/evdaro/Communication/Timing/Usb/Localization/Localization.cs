/*
 * Connects the shared WPF localization helpers to this assembly's Strings resource table. Code
 * looks up text through the static GetText, and XAML does it through the markup extension, whose
 * ProvideValue ignores the service provider and returns the translated text for its key.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using evdaro.Localization;

namespace evdaro.Communication.Timing.Usb.Localization
{
    public class Localization : evdaro.Localization.WpfLocalization
    {
        public override ResourceManager GetResourceManager()
        {
            return Strings.ResourceManager;
        }

        public static string GetText(string str, params string[] arr)
        {
            return WpfLocalization.GetText(Strings.ResourceManager, str, arr);
        }
    }

    public class LocalizationExtension : evdaro.Localization.WpfLocalizationExtension
    {
        public LocalizationExtension(string localizationKey)
            : base(localizationKey)
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return WpfLocalization.GetText(Strings.ResourceManager, LocalizationKey);
        }
    }
}
