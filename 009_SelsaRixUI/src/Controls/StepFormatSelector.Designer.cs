namespace SelsaRix.UI.Controls
{
    partial class StepFormatSelector
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tooltipStepOptions = new System.Windows.Forms.ToolTip(this.components);
            this.pbStepOptions = new System.Windows.Forms.PictureBox();
            this.pStepOptions = new System.Windows.Forms.Panel();
            this.bomSettingsLabel = new System.Windows.Forms.Label();
            this.cbStepOptions = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbStepOptions)).BeginInit();
            this.pStepOptions.SuspendLayout();
            this.SuspendLayout();
            this.tooltipStepOptions.AutoPopDelay = 25000;
            this.tooltipStepOptions.InitialDelay = 500;
            this.tooltipStepOptions.ReshowDelay = 100;
            this.tooltipStepOptions.ShowAlways = true;
            this.pbStepOptions.Image = global::SelsaRix.UI.Properties.Resources.question_mark;
            this.pbStepOptions.ImageLocation = "";
            this.pbStepOptions.Location = new System.Drawing.Point(178, 1);
            this.pbStepOptions.Margin = new System.Windows.Forms.Padding(0);
            this.pbStepOptions.Name = "pbStepOptions";
            this.pbStepOptions.Size = new System.Drawing.Size(10, 10);
            this.pbStepOptions.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbStepOptions.TabIndex = 2;
            this.pbStepOptions.TabStop = false;
            this.tooltipStepOptions.SetToolTip(this.pbStepOptions, "Select STEP version for export");
            this.pStepOptions.AutoSize = true;
            this.pStepOptions.Controls.Add(this.pbStepOptions);
            this.pStepOptions.Controls.Add(this.bomSettingsLabel);
            this.pStepOptions.Controls.Add(this.cbStepOptions);
            this.pStepOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pStepOptions.Location = new System.Drawing.Point(0, 0);
            this.pStepOptions.Margin = new System.Windows.Forms.Padding(0);
            this.pStepOptions.Name = "pStepOptions";
            this.pStepOptions.Padding = new System.Windows.Forms.Padding(3);
            this.pStepOptions.Size = new System.Drawing.Size(191, 29);
            this.pStepOptions.TabIndex = 48;
            this.bomSettingsLabel.AutoSize = true;
            this.bomSettingsLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.bomSettingsLabel.Location = new System.Drawing.Point(0, 7);
            this.bomSettingsLabel.Name = "bomSettingsLabel";
            this.bomSettingsLabel.Size = new System.Drawing.Size(82, 13);
            this.bomSettingsLabel.TabIndex = 4;
            this.bomSettingsLabel.Text = "Export STEP as";
            this.cbStepOptions.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cbStepOptions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbStepOptions.Location = new System.Drawing.Point(85, 2);
            this.cbStepOptions.Name = "cbStepOptions";
            this.cbStepOptions.Size = new System.Drawing.Size(90, 21);
            this.cbStepOptions.TabIndex = 3;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.pStepOptions);
            this.Name = "StepFormatSelector";
            this.Size = new System.Drawing.Size(191, 29);
            ((System.ComponentModel.ISupportInitialize)(this.pbStepOptions)).EndInit();
            this.pStepOptions.ResumeLayout(false);
            this.pStepOptions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolTip tooltipStepOptions;
        private System.Windows.Forms.Panel pStepOptions;
        private System.Windows.Forms.ComboBox cbStepOptions;
        private System.Windows.Forms.PictureBox pbStepOptions;
        private System.Windows.Forms.Label bomSettingsLabel;
    }
}
