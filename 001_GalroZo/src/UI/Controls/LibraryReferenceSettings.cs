/*
 * Binds one check box to the IncludeLibRef flag of an Altium configuration, which
 * AltiumPreviewInfo lists as "Include Library Reference as property". FillFormData loads the flag
 * into the box, and SaveFormData writes it back.
 */
namespace GalroZo.UI.Controls
{
    public class LibraryReferenceSettings : SelsaRix.UI.Controls.BaseControl
    {
        public LibraryReferenceSettings()
        {
            this.InitializeComponent();
        }

        public override void FillFormData()
        {
            if (this.Configuration is SelsaRix.ConfigurationStore.Models.ConfigurationModelAltium config)
            {
                this.libRefSettingsCheckBox.Checked = config.IncludeLibRef;
            }
        }

        /// <summary>
        /// The flag is copied only here, not on each toggle. True is returned even when
        /// Configuration is not an Altium model and nothing is saved.
        /// </summary>
        public override bool SaveFormData()
        {
            if (this.Configuration is SelsaRix.ConfigurationStore.Models.ConfigurationModelAltium config)
            {
                config.IncludeLibRef = libRefSettingsCheckBox.Checked;
            }

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while the panel, check box and tooltip image are set up, then
        /// resumed.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.libRefSettingsToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.libRefSettingsPanel = new System.Windows.Forms.Panel();
            this.libRefSettingsCheckBox = new System.Windows.Forms.CheckBox();
            this.libRefSettingsPictureBox = new System.Windows.Forms.PictureBox();
            this.libRefSettingsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.libRefSettingsPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // libRefSettingsToolTip
            // 
            this.libRefSettingsToolTip.ShowAlways = true;
            this.libRefSettingsToolTip.AutoPopDelay = 25000;
            this.libRefSettingsToolTip.SetToolTip(this.libRefSettingsPictureBox, SelsaRix.UI.Properties.Resources.pbIncludeLibRef_ToolTip);
            // 
            // libRefSettingsPanel
            // 
            this.libRefSettingsPanel.AutoSize = true;
            this.libRefSettingsPanel.Controls.Add(this.libRefSettingsPictureBox);
            this.libRefSettingsPanel.Controls.Add(this.libRefSettingsCheckBox);
            this.libRefSettingsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.libRefSettingsPanel.Location = new System.Drawing.Point(0, 0);
            this.libRefSettingsPanel.Margin = new System.Windows.Forms.Padding(0);
            this.libRefSettingsPanel.Name = "libRefSettingsPanel";
            this.libRefSettingsPanel.Padding = new System.Windows.Forms.Padding(0);
            this.libRefSettingsPanel.Size = new System.Drawing.Size(485, 25);
            this.libRefSettingsPanel.TabIndex = 48;
            // 
            // libRefSettingsCheckBox
            // 
            this.libRefSettingsCheckBox.AutoSize = true;
            this.libRefSettingsCheckBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.libRefSettingsCheckBox.Location = new System.Drawing.Point(0, 3);
            this.libRefSettingsCheckBox.Name = "libRefSettingsCheckBox";
            this.libRefSettingsCheckBox.Size = new System.Drawing.Size(269, 21);
            this.libRefSettingsCheckBox.TabIndex = 3;
            this.libRefSettingsCheckBox.Text = "Include Library Reference as property";
            this.libRefSettingsCheckBox.UseVisualStyleBackColor = true;
            // 
            // libRefSettingsPictureBox
            // 
            this.libRefSettingsPictureBox.Image = global::SelsaRix.UI.Properties.Resources.question_mark;
            this.libRefSettingsPictureBox.ImageLocation = "";
            this.libRefSettingsPictureBox.Location = new System.Drawing.Point(200, 0);
            this.libRefSettingsPictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.libRefSettingsPictureBox.Name = "libRefSettingsPictureBox";
            this.libRefSettingsPictureBox.Size = new System.Drawing.Size(10, 10);
            this.libRefSettingsPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.libRefSettingsPictureBox.TabIndex = 2;
            this.libRefSettingsPictureBox.TabStop = false;
            // 
            // LibraryReferenceSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.libRefSettingsPanel);
            this.Name = "LibraryReferenceSettings";
            this.Size = new System.Drawing.Size(486, 25);
            this.libRefSettingsPanel.ResumeLayout(false);
            this.libRefSettingsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.libRefSettingsPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip libRefSettingsToolTip;
        private System.Windows.Forms.Panel libRefSettingsPanel;
        private System.Windows.Forms.CheckBox libRefSettingsCheckBox;
        private System.Windows.Forms.PictureBox libRefSettingsPictureBox;
    }
}
