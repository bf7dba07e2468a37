/*
 * A WPF dialog view model that lists a database's tables, each shown with an item count from a
 * supplied resolver, and lets the user tick which tables to export. Each row keeps a reference to
 * the dialog model, and the row's check command assigns EnableOk, whose setter recomputes the
 * "Export All" state and whether any table is ticked. OK sums the ticked tables' counts and,
 * unless categories are enabled, shows an error instead of closing when that sum exceeds the
 * limit. A previous selection is restored at construction only when its database name matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using SelsaRix.InternalLogger;
using SelsaRix.UI.Commands;

namespace GalroZo.UI.ViewModels
{
	public class DbLibTablesViewModel : INotifyPropertyChanged
	{
		private readonly Window window;
		private readonly Func<string, int> resolveTableItemsCount;
		private readonly bool categoriesEnabled;

		private bool enableOk;
		private bool exportAllChecked;

		public string DatabaseName { get; }

		public List<DbTableViewModel> DatabaseTables { get; }

		public int DbTablesCount => DatabaseTables.Count;

		public IEnumerable<string> SelectedLibraries => DatabaseTables.Where(t => t.IsChecked)
																	   .Select(l => l.DbTableName);

		public bool ShowError { get; set; }

		public string SelectedTables { get; set; }

		public int ItemsLimit { get; set; }

		public int ItemsInTable { get; set; }

		public string OptionalMessage { get; set; }

		public bool EnableOk
		{
			get => enableOk;
			set
			{
				// The setter ignores the assigned value and derives both flags from the rows, so
				// any assignment works as a refresh; InvalidateRequerySuggested makes WPF re-ask
				// OkCommand whether it can run.
				ExportAllChecked = DatabaseTables.All(t => t.IsChecked);
				OnPropertyChanged("ExportAllChecked");
				enableOk = DatabaseTables.Any(t => t.IsChecked);
				CommandManager.InvalidateRequerySuggested();
			}
		}

		public bool ExportAllChecked
		{
			get => exportAllChecked;
			set
			{
				exportAllChecked = value;
				OnPropertyChanged("ExportAllChecked");
				// The message is rebuilt from the base text each time so the count is never
				// appended twice; with tables of 100 and 250 items it reads "Export All  -  350
				// items".
				ExportAllMsg = "Export All";
				if (exportAllChecked)
					ExportAllMsg += $"  -  {GetItemsCountForAllTables()} items";
				OnPropertyChanged("ExportAllMsg");
			}
		}

		/// <summary>
		/// A new command is created on each read, and its can-execute check reads EnableOk.
		/// </summary>
		public ICommand OkCommand => new CustomCommand(OnOkCommand, () => EnableOk);
		public ICommand CloseCommand => new CustomCommand(() =>
														  {
															  window.DialogResult = false;
															  window.Close();
														  });
		public ICommand CheckAllCommand => new CustomCommand(() =>
															 {
																 // Copies the current ExportAllChecked to every row,
																 // then assigns EnableOk so its setter recomputes
																 // both flags before the change is raised.
																 DatabaseTables.ForEach(t => t.IsChecked = ExportAllChecked);
																 EnableOk = ExportAllChecked;
																 OnPropertyChanged("EnableOk");
															 });

		public string ExportAllMsg { get; set; } = "Export All";

		public DbLibTablesViewModel(Window window, string dbName, List<string> dbTables, Func<string, int> resolveTableItemsCount,
		   int itemsLimit, bool useCategoriesEnabled, List<string> selectedTables, string selectedDatabase)
		{
			this.window = window;
			DatabaseName = dbName;
			// Counts are resolved once here for the row labels; the resolver is also kept, and the
			// totals call it again at the time they are computed.
			DatabaseTables = dbTables.Select(d => new DbTableViewModel(this)
			{
				DbTableName = d,
				ItemsCount = resolveTableItemsCount(d)
			}).ToList();
			this.resolveTableItemsCount = resolveTableItemsCount;
			ItemsLimit = itemsLimit;
			categoriesEnabled = useCategoriesEnabled;
			FillFormData(selectedTables, selectedDatabase);
		}

		private void FillFormData(List<string> selectedTables, string selectedDatabase)
		{
			// With a null or empty selection, or a different database, every row stays unchecked
			// and OK stays disabled.
			if (selectedTables == null || selectedTables.Count == 0)
				return;

			if (!string.Equals(DatabaseName, selectedDatabase)) 
				return;

			try
			{
				DatabaseTables.ForEach((t =>
				{
					t.IsChecked = selectedTables.Contains(t.DbTableName);
				}));
				EnableOk = DatabaseTables.Any(t => t.IsChecked);

			}
			catch (Exception e)
			{
				// A failure is only logged, leaving rows checked as far as the loop got.
				Log.Warn("DbLibTablesViewModel.FillFormData(). " + e.Message);
			}
		}

		private void OnOkCommand()
		{
			var totalItemsCount = GetTotalItemsCount();
			// With a limit of 1000 and ticked tables of 600 and 500 items, 1100 exceeds it, so the
			// error shows both names and 1100 while the dialog stays open; with categories enabled
			// it closes with true whatever the total.
			if (!categoriesEnabled && totalItemsCount > ItemsLimit)
			{
				ShowError = true;
				OnPropertyChanged("ShowError");
				SelectedTables = string.Join(", ", SelectedLibraries);
				OnPropertyChanged("SelectedTables");
				ItemsInTable = totalItemsCount;
				OnPropertyChanged("ItemsInTable");
			}
			else
			{
				window.DialogResult = true;
				window.Close();
			}
		}

		private int GetItemsCountForAllTables()
		{
			var count = 0;
			foreach (var table in DatabaseTables)
			{
				count += resolveTableItemsCount(table.DbTableName);
			}
			return count;
		}

		private int GetTotalItemsCount()
		{
			var count = 0;
			foreach (var table in SelectedLibraries)
			{
				count += resolveTableItemsCount(table);
			}
			return count;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged([CallerMemberName] string name = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}

	public class DbTableViewModel : INotifyPropertyChanged
	{
		private readonly DbLibTablesViewModel vm;

		private bool isChecked;

		public int ItemsCount { get; set; }

		public string DbTableName { get; set; }

		/// <summary>
		/// For a table "Orders" with 42 items this yields "Orders  -  42 items".
		/// </summary>
		public string DbTableNameWithItemsCount => $"{DbTableName}  -  {ItemsCount} items";

		public bool IsChecked
		{
			get => isChecked;
			set
			{
				isChecked = value;
				OnPropertyChanged("IsChecked");
			}
		}

		/// <summary>
		/// The true passed here is not used by the setter; assigning it only makes the parent
		/// recompute its state from all rows.
		/// </summary>
		public ICommand CheckCommand => new SelsaRix.UI.WPF.Commands.Command(() => { vm.EnableOk = true; });
		public DbTableViewModel(DbLibTablesViewModel vm) => this.vm = vm;

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged([CallerMemberName] string name = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

	}
}
