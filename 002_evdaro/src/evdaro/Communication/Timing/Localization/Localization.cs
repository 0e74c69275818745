/*
This file was generated automatically.
Changes to this file may cause incorrect behavior and will be lost if
the code is regenerated.
*/

using System.Resources;
using evdaro.Localization;
using static System.Array;
using System;
namespace evdaro.Communication.Timing.Localization
{
    /// <summary>
    /// Connects the shared localization base to this assembly's string table, both for instance
    /// lookups and through the static GetText.
    /// </summary>
    public class Localization : WpfLocalization
    {
        public override ResourceManager GetResourceManager()
        {
            return Strings.ResourceManager;
        }

        /// <summary>
        /// Formats the text for the key str with arr as its arguments, using this assembly's
        /// resources.
        /// </summary>
        public static string GetText(string str, params string[] arr)
        {
            return WpfLocalization.GetText(Strings.ResourceManager, str, arr);
        }
    }

    /// <summary>
    /// Resolves a localization key to text from this assembly's resources when ProvideValue runs.
    /// </summary>
    public class LocalizationExtension : WpfLocalizationExtension
    {
        public LocalizationExtension(string localizationKey)
        :base(localizationKey)
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Passes an empty argument array, so keyed texts used this way cannot take parameters.
            return WpfLocalization.GetText(Strings.ResourceManager, LocalizationKey, Empty<object>());
        }
    }

    /// <summary>
    /// Holds typed accessors for the resource table; the attributes make debuggers step over it and
    /// hide ResourceManager from editor completion.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Strings
    {
        #pragma warning disable 0436

        /// <summary>
        /// Created on first use by ResourceManager and reused on every later call.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Stays null until Culture is set. GetString then falls back to the current thread's UI
        /// culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    // The base name must match the embedded resource's full name, or every lookup
                    // below finds nothing.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("evdaro.Communication.Timing.Localization.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }

                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                // Setting this changes every later lookup, because each property passes it to
                // GetString.
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Each property below looks its key up again on every read, so a change to Culture takes
        /// effect on the next access.
        /// </summary>
        internal static string Baudrate
        {
            get
            {
                return ResourceManager.GetString("Baudrate", resourceCulture);
            }
        }

        internal static string Device
        {
            get
            {
                return ResourceManager.GetString("Device", resourceCulture);
            }
        }

        internal static string IpAdress
        {
            get
            {
                return ResourceManager.GetString("IpAdress", resourceCulture);
            }
        }

        /// <summary>
        /// The property name and the key differ: this one reads the key "1/100".
        /// </summary>
        internal static string p1_100
        {
            get
            {
                return ResourceManager.GetString("1/100", resourceCulture);
            }
        }

        internal static string Port
        {
            get
            {
                return ResourceManager.GetString("Port", resourceCulture);
            }
        }

        /// <summary>
        /// The device-name properties from here on read keys identical to their own names.
        /// </summary>
        internal static string Daldemex_Elos_Timer_Mt1
        {
            get
            {
                return ResourceManager.GetString("Daldemex_Elos_Timer_Mt1", resourceCulture);
            }
        }

        internal static string Daldemex_Esc6
        {
            get
            {
                return ResourceManager.GetString("Daldemex_Esc6", resourceCulture);
            }
        }

        /// <summary>
        /// The lowercase key must match the resource entry exactly, case included.
        /// </summary>
        internal static string daldemex_tdc_8000_id
        {
            get
            {
                return ResourceManager.GetString("daldemex_tdc_8000_id", resourceCulture);
            }
        }

        internal static string Daldemex_Timy
        {
            get
            {
                return ResourceManager.GetString("Daldemex_Timy", resourceCulture);
            }
        }

        internal static string CabbagePatchRaceTiming_FinishLynx
        {
            get
            {
                return ResourceManager.GetString("CabbagePatchRaceTiming_FinishLynx", resourceCulture);
            }
        }

        internal static string DigitechTiming_Master
        {
            get
            {
                return ResourceManager.GetString("DigitechTiming_Master", resourceCulture);
            }
        }

        internal static string evdaro_SerialHandshake
        {
            get
            {
                return ResourceManager.GetString("evdaro_SerialHandshake", resourceCulture);
            }
        }

        internal static string evdaro_TransponderManager
        {
            get
            {
                return ResourceManager.GetString("evdaro_TransponderManager", resourceCulture);
            }
        }

        internal static string Event_Mannschaftslauf_TCP_Transparent_Send_Terminal
        {
            get
            {
                return ResourceManager.GetString("Event_Mannschaftslauf_TCP_Transparent_Send_Terminal", resourceCulture);
            }
        }

        internal static string ExcelExport_TCP_Server
        {
            get
            {
                return ResourceManager.GetString("ExcelExport_TCP_Server", resourceCulture);
            }
        }

        internal static string Finishtimer_Fitronic
        {
            get
            {
                return ResourceManager.GetString("Finishtimer_Fitronic", resourceCulture);
            }
        }

        internal static string Generic_StartList
        {
            get
            {
                return ResourceManager.GetString("Generic_StartList", resourceCulture);
            }
        }

        internal static string Generic_StartTime
        {
            get
            {
                return ResourceManager.GetString("Generic_StartTime", resourceCulture);
            }
        }

        internal static string hyika_arrayDeviceIDs
        {
            get
            {
                return ResourceManager.GetString("hyika_arrayDeviceIDs", resourceCulture);
            }
        }

        internal static string HY892
        {
            get
            {
                return ResourceManager.GetString("HY892", resourceCulture);
            }
        }

        internal static string Macsha__All_4_One
        {
            get
            {
                return ResourceManager.GetString("Macsha__All_4_One", resourceCulture);
            }
        }

        /// <summary>
        /// GetString returns null for any key missing from the table, so callers of these
        /// properties can receive null.
        /// </summary>
        internal static string ProtocolDataReceived
        {
            get
            {
                return ResourceManager.GetString("ProtocolDataReceived", resourceCulture);
            }
        }

        internal static string StartPorts
        {
            get
            {
                return ResourceManager.GetString("StartPorts", resourceCulture);
            }
        }

        internal static string blank_targets_export
        {
            get
            {
                return ResourceManager.GetString("blank_targets_export", resourceCulture);
            }
        }
    }
}
