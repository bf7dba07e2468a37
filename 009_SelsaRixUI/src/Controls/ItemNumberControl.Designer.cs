namespace SelsaRix.UI.Controls
{
    partial class ItemNumberControl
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
            this.chbItemNumber = new System.Windows.Forms.CheckBox();
            this.tooltipOptions = new System.Windows.Forms.ToolTip(this.components);
            this.pbItemNumber = new System.Windows.Forms.PictureBox();
            this.pItemNumber = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.pbItemNumber)).BeginInit();
            this.pItemNumber.SuspendLayout();
            this.SuspendLayout();
            this.tooltipOptions.AutoPopDelay = 25000;
            this.tooltipOptions.InitialDelay = 500;
            this.tooltipOptions.ReshowDelay = 100;
            this.tooltipOptions.ShowAlways = true;
            this.pbItemNumber.Image = global::SelsaRix.UI.Properties.Resources.question_mark;
            this.pbItemNumber.ImageLocation = "";
            this.pbItemNumber.Location = new System.Drawing.Point(360, 1);
            this.pbItemNumber.Margin = new System.Windows.Forms.Padding(0);
            this.pbItemNumber.Name = "pbItemNumber";
            this.pbItemNumber.Size = new System.Drawing.Size(10, 10);
            this.pbItemNumber.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbItemNumber.TabIndex = 2;
            this.pbItemNumber.TabStop = false;
            this.tooltipOptions.SetToolTip(this.pbItemNumber, global::SelsaRix.UI.Properties.Resources.tooltip_ItemNumber);
            this.pItemNumber.AutoSize = true;
            this.pItemNumber.Controls.Add(this.pbItemNumber);
            this.pItemNumber.Controls.Add(this.chbItemNumber);
            this.pItemNumber.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pItemNumber.Location = new System.Drawing.Point(0, 0);
            this.pItemNumber.Margin = new System.Windows.Forms.Padding(0);
            this.pItemNumber.Name = "pStepOptions";
            this.pItemNumber.Padding = new System.Windows.Forms.Padding(3);
            this.pItemNumber.Size = new System.Drawing.Size(191, 29);
            this.pItemNumber.TabIndex = 48;
            this.chbItemNumber.AutoSize = true;
            this.chbItemNumber.Cursor = System.Windows.Forms.Cursors.Hand;
            this.chbItemNumber.Location = new System.Drawing.Point(3, 3);
            this.chbItemNumber.Name = "chbItemNumber";
            this.chbItemNumber.Text = "Bring Inventor BOM Item Number to SelsaRix as CAD Item Number";
            this.chbItemNumber.Size = new System.Drawing.Size(380, 24);
            this.chbItemNumber.TabIndex = 42;
            this.chbItemNumber.UseVisualStyleBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.pItemNumber);
            this.Name = "ItemNumberControl";
            this.Size = new System.Drawing.Size(191, 29);
            ((System.ComponentModel.ISupportInitialize)(this.pbItemNumber)).EndInit();
            this.pItemNumber.ResumeLayout(false);
            this.pItemNumber.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolTip tooltipOptions;
        private System.Windows.Forms.Panel pItemNumber;
        private System.Windows.Forms.CheckBox chbItemNumber;
        private System.Windows.Forms.PictureBox pbItemNumber;
    }
}
