namespace SelsaRix.UI.WPF.Dialogs
{
    public partial class ProgressDialog
    {
        /// <summary>
        /// Lets the WPF progress dialog own WinForms dialogs (006 UIImporter). Declared here rather
        /// than on WindowWrapper, so WinForms-only hosts never touch a WPF type.
        /// </summary>
        public static explicit operator WindowWrapper(ProgressDialog dialog)
        {
            return new WindowWrapper(dialog.Handle);
        }
    }
}
