/*
 * Presents export preview settings as key-value rows in a grid and closes with a true result when
 * confirmed. The base constructor sets the title and fills the grid from a dictionary, dropping
 * entries whose value is null. The IPreviewInfo constructor chains into it and keeps the preview
 * object. This lets the settings button run a callback and rebuild the grid from a fresh
 * dictionary. Clicking a cell whose text is exactly "Update" recolors it and opens the stored link
 * through the shell.
 */
using SelsaRix.UI.Previews;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SelsaRix.UI.WPF.Dialogs
{
    /// <summary>
    /// Interaction logic for ImportPreviewForm.xaml
    /// </summary>
    public partial class ImportPreviewForm : Window
    {
        private readonly Action onSettingsClicked;
        private readonly string activeCellLink;
        private readonly IPreviewInfo preview;

        public ImportPreviewForm(object previewInformation, bool canProceed, string title = "[SelsaRix]: Preview export settings", bool lockerFile = false)
        {
            InitializeComponent();
            Title = title;

            // The as cast yields null for anything that is not an IDictionary<string, object>.
            UpdateGrid(previewInformation as IDictionary<string, object>);
        }

        /// <summary>
        /// The title is built from the preview's tool name and version, and status becomes the
        /// default button's text.
        /// </summary>
        public ImportPreviewForm(IPreviewInfo preview, Action onSettingsClicked, string status, string activeCellLink) : 
            this(preview.GetPreviewAsDictionary(), true, $"[SelsaRix]: BOM Export Settings. {preview.GetCadToolName()}. Version: {preview.GetCadToolVersion()}", false)
        {
            this.preview = preview;
            this.onSettingsClicked = onSettingsClicked;
            this.activeCellLink = activeCellLink;
            // Set the text to the button
            this.defaultBtn.Content = status;
        }

        /// <summary>
        /// Reacts only when the click source is a TextBlock reading exactly "Update"; the opened
        /// link is the one passed at construction, not one read from the cell.
        /// </summary>
        private void DataGridCell_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (string.Equals((e.Source as TextBlock)?.Text, "Update"))
            {
                BrushConverter converter = new BrushConverter();
                (e.Source as TextBlock).Foreground = (Brush)converter.ConvertFrom("#9639c1");

                using (var linkToCatalog = new Process())
                {
                    linkToCatalog.StartInfo = new ProcessStartInfo(activeCellLink)
                    {
                        UseShellExecute = true
                    };
                    linkToCatalog.Start();
                }
            }
        }

        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnSettingsClicked(object sender, RoutedEventArgs e)
        {
            onSettingsClicked?.Invoke();
            // Re-reads the dictionary after the callback so settings changes show in the grid;
            // this needs preview, which only the second constructor sets.
            UpdateGrid(preview.GetPreviewAsDictionary());
            Keyboard.ClearFocus();
        }

        private void UpdateGrid(IDictionary<string, object> previewInformation)
        {
            // The filter is lazy, so it is evaluated whenever the grid enumerates its source.
            gridobj.ItemsSource = previewInformation.Where(i => i.Value != null);
        }
    }
}
