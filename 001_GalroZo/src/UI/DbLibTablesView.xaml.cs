/*
 * Asks the user to choose tables from a database library document. ShowTableSelectionDialog reads
 * the table names and builds the view with a callback that counts the items per table, plus an
 * item limit. It shows the view modally and returns the chosen tables, or null when the dialog is
 * cancelled or nothing usable is selected. The view model kept in DataContext holds the selection,
 * and GetSelectedTable reads it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using EDP;
using GalroZo.Source_Code;
using GalroZo.UI.ViewModels;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.UI;
using SelsaRix.UI.WPF.Converters;

namespace GalroZo.UI;

/// <summary>
/// Interaction logic for DbLibTablesView.xaml
/// </summary>
public partial class DbLibTablesView : Window
{
    /// <summary>
    /// Returns null in two cases: a cancelled dialog, without any message, and an empty or null
    /// selection, after a warning. The pnGeneration flag changes only the window title.
    /// </summary>
    public static IEnumerable<string> ShowTableSelectionDialog(IDocument document, ConfigurationModel cfg, List<string> savedTables = null, string selectedDatabase = null, string optionalMessage = null, bool pnGeneration = false)
    {
        var tables = new PropertiesExtractor().GetDbLibTableNames(document);

        // Counts are not computed here. The lambda runs a new PropertiesExtractor query each time
        // the view model asks about a table.
        var libTablesView = new DbLibTablesView(document.DM_FileName(), tables.ToList(),
                        (table) => new PropertiesExtractor().GetItemsCountForTable(document, table), 
                        GetItemsLimit(cfg), 
                        cfg.UseCategories, 
                        savedTables, 
                        selectedDatabase, 
                        optionalMessage);

        libTablesView.Title =
            !pnGeneration ? "[SelsaRix] - DBLib Table Selector" : "[SelsaRix] - DBLib Table Selector for part number generation";

        // ShowDialog returns bool?, so both false and null count as cancellation.
        if (libTablesView.ShowDialog() != true)
        {
            return null;
        }

        var selectedTable = libTablesView.GetSelectedTable();
        if (selectedTable == null || selectedTable.Count() == 0)
        {
            UIHelper.ShowWarningMessage($"Failed to retrieve table name for '{document.DM_FileName()}'.",
                "Catalog creation failure", false);
            return null;
        }

        return selectedTable;
    }

    /// <summary>
    /// Asks the inventory API for its maximum item count. If that call throws for any reason, the
    /// exception is swallowed and 20000 is used.
    /// </summary>
    private static int GetItemsLimit(ConfigurationModel cfg)
    {
        try
        {
            return SelsaRix.GarmeTia.Utils.GetInventoryMaxItemsCount(cfg.UrlApi);
        }
        catch { }

        return 20000;
    }

    public DbLibTablesView(string dbName, List<string> tables, Func<string, int> resolveTableItemsCount, int itemsLimit, bool useCategoriesEnabled, List<string> selectedTables, string selectedDatabase, string optionalMessage)
    {
        InitializeComponent();
        var icon = new IconToImageSourceConverter().Convert(SelsaRix.UI.Properties.Resources.selsaRix, typeof(System.Drawing.Icon), null,  System.Globalization.CultureInfo.CurrentCulture) as ImageSource;
        if (icon != null)
        {
            Icon = icon ;
        }

        var viewModel = new DbLibTablesViewModel(this, 
                                                 dbName,
                                                 tables, 
                                                 resolveTableItemsCount, 
                                                 itemsLimit, 
                                                 useCategoriesEnabled, 
                                                 selectedTables: selectedTables, 
                                                 selectedDatabase: selectedDatabase);
        viewModel.OptionalMessage = optionalMessage;
        DataContext = viewModel;
    }
    
    /// <summary>
    /// Returns the view model's SelectedLibraries, which can hold more than one table despite the
    /// method's name.
    /// </summary>
    public IEnumerable<string> GetSelectedTable()
    {
        var viewModel = DataContext as DbLibTablesViewModel;
        return viewModel.SelectedLibraries;
    }
}
