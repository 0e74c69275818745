namespace evdaro.Dongle.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("evdaro.Dongle.Properties.Strings", typeof(Strings).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string Licenses {
            get {
                return ResourceManager.GetString("Licenses", resourceCulture);
            }
        }

        internal static string LicenseMenuHasLicense {
            get {
                return ResourceManager.GetString("LicenseMenuHasLicense", resourceCulture);
            }
        }

        internal static string LicenseMenuInUse {
            get {
                return ResourceManager.GetString("LicenseMenuInUse", resourceCulture);
            }
        }

        internal static string LicenseMenuNoLicense {
            get {
                return ResourceManager.GetString("LicenseMenuNoLicense", resourceCulture);
            }
        }
    }
}
