/*
 * Binds one check box to the ExportBoardPartNumber flag of an Altium configuration. FillFormData
 * loads the flag into the box, and SaveFormData writes it back and returns true in every case.
 */
namespace GalroZo.UI.Controls
{
    public class BoardPartNumberSettings : SelsaRix.UI.Controls.BaseControl
    {
        public BoardPartNumberSettings()
        {
            InitializeComponent();
        }

        public override void FillFormData()
        {
            if (Configuration is SelsaRix.ConfigurationStore.Models.ConfigurationModelAltium config)
            {
                this.includeBomPartNumberCheckbox.Checked = config.ExportBoardPartNumber;
            }
        }

        /// <summary>
        /// With no CheckedChanged handler, the configuration changes only here, so toggles that are
        /// never saved leave the flag as it was.
        /// </summary>
        public override bool SaveFormData()
        {
            if (Configuration is SelsaRix.ConfigurationStore.Models.ConfigurationModelAltium config)
            {
                config.ExportBoardPartNumber = this.includeBomPartNumberCheckbox.Checked;
            }

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tooltip is attached to the question-mark picture box and owned by the components
        /// container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.includeBomPartNumberToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.includeBomPartNumberPanel = new System.Windows.Forms.Panel();
            this.includeBomPartNumberCheckbox = new System.Windows.Forms.CheckBox();
            this.includeBomPartNumberPictureBox = new System.Windows.Forms.PictureBox();
            this.includeBomPartNumberPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.includeBomPartNumberPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // includeBomPartNumberToolTip
            // 
            this.includeBomPartNumberToolTip.ShowAlways = true;
            this.includeBomPartNumberToolTip.AutoPopDelay = 25000;
            this.includeBomPartNumberToolTip.SetToolTip(this.includeBomPartNumberPictureBox, SelsaRix.UI.Properties.Resources.useAltiumBoardSettings_ToolTip);
            // 
            // includeBomPartNumberPanel
            // 
            this.includeBomPartNumberPanel.AutoSize = true;
            this.includeBomPartNumberPanel.Controls.Add(this.includeBomPartNumberPictureBox);
            this.includeBomPartNumberPanel.Controls.Add(this.includeBomPartNumberCheckbox);
            this.includeBomPartNumberPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.includeBomPartNumberPanel.Location = new System.Drawing.Point(0, 0);
            this.includeBomPartNumberPanel.Margin = new System.Windows.Forms.Padding(0);
            this.includeBomPartNumberPanel.Name = "includeBomPartNumberPanel";
            this.includeBomPartNumberPanel.Padding = new System.Windows.Forms.Padding(0);
            this.includeBomPartNumberPanel.Size = new System.Drawing.Size(485, 25);
            this.includeBomPartNumberPanel.TabIndex = 48;
            // 
            // includeBomPartNumberCheckbox
            // 
            this.includeBomPartNumberCheckbox.AutoSize = true;
            this.includeBomPartNumberCheckbox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.includeBomPartNumberCheckbox.Location = new System.Drawing.Point(0, 3);
            this.includeBomPartNumberCheckbox.Name = "includeBomPartNumberCheckbox";
            this.includeBomPartNumberCheckbox.Size = new System.Drawing.Size(269, 21);
            this.includeBomPartNumberCheckbox.TabIndex = 3;
            this.includeBomPartNumberCheckbox.Text = "Include Board Part Number in the BOM";
            this.includeBomPartNumberCheckbox.UseVisualStyleBackColor = true;
            // 
            // includeBomPartNumberPictureBox
            // 
            this.includeBomPartNumberPictureBox.Image = global::SelsaRix.UI.Properties.Resources.question_mark;
            this.includeBomPartNumberPictureBox.ImageLocation = "";
            this.includeBomPartNumberPictureBox.Location = new System.Drawing.Point(208, 0);
            this.includeBomPartNumberPictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.includeBomPartNumberPictureBox.Name = "bomSettingsPictureBox";
            this.includeBomPartNumberPictureBox.Size = new System.Drawing.Size(10, 10);
            this.includeBomPartNumberPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.includeBomPartNumberPictureBox.TabIndex = 2;
            this.includeBomPartNumberPictureBox.TabStop = false;
            // 
            // BoardPartNumberSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.includeBomPartNumberPanel);
            this.Name = "BoardPartNumberSettings";
            this.Size = new System.Drawing.Size(486, 25);
            this.includeBomPartNumberPanel.ResumeLayout(false);
            this.includeBomPartNumberPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.includeBomPartNumberPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip includeBomPartNumberToolTip;
        private System.Windows.Forms.Panel includeBomPartNumberPanel;
        private System.Windows.Forms.CheckBox includeBomPartNumberCheckbox;
        private System.Windows.Forms.PictureBox includeBomPartNumberPictureBox;
    }
}
