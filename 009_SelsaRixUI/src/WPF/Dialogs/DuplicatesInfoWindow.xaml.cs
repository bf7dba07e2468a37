/*
 * Shows a list of duplicate entries in a grid inside a WPF window, which can be owned by a native
 * window handle, and closes with a true or false dialog result. A shared constructor sets the
 * header, collapses the grid container when no list is given and clears all columns. Two typed
 * constructors chain into it and then add columns bound to the fields of their tuple items.
 * OpenLinkCommand opens a hyperlink's target through the shell. The OK command is enabled only
 * when the overwrite checkbox is hidden or OverwriteBOMs is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using ICommand = System.Windows.Input.ICommand;

namespace SelsaRix.UI.WPF.Dialogs
{
    /// <summary>
    /// Interaction logic for DuplicatesInfoWindow.xaml
    /// </summary>
    public partial class DuplicatesInfoWindow : Window
    {
        /// <summary>
        /// Gates the OK command only while the overwrite checkbox is visible, and only the
        /// four-field constructor shows it; it starts false until set from outside.
        /// </summary>
        public bool OverwriteBOMs { get; set; }

        /// <summary>
        /// Base constructor that both typed constructors chain into; a null list collapses the grid
        /// container but is still assigned as the ItemsSource.
        /// </summary>
        public DuplicatesInfoWindow(string headerText, IntPtr hwnd, IList items)
        {
            InitializeComponent();

            this.headerText.Text = headerText;
            this.gridContainer.Visibility = items == null ? Visibility.Collapsed : Visibility.Visible;
            this.grid.ItemsSource = items;
            // Ownership is set only for a non-zero handle, so the window can also be shown
            // unowned.
            if (hwnd != IntPtr.Zero)
            {
                WindowInteropHelper helper = new WindowInteropHelper(this);
                helper.Owner = hwnd;
            }
            // Runs before the chained constructor body, so each typed constructor adds its columns
            // to an empty set.
            grid.Columns.Clear();
        }

        /// <summary>
        /// For (Item1, Item2, Item3) tuples, Item3 becomes the file name column and Item1 becomes
        /// the link text whose target is Item2.
        /// </summary>
        public DuplicatesInfoWindow(string headerText, List<Tuple<string, string, string>> items, IntPtr hwnd)
            : this(headerText, hwnd, items)
        {
            // Create the 1st DataGridTextColumn.
            DataGridTextColumn col1Binding = new DataGridTextColumn();
            col1Binding.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            col1Binding.Binding = new System.Windows.Data.Binding("Item3");
            col1Binding.Header = "File Name";

            // Create the DataGridHyperlinkColumn.
            DataGridHyperlinkColumn col2Binding = new DataGridHyperlinkColumn();
            col2Binding.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            // ContentBinding supplies the visible text and Binding supplies the link address, so
            // the two tuple fields play different roles.
            col2Binding.ContentBinding = new System.Windows.Data.Binding("Item1");
            col2Binding.Binding = new System.Windows.Data.Binding("Item2");
            col2Binding.Header = "Part Number";

            grid.Columns.Add(col1Binding);
            grid.Columns.Add(col2Binding);
        }

        public DuplicatesInfoWindow(
            string headerText,
            List<Tuple<string, string, string, string>> items,
            IntPtr hwnd)
            : this(headerText, hwnd, items)
        {
            // Revealing the checkbox here is what makes the OK command depend on OverwriteBOMs.
            chbOverwriteBom.Visibility = Visibility.Visible;
            // Create the DataGridHyperlinkColumn.
            DataGridHyperlinkColumn col1Binding = new DataGridHyperlinkColumn();
            col1Binding.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            col1Binding.ContentBinding = new System.Windows.Data.Binding("Item1");
            col1Binding.Binding = new System.Windows.Data.Binding("Item2");
            col1Binding.Header = "Part Number";

            // Create the 2nd DataGridTextColumn.
            DataGridTextColumn col2Binding = new DataGridTextColumn();
            col2Binding.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            col2Binding.Binding = new System.Windows.Data.Binding("Item3");
            col2Binding.Header = "Local Configuration";

            // Create the 3rd DataGridTextColumn.
            DataGridTextColumn col3Binding = new DataGridTextColumn();
            col3Binding.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            col3Binding.Binding = new System.Windows.Data.Binding("Item4");
            col3Binding.Header = "SelsaRix Configuration";

            grid.Columns.Add(col1Binding);
            grid.Columns.Add(col2Binding);
            grid.Columns.Add(col3Binding);
        }

        public ICommand OpenLinkCommand => new UI.Commands.RelayCommand<object>(HyperlinkClicked, null);

        public ICommand CancelCommand => new UI.WPF.Commands.Command(() => DialogResult = false, null);

        /// <summary>
        /// With the checkbox visible and OverwriteBOMs false, can-execute returns false; without
        /// the checkbox, OK is always allowed.
        /// </summary>
        public ICommand OkCommand => new UI.WPF.Commands.Command(() => DialogResult = true, () => 
        {
            return this.chbOverwriteBom.Visibility == Visibility.Visible ?
                OverwriteBOMs : true;
        });

        /// <summary>
        /// Ignores any parameter that is not a Hyperlink, and does nothing when its NavigateUri is
        /// null or empty; otherwise the shell opens the address with its default handler.
        /// </summary>
        private void HyperlinkClicked(object sender)
        {
            if (sender is Hyperlink hl)
            {
                var navigateUrl = hl.NavigateUri?.ToString();
                if (!string.IsNullOrEmpty(navigateUrl))
                {
                    Process.Start(new ProcessStartInfo(navigateUrl) { UseShellExecute = true });
                }
            }
        }
    }
}
