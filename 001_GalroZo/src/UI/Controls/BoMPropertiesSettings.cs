/*
 * Binds one check box to the UseAltiumBillOfMeterialSettings flag of an Altium configuration.
 * FillFormData loads the flag into the box, while SaveFormData and every CheckedChanged write it
 * back. A question-mark image carries the tooltip. If Configuration is not a
 * ConfigurationModelAltium, none of these methods change anything.
 */
namespace GalroZo.UI.Controls
{
    public class BoMPropertiesSettings : SelsaRix.UI.Controls.BaseControl
    {
        public BoMPropertiesSettings()
        {
            this.InitializeComponent();
        }

        public override void FillFormData()
        {
            if (this.Configuration is SelsaRix.ConfigurationStore.Models.ConfigurationModelAltium config)
            {
                this.bomSettingsCheckBox.Checked = config.UseAltiumBillOfMeterialSettings;
            }
        }

        public override bool SaveFormData()
        {
            if (this.Configuration is SelsaRix.ConfigurationStore.Models.ConfigurationModelAltium config)
            {
                config.UseAltiumBillOfMeterialSettings = bomSettingsCheckBox.Checked;
            }

            return true;
        }

        /// <summary>
        /// Writing on every toggle updates the configuration before SaveFormData runs. When
        /// FillFormData changes the box, this handler writes the same value back.
        /// </summary>
        private void BomSettingsCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (this.Configuration is SelsaRix.ConfigurationStore.Models.ConfigurationModelAltium config)
            {
                config.UseAltiumBillOfMeterialSettings = bomSettingsCheckBox.Checked;
            }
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
        /// The tooltip belongs to the components container, so Dispose releases it; once shown, it
        /// stays up for 25000 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bomSettingsToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.bomSettingsPanel = new System.Windows.Forms.Panel();
            this.bomSettingsCheckBox = new System.Windows.Forms.CheckBox();
            this.bomSettingsPictureBox = new System.Windows.Forms.PictureBox();
            this.bomSettingsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bomSettingsPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // bomSettingsToolTip
            // 
            this.bomSettingsToolTip.ShowAlways = true;
            this.bomSettingsToolTip.AutoPopDelay = 25000;
            this.bomSettingsToolTip.SetToolTip(this.bomSettingsPictureBox, SelsaRix.UI.Properties.Resources.useAltiumBoMSettings_ToolTip);
            // 
            // bomSettingsPanel
            // 
            this.bomSettingsPanel.AutoSize = true;
            this.bomSettingsPanel.Controls.Add(this.bomSettingsPictureBox);
            this.bomSettingsPanel.Controls.Add(this.bomSettingsCheckBox);
            this.bomSettingsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bomSettingsPanel.Location = new System.Drawing.Point(0, 0);
            this.bomSettingsPanel.Margin = new System.Windows.Forms.Padding(0);
            this.bomSettingsPanel.Name = "bomSettingsPanel";
            this.bomSettingsPanel.Padding = new System.Windows.Forms.Padding(0);
            this.bomSettingsPanel.Size = new System.Drawing.Size(485, 25);
            this.bomSettingsPanel.TabIndex = 48;
            // 
            // bomSettingsCheckBox
            // 
            this.bomSettingsCheckBox.AutoSize = true;
            this.bomSettingsCheckBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.bomSettingsCheckBox.Location = new System.Drawing.Point(0, 3);
            this.bomSettingsCheckBox.Name = "bomSettingsCheckBox";
            this.bomSettingsCheckBox.Size = new System.Drawing.Size(269, 21);
            this.bomSettingsCheckBox.TabIndex = 3;
            this.bomSettingsCheckBox.Text = "Use Altium Bill Of Materials settings";
            this.bomSettingsCheckBox.UseVisualStyleBackColor = true;
            this.bomSettingsCheckBox.CheckedChanged += new System.EventHandler(this.BomSettingsCheckBox_CheckedChanged);
            // 
            // bomSettingsPictureBox
            // 
            this.bomSettingsPictureBox.Image = global::SelsaRix.UI.Properties.Resources.question_mark;
            this.bomSettingsPictureBox.ImageLocation = "";
            this.bomSettingsPictureBox.Location = new System.Drawing.Point(188, 0);
            this.bomSettingsPictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.bomSettingsPictureBox.Name = "bomSettingsPictureBox";
            this.bomSettingsPictureBox.Size = new System.Drawing.Size(10, 10);
            this.bomSettingsPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.bomSettingsPictureBox.TabIndex = 2;
            this.bomSettingsPictureBox.TabStop = false;
            // 
            // BoMPropertiesSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.bomSettingsPanel);
            this.Name = "BoMPropertiesSettings";
            this.Size = new System.Drawing.Size(486, 25);
            this.Margin = new System.Windows.Forms.Padding(5, 5, 0, 0);
            this.bomSettingsPanel.ResumeLayout(false);
            this.bomSettingsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bomSettingsPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip bomSettingsToolTip;
        private System.Windows.Forms.Panel bomSettingsPanel;
        private System.Windows.Forms.CheckBox bomSettingsCheckBox;
        private System.Windows.Forms.PictureBox bomSettingsPictureBox;
    }
}
