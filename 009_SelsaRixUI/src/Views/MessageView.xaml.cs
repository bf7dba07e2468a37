/*
 * Shows a message string in the TextBlock named messagecontainer in this control's XAML.
 */
using System.Windows.Controls;


namespace SelsaRix.UI.Views
{
    public partial class MessageView : UserControl
    {
        public MessageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() loads the XAML first, so FindName can find the TextBlock.
        /// </summary>
        public MessageView(string message) : this()
        {
            (this.FindName("messagecontainer") as TextBlock).Text = message;
        }

        
    }
}
