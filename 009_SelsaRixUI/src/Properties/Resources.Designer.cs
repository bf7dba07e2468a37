//------------------------------------------------------------------------------
// Strongly-typed access to Resources.resx (written by hand in the form ResGen /str produces).
// Public, because 001, 004 and 006 read these resources too.
//------------------------------------------------------------------------------

namespace SelsaRix.UI.Properties {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelsaRix.UI.Properties.Resources", typeof(Resources).Assembly);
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
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The properties of the template &lt;template_name&gt; will be written to the &lt;CAD_ToolN.
        /// </summary>
        public static string btnUpdateProperties_Confirmation {
            get {
                return ResourceManager.GetString("btnUpdateProperties_Confirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The following properties do not exist in the {0} files and will be created:.
        /// </summary>
        public static string btnUpdateProperties_ConfirmationEx {
            get {
                return ResourceManager.GetString("btnUpdateProperties_ConfirmationEx", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [SelsaRix]: Access denied.
        /// </summary>
        public static string captionAccessDenied {
            get {
                return ResourceManager.GetString("captionAccessDenied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap export16x16 {
            get {
                object obj = ResourceManager.GetObject("export16x16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap export32x32 {
            get {
                object obj = ResourceManager.GetObject("export32x32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap generatePn16x16 {
            get {
                object obj = ResourceManager.GetObject("generatePn16x16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap generatePn32x32 {
            get {
                object obj = ResourceManager.GetObject("generatePn32x32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to (function () {.
        /// </summary>
        public static string GridEventsHandler {
            get {
                return ResourceManager.GetString("GridEventsHandler", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Multi-factor authentication failed. Please try to sign in again..
        /// </summary>
        public static string InvalidMFAError {
            get {
                return ResourceManager.GetString("InvalidMFAError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Single sign-on failed. Please check the SSO URL and try again..
        /// </summary>
        public static string InvalidSSOError {
            get {
                return ResourceManager.GetString("InvalidSSOError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Advanced mode.
        /// </summary>
        public static string lblAdvancedMode {
            get {
                return ResourceManager.GetString("lblAdvancedMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quick start mode.
        /// </summary>
        public static string lblQuickStartMode {
            get {
                return ResourceManager.GetString("lblQuickStartMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap locate16x16 {
            get {
                object obj = ResourceManager.GetObject("locate16x16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap locate32x32 {
            get {
                object obj = ResourceManager.GetObject("locate32x32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your SelsaRix account is not allowed to use SelsaRix for {0}. Please ask your te.
        /// </summary>
        public static string messageAccessDenied {
            get {
                return ResourceManager.GetString("messageAccessDenied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your SelsaRix account has no access to this operation. Please ask your team owne.
        /// </summary>
        public static string msg_AccessError {
            get {
                return ResourceManager.GetString("msg_AccessError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [SelsaRix]: Access denied.
        /// </summary>
        public static string msg_AccessTitle {
            get {
                return ResourceManager.GetString("msg_AccessTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The SelsaRix sign-in details are not filled in. Please open the SelsaRix setting.
        /// </summary>
        public static string msg_AuthDetailsNotFulfilled {
            get {
                return ResourceManager.GetString("msg_AuthDetailsNotFulfilled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SelsaRix refused the sign-in details saved in the settings..
        /// </summary>
        public static string msg_AuthDetailsWrong {
            get {
                return ResourceManager.GetString("msg_AuthDetailsWrong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [SelsaRix]: Authorization error.
        /// </summary>
        public static string msg_AuthTitle {
            get {
                return ResourceManager.GetString("msg_AuthTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The BOM update was canceled: its items were created in SelsaRix by a different C.
        /// </summary>
        public static string msg_BomUpdateCancelAsItemWasCreatedByDifferentProduct {
            get {
                return ResourceManager.GetString("msg_BomUpdateCancelAsItemWasCreatedByDifferentProduct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The BOM update was canceled: duplicate part numbers were found..
        /// </summary>
        public static string msg_BomUpdateCanceledAsDuplicatesDetected {
            get {
                return ResourceManager.GetString("msg_BomUpdateCanceledAsDuplicatesDetected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The BOM update was canceled: the following items already exist in SelsaRix..
        /// </summary>
        public static string msg_BomUpdateCanceledAsItemExists {
            get {
                return ResourceManager.GetString("msg_BomUpdateCanceledAsItemExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The following catalogs are not available anymore: {0}. Please choose other catal.
        /// </summary>
        public static string msg_CatalogIsNotAvailable {
            get {
                return ResourceManager.GetString("msg_CatalogIsNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [SelsaRix]: Catalog not available.
        /// </summary>
        public static string msg_CatalogIsNotAvailableTitle {
            get {
                return ResourceManager.GetString("msg_CatalogIsNotAvailableTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose the {0} property that holds the category, then map each of its values to .
        /// </summary>
        public static string msg_CategoryBodyText {
            get {
                return ResourceManager.GetString("msg_CategoryBodyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The login or password is incorrect. Please try again..
        /// </summary>
        public static string msg_IncorrectLoginOrPassword {
            get {
                return ResourceManager.GetString("msg_IncorrectLoginOrPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Locate found no BOM or catalog in SelsaRix for the active document. Export it fi.
        /// </summary>
        public static string msg_LocateNoBOMorCatalog {
            get {
                return ResourceManager.GetString("msg_LocateNoBOMorCatalog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note: {0} already holds the part number in {1}: '{2}'; it will be replaced..
        /// </summary>
        public static string msg_note_PartNumberExists {
            get {
                return ResourceManager.GetString("msg_note_PartNumberExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note: the part number is saved to {0}, but a part number in the {1} takes preced.
        /// </summary>
        public static string msg_note_PartNumberHigherPrecedence {
            get {
                return ResourceManager.GetString("msg_note_PartNumberHigherPrecedence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note: the part number is saved to {0} and takes precedence over the part number .
        /// </summary>
        public static string msg_note_PartNumberLowerPrecedence {
            get {
                return ResourceManager.GetString("msg_note_PartNumberLowerPrecedence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} already holds the part number in {1}: '{2}'. Do you want to replace it?.
        /// </summary>
        public static string msg_PartNumberExists {
            get {
                return ResourceManager.GetString("msg_PartNumberExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The part number will be saved to {0}, but a part number in the {1} takes precede.
        /// </summary>
        public static string msg_PartNumberHigherPrecedence {
            get {
                return ResourceManager.GetString("msg_PartNumberHigherPrecedence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The part number will be saved to {0} and takes precedence over the part number i.
        /// </summary>
        public static string msg_PartNumberLowerPrecedence {
            get {
                return ResourceManager.GetString("msg_PartNumberLowerPrecedence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Part numbers can't be generated: the category values below map to catalogs that .
        /// </summary>
        public static string msg_PnGenProcessingStop {
            get {
                return ResourceManager.GetString("msg_PnGenProcessingStop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [SelsaRix]: Part number generation stopped.
        /// </summary>
        public static string msg_PnGenProcessingStopCaption {
            get {
                return ResourceManager.GetString("msg_PnGenProcessingStopCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No SelsaRix seat for {0} is assigned to you. Assign yourself a seat in the Selsa.
        /// </summary>
        public static string msg_seatLicenseOwnerWarning {
            get {
                return ResourceManager.GetString("msg_seatLicenseOwnerWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No SelsaRix seat for {0} is assigned to you. Please ask your team owner to assig.
        /// </summary>
        public static string msg_seatLicenseUserWarning {
            get {
                return ResourceManager.GetString("msg_seatLicenseUserWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to sign in with SSO. Please make sure the SSO URL is correct and try agai.
        /// </summary>
        public static string msg_SSOAuthFailed {
            get {
                return ResourceManager.GetString("msg_SSOAuthFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Files are still being uploaded to SelsaRix for the account {0}. Continue the exp.
        /// </summary>
        public static string msg_UploaderAccountChanged {
            get {
                return ResourceManager.GetString("msg_UploaderAccountChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The following files were renamed or copied after their items were created in Sel.
        /// </summary>
        public static string msgRenamedItems {
            get {
                return ResourceManager.GetString("msgRenamedItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sends the library reference of each component as a property..
        /// </summary>
        public static string pbIncludeLibRef_ToolTip {
            get {
                return ResourceManager.GetString("pbIncludeLibRef_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap question_mark {
            get {
                object obj = ResourceManager.GetObject("question_mark", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon.
        /// </summary>
        public static global::System.Drawing.Icon selsaRix {
            get {
                object obj = ResourceManager.GetObject("selsaRix", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap Settings16x16 {
            get {
                object obj = ResourceManager.GetObject("Settings16x16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap Settings32x32 {
            get {
                object obj = ResourceManager.GetObject("Settings32x32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sends the BOM item number of each row to SelsaRix..
        /// </summary>
        public static string tooltip_ItemNumber {
            get {
                return ResourceManager.GetString("tooltip_ItemNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The background uploader keeps uploading the files of the previous account..
        /// </summary>
        public static string tooltip_UploaderAccountChanged {
            get {
                return ResourceManager.GetString("tooltip_UploaderAccountChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shows every SelsaRix setting..
        /// </summary>
        public static string tooltipAdvancedMode {
            get {
                return ResourceManager.GetString("tooltipAdvancedMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shows only the settings needed to get started..
        /// </summary>
        public static string tooltipQuickStartMode {
            get {
                return ResourceManager.GetString("tooltipQuickStartMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap update16x16 {
            get {
                object obj = ResourceManager.GetObject("update16x16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap update32x32 {
            get {
                object obj = ResourceManager.GetObject("update32x32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adds the board part number to the exported BOM..
        /// </summary>
        public static string useAltiumBoardSettings_ToolTip {
            get {
                return ResourceManager.GetString("useAltiumBoardSettings_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uses the Bill of Materials settings of the project (variants, grouping, columns).
        /// </summary>
        public static string useAltiumBoMSettings_ToolTip {
            get {
                return ResourceManager.GetString("useAltiumBoMSettings_ToolTip", resourceCulture);
            }
        }
    }
}
