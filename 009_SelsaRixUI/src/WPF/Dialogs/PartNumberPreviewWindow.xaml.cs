using System;
using System.Collections.Generic;
using System.Windows;

namespace SelsaRix.UI.WPF.Dialogs
{
	/// <summary>
	/// Interaction logic for PartNumberPreviewWindow.xaml
	/// </summary>
	public partial class PartNumberPreviewWindow
	{
		/// <summary>
		/// Gets the custom dialog result
		/// </summary>
		public new bool? CustomDialogResult { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="PartNumberPreviewWindow"/> class.
		/// </summary>
		/// <param name="previewItems">Part names to preview.</param>
		public PartNumberPreviewWindow(Window parentWindow, List<Tuple<string, string>> previewItems)
		{
			this.InitializeComponent();
			this.Owner = parentWindow;
			this.grid.ItemsSource = previewItems;
		}

		/// <summary>
		/// Handles the ignore button click event.
		/// </summary>
		private void ButtonIgnoreClick(object sender, RoutedEventArgs e)
		{
			this.ClosePreviewWindow(false);
		}

		/// <summary>
		/// Handles the continue button click event.
		/// </summary>
		private void ButtonContinueClick(object sender, RoutedEventArgs e)
		{
			this.ClosePreviewWindow(true);
		}

		/// <summary>
		/// Handles the cancel button click event.
		/// </summary>
		private void ButtonCancelClick(object sender, RoutedEventArgs e)
		{
			this.ClosePreviewWindow(null);
		}

		/// <summary>
		/// Closes the preview window and sets the dialog result accordingly
		/// </summary>
		private void ClosePreviewWindow(bool? result)
		{
			// CustomDialogResult keeps the three-way choice: true to continue, false to ignore,
			// null to cancel. Setting DialogResult to null does not close the window, hence the
			// explicit Close.
			this.DialogResult = this.CustomDialogResult = result;
			if (result == null)
			{
				this.Close();
			}
		}
	}
}
