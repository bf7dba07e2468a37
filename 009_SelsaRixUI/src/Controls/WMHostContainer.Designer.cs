namespace SelsaRix.UI.Controls
{
    partial class WMHostContainer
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
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Name = "WMHostContainer";
            this.Size = new System.Drawing.Size(1374, 587);
            this.Resize += new System.EventHandler(this.OnWMHostContainerResize);
            this.ResumeLayout(false);
            this.ResumeLayout();
        }
    }
}
