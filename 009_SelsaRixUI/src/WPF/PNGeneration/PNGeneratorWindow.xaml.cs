using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SelsaRix.UI.WPF.PNGeneration
{
	/// <summary>
	/// Interaction logic for PNGeneratorWindow.xaml
	/// </summary>
	public partial class PNGeneratorWindow : Window
	{
		public PNGeneratorWindow(IntPtr parent, PNGeneratorViewModel vm)
		{
			// This is subscribed before InitializeComponent so initialization runs only after the
			// first render, with the window already visible.
			ContentRendered += (s, e) =>
			{
				// Execute Init command after window has been rendered and ready to display
				vm.InitCmd.Execute(null);
			};

			InitializeComponent();
			this.DataContext = vm;
			// The parent is a native handle, so ownership is set through the interop helper rather
			// than Owner.
			var interopHelper = new WindowInteropHelper(this);
			interopHelper.Owner = parent;
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var position = Mouse.GetPosition(this);
			if (position.Y < 50)
			{
				DragMove();
			}
		}
	}
}
