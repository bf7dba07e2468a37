/*
 * Shows the outcome of part-number generation for a list of files. Each row carries a status and
 * an optional catalog, and the header texts count the rows again each time they are read.
 * OpenCatalogCommand turns a row's catalog id into a web-app URL, built from the API URL given to
 * the constructor, and opens it in the default browser. CloseCmd ends the dialog with a true
 * result.
 */
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.UI.Commands;
using SelsaRix.UI.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SelsaRix.UI.WPF.PNGeneration
{
	/// <summary>
	/// Interaction logic for PNGenerationResultDialog.xaml
	/// </summary>
	public partial class PNGenerationResultDialog : Window
	{
		private readonly string urlApi;

		#region Public nested classes

		public enum Status
		{
			[Display(DisplayName = "Unknown Error")] Error,
			[Display(DisplayName = "Direct Assignment")] Assigned,
			[Display(DisplayName = "Already exists")] SkippedExisting,
			[Display(DisplayName = "Read-only file")] SkippedReadonly,
			[Display(DisplayName = "Renamed file")] SkippedRenamed,
			[Display(DisplayName = "PN Range Exceeded")] PNRangeExceeded
		};
		public class GridItem
		{
			public string FileName { get; set; }
			public string AssignedPartNumber { get; set; }
			public NameValuePair<string> Catalog { get; set; }
			public bool IsAssigned { get; set; }
			public Status Result { get; set; }
		}
		#endregion

		public List<GridItem> Items { get; }

		/// <summary>
		/// The Assigned and Skipped counts split Items on IsAssigned, so 5 rows with 3 assigned
		/// read "All (5)", "Assigned (3)" and "Skipped (2)".
		/// </summary>
		public string AllHeader => string.Format("All ({0})", Items.Count);

		public string AssignedHeader => string.Format("Assigned ({0})", Items.Count(i => i.IsAssigned));

		public string SkippedHeader => string.Format("Skipped ({0})", Items.Count(i => !i.IsAssigned));

		/// <summary>
		/// Counts only Error and PNRangeExceeded rows, whatever their IsAssigned value, so these
		/// rows can also appear in the Skipped count.
		/// </summary>
		public string FailedHeader => string.Format("Failed ({0})", Items.Count(i => i.Result == Status.Error || i.Result == Status.PNRangeExceeded));

		public string InfoMessage => "Part Numbers successfully generated and stored";

		public PartNumberStorage Storage { get; }

		public ICommand OpenCatalogCommand => new RelayCommand<GridItem>(OnOpenCatalog);

		/// <summary>
		/// Setting DialogResult closes a window opened with ShowDialog and returns true to the
		/// caller.
		/// </summary>
		public ICommand CloseCmd => new Commands.Command(() => { this.DialogResult = true; });

		public PNGenerationResultDialog(Window window, List<GridItem> items, string urlApi, PartNumberStorage storage)
		{
			// Items and Storage raise no change notifications, so they are assigned before
			// InitializeComponent creates the bindings that read them.
			this.Owner = window;
			Items = items;
			this.urlApi = urlApi;
			Storage = storage;

			InitializeComponent();
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var position = Mouse.GetPosition(this);
			// Only presses in the top 50 pixels start a window drag, so clicks on the content
			// below act normally.
			if (position.Y < 50)
			{
				DragMove();
			}
		}

		string ResolveAppUrl(string catalogId)
		{
			return GarmeTia.Utils.GetAppUrlByApiUrl(urlApi) + "/spreadsheet/inventory/" + catalogId;
		}

		/// <summary>
		/// Rows without a catalog id, and an empty resolved URL, do nothing. Any exception from
		/// building or launching the URL becomes a browser warning instead of propagating.
		/// </summary>
		private void OnOpenCatalog(GridItem param)
		{
			try
			{
				var id = param?.Catalog.Value;
				if (string.IsNullOrEmpty(id))
				{
					return;
				}

				var appUrl = ResolveAppUrl(id);
				if (string.IsNullOrEmpty(appUrl))
				{
					return;
				}

				Process.Start(appUrl);
			}
			catch (Exception)
			{
				UIHelper.ShowWarningMessage("Unable to open the catalog. Please check your default browser settings.");
			}
		}
	}

}
