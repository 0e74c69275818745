using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace evdaro.AdditionalTimingLibrary.Localization
{
    class LocalizationExtension : evdaro.Localization.WpfLocalizationExtension
    {
        public LocalizationExtension(string key) : base(key)
        { }

        override public object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return Localization.WpfLocalization.GetText(Strings.ResourceManager, LocalizationKey);
        }
    }

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    internal class Strings
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Strings()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager => resourceMan ?? (resourceMan = new ResourceManager("evdaro.AdditionalTimingLibrary.Localization.Strings", typeof(Strings).Assembly));

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string Baudrate => ResourceManager.GetString("Baudrate", resourceCulture);

        internal static string Channel => ResourceManager.GetString("Channel", resourceCulture);

        internal static string ConnectToIdCam => ResourceManager.GetString("ConnectToIdCam", resourceCulture);

        internal static string ConnectToTimy => ResourceManager.GetString("ConnectToTimy", resourceCulture);

        internal static string Disabled => ResourceManager.GetString("Disabled", resourceCulture);

        internal static string DisabledOverlay => ResourceManager.GetString("DisabledOverlay", resourceCulture);

        internal static string Enabled => ResourceManager.GetString("Enabled", resourceCulture);

        internal static string Host => ResourceManager.GetString("Host", resourceCulture);

        internal static string IdCam => ResourceManager.GetString("IdCam", resourceCulture);

        internal static string Port => ResourceManager.GetString("Port", resourceCulture);

        internal static string Prefix => ResourceManager.GetString("Prefix", resourceCulture);

        internal static string SendClock => ResourceManager.GetString("SendClock", resourceCulture);

        internal static string Settings => ResourceManager.GetString("Settings", resourceCulture);

        internal static string TimingDevice => ResourceManager.GetString("TimingDevice", resourceCulture);

        internal static string TimyUsb => ResourceManager.GetString("TimyUsb", resourceCulture);

        internal static string TotzeitDuplicateBibs => ResourceManager.GetString("TotzeitDuplicateBibs", resourceCulture);

        internal static string Watchman => ResourceManager.GetString("Watchman", resourceCulture);

        internal static string WindspeedSerial => ResourceManager.GetString("WindspeedSerial", resourceCulture);

        internal static string WindspeedUsb => ResourceManager.GetString("WindspeedUsb", resourceCulture);

        internal static string WindspeedWS2 => ResourceManager.GetString("WindspeedWS2", resourceCulture);
    }
}
