using System;
using System.Windows.Forms;

namespace SelsaRix.UI
{
    /// <summary>
    /// Wraps a native window handle (a CAD host's main window, for instance) so it can own WinForms
    /// dialogs. The conversion from the WPF progress dialog is declared on that dialog
    /// (WPF/Dialogs/ProgressDialog.WindowWrapper.cs), so this class names no WPF type.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }

        public static explicit operator WindowWrapper(IntPtr handle)
        {
            return new WindowWrapper(handle);
        }

        public static explicit operator WindowWrapper(long handle)
        {
            return new WindowWrapper(new IntPtr(handle));
        }
    }
}
