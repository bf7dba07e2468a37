/*
 * Lets the user choose a category property and build a table that maps each property value to a
 * catalog and, optionally, to a property filter, all kept in a ConfigurationModel. LoadFormData
 * fills the property list and the grid from the model. The catalog combo column holds catalog ids
 * and shows catalog names, which come from the web service's catalog list. Grid events refresh the
 * combo lists on click, open them on entry and commit choices at once. Save checks the values for
 * duplicates, then SaveFormData writes the grid back into the same model before closing; Reset and
 * Cancel leave the model unchanged.
 */
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.SelsaRixGraph;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SelsaRix.UI.Forms
{
    public class CategorySelectorForm : Form
    {
        #region Constants
        private const int WM_SETREDRAW = 11;
        private const int ADMIN_PERMISSIONS = 7;
        #endregion

        #region imports
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, Int32 wMsg, bool wParam, Int32 lParam);
        #endregion

        #region fields
        /// <summary>
        /// Property names for the category combo box, sorted and materialised once in the
        /// constructor, so every reload binds the same list.
        /// </summary>
        private readonly IEnumerable<string> _properties;
        /// <summary>
        /// The model that LoadFormData reads and SaveFormData writes; nothing is written to it
        /// until Save passes the duplicate check.
        /// </summary>
        private readonly ConfigurationModel _configuration;
        private readonly SelsaRixWebService _api;
        private string _categoryProperty;
        #endregion

        #region constructor
        /// <summary>
        /// InitializeComponent must run first, because setting the label and LoadFormData both
        /// reach into the controls it creates.
        /// </summary>
        public CategorySelectorForm(ConfigurationModel configuration, SelsaRixWebService api, IEnumerable<string> properties)
        {
            InitializeComponent();
            _configuration = configuration;
            _api = api;
            _properties = properties.OrderBy(s => s).ToList();
            lblFormBody.Text = string.Format(Properties.Resources.msg_CategoryBodyText, ConfigurationHelper.GetSourceProductName(_configuration));
            LoadFormData();
        }
        #endregion

        #region event Handling
        /// <summary>
        /// Rebinding a combo column's DataSource on each click keeps its list current with the
        /// service and the templates. Rebinding resets the open editor's selection, so the selected
        /// item is read before and restored after. The remove button is then enabled for any row
        /// but the uncommitted new row.
        /// </summary>
        private void dataGridView1CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 1 && e.RowIndex != -1)
            {
                var current = dataGridView1.EditingControl as ComboBox;
                var editId = current?.SelectedItem;
                var column = dataGridView1.Columns[e.ColumnIndex] as DataGridViewComboBoxColumn;
                column.DataSource = GetCatalogs();
                if (current != null) { current.SelectedItem = editId; }

            }

            if (e.ColumnIndex == 2 && e.RowIndex != -1)
            {
                var current = dataGridView1.EditingControl as ComboBox;
                var editValue = current?.SelectedItem;
                var column = dataGridView1.Columns[e.ColumnIndex] as DataGridViewComboBoxColumn;
                column.DataSource = GetPropertyFilters();
                if (current != null) { current.SelectedItem = editValue; }

            }

            if (e.RowIndex == dataGridView1.NewRowIndex)
            {
                btnRemoveLine.Enabled = false;
                return;
            }

            btnRemoveLine.Enabled = true;

        }

        private void dataGridView1DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // A combobox cell whose value is not in its list raises this event - suppress the system error popup
            return;
        }

        private void dataGridView1CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // .NET's combo cell formats the catalog name its id stands for, Mono's the id itself, so
            // the name is put in here. FormattedValue, which Save reads, comes through here too.
            if (e.ColumnIndex != 1) { return; }
            var name = (catalogColumn.DataSource as List<NameValuePair<string>>)?.FirstOrDefault(c => c.Value == e.Value as string).Name;
            if (name != null) { e.Value = name; }
        }

        /// <summary>
        /// Binds the property list, rebuilds one grid row per saved mapping, then configures the
        /// catalog and filter columns. Rows are added before the catalog list is bound, so their
        /// ids are briefly not in any list, and the DataError handler silences that.
        /// </summary>
        private void LoadFormData()
        {
            cbProperties.DataSource = _properties;

            var categoryProperty = _configuration.CategoryProperty;
            if (_configuration.CategoryProperty != null)
            {
                cbProperties.SelectedItem = categoryProperty;
                _categoryProperty = categoryProperty;
            }

            if (_configuration.PropertyCatalogMapping != null && _configuration.PropertyCatalogMapping.Count > 0)
            {
                // Each mapping is read as [0] property value, [1] catalog id, [2] catalog name,
                // the same layout that GetDataGridFormattedTable writes.
                foreach (List<string> mapping in _configuration.PropertyCatalogMapping)
                {
                    var value = mapping[0]?.Trim();
                    var catalogId = mapping[1];
                    var catalogName = mapping[2];
                    // Filters are keyed by catalog name, not by property value: saved filter
                    // ["Books","T1"] gives every row whose catalog is named Books the filter T1,
                    // and with duplicate names the first entry wins.
                    var existingCatalogFilter = _configuration.CatalogPropertyFilterMapping.FirstOrDefault(c => string.Equals(c[0], catalogName));
                    var filter = existingCatalogFilter == null ? string.Empty : existingCatalogFilter[1];

                    var row = new DataGridViewRow();
                    DataGridViewCell c1 = new DataGridViewTextBoxCell();
                    c1.Value = value;
                    DataGridViewCell c2 = new DataGridViewComboBoxCell { ValueType = typeof(NameValuePair<string>) };
                    c2.Value = catalogId;
                    DataGridViewCell c3 = new DataGridViewComboBoxCell { ValueType = typeof(string) };
                    c3.Value = filter;
                    row.Cells.Add(c1);
                    row.Cells.Add(c2);
                    row.Cells.Add(c3);

                    dataGridView1.Rows.Add(row);
                }
            }

            var catalogColumn = dataGridView1.Columns[1] as DataGridViewComboBoxColumn;
            catalogColumn.ValueType = typeof(NameValuePair<string>);
            catalogColumn.DisplayMember = "Name";
            catalogColumn.ValueMember = "Value";
            // GetCatalogs returns null when no catalogs come back, so an empty list is bound
            // instead.
            catalogColumn.DataSource = GetCatalogs() ?? new List<NameValuePair<string>>();
            catalogColumn.DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton;
            catalogColumn.DefaultCellStyle = new DataGridViewCellStyle { ForeColor = System.Drawing.Color.Black, BackColor = System.Drawing.Color.White };

            var hasAdvancedCategoryFeatures = GetControlVisibility(ConfigurationControls.CategoryAdvancedFeatures);
            chbDisplayAdvancedFeatures.Visible = hasAdvancedCategoryFeatures;
            if (hasAdvancedCategoryFeatures)
            {
                var filterColumn = dataGridView1.Columns[2] as DataGridViewComboBoxColumn;
                filterColumn.ValueType = typeof(string);
                filterColumn.DataSource = GetPropertyFilters() ?? new List<string>();
                // The column and the check box take the same saved flag here, which
                // chbToggleAdvancedFeatures depends on to stay in step.
                filterColumn.Visible = _configuration.ShowCategoryAdvancedFeatures;
                chbDisplayAdvancedFeatures.Checked = _configuration.ShowCategoryAdvancedFeatures;
            }

            // Trigger resizing of inner window controls
            CategorySelectorFormResize(null, EventArgs.Empty);
        }

        /// <summary>
        /// Rows with a blank value or no shown catalog name are skipped, which drops the new row
        /// and any half-filled line. The value is trimmed here, so "Red " and "red" compare equal
        /// in the Save duplicate check.
        /// </summary>
        private List<List<string>> GetDataGridFormattedTable()
        {
            // Each entry: [0] property value, [1] catalog id, [2] catalog name

            var catalogData = new List<List<string>>();
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                var rowIdentifier = row.Cells[0].Value as string;
                var rowValue = row.Cells[1].Value as string;
                var rowDisplayValue = row.Cells[1].FormattedValue as string;
                if (string.IsNullOrWhiteSpace(rowIdentifier) || string.IsNullOrWhiteSpace(rowDisplayValue)) { continue; }

                var properties = new List<string> { rowIdentifier.Trim(), rowValue, rowDisplayValue };
                catalogData.Add(properties);
            }
            return catalogData;
        }

        /// <summary>
        /// Builds [catalog name, trimmed filter] pairs, matching the lookup in LoadFormData; rows
        /// missing a value, a catalog or a filter are skipped.
        /// </summary>
        private List<List<string>> GetFiltersFormattedTable()
        {
            var catalogFilters = new List<List<string>>();
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                var rowIdentifier = row.Cells[0].Value as string;
                var rowDisplayValue = row.Cells[1].FormattedValue as string;
                var filterValue = row.Cells[2].Value as string;
                if (string.IsNullOrWhiteSpace(rowIdentifier) || string.IsNullOrWhiteSpace(rowDisplayValue) || string.IsNullOrWhiteSpace(filterValue)) { continue; }

                var properties = new List<string> { rowDisplayValue, filterValue.Trim() };
                catalogFilters.Add(properties);
            }
            return catalogFilters;
        }

        /// <summary>
        /// When the check box is visible and unchecked, the saved filters are replaced by an empty
        /// list. When the check box is hidden, filters are still read from the hidden column, which
        /// holds the values loaded earlier.
        /// </summary>
        private void SaveFormData()
        {
            _configuration.CategoryProperty = cbProperties.SelectedItem as string;
            _configuration.PropertyCatalogMapping = GetDataGridFormattedTable();

            // Clear catalog filter assignments if advanced features are switched off.
            if (chbDisplayAdvancedFeatures.Visible)
            {
                _configuration.ShowCategoryAdvancedFeatures = chbDisplayAdvancedFeatures.Checked;
                if (!_configuration.ShowCategoryAdvancedFeatures)
                {
                    _configuration.CatalogPropertyFilterMapping = new List<List<string>>();
                    return;
                }
            }
            _configuration.CatalogPropertyFilterMapping = GetFiltersFormattedTable();
        }

        /// <summary>
        /// Undoes unsaved edits by reloading from the model. Redrawing is suspended around the
        /// clear and reload, so the grid is not painted row by row.
        /// </summary>
        private void btnResetClick(object sender, EventArgs args)
        {
            // Restore the saved category property
            var newCategory = cbProperties.SelectedItem as string;
            if (_configuration.CategoryProperty != newCategory)
            {
                _categoryProperty = _configuration.CategoryProperty;
                cbProperties.SelectedItem = _categoryProperty;
            }

            //Empty the datagrid!
            SuspendDrawing(dataGridView1);
            dataGridView1.Rows.Clear();
            LoadFormData();
            ResumeDrawing(dataGridView1);


        }

        /// <summary>
        /// Called on every catalog cell click, so each click makes a service call.
        /// </summary>
        private List<NameValuePair<string>> GetCatalogs()
        {
            List<GraphNode> catalogs;
            try
            {
                catalogs = _api.GetCatalogList(false);
            }
            catch (APIException)
            {
                // A failed call keeps the catalogs already shown, so the cells keep their names.
                return catalogColumn.DataSource as List<NameValuePair<string>>;
            }

            if (catalogs == null || catalogs.Count == 0) { return null; }
            // Only catalogs whose Permission equals ADMIN_PERMISSIONS are offered, sorted by name.
            // Returns null rather than an empty list when there are no catalogs, or when the call
            // fails before any were shown.
            return catalogs.Where(c => c.Permission == ADMIN_PERMISSIONS).Select(c => new NameValuePair<string>(c.Name, c.Id)).OrderBy(c => c.Name).ToList();
        }

        /// <summary>
        /// Template names become the filter choices; a null name becomes an empty string, so the
        /// list never holds null.
        /// </summary>
        private List<string> GetPropertyFilters()
        {
            return _configuration.Templates.Select(t => t.Name ?? string.Empty).ToList();
        }

        /// <summary>
        /// Splits the grid width into thirds, with the last third 5 pixels narrower: a width of 515
        /// gives 171, 171 and 166.
        /// </summary>
        private void CategorySelectorFormResize(object sender, EventArgs e)
        {
            var columnWidth = dataGridView1.Width;
            dataGridView1.Columns[0].Width = columnWidth / 3;
            dataGridView1.Columns[1].Width = columnWidth / 3;
            dataGridView1.Columns[2].Width = columnWidth / 3 - 5;
        }

        /// <summary>
        /// Records the selection as the list opens, before the user picks a new item.
        /// </summary>
        private void cbPropertiesDropDown(object sender, EventArgs args)
        {
            _categoryProperty = cbProperties.SelectedItem as string;
        }

        /// <summary>
        /// Entering a combo cell starts editing and drops the list down at once, so one click opens
        /// the choices instead of two.
        /// </summary>
        private void datagridviewCellEnter(object sender, DataGridViewCellEventArgs e)
        {
            bool isCellClick = e.RowIndex != -1 && e.ColumnIndex != -1;

            var grid = sender as DataGridView;
            if ((grid.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn) && isCellClick)
            {
                btnRemoveLine.Enabled = true;
                grid.BeginEdit(true);
                ((ComboBox)grid.EditingControl).DroppedDown = true;
            }
            return;

        }

        /// <summary>
        /// Commits each combo choice as soon as the cell turns dirty, so Value and FormattedValue
        /// are current when Save reads them, even if the cell still has focus.
        /// </summary>
        private void datagridviewCurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            dataGridView1.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        /// <summary>
        /// Compares values without regard to case after trimming. Yes in the warning returns to the
        /// grid to edit; No closes the form without saving.
        /// </summary>
        private void btnSaveCategoriesClick(object sender, EventArgs args)
        {
            var propertyIdentifiers = GetDataGridFormattedTable().Select(l => l[0].ToLower()).ToList();
            if (propertyIdentifiers.Count() != propertyIdentifiers.Distinct().Count())
            {
                var errorMessage = "You have several equal values. Please remove duplicates and try to save again. Press No to exit without saving.";
                if (DialogResult.Yes == MessageBox.Show(errorMessage, "[SelsaRix] - Duplicate values", MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
                {
                    return;
                }
                else
                {
                    Close();
                    return;
                }
            }

            SaveFormData();
            Close();
        }

        /// <summary>
        /// Row indices are gathered first, skipping the header (-1) and the new row. The rows are
        /// turned into a list before any removal, so removing one does not shift the indices of the
        /// rest. The button state then follows the cell selected after removal.
        /// </summary>
        private void btnRemoveLineClick(object sender, EventArgs args)
        {
            List<int> rowIndices = new List<int>();
            foreach (var c in dataGridView1.SelectedCells)
            {
                var index = ((DataGridViewCell)c).RowIndex;
                if (index >= 0 && index != dataGridView1.NewRowIndex) { rowIndices.Add(((DataGridViewCell)c).RowIndex); }
            }
            rowIndices.Distinct().Select(i => dataGridView1.Rows[i]).ToList().ForEach(row => dataGridView1.Rows.Remove(row));

            var firstCellIndex = dataGridView1.SelectedCells[0].RowIndex;
            if (firstCellIndex < 0 || firstCellIndex == dataGridView1.NewRowIndex)
            {
                btnRemoveLine.Enabled = false;
                return;
            }
            btnRemoveLine.Enabled = true;
        }

        private void btnClearAllClick(object sender, EventArgs args)
        {
            dataGridView1.Rows.Clear();
            btnRemoveLine.Enabled = false;
        }

        private void btnCancelClick(object sender, EventArgs args)
        {
            Close();
        }

        /// <summary>
        /// Flips the filter column on each click rather than reading Checked. It stays in step with
        /// the box only because LoadFormData sets both from the same flag.
        /// </summary>
        private void chbToggleAdvancedFeatures(object sender, EventArgs args)
        {
            var catalogPropertyFilterColumn = dataGridView1.Columns[2] as DataGridViewComboBoxColumn;
            if (catalogPropertyFilterColumn != null)
            {
                catalogPropertyFilterColumn.Visible = !catalogPropertyFilterColumn.Visible;
            }
        }

        /// <summary>
        /// Looks up ConfigurationControlVisibilityAttribute on the model's runtime type and takes
        /// the first one for the given control. A null model or no matching attribute gives false.
        /// </summary>
        private bool GetControlVisibility(ConfigurationControls control)
        {
            if (_configuration == null)
            {
                return false;
            }

            var configurationControlVisibility = _configuration.GetType().GetCustomAttributes(typeof(ConfigurationControlVisibilityAttribute), true).Select(a => (ConfigurationControlVisibilityAttribute)a).FirstOrDefault(a => a.Control.Equals(control));
            return configurationControlVisibility != null && configurationControlVisibility.Visible;
        }

        /// <summary>
        /// WM_SETREDRAW with false stops the control repainting until ResumeDrawing is called; the
        /// two calls are meant to be used as a pair.
        /// </summary>
        private void SuspendDrawing(Control parent)
        {
            SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
        }

        /// <summary>
        /// Turning redraw back on does not repaint what changed while it was off, so Refresh forces
        /// a full repaint.
        /// </summary>
        private void ResumeDrawing(Control parent)
        {
            SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
            parent.Refresh();
        }
        #endregion

        #region Windows Form Designer generated code
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lblFormHeader;
        private Label lblFormBody;
        private Button btnCancel;
        private Button btnSaveCategories;
        private Button btnReset;
        private ComboBox cbProperties;
        private DataGridView dataGridView1;
        private Button btnClearAll;
        private Button btnRemoveLine;
        private DataGridViewTextBoxColumn valueColumn;
        private DataGridViewComboBoxColumn catalogColumn;
        private DataGridViewComboBoxColumn propertyFilterColumn;
        private CheckBox chbDisplayAdvancedFeatures;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The grid columns are value, catalog and filter, in that order, and
        /// the handlers reach them by index 0, 1 and 2. Save is the accept button, so Enter
        /// triggers the duplicate check and save; Cancel is the cancel button, so Escape closes
        /// without saving. Both Resize and ResizeEnd recompute the column widths.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle headerCellStyle = new DataGridViewCellStyle();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.lblFormHeader = new Label();
            this.lblFormBody = new Label();
            this.btnSaveCategories = new Button();
            this.cbProperties = new ComboBox();
            this.dataGridView1 = new DataGridView();
            this.valueColumn = new DataGridViewTextBoxColumn();
            this.catalogColumn = new DataGridViewComboBoxColumn();
            this.propertyFilterColumn = new DataGridViewComboBoxColumn();
            this.btnCancel = new Button();
            this.btnReset = new Button();
            this.btnClearAll = new Button();
            this.btnRemoveLine = new Button();
            this.chbDisplayAdvancedFeatures = new CheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 84F));
            this.tableLayoutPanel1.Controls.Add(this.lblFormHeader, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblFormBody, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnSaveCategories, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.cbProperties, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.dataGridView1, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.btnCancel, 2, 8);
            this.tableLayoutPanel1.Controls.Add(this.btnReset, 2, 5);
            this.tableLayoutPanel1.Controls.Add(this.btnClearAll, 2, 6);
            this.tableLayoutPanel1.Controls.Add(this.btnRemoveLine, 2, 7);
            this.tableLayoutPanel1.Controls.Add(this.chbDisplayAdvancedFeatures, 1, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(7, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 8;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(606, 374);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lblFormHeader
            // 
            this.lblFormHeader.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.lblFormHeader, 2);
            this.lblFormHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lblFormHeader.Location = new System.Drawing.Point(5, 5);
            this.lblFormHeader.Margin = new Padding(5);
            this.lblFormHeader.Name = "lblFormHeader";
            this.lblFormHeader.Size = new System.Drawing.Size(307, 18);
            this.lblFormHeader.TabIndex = 3;
            this.lblFormHeader.Text = "SelsaRix Category and Catalog Assignment";
            // 
            // lblFormBody
            // 
            this.lblFormBody.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.lblFormBody, 3);
            this.lblFormBody.Dock = DockStyle.Fill;
            this.lblFormBody.Location = new System.Drawing.Point(5, 33);
            this.lblFormBody.Margin = new Padding(5);
            this.lblFormBody.Name = "lblFormBody";
            this.lblFormBody.Size = new System.Drawing.Size(596, 13);
            this.lblFormBody.TabIndex = 4;
            // 
            // btnSaveCategories
            // 
            this.btnSaveCategories.AutoSize = true;
            this.btnSaveCategories.ForeColor = System.Drawing.Color.Black;
            this.btnSaveCategories.Location = new System.Drawing.Point(3, 347);
            this.btnSaveCategories.Name = "btnSaveCategories";
            this.btnSaveCategories.Size = new System.Drawing.Size(149, 23);
            this.btnSaveCategories.TabIndex = 0;
            this.btnSaveCategories.Text = "Save Category Assignments";
            this.btnSaveCategories.UseVisualStyleBackColor = true;
            this.btnSaveCategories.Click += new EventHandler(this.btnSaveCategoriesClick);
            // 
            // cbProperties
            // 
            this.cbProperties.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbProperties.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.cbProperties.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.cbProperties.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbProperties.Location = new System.Drawing.Point(5, 56);
            this.cbProperties.Margin = new Padding(5);
            this.cbProperties.Name = "cbProperties";
            this.cbProperties.Size = new System.Drawing.Size(204, 21);
            this.cbProperties.TabIndex = 5;
            this.cbProperties.DropDown += new EventHandler(this.cbPropertiesDropDown);
            // 
            // dataGridView1
            // 
            this.dataGridView1.BackgroundColor = System.Drawing.Color.White;
            headerCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            headerCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 242, 204);
            headerCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            headerCellStyle.ForeColor = System.Drawing.Color.Black;
            headerCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            headerCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            headerCellStyle.WrapMode = DataGridViewTriState.True;
            this.dataGridView1.DefaultCellStyle = new DataGridViewCellStyle(this.dataGridView1.DefaultCellStyle) { ForeColor = System.Drawing.Color.Black, BackColor = System.Drawing.Color.White };
            this.dataGridView1.ColumnHeadersDefaultCellStyle = headerCellStyle;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] {
            this.valueColumn,
            this.catalogColumn,
            this.propertyFilterColumn});
            this.tableLayoutPanel1.SetColumnSpan(this.dataGridView1, 2);
            this.dataGridView1.Dock = DockStyle.Fill;
            this.dataGridView1.EnableHeadersVisualStyles = false;
            this.dataGridView1.Location = new System.Drawing.Point(3, 105);
            this.dataGridView1.Name = "dataGridView1";
            this.tableLayoutPanel1.SetRowSpan(this.dataGridView1, 3);
            this.dataGridView1.Size = new System.Drawing.Size(515, 236);
            this.dataGridView1.TabIndex = 7;
            this.dataGridView1.CellClick += new DataGridViewCellEventHandler(this.dataGridView1CellClick);
            this.dataGridView1.CellEnter += new DataGridViewCellEventHandler(this.datagridviewCellEnter);
            this.dataGridView1.CurrentCellDirtyStateChanged += new EventHandler(this.datagridviewCurrentCellDirtyStateChanged);
            this.dataGridView1.DataError += new DataGridViewDataErrorEventHandler(this.dataGridView1DataError);
            this.dataGridView1.CellFormatting += new DataGridViewCellFormattingEventHandler(this.dataGridView1CellFormatting);
            // 
            // valueColumn
            // 
            this.valueColumn.Frozen = true;
            this.valueColumn.HeaderText = "Value";
            this.valueColumn.Name = "valueColumn";
            // 
            // catalogColumn
            // 
            this.catalogColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.catalogColumn.HeaderText = "Catalog";
            this.catalogColumn.Name = "catalogColumn";
            this.catalogColumn.Resizable = DataGridViewTriState.False;
            this.catalogColumn.SortMode = DataGridViewColumnSortMode.Automatic;
            // 
            // propertyFilterColumn
            // 
            this.propertyFilterColumn.Visible = false;
            this.propertyFilterColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.propertyFilterColumn.HeaderText = "Property Filter";
            this.propertyFilterColumn.Name = "propertyFilterColumn";
            this.propertyFilterColumn.Resizable = DataGridViewTriState.False;
            this.propertyFilterColumn.SortMode = DataGridViewColumnSortMode.Automatic;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Left;
            this.btnCancel.ForeColor = System.Drawing.Color.Black;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(524, 347);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancelClick);
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(524, 105);
            this.btnReset.ForeColor = System.Drawing.Color.Black;
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(75, 23);
            this.btnReset.TabIndex = 2;
            this.btnReset.Text = "Reset";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new EventHandler(this.btnResetClick);
            // 
            // btnClearAll
            // 
            this.btnClearAll.Location = new System.Drawing.Point(524, 134);
            this.btnClearAll.ForeColor = System.Drawing.Color.Black;
            this.btnClearAll.Name = "btnClearAll";
            this.btnClearAll.Size = new System.Drawing.Size(75, 23);
            this.btnClearAll.TabIndex = 8;
            this.btnClearAll.Text = "Clear All";
            this.btnClearAll.UseVisualStyleBackColor = true;
            this.btnClearAll.Click += new EventHandler(this.btnClearAllClick);
            // 
            // btnRemoveLine
            // 
            this.btnRemoveLine.Location = new System.Drawing.Point(524, 163);
            this.btnRemoveLine.ForeColor = System.Drawing.Color.Black;
            this.btnRemoveLine.Name = "btnRemoveLine";
            this.btnRemoveLine.Size = new System.Drawing.Size(75, 23);
            this.btnRemoveLine.TabIndex = 8;
            this.btnRemoveLine.Text = "Remove line";
            this.btnRemoveLine.UseVisualStyleBackColor = true;
            this.btnRemoveLine.Click += new EventHandler(this.btnRemoveLineClick);
            // 
            // chbDisplayAdvancedFeatures
            // 
            this.chbDisplayAdvancedFeatures.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.chbDisplayAdvancedFeatures.Name = "displayAdvancedFeatures";
            this.chbDisplayAdvancedFeatures.TabIndex = 8;
            this.chbDisplayAdvancedFeatures.AutoSize = true;
            this.chbDisplayAdvancedFeatures.Margin = new Padding(5);
            this.chbDisplayAdvancedFeatures.Text = "Display advanced features";
            this.chbDisplayAdvancedFeatures.CheckAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.chbDisplayAdvancedFeatures.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.chbDisplayAdvancedFeatures.Appearance = Appearance.Normal;
            this.chbDisplayAdvancedFeatures.UseVisualStyleBackColor = true;
            this.chbDisplayAdvancedFeatures.Click += new EventHandler(this.chbToggleAdvancedFeatures);
            // 
            // CategorySelectorForm
            // 
            this.AcceptButton = this.btnSaveCategories;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(620, 378);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = UIHelper.AppIcon.Value;
            this.Margin = new Padding(4);
            this.MinimumSize = new System.Drawing.Size(520, 320);
            this.Name = "CategorySelectorForm";
            this.Padding = new Padding(7, 0, 7, 4);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "[SelsaRix] - Category and Catalog assignment";
            this.ResizeEnd += new EventHandler(this.CategorySelectorFormResize);
            this.Resize += new EventHandler(this.CategorySelectorFormResize);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
