/*
 * Shows a dialog where the user picks a catalog to either add a part number to or update it in,
 * and hands back the choice through CatalogId. On load it asks the web service for catalogs that
 * already hold the part. If any are writable it selects Update and lists them. Otherwise it
 * selects Add. Checking Add fetches every writable catalog and drops those whose Ids were recorded
 * while building the Update list, so a catalog in the Update list does not appear under Add. The
 * OK button is enabled only while the checked mode's combo box has a selection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.UI.Forms;

namespace SelsaRix.UI.Forms
{
    public class CatalogSelectionForm : Form
    {
        private SelsaRixWebService _api;
        private NameValuePair<string> _defaultSelsaRixCatalog;
        private string _partNumber;
        /// <summary>
        /// Ids of writable catalogs that already hold the part. GetCatalogsByPartNumber fills it
        /// and the Add handler reads it. It must exist before GetCatalogsByPartNumber runs, because
        /// that method adds to it.
        /// </summary>
        private HashSet<string> hashSetUpdateCatalogs;
        private readonly bool useCategories;

        private IContainer components;
        private ComboBox cbAddToCatalog;
        private ComboBox cbUpdateInCatalog;
        private Button btnOK;
        private Button btnCancel;
        private Label lblFormTitle;
        private Label lblFormCategories;
        private RadioButton rbUpdateInCatalog;
        private RadioButton rbAddToCatalog;
        private ToolTip ttAddUpdate;
        private PictureBox pbUpdate;
        private PictureBox pbAdd;

        /// <summary>
        /// Set only by the OK click, so it stays unset when the dialog closes another way.
        /// </summary>
        public string CatalogId { get; set; }

        public CatalogSelectionForm(SelsaRixWebService api, NameValuePair<string> defaultSelsaRixCatalog, string partNumber, bool useCategories)
        {
            // Assigned before InitializeComponent, which reads it to decide whether the categories
            // note is visible.
            this.useCategories = useCategories;
            InitializeComponent();
            _api = api;
            _defaultSelsaRixCatalog = defaultSelsaRixCatalog;
            _partNumber = partNumber;
        }

        /// <summary>
        /// Returns null when there is no service or the list is empty. Otherwise it keeps entries
        /// whose Permission is 7, pairs each Name with its Id, and sorts the pairs by name.
        /// </summary>
        private List<NameValuePair<string>> GetCatalogs()
        {
            var catalogList = _api?.GetCatalogList(false);
            if (catalogList == null || catalogList.Count == 0)
            {
                return null;
            }
            return catalogList.Where(c => c.Permission == 7)
                .Select(c => new NameValuePair<string>(c.Name, c.Id)).OrderBy(c => c.Name).ToList();
        }

        /// <summary>
        /// Applies the same Permission filter but pairs names with ItemsId, so in Update mode
        /// CatalogId receives an ItemsId. The catalog Id is stored in the set instead.
        /// </summary>
        private List<NameValuePair<string>> GetCatalogsByPartNumber(string partNumber)
        {
            var catalogList = _api?.GetCatalogListByPartNumber(partNumber);
            if (catalogList == null || catalogList.Count == 0)
            {
                return null;
            }

            var writableCatalogs = catalogList.Where(c => c.Permission == 7).ToList();
            writableCatalogs.ForEach(c => hashSetUpdateCatalogs.Add(c.Id));
            return writableCatalogs
                .Select(c => new NameValuePair<string>(c.Name, c.ItemsId)).OrderBy(c => c.Name).ToList();
        }

        /// <summary>
        /// CheckedChanged also fires when the button is unchecked, and that case is ignored here.
        /// </summary>
        private void rbAddToCatalog_CheckedChanged(object sender, System.EventArgs e)
        {
            if (rbAddToCatalog.Checked == false)
            {
                return;
            }
            cbAddToCatalog.Enabled = true;
            cbUpdateInCatalog.Enabled = false;

            List<NameValuePair<string>> catalogs = null;
            try
            {
                catalogs = GetCatalogs();
            }
            catch (System.Exception f)
            {
                // On failure the list falls back to the current selection. GetValueOrDefault turns
                // no selection into a default pair with a null Value, which the filter below
                // removes.
                catalogs = new List<NameValuePair<string>>
                {
                    (cbAddToCatalog.SelectedItem as NameValuePair<string>?).GetValueOrDefault()
                };
                UIHelper.ShowErrorMessage(f.Message, "Validation error", null, false, true);
            }

            // Example: the service returns catalogs with Ids 1 and 2, and the part already exists
            // in catalog 2. The Add list then shows only catalog 1.
            var catalogsSource = catalogs?.Where(c => c.Value != null && !hashSetUpdateCatalogs.Contains(c.Value)).ToList();
            cbAddToCatalog.DataSource = catalogsSource;
            // The default catalog is preselected only if it survived the filter.
            if (catalogsSource?.Any(c => c.Value == _defaultSelsaRixCatalog.Value) == true)
            {
                cbAddToCatalog.SelectedItem = _defaultSelsaRixCatalog;
            }

            cbAddToCatalog.DisplayMember = "Name";
            cbAddToCatalog.ValueMember = "Value";
            SetSubmitButtonAvailability();
        }

        private void rbUpdateInCatalog_CheckedChanged(object sender, System.EventArgs e)
        {
            if (rbUpdateInCatalog.Checked == false)
            {
                return;
            }
            cbUpdateInCatalog.Enabled = true;
            cbAddToCatalog.Enabled = false;
            SetSubmitButtonAvailability();
        }

        private void cb_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            SetSubmitButtonAvailability();
        }

        /// <summary>
        /// The rule is the same for both modes: the checked radio button's combo box must have a
        /// selected item.
        /// </summary>
        private void SetSubmitButtonAvailability()
        {
            if ((rbAddToCatalog.Checked && cbAddToCatalog.SelectedItem != null) ||
                (rbUpdateInCatalog.Checked && cbUpdateInCatalog.SelectedItem != null))
            {
                btnOK.Enabled = true;
            }
            else
            {
                btnOK.Enabled = false;
            }
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            // A disabled OK button cannot commit a choice. btnOK's DialogResult of OK closes the
            // dialog with that result.
            if (!btnOK.Enabled)
            {
                return;
            }
            NameValuePair<string> selectedCatalogItem;
            if (rbAddToCatalog.Checked)
            {
                selectedCatalogItem = (NameValuePair<string>)cbAddToCatalog.SelectedItem;
            }
            else
            {
                selectedCatalogItem = (NameValuePair<string>)cbUpdateInCatalog.SelectedItem;
            }
            CatalogId = selectedCatalogItem.Value;
            Close();
        }

        private void CatalogSelectionForm_Load(object sender, System.EventArgs e)
        {
            // Example: a 35-character part number becomes its first 30 characters plus "... ".
            var shortenedPartNumber = _partNumber.Length > 30 ? _partNumber.Remove(30) + "... " : _partNumber;
            rbAddToCatalog.Text = $"Add {shortenedPartNumber}. Choose a Catalog to add.";
            rbUpdateInCatalog.Text = $"Update {shortenedPartNumber}. Choose a Catalog to update.";

            // Converts the radio button's position into form coordinates and moves right by its
            // width less its left margin, which places the help icon just after the label. The
            // radio buttons size themselves to their text, so this must run after the text is set.
            var rbAddLocation = rbAddToCatalog.FindForm().PointToClient(rbAddToCatalog.Parent.PointToScreen(rbAddToCatalog.Location));
            rbAddLocation.X = rbAddLocation.X + (rbAddToCatalog.Size.Width - rbAddToCatalog.Margin.Left);
            pbAdd.Location = rbAddLocation;

            var rbUpdateLocation = rbUpdateInCatalog.FindForm().PointToClient(rbUpdateInCatalog.Parent.PointToScreen(rbUpdateInCatalog.Location));
            rbUpdateLocation.X = rbUpdateLocation.X + (rbUpdateInCatalog.Size.Width - rbUpdateInCatalog.Margin.Left);
            pbUpdate.Location = rbUpdateLocation;

            ttAddUpdate.SetToolTip(pbUpdate, ($"Part number {_partNumber} already exists in the following existing SelsaRix Catalogs." +
                "\nWhen you click the \"Add / Update Item to Catalog\" button below," +
                "\nSelsaRix will update the selected Catalog with this item information."));
            ttAddUpdate.SetToolTip(pbAdd, ($"Part number {_partNumber} was not found in any existing SelsaRix Catalogs." +
                "\nWhen you click the \"Add / Update Item to Catalog\" button below," +
                "\nSelsaRix will add this item information the selected Catalog."));
            // Cleared before the fetch so the exclusions come only from this part number.
            hashSetUpdateCatalogs = new HashSet<string>();

            var updateCatalogs = GetCatalogsByPartNumber(_partNumber);

            if (updateCatalogs == null || updateCatalogs.Count == 0)
            {
                // Checking Add raises its CheckedChanged handler, and that handler loads the Add
                // list.
                rbAddToCatalog.Checked = true;
                cbAddToCatalog.Enabled = true;

                return;
            }

            // The catalog Ids of these catalogs were collected by GetCatalogsByPartNumber, before
            // any switch to Add, so the Add list can exclude them.
            cbUpdateInCatalog.DisplayMember = "Name";
            cbUpdateInCatalog.ValueMember = "Value";
            cbUpdateInCatalog.DataSource = updateCatalogs;
            // The Add list is not loaded here. It loads only if the user switches to Add.
            rbUpdateInCatalog.Checked = true;
            cbUpdateInCatalog.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both combo boxes also route DropDown to the selection handler, so opening a list
        /// re-evaluates whether OK is enabled.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            cbAddToCatalog = new ComboBox();
            cbUpdateInCatalog = new ComboBox();
            btnOK = new Button();
            btnCancel = new Button();
            lblFormTitle = new Label();
            lblFormCategories = new Label();
            rbUpdateInCatalog = new RadioButton();
            rbAddToCatalog = new RadioButton();
            ttAddUpdate = new ToolTip(components);
            pbUpdate = new PictureBox();
            pbAdd = new PictureBox();
            ((ISupportInitialize)pbUpdate).BeginInit();
            ((ISupportInitialize)pbAdd).BeginInit();
            SuspendLayout();

            cbAddToCatalog.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            cbAddToCatalog.DropDownStyle = ComboBoxStyle.DropDownList;
            cbAddToCatalog.Enabled = false;
            cbAddToCatalog.FormattingEnabled = true;
            cbAddToCatalog.Location = new Point(12, 137);
            cbAddToCatalog.Name = "cbAddToCatalog";
            cbAddToCatalog.Size = new Size(390, 21);
            cbAddToCatalog.TabIndex = 0;
            cbAddToCatalog.DropDown += cb_SelectionChangeCommitted;
            cbAddToCatalog.SelectionChangeCommitted += cb_SelectionChangeCommitted;

            cbUpdateInCatalog.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            cbUpdateInCatalog.DropDownStyle = ComboBoxStyle.DropDownList;
            cbUpdateInCatalog.Enabled = false;
            cbUpdateInCatalog.FormattingEnabled = true;
            cbUpdateInCatalog.Location = new Point(12, 73);
            cbUpdateInCatalog.Name = "cbUpdateInCatalog";
            cbUpdateInCatalog.Size = new Size(390, 21);
            cbUpdateInCatalog.TabIndex = 1;
            cbUpdateInCatalog.DropDown += cb_SelectionChangeCommitted;
            cbUpdateInCatalog.SelectionChangeCommitted += cb_SelectionChangeCommitted;

            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnOK.ForeColor = Color.Black;
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Enabled = false;
            btnOK.Location = new Point(12, 195);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(171, 23);
            btnOK.TabIndex = 4;
            btnOK.Text = "Add / Update Item to Catalog";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += okButton_Click;

            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.ForeColor = Color.Black;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(327, 195);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 5;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;

            lblFormTitle.Dock = DockStyle.Top;
            lblFormTitle.Font = new Font("Microsoft Sans Serif", 11.25f);
            lblFormTitle.Location = new Point(0, 0);
            lblFormTitle.Name = "lblFormTitle";
            lblFormTitle.Padding = new Padding(10, 0, 0, 0);
            lblFormTitle.Size = new Size(414, 47);
            lblFormTitle.TabIndex = 6;
            lblFormTitle.Text = "Add or Update Item in a Catalog.";
            lblFormTitle.TextAlign = ContentAlignment.MiddleLeft;

            lblFormCategories.AutoSize = true;
            lblFormCategories.Visible = useCategories;
            lblFormCategories.Location = new Point(12, 165);
            lblFormCategories.Text = "Note: Flag \"Use Categories\" is checked.\nCategory Mapping will have priority over your catalog \"To Add\" choice";

            rbUpdateInCatalog.AutoSize = true;
            rbUpdateInCatalog.Location = new Point(16, 50);
            rbUpdateInCatalog.Name = "rbUpdateInCatalog";
            rbUpdateInCatalog.Size = new Size(60, 17);
            rbUpdateInCatalog.TabIndex = 7;
            rbUpdateInCatalog.TabStop = true;
            rbUpdateInCatalog.Text = "Update";
            rbUpdateInCatalog.UseVisualStyleBackColor = true;
            rbUpdateInCatalog.CheckedChanged += rbUpdateInCatalog_CheckedChanged;

            rbAddToCatalog.AutoSize = true;
            rbAddToCatalog.Location = new Point(16, 114);
            rbAddToCatalog.Name = "rbAddToCatalog";
            rbAddToCatalog.Size = new Size(44, 17);
            rbAddToCatalog.TabIndex = 8;
            rbAddToCatalog.TabStop = true;
            rbAddToCatalog.Text = "Add";
            rbAddToCatalog.UseVisualStyleBackColor = true;
            rbAddToCatalog.CheckedChanged += rbAddToCatalog_CheckedChanged;

            ttAddUpdate.AutoPopDelay = 10000;
            ttAddUpdate.InitialDelay = 500;
            ttAddUpdate.ReshowDelay = 100;

            pbUpdate.Image = UIHelper.HelpIconImage.Value;
            pbUpdate.Location = new Point(81, 52);
            pbUpdate.Margin = new Padding(2);
            pbUpdate.Name = "pbUpdate";
            pbUpdate.Size = new Size(16, 16);
            pbUpdate.TabIndex = 9;
            pbUpdate.TabStop = false;

            pbAdd.Image = UIHelper.HelpIconImage.Value;
            pbAdd.Location = new Point(65, 116);
            pbAdd.Margin = new Padding(2);
            pbAdd.Name = "pbAdd";
            pbAdd.Size = new Size(16, 16);
            pbAdd.TabIndex = 10;
            pbAdd.TabStop = false;

            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(414, 235);
            Controls.Add(pbAdd);
            Controls.Add(pbUpdate);
            Controls.Add(rbAddToCatalog);
            Controls.Add(rbUpdateInCatalog);
            Controls.Add(lblFormTitle);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(cbUpdateInCatalog);
            Controls.Add(cbAddToCatalog);
            Controls.Add(lblFormCategories);
            Icon = UIHelper.AppIcon.Value;
            ShowInTaskbar = false;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CatalogSelectionForm";
            Text = "[SelsaRix]";
            Load += CatalogSelectionForm_Load;
            ((ISupportInitialize)pbUpdate).EndInit();
            ((ISupportInitialize)pbAdd).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
