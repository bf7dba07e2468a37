/*
 * WPF control with no logic of its own; InitializeComponent loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelsaRix.UI.Views
{
    public partial class OperationInProgress : UserControl
    {
        public OperationInProgress()
        {
            InitializeComponent();

        }
       
    }
}
