/*
 * Wraps the supplied action in the command exposed as CreateBOMCmd, created before
 * InitializeComponent so it is already set when the markup loads.
 */
using SelsaRix.UI.WPF.Commands;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelsaRix.UI.Views
{
    public partial class CreateBoMView : UserControl
    {
        public ICommand CreateBOMCmd { get; }

        public CreateBoMView(Action action)
        {
            CreateBOMCmd = new Command(action);
            InitializeComponent();
        }
    }
}
