/*
 * Shows a message in a WPF window owned by a native handle. It records which of three buttons
 * closed it as a Windows Forms DialogResult instead of WPF's boolean result. Callers set Message
 * and DisplayContinueButton, show the window, and then read DialogResult after it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace SelsaRix.UI.WPF.Dialogs
{
    /// <summary>
    /// Interaction logic for LightweightComponentsDialog.xaml
    /// </summary>
    public partial class LightweightComponentsDialog : Window
    {
        /// <summary>
        /// Hides the inherited Window.DialogResult; it stays None unless a button closes the
        /// window.
        /// </summary>
        public System.Windows.Forms.DialogResult DialogResult { get; private set; }

        public string Message
        {
            set
            {
                textContainer.Text = value;
            }
        }

        public bool DisplayContinueButton
        {
            set
            {
                // Hidden keeps the button's layout space, unlike Collapsed.
                continueBtn.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public LightweightComponentsDialog(IntPtr parent)
        {
            InitializeComponent();
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = parent;
        }

        /// <summary>
        /// Stores the result before closing so it is already set when the window's show call
        /// returns.
        /// </summary>
        private void HandleBtnClick(System.Windows.Forms.DialogResult dialogResult)
        {
            this.DialogResult = dialogResult;
            this.Close();
        }

        private void OnOkButtonClicked(object sender, RoutedEventArgs e)
        {
            HandleBtnClick(System.Windows.Forms.DialogResult.OK);
        }

        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            HandleBtnClick(System.Windows.Forms.DialogResult.Cancel);
        }

        private void OnContinueButtonClick(object sender, RoutedEventArgs e)
        {
            // The continue button is reported as Ignore.
            HandleBtnClick(System.Windows.Forms.DialogResult.Ignore);
        }
    }
}
