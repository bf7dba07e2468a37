using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaRix.UI
{
    /// <summary>
    /// WinForms progress window (006 UIUpdater, PartUIUpdater and UIHelper.ShowProgressDialog). The
    /// caller runs its work on BackgroundWorker and reports with ReportProgress(value, caption); the
    /// dialog shows both. Same members as the WPF SelsaRix.UI.WPF.Dialogs.ProgressDialog.
    /// </summary>
    public class ProgressDialog : Form
    {
        private Label lblCaption;
        private ProgressBar progressBar;
        private Button btnCancel;

        /// <summary>
        /// Raised once when the user clicks Cancel; the button is then disabled.
        /// </summary>
        public event EventHandler Canceled;

        public BackgroundWorker BackgroundWorker { get; }

        public ProgressDialog()
        {
            InitializeComponent();
            BackgroundWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            BackgroundWorker.ProgressChanged += (s, e) =>
            {
                SetCaptionText(e.UserState as string);
                SetCurrentProgressValue(e.ProgressPercentage);
            };
        }

        /// <summary>
        /// A null caption leaves the text as it is.
        /// </summary>
        public string SetCaptionText(string caption)
        {
            if (caption == null)
            {
                return string.Empty;
            }

            lblCaption.Text = caption;
            return lblCaption.Text;
        }

        /// <summary>
        /// Returns -1 and changes nothing for a value that is not positive.
        /// </summary>
        public int SetMaxProgressQuantity(int amount)
        {
            if (0 >= amount)
            {
                return -1;
            }

            progressBar.Maximum = amount;
            return progressBar.Maximum;
        }

        /// <summary>
        /// Returns -1 and changes nothing for a value outside the bar's range.
        /// </summary>
        public int SetCurrentProgressValue(int amount)
        {
            if (amount < progressBar.Minimum || amount > progressBar.Maximum)
            {
                return -1;
            }

            progressBar.Value = amount;
            return progressBar.Value;
        }

        public void ShowCancelButton()
        {
            btnCancel.Visible = true;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            btnCancel.Enabled = false;
            Canceled?.Invoke(this, EventArgs.Empty);
        }

        private void InitializeComponent()
        {
            lblCaption = new Label();
            progressBar = new ProgressBar();
            btnCancel = new Button();
            SuspendLayout();

            lblCaption.AutoEllipsis = true;
            lblCaption.Location = new Point(12, 12);
            lblCaption.Name = "lblCaption";
            lblCaption.Size = new Size(360, 20);

            progressBar.Location = new Point(12, 38);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(360, 20);
            progressBar.Minimum = 0;
            progressBar.Maximum = 100;

            btnCancel.Location = new Point(297, 68);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 25);
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Visible = false;
            btnCancel.Click += btnCancel_Click;

            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(384, 104);
            ControlBox = false;
            Controls.Add(lblCaption);
            Controls.Add(progressBar);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = UIHelper.AppIcon.Value;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ProgressDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "[SelsaRix]";
            ResumeLayout(false);
        }
    }
}
