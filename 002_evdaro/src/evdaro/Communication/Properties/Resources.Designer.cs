namespace evdaro.Communication.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("evdaro.Communication.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static global::System.Drawing.Bitmap communications_16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("communications_16", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap Refresh {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Refresh", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap edit_cut_2 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("edit_cut_2", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap list_add_5 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("list_add_5", resourceCulture);
            }
        }
    }
}
