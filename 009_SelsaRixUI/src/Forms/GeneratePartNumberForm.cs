/*
 * Modal WinForms dialog that collects the settings for generating part numbers: a catalog fetched
 * from the web service, where to store the value, and assembly-structure options. The constructor
 * stores its inputs, builds the controls, then fills them from the configuration model and the
 * catalog list. The configuration's runtime type decides, through visibility attributes, which
 * checkboxes are shown. Checkbox handlers keep the options consistent: the structure sub-options
 * follow the structure checkbox, and creating new items excludes overwriting renamed files. On
 * Generate, SaveFormData copies the choices into the public properties and writes storage and
 * catalog back into the configuration, for the caller to read once the dialog returns OK.
 */
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.SelsaRixGraph;
using SelsaRix.UI.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SelsaRix.UI.Forms
{
    public class GeneratePartNumberForm : Form
    {
        /// <summary>
        /// Selected catalog id
        /// </summary>
        public string SelectedCatalogId { get; private set; }
        /// <summary>
        /// Selected catalog name
        /// </summary>
        public string SelectedCatalogName { get; private set; }

        /// <summary>
        /// Set only by SaveFormData, so this and the following result properties are meaningful
        /// only after the Generate button closed the dialog.
        /// </summary>
        public bool GetPNForAssyStructure { get; private set; }

        public bool RecurseIntoAssyStructure { get; private set; }

        public bool CreateNewItems { get; private set; }

        public bool OverwriteRenamedFiles { get; private set; }

        /// <summary>
        /// When true and a starting catalog was found, the catalog combo box is locked to that
        /// catalog.
        /// </summary>
        private readonly bool _disableCatalogSelection;
        /// <summary>
        /// Private field for configuration model
        /// </summary>
        private ConfigurationModel _configuration;
        /// <summary>
        /// Private field for api instance
        /// </summary>
        private SelsaRixWebService _api;

        /// <summary>
        /// Catalog name that, when it matches a fetched catalog ignoring case, wins over the
        /// catalog saved in the configuration.
        /// </summary>
        private string _defaultItem;
        /// <summary>
        /// Storage choices offered in the storage combo box, in this order.
        /// </summary>
        private List<PartNumberStorage> _storages;
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lblCmdDescription;
        private Label lblCatalogs;
        private ComboBox cbCatalogs;
        private Label lblPnStorage;
        private ComboBox cbPnStorage;
        private Button btnCancel;
        private Button btnGeneratePn;
        private Label lblFormTitle;
        private CheckBox chbGetPNForAssyStructure;
        private CheckBox chbRecurseIntoAllSubAssemblies;
        private CheckBox chbCreateNewItems;
        private CheckBox chbOverwriteRenamedFiles;
        /// <summary>
        /// Whether the structure checkbox may be enabled at all.
        /// </summary>
        private bool _isAssm;
        private ToolTip toolTipTemplateName;
        /// <summary>
        /// Replaces the words "Part Number" in storage display names.
        /// </summary>
        private string _pnPropName;

        public GeneratePartNumberForm(
            ConfigurationModel configuration,
            SelsaRixWebService api,
            string defaultItem,
            List<PartNumberStorage> storages,
            bool isAssm,
            string pnPropName,
            bool disableCatalogSelection = false)
        {
            _configuration = configuration;
            _api = api;
            _defaultItem = defaultItem;
            _storages = storages;
            _isAssm = isAssm;
            _pnPropName = pnPropName;
            _disableCatalogSelection = disableCatalogSelection;
            // The fields must be assigned first, because InitializeComponent reads _configuration
            // for the description text and for the visibility of the renamed-files checkbox.
            InitializeComponent();

            // Runs after InitializeComponent because it sets state on the controls created there.
            FillFormData();

            toolTipTemplateName
                .SetToolTip(
                    chbGetPNForAssyStructure,
                    "Generate part number for first level of assembly structure");

            toolTipTemplateName
                .SetToolTip(
                    chbRecurseIntoAllSubAssemblies,
                    "Generate part numbers for entire assembly structure");

            toolTipTemplateName
                .SetToolTip(
                    chbCreateNewItems,
                    "Assign new part number to files with existing part numbers.");

            toolTipTemplateName
                .SetToolTip(
                    chbOverwriteRenamedFiles,
                    "Assign new part number to files with existing part numbers which you have copied or created via a PakNGo.");
        }

        /// <summary>
        /// Method for fill form information
        /// </summary>
        private void FillFormData()
        {
            if (_configuration == null)
            {
                return;
            }

            // Check if active document is assembly
            chbGetPNForAssyStructure.Enabled = _isAssm;

            // The structure checkbox starts unchecked here, so the create-new option starts
            // disabled until SetControlsVisibility or the user checks it.
            chbCreateNewItems.Enabled = chbGetPNForAssyStructure.Checked;

            try
            {
                // The order matters: SetControlsVisibility may force the structure checkbox on,
                // and FillStoragesData then re-enables it for assemblies.
                SetControlsVisibility();
                FillStoragesData();
                FillCatalogData();
            }
            catch (APIUnauthorizedException)
            {
                // An APIUnauthorizedException raised while filling the storages or catalogs shows
                // the auth error, then closes the dialog with Abort so the caller can tell it
                // apart from Cancel.
                UIHelper.ShowConfigurationError(
                    Resources.msg_AuthTitle,
                    Resources.msg_AuthDetailsWrong,
                    _configuration);

                DialogResult = DialogResult.Abort;
                Close();
            }
        }

        private void SetControlsVisibility()
        {
            // A checkbox without a matching visibility attribute is hidden, since
            // GetControlVisibility returns false by default.
            bool isGetPNForAssyStructureControlVisible = GetControlVisibility(ConfigurationControls.GeneratePartNumberForAssyStructure);
            chbGetPNForAssyStructure.Visible = isGetPNForAssyStructureControlVisible;
            if (!isGetPNForAssyStructureControlVisible)
            {
                // When users cannot see the option, structure generation is forced on; this fires
                // chbGetPNForAssyStructure_Changed, which enables the recurse and create-new
                // checkboxes.
                chbGetPNForAssyStructure.Checked = true;
            }

            bool isRecurseIntoAllSubAssembliesControlVisible = GetControlVisibility(ConfigurationControls.RecurseIntoAllSubAssemblies);
            chbRecurseIntoAllSubAssemblies.Visible = isRecurseIntoAllSubAssembliesControlVisible;

            bool isCreateNewPartNumbersControlVisible = GetControlVisibility(ConfigurationControls.CreateNewPartNumbers);
            chbCreateNewItems.Visible = isCreateNewPartNumbersControlVisible;

            if (_configuration is ConfigurationModelAltium)
            {
                lblPnStorage.Visible = false;
                cbPnStorage.Visible = false;
            }
        }

        /// <summary>
        /// Private method for correcting display name
        /// </summary>
        /// <param name="displayName">Input display name</param>
        /// <returns>Corrected display name</returns>
        private string GetCorrectDisplayName(string displayName)
        {
            // Case-sensitive substring replacement; for example "Save Part Number to model" with a
            // property name of "Drawing No" becomes "Save Drawing No to model".
            return displayName.Replace("Part Number", _pnPropName);
        }

        /// <summary>
        /// Private method for create propery table for Storage combo box
        /// And set selected value index from configuration
        /// </summary>
        private void FillStoragesData()
        {
            if (string.IsNullOrEmpty(_configuration.PartNumberStorage))
            {
                // Writes the default back into the configuration so that StringToStorage below
                // never receives an empty name.
                _configuration.PartNumberStorage = PartNumberStorage.Document.GetDisplayName();
            }


            var storages = _storages
                .Select(i => new ComboboxItem<PartNumberStorage>(i, GetCorrectDisplayName(i.GetDisplayName())))
                .ToList();

            cbPnStorage.DataSource = storages;
            cbPnStorage.SelectedIndex = storages
                .FindIndex(t => t.Value == StringToStorage(_configuration.PartNumberStorage));

            // A saved storage that is not among the offered choices falls back to the first item.
            if (cbPnStorage.SelectedIndex == -1)
            {
                cbPnStorage.SelectedIndex = 0;
            }

            // Invoked directly so the assembly check runs once the list is bound; the handler
            // ignores its arguments, so nulls are passed.
            cbPnStorage_SelectedItemChanged(null, null);
        }

        /// <summary>
        /// Private method for create propery table for Catalogs combo box
        /// And set selected value index from configuration
        /// </summary>
        private void FillCatalogData()
        {
            var dataSource = GetCatalogs();
            // IsEmpty means only the blank placeholder came back, so there is nothing to generate
            // from and the combo box stays unbound.
            if (dataSource.IsEmpty)
            {
                btnGeneratePn.Enabled = false;
                return;
            }

            cbCatalogs.DisplayMember = "Name";
            cbCatalogs.ValueMember = "Id";
            cbCatalogs.DataSource = dataSource.Catalogs;
            // Set default catalog if addin provides default path
            // or empty catalog to select as default
            var catalog = dataSource.Catalogs.FirstOrDefault(c => c.Name.Equals(_configuration.SelectedCatalog));
            // The saved catalog is matched case-sensitively, while the default item is matched
            // ignoring case and replaces it only when found.
            if (!string.IsNullOrEmpty(_defaultItem))
            {
                var defCatalog = dataSource
                    .Catalogs
                    .FirstOrDefault(i => i.Name
                    .Equals(_defaultItem, StringComparison.InvariantCultureIgnoreCase));

                if (defCatalog != null)
                {
                    catalog = defCatalog;
                }
            }

            cbCatalogs.SelectedItem = catalog;

            // Locking only when a catalog was resolved keeps the user from being stuck with no
            // selection.
            if (_disableCatalogSelection && catalog != null)
            {
                cbCatalogs.Enabled = false;
            }
        }

        private void CbCatalogs_SelectedIndexChanged(object sender, EventArgs e)
        {
            var cat = cbCatalogs.SelectedItem as GraphNode;
            if (cat == null) return;

            // The blank placeholder from GetCatalogs has an empty name, so choosing it disables
            // Generate; a null selection leaves the button state unchanged.
            if (string.IsNullOrEmpty(cat.Name))
            {
                btnGeneratePn.Enabled = false;
                return;
            }

            btnGeneratePn.Enabled = true;
        }

        /// <summary>
        /// MMethod for save form information
        /// </summary>
        private void SaveFormData()
        {
            if (_configuration == null)
            {
                return;
            }

            SelectedCatalogId = (cbCatalogs.SelectedItem as GraphNode)?.Id;
            SelectedCatalogName = (cbCatalogs.SelectedItem as GraphNode)?.Name;
            GetPNForAssyStructure = chbGetPNForAssyStructure.Checked;
            RecurseIntoAssyStructure = chbRecurseIntoAllSubAssemblies.Checked;
            CreateNewItems = chbCreateNewItems.Checked;
            OverwriteRenamedFiles = chbOverwriteRenamedFiles.Checked;
            // Stored as the display name, which StringToStorage maps back to the enum the next
            // time the form opens.
            _configuration.PartNumberStorage = ((cbPnStorage.SelectedItem as ComboboxItem<PartNumberStorage>)
                .Value).GetDisplayName();

            // Saved by name because FillCatalogData looks up the saved catalog by name, not by id.
            _configuration.SelectedCatalog = SelectedCatalogName;
        }

        /// <summary>
        /// Method for process Submit button
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void btnGeneratePn_Click(object sender, EventArgs e)
        {
            // Set before SaveFormData so the caller sees OK once the properties are filled.
            DialogResult = DialogResult.OK;
            SaveFormData();
            Close();
        }

        /// <summary>
        /// Method for process Cancel button
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // btnCancel has DialogResult.Cancel in the designer, so closing here returns Cancel.
            Close();
        }

        private class CatalogsCollection
        {
            /// <summary>
            /// Counts the blank placeholder that GetCatalogs always adds, so one entry means the
            /// service returned no catalogs.
            /// </summary>
            public bool IsEmpty => Catalogs.Count == 1;

            public List<GraphNode> Catalogs { get; }

            public CatalogsCollection(List<GraphNode> catalogs)
            {
                Catalogs = catalogs;
            }
        }

        private void cbCatalogs_DropDown(object sender, EventArgs e)
        {
            // The id is read before rebinding, because replacing the data source changes the
            // selection.
            var selectedId = cbCatalogs.SelectedValue;
            var dataSource = GetCatalogs();
            if (dataSource.IsEmpty)
            {
                btnGeneratePn.Enabled = false;
                return;
            }

            // The list is fetched again each time the drop-down opens; the previous choice is kept
            // by id, and becomes null if that catalog is gone. When nothing is returned, the old
            // list stays and Generate is disabled.
            var selected = dataSource.Catalogs.FirstOrDefault(c => object.Equals(c.Id, selectedId));
            cbCatalogs.DataSource = dataSource.Catalogs;
            cbCatalogs.SelectedItem = selected;
            cbCatalogs.DisplayMember = "Name";
            cbCatalogs.ValueMember = "Id";
        }
        /// <summary>
        /// Event handler for Get PN For Assy Structure checkbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chbGetPNForAssyStructure_Changed(object sender, EventArgs e)
        {
            // Unchecking clears both sub-options, so RecurseIntoAssyStructure and CreateNewItems
            // can only be true together with GetPNForAssyStructure. Clearing create-new also fires
            // its handler, which re-enables the renamed-files checkbox.
            if (!chbGetPNForAssyStructure.Checked)
            {
                chbRecurseIntoAllSubAssemblies.Checked = false;
                chbCreateNewItems.Checked = false;
            }
            chbRecurseIntoAllSubAssemblies.Enabled = chbGetPNForAssyStructure.Checked;
            chbCreateNewItems.Enabled = chbGetPNForAssyStructure.Checked;
        }

        /// <summary>
        /// Enables available controls when storage is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbPnStorage_SelectedItemChanged(
            object sender,
            EventArgs e)
        {
            // Only ever enables; for a part document it leaves the checkbox disabled as
            // FillFormData set it.
            if (_isAssm)
            {
                chbGetPNForAssyStructure.Enabled = true;
            }
        }

        private void ChbCreateNewItems_CheckStateChanged(object sender, EventArgs e)
        {
            // Creating new numbers for every item and overwriting renamed files are mutually
            // exclusive, so checking one clears and locks the other.
            if (chbCreateNewItems.Checked)
            {
                chbOverwriteRenamedFiles.Checked = false;
                chbOverwriteRenamedFiles.Enabled = false;
            }
            else
            {
                chbOverwriteRenamedFiles.Enabled = true;
            }
        }

        /// <summary>
        /// Private method for getting cataslogs
        /// </summary>
        /// <returns>List of catalogs objects</returns>
        private CatalogsCollection GetCatalogs()
        {
            //Request API for getting catalogs
            List<GraphNode> catalogs = new List<GraphNode>()
            {
                new GraphNode()
                {
                    // Blank placeholder entry; its empty name sorts ahead of any non-empty name,
                    // so after ordering it sits first and acts as the "nothing selected" item.
                    Name = string.Empty,
                    Id = string.Empty,
                }
            };

            try
            {
                // A null result leaves only the placeholder, which callers see as IsEmpty.
                var getCatalogResult = _api.GetCatalogListByParam(true);

                if (getCatalogResult != null)
                {
                    catalogs.AddRange(getCatalogResult);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return new CatalogsCollection(catalogs.OrderBy(p => p.Name).ToList());
        }

        private bool GetControlVisibility(ConfigurationControls control)
        {
            if (_configuration == null)
            {
                return false;
            }
            // Attributes are read from the configuration's runtime type, including inherited ones;
            // the first attribute for the control decides, and a missing attribute means hidden.
            return
                _configuration.GetType().GetCustomAttributes(typeof(ConfigurationControlVisibilityAttribute), true)
                .Select(a => (ConfigurationControlVisibilityAttribute)a)
                .FirstOrDefault(a => a.Control.Equals(control))
                ?.Visible ?? false;
        }
        /// <summary>
        /// Method converting name to enum item for storage
        /// </summary>
        /// <param name="storageName">Enum item name</param>
        /// <returns>Enum item</returns>
        private PartNumberStorage StringToStorage(string storageName)
        {
            // Item is the fallback for any name that matches none of the other display names; the
            // comparison is exact and case-sensitive.
            var result = PartNumberStorage.Item;

            if (storageName.Equals(PartNumberStorage.Model.GetDisplayName()))
            {
                result = PartNumberStorage.Model;
            }
            else if (storageName.Equals(PartNumberStorage.Document.GetDisplayName()))
            {
                result = PartNumberStorage.Document;
            }
            else if (storageName.Equals(PartNumberStorage.Other.GetDisplayName()))
            {
                result = PartNumberStorage.Other;
            }

            return result;
        }

        private void GeneratePartNumberForm_Load(object sender, EventArgs e)
        {
            // Replaces the designer's fixed drop-down width with the width of the widest item.
            cbPnStorage.DropDownWidth = ResolveDropDownWidth(cbPnStorage);
        }

        /// <summary>
        /// Measures the text each item's ToString returns with a throwaway label's PreferredWidth
        /// and keeps the maximum; an empty list gives 0.
        /// </summary>
        private int ResolveDropDownWidth(ComboBox myCombo)
        {
            int maxWith = 0;
            int wordWidth = 0;

            System.Windows.Forms.Label tempLabel = new System.Windows.Forms.Label();
            foreach (var obj in myCombo.Items)
            {
                tempLabel.Text = obj.ToString();
                wordWidth = tempLabel.PreferredWidth;
                if (wordWidth > maxWith)
                    maxWith = wordWidth;
            }
            tempLabel.Dispose();

            return maxWith;
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns the tooltip, so disposing it releases the tooltip as
            // well.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Supplies the sentence appended to the description label, chosen by the configuration's
        /// UseCategories flag.
        /// </summary>
        private string GetCategoriesInfo()
        {
            if (!_configuration.UseCategories)
            {
                return "Category values will not be respected.";
            }
            return "Category values will be respected.";
        }

        /// <summary>
        /// Builds a table layout with the title and description spanning both columns, a fixed
        /// 5-pixel spacer row, catalog and storage rows, four checkboxes and the two buttons. The
        /// renamed-files checkbox is shown only for the SolidWorks add-in configuration.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTipTemplateName = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblCmdDescription = new System.Windows.Forms.Label();
            this.cbCatalogs = new System.Windows.Forms.ComboBox();
            this.lblPnStorage = new System.Windows.Forms.Label();
            this.cbPnStorage = new System.Windows.Forms.ComboBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnGeneratePn = new System.Windows.Forms.Button();
            this.lblCatalogs = new System.Windows.Forms.Label();
            this.lblFormTitle = new System.Windows.Forms.Label();
            this.chbGetPNForAssyStructure = new System.Windows.Forms.CheckBox();
            this.chbRecurseIntoAllSubAssemblies = new System.Windows.Forms.CheckBox();
            this.chbCreateNewItems = new System.Windows.Forms.CheckBox();
            this.chbOverwriteRenamedFiles = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolTipTemplateName
            // 
            this.toolTipTemplateName.ShowAlways = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.lblFormTitle, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblCmdDescription, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblCatalogs, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.cbCatalogs, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblPnStorage, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.cbPnStorage, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.chbGetPNForAssyStructure, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.chbRecurseIntoAllSubAssemblies, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.chbCreateNewItems, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.chbOverwriteRenamedFiles, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.btnCancel, 1, 9);
            this.tableLayoutPanel1.Controls.Add(this.btnGeneratePn, 0, 9);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(7, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 9;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // lblCmdDescription
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.lblCmdDescription, 2);
            this.lblCmdDescription.Location = new System.Drawing.Point(5, 33);
            this.lblCmdDescription.Size = new System.Drawing.Size(440, 45);
            this.lblCmdDescription.Margin = new System.Windows.Forms.Padding(5);
            this.lblCmdDescription.Name = "lblCmdDescription";
            this.lblCmdDescription.TabIndex = 1;
            this.lblCmdDescription.Text = "This command will generate a part number from SelsaRix based on the Catalog selection below. The Catalog must have part Automatic part number generation enabled in the Catalog Part Number Setup. " +
                    GetCategoriesInfo();
            // 
            // cbCatalogs
            // 
            this.cbCatalogs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.cbCatalogs.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cbCatalogs.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbCatalogs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCatalogs.Location = new System.Drawing.Point(228, 87);
            this.cbCatalogs.Margin = new System.Windows.Forms.Padding(5);
            this.cbCatalogs.Name = "cbCatalogs";
            this.cbCatalogs.Size = new System.Drawing.Size(213, 21);
            this.cbCatalogs.TabIndex = 3;
            this.cbCatalogs.DropDown += new System.EventHandler(this.cbCatalogs_DropDown);
            this.cbCatalogs.SelectedIndexChanged += new System.EventHandler(this.CbCatalogs_SelectedIndexChanged);
            // 
            // lblPnStorage
            // 
            this.lblPnStorage.AutoSize = true;
            this.lblPnStorage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPnStorage.Location = new System.Drawing.Point(5, 118);
            this.lblPnStorage.Margin = new System.Windows.Forms.Padding(5);
            this.lblPnStorage.Name = "lblPnStorage";
            this.lblPnStorage.TabIndex = 4;
            this.lblPnStorage.Text = "Where to save part number value:";
            // 
            // cbPnStorage
            // 
            this.cbPnStorage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.cbPnStorage.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cbPnStorage.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbPnStorage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPnStorage.Location = new System.Drawing.Point(228, 118);
            this.cbPnStorage.Margin = new System.Windows.Forms.Padding(5);
            this.cbPnStorage.Name = "cbPnStorage";
            this.cbPnStorage.DropDownWidth = 350;
            this.cbPnStorage.Size = new System.Drawing.Size(213, 21);
            this.cbPnStorage.TabIndex = 5;
            this.cbPnStorage.SelectedValueChanged += new System.EventHandler(this.cbPnStorage_SelectedItemChanged);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(368, 172);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 28);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnGeneratePn
            // 
            this.btnGeneratePn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnGeneratePn.ForeColor = System.Drawing.Color.Black;
            this.btnGeneratePn.Location = new System.Drawing.Point(3, 172);
            this.btnGeneratePn.Name = "btnGeneratePn";
            this.btnGeneratePn.Size = new System.Drawing.Size(127, 28);
            this.btnGeneratePn.TabIndex = 7;
            this.btnGeneratePn.Text = "Generate Part Number";
            this.btnGeneratePn.UseVisualStyleBackColor = true;
            this.btnGeneratePn.Click += new System.EventHandler(this.btnGeneratePn_Click);
            // 
            // lblCatalogs
            // 
            this.lblCatalogs.AutoSize = true;
            this.lblCatalogs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblCatalogs.Location = new System.Drawing.Point(5, 87);
            this.lblCatalogs.Margin = new System.Windows.Forms.Padding(5);
            this.lblCatalogs.Name = "lblCatalogs";
            this.lblCatalogs.TabIndex = 2;
            this.lblCatalogs.Text = "Catalog to assign next part number from:";
            // 
            // lblFormTitle
            // 
            this.lblFormTitle.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.lblFormTitle, 2);
            this.lblFormTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblFormTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFormTitle.Location = new System.Drawing.Point(5, 5);
            this.lblFormTitle.Margin = new System.Windows.Forms.Padding(5);
            this.lblFormTitle.Name = "lblFormTitle";
            this.lblFormTitle.TabIndex = 8;
            this.lblFormTitle.Text = "Generate next part number from SelsaRix";
            // 
            // chbGetPNForAssyStructure
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.chbGetPNForAssyStructure, 2);
            this.chbGetPNForAssyStructure.AutoSize = true;
            this.chbGetPNForAssyStructure.Cursor = System.Windows.Forms.Cursors.Hand;
            this.chbGetPNForAssyStructure.Location = new System.Drawing.Point(3, 147);
            this.chbGetPNForAssyStructure.Name = "chbGetPNForAssyStructure";
            this.chbGetPNForAssyStructure.Margin = new System.Windows.Forms.Padding(5);
            this.chbGetPNForAssyStructure.TabIndex = 9;
            this.chbGetPNForAssyStructure.Text = "Generate part number for assembly structure";
            this.chbGetPNForAssyStructure.UseVisualStyleBackColor = true;
            this.chbGetPNForAssyStructure.CheckedChanged += new System.EventHandler(this.chbGetPNForAssyStructure_Changed);
            // 
            // chbRecurseIntoAllSubAssemblies
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.chbRecurseIntoAllSubAssemblies, 2);
            this.chbRecurseIntoAllSubAssemblies.AutoSize = true;
            this.chbRecurseIntoAllSubAssemblies.Cursor = System.Windows.Forms.Cursors.Hand;
            this.chbRecurseIntoAllSubAssemblies.Location = new System.Drawing.Point(3, 147);
            this.chbRecurseIntoAllSubAssemblies.Name = "chbRecurseIntoAllSubAssemblies";
            this.chbRecurseIntoAllSubAssemblies.Margin = new System.Windows.Forms.Padding(5);
            this.chbRecurseIntoAllSubAssemblies.TabIndex = 10;
            this.chbRecurseIntoAllSubAssemblies.Text = "Recurse into all sub-assemblies";
            this.chbRecurseIntoAllSubAssemblies.Enabled = false;
            this.chbRecurseIntoAllSubAssemblies.UseVisualStyleBackColor = true;
            // 
            // chbCreateNewItems
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.chbCreateNewItems, 2);
            this.chbCreateNewItems.AutoSize = true;
            this.chbCreateNewItems.Cursor = System.Windows.Forms.Cursors.Hand;
            this.chbCreateNewItems.Location = new System.Drawing.Point(3, 147);
            this.chbCreateNewItems.Name = "chbCreateNewItems";
            this.chbCreateNewItems.Margin = new System.Windows.Forms.Padding(5);
            this.chbCreateNewItems.TabIndex = 10;
            this.chbCreateNewItems.Text = "Create new Part Numbers even for the items which already exist in SelsaRix";
            this.chbCreateNewItems.UseVisualStyleBackColor = true;
            this.chbCreateNewItems.CheckStateChanged += ChbCreateNewItems_CheckStateChanged;
            // 
            // chbOverwriteRenamedFiles
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.chbOverwriteRenamedFiles, 2);
            this.chbOverwriteRenamedFiles.AutoSize = true;
            this.chbOverwriteRenamedFiles.Cursor = System.Windows.Forms.Cursors.Hand;
            this.chbOverwriteRenamedFiles.Location = new System.Drawing.Point(3, 147);
            this.chbOverwriteRenamedFiles.Name = "chbOverwriteRenamedFiles";
            this.chbOverwriteRenamedFiles.Margin = new System.Windows.Forms.Padding(5);
            this.chbOverwriteRenamedFiles.TabIndex = 10;
            this.chbOverwriteRenamedFiles.Text = "Create new Part Numbers for renamed files";
            this.chbOverwriteRenamedFiles.UseVisualStyleBackColor = true;
            this.chbOverwriteRenamedFiles.Visible = _configuration is ConfigurationModelSolidWorksAddIn;
            // 
            // GeneratePartNumberForm
            // 
            this.AcceptButton = this.btnGeneratePn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(460, 270);
            this.MinimumSize = new System.Drawing.Size(420, 200);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = UIHelper.AppIcon.Value;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "GeneratePartNumberForm";
            this.Padding = new System.Windows.Forms.Padding(7, 0, 7, 0);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "[SelsaRix]";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
            this.Load += new System.EventHandler(this.GeneratePartNumberForm_Load);

        }
    }
}
