namespace SelsaRix.Importer.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelsaRix.Importer.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [SelsaRix]: Update CAD Properties
        /// </summary>
        public static string UpdaterMsg_DialogTitle {
            get {
                return ResourceManager.GetString("UpdaterMsg_DialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select the BOM or Catalog to update the CAD properties from:
        /// </summary>
        public static string UpdaterMsg_SelectMultipleBOMsToUpdateProperties {
            get {
                return ResourceManager.GetString("UpdaterMsg_SelectMultipleBOMsToUpdateProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The CAD properties were successfully updated from SelsaRix.
        /// </summary>
        public static string UpdaterMsg_Success {
            get {
                return ResourceManager.GetString("UpdaterMsg_Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The CAD properties were updated, but there were errors during the update. Click the link below to open the log file:
        /// </summary>
        public static string UpdaterMsg_Warning {
            get {
                return ResourceManager.GetString("UpdaterMsg_Warning", resourceCulture);
            }
        }
    }
}
