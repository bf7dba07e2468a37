namespace GalroZo.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GalroZo.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [No Variations]
        /// </summary>
        internal static string DefaultVariant {
            get {
                return ResourceManager.GetString("DefaultVariant", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Part numbers can't be written into the Item ID property. Please choose another part number property in the settings.
        /// </summary>
        internal static string msg_unableToGeneratePartNumbers {
            get {
                return ResourceManager.GetString("msg_unableToGeneratePartNumbers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Altium Designer
        /// </summary>
        internal static string SourceProductName {
            get {
                return ResourceManager.GetString("SourceProductName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to generate part numbers
        /// </summary>
        internal static string title_unableToGeneratePartNumbers {
            get {
                return ResourceManager.GetString("title_unableToGeneratePartNumbers", resourceCulture);
            }
        }
    }
}
