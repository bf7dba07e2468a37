using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaRix.UI
{
    /// <summary>
    /// Message box whose body is a text followed by a list of links. A link whose target is empty
    /// or null is shown as plain text (a heading such as "Catalogs:"). Clicking a link raises
    /// OnLinkClicked with its text and target; with no subscriber the target (URL, mailto: or file
    /// path) is opened by the shell instead.
    /// </summary>
    public class MessageBoxHyperLinkForm : Form
    {
        private const string DefaultTitle = "[SelsaRix]";
        private const string SupportEmail = "support@vendor.example";

        private PictureBox pbIcon;
        private Label lblMain;
        private FlowLayoutPanel linksPanel;
        private CheckBox chbAllowPropertyCreation;
        private LinkLabel lblTechSupport;
        private Button btnOk;
        private TableLayoutPanel tableLayoutPanel;

        /// <summary>
        /// Text and target of a link clicked.
        /// </summary>
        public event Action<string, string> OnLinkClicked;

        /// <param name="icon">Icon shown left of the text.</param>
        /// <param name="displayOption">Shows the "create missing properties" option (AllowPropertyCreation).</param>
        /// <param name="showTechSupportLabel">Shows a line with the support e-mail address.</param>
        /// <param name="enableButton">Enables the OK button; when false the dialog is closed by its window button.</param>
        /// <param name="product">CAD product named in the option text.</param>
        public MessageBoxHyperLinkForm(EMessageBoxIcon icon, bool displayOption = false, bool showTechSupportLabel = false, bool enableButton = true, string product = null)
        {
            InitializeComponent();
            pbIcon.Image = GetIcon(icon).ToBitmap();
            chbAllowPropertyCreation.Visible = displayOption;
            chbAllowPropertyCreation.Text = $"Create the properties in {(string.IsNullOrEmpty(product) ? "the CAD document" : product)} if they do not exist";
            lblTechSupport.Visible = showTechSupportLabel;
            btnOk.Enabled = enableButton;
            WindowTitle = null;
        }

        /// <summary>
        /// Null or empty gives the default "[SelsaRix]" title.
        /// </summary>
        public string WindowTitle
        {
            get => Text;
            set => Text = string.IsNullOrEmpty(value) ? DefaultTitle : value;
        }

        public string MainLabelText
        {
            get => lblMain.Text;
            set => lblMain.Text = value;
        }

        public string OkBtnText
        {
            get => btnOk.Text;
            set => btnOk.Text = value;
        }

        /// <summary>
        /// State of the "create missing properties" option; false while it is hidden and unchecked.
        /// </summary>
        public bool AllowPropertyCreation => chbAllowPropertyCreation.Checked;

        /// <summary>
        /// Adds one line per entry: Item1 is the text, Item2 the target.
        /// </summary>
        public void LinkFactory(List<Tuple<string, string>> links)
        {
            if (links == null)
            {
                return;
            }

            foreach (var link in links)
            {
                AddLine(null, link.Item1, link.Item2);
            }
        }

        /// <summary>
        /// Adds one line per entry: Item3 is plain text put before the link, Item1 the link text,
        /// Item2 the target. For example ("log.txt", "/tmp/log.txt", "Log: ").
        /// </summary>
        public void LinkFactory(List<Tuple<string, string, string>> links)
        {
            if (links == null)
            {
                return;
            }

            foreach (var link in links)
            {
                AddLine(link.Item3, link.Item1, link.Item2);
            }
        }

        private void AddLine(string prefix, string text, string target)
        {
            prefix = prefix ?? string.Empty;
            text = text ?? string.Empty;
            if (string.IsNullOrEmpty(target))
            {
                linksPanel.Controls.Add(new Label { AutoSize = true, Text = prefix + text, Margin = new Padding(3, 2, 3, 2) });
                return;
            }

            var linkLabel = new LinkLabel
            {
                AutoSize = true,
                Text = prefix + text,
                LinkArea = new LinkArea(prefix.Length, text.Length),
                Margin = new Padding(3, 2, 3, 2),
                Tag = target
            };
            linkLabel.LinkClicked += (s, e) =>
            {
                linkLabel.LinkVisited = true;
                LinkClicked(text, target);
            };
            linksPanel.Controls.Add(linkLabel);
        }

        private void LinkClicked(string text, string target)
        {
            if (OnLinkClicked != null)
            {
                OnLinkClicked(text, target);
                return;
            }

            OpenLink(target);
        }

        /// <summary>
        /// Opens a URL, mailto: address or file with the shell. Reports a failure instead of
        /// throwing, for instance when no browser is set up.
        /// </summary>
        internal static void OpenLink(string target)
        {
            try
            {
                using (Process.Start(new ProcessStartInfo(target) { UseShellExecute = true }))
                {
                }
            }
            catch (Exception)
            {
                MessageBox.Show($"Unable to open '{target}'. Please check your default browser settings.", DefaultTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private static Icon GetIcon(EMessageBoxIcon icon)
        {
            switch (icon)
            {
                case EMessageBoxIcon.Error:
                    return SystemIcons.Error;
                case EMessageBoxIcon.Question:
                    return SystemIcons.Question;
                case EMessageBoxIcon.Exclamation:
                    return SystemIcons.Exclamation;
                case EMessageBoxIcon.Warning:
                    return SystemIcons.Warning;
                default:
                    return SystemIcons.Information;
            }
        }

        private void InitializeComponent()
        {
            tableLayoutPanel = new TableLayoutPanel();
            pbIcon = new PictureBox();
            lblMain = new Label();
            linksPanel = new FlowLayoutPanel();
            chbAllowPropertyCreation = new CheckBox();
            lblTechSupport = new LinkLabel();
            btnOk = new Button();
            tableLayoutPanel.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel.AutoSize = true;
            tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel.ColumnCount = 2;
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel.RowCount = 5;
            tableLayoutPanel.Dock = DockStyle.Fill;
            tableLayoutPanel.Padding = new Padding(10);
            tableLayoutPanel.Controls.Add(pbIcon, 0, 0);
            tableLayoutPanel.Controls.Add(lblMain, 1, 0);
            tableLayoutPanel.Controls.Add(linksPanel, 1, 1);
            tableLayoutPanel.Controls.Add(chbAllowPropertyCreation, 1, 2);
            tableLayoutPanel.Controls.Add(lblTechSupport, 1, 3);
            tableLayoutPanel.Controls.Add(btnOk, 1, 4);

            pbIcon.Size = new Size(32, 32);
            pbIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            pbIcon.Margin = new Padding(3, 3, 10, 3);
            pbIcon.Name = "pbIcon";

            lblMain.AutoSize = true;
            lblMain.MaximumSize = new Size(450, 0);
            lblMain.Margin = new Padding(3, 3, 3, 10);
            lblMain.Name = "lblMain";

            linksPanel.AutoSize = true;
            linksPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            linksPanel.FlowDirection = FlowDirection.TopDown;
            linksPanel.WrapContents = false;
            linksPanel.Name = "linksPanel";

            chbAllowPropertyCreation.AutoSize = true;
            chbAllowPropertyCreation.Name = "chbAllowPropertyCreation";

            lblTechSupport.AutoSize = true;
            lblTechSupport.Name = "lblTechSupport";
            lblTechSupport.Text = "If the problem persists, please contact " + SupportEmail;
            lblTechSupport.LinkArea = new LinkArea(lblTechSupport.Text.Length - SupportEmail.Length, SupportEmail.Length);
            lblTechSupport.LinkClicked += (s, e) => OpenLink("mailto:" + SupportEmail);

            btnOk.Anchor = AnchorStyles.Right;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(90, 26);
            btnOk.Margin = new Padding(3, 10, 3, 3);
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;

            AcceptButton = btnOk;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            MinimumSize = new Size(300, 120);
            Controls.Add(tableLayoutPanel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = UIHelper.AppIcon.Value;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MessageBoxHyperLinkForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            tableLayoutPanel.ResumeLayout(false);
            tableLayoutPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
