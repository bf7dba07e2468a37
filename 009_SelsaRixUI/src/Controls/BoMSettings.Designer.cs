namespace SelsaRix.UI.Controls
{
    partial class BoMSettings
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
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblBOMtype = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.txtSelsaRixURL = new System.Windows.Forms.TextBox();
            this.lblSelsaRixUrl = new System.Windows.Forms.Label();
            this.lblUserName = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.toolTipTemplateName = new System.Windows.Forms.ToolTip(this.components);
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.cbSendThumbnails = new System.Windows.Forms.CheckBox();
            this.grBomType = new System.Windows.Forms.Panel();
            this.cbBomType = new System.Windows.Forms.ComboBox();
            this.lblCreateAccount = new System.Windows.Forms.LinkLabel();
            this.lblForgotPassword = new System.Windows.Forms.LinkLabel();
            this.lblUpdateLink = new System.Windows.Forms.LinkLabel();
            this.lblSignInWithSso = new System.Windows.Forms.LinkLabel();
            this.lblSsoUrl = new System.Windows.Forms.Label();
            this.txtSsoUrl = new System.Windows.Forms.TextBox();
            this.lblSsoUserName = new System.Windows.Forms.Label();
            this.txtSsoUserName = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.grBomType.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblVersion
            // 
            this.lblVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblVersion.BackColor = System.Drawing.SystemColors.Control;
            this.lblVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.ForeColor = System.Drawing.Color.Gray;
            this.lblVersion.Location = new System.Drawing.Point(419, 5);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(74, 13);
            this.lblVersion.TabIndex = 13;
            this.lblVersion.Text = "v 1.0.12345";
            this.lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblBOMtype
            // 
            this.lblBOMtype.AutoSize = true;
            this.lblBOMtype.Location = new System.Drawing.Point(2, 7);
            this.lblBOMtype.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.lblBOMtype.Name = "lblBOMtype";
            this.lblBOMtype.Size = new System.Drawing.Size(134, 17);
            this.lblBOMtype.TabIndex = 20;
            this.lblBOMtype.Text = "BOM type to create:";
            // 
            // txtPassword
            // 
            this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPassword.Location = new System.Drawing.Point(3, 108);
            this.txtPassword.MaxLength = 50;
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(489, 22);
            this.txtPassword.TabIndex = 18;
            this.txtPassword.UseSystemPasswordChar = true;
            this.txtPassword.Validated += new System.EventHandler(this.txtPassword_Validated);
            // 
            // txtUserName
            // 
            this.txtUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtUserName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtUserName.Location = new System.Drawing.Point(3, 64);
            this.txtUserName.MaxLength = 50;
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(489, 22);
            this.txtUserName.TabIndex = 16;
            this.txtUserName.Validated += new System.EventHandler(this.txtUserName_Validated);
            // 
            // txtSelsaRixURL
            // 
            this.txtSelsaRixURL.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSelsaRixURL.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSelsaRixURL.Location = new System.Drawing.Point(3, 21);
            this.txtSelsaRixURL.MaxLength = 250;
            this.txtSelsaRixURL.Name = "txtSelsaRixURL";
            this.txtSelsaRixURL.ReadOnly = true;
            this.txtSelsaRixURL.Size = new System.Drawing.Size(489, 22);
            this.txtSelsaRixURL.TabIndex = 14;
            this.txtSelsaRixURL.Text = "https://api.selsarix.example";
            // 
            // lblSelsaRixUrl
            // 
            this.lblSelsaRixUrl.AutoSize = true;
            this.lblSelsaRixUrl.Location = new System.Drawing.Point(3, 5);
            this.lblSelsaRixUrl.Name = "lblSelsaRixUrl";
            this.lblSelsaRixUrl.Size = new System.Drawing.Size(106, 17);
            this.lblSelsaRixUrl.TabIndex = 12;
            this.lblSelsaRixUrl.Text = "SelsaRix URL";
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(0, 48);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new System.Drawing.Size(77, 17);
            this.lblUserName.TabIndex = 15;
            this.lblUserName.Text = "User name";
            // 
            // lblSsoUrl
            // 
            this.lblSsoUrl.AutoSize = true;
            this.lblSsoUrl.Location = new System.Drawing.Point(0, 48);
            this.lblSsoUrl.Name = "lblSsoUrl";
            this.lblSsoUrl.Size = new System.Drawing.Size(77, 17);
            this.lblSsoUrl.TabIndex = 15;
            this.lblSsoUrl.Visible = false;
            this.lblSsoUrl.Text = "Login URL";
            // 
            // txtSsoUrl
            // 
            this.txtSsoUrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSsoUrl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSsoUrl.Location = new System.Drawing.Point(3, 64);
            this.txtSsoUrl.MaxLength = 500;
            this.txtSsoUrl.Name = "txtSsoUrl";
            this.txtSsoUrl.Size = new System.Drawing.Size(489, 22);
            this.txtSsoUrl.TabIndex = 16;
            this.txtSsoUrl.Visible = false;
            this.txtSsoUrl.Validated += new System.EventHandler(this.txtSsoUrl_Validated);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(0, 92);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(69, 17);
            this.lblPassword.TabIndex = 17;
            this.lblPassword.Text = "Password";
            // 
            // lblSsoUserName
            // 
            this.lblSsoUserName.AutoSize = true;
            this.lblSsoUserName.Location = new System.Drawing.Point(0, 92);
            this.lblSsoUserName.Name = "lblSsoPassword";
            this.lblSsoUserName.Size = new System.Drawing.Size(69, 17);
            this.lblSsoUserName.TabIndex = 17;
            this.lblSsoUserName.Text = "User name";
            // 
            // txtSsoUserName
            // 
            this.txtSsoUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSsoUserName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSsoUserName.Location = new System.Drawing.Point(3, 108);
            this.txtSsoUserName.MaxLength = 50;
            this.txtSsoUserName.Name = "txtSsoPassword";
            this.txtSsoUserName.Size = new System.Drawing.Size(489, 22);
            this.txtSsoUserName.TabIndex = 18;
            this.txtSsoUserName.Enabled = false;
            // 
            // toolTipTemplateName
            // 
            this.toolTipTemplateName.ShowAlways = true;
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // cbSendThumbnails
            // 
            this.cbSendThumbnails.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbSendThumbnails.AutoSize = true;
            this.cbSendThumbnails.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cbSendThumbnails.Location = new System.Drawing.Point(334, 4);
            this.cbSendThumbnails.Name = "cbSendThumbnails";
            this.cbSendThumbnails.Size = new System.Drawing.Size(160, 21);
            this.cbSendThumbnails.TabIndex = 26;
            this.cbSendThumbnails.Text = "Do Not Send Images";
            // 
            // grBomType
            // 
            this.grBomType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grBomType.Controls.Add(this.cbBomType);
            this.grBomType.Controls.Add(this.lblBOMtype);
            this.grBomType.Controls.Add(this.cbSendThumbnails);
            this.grBomType.Location = new System.Drawing.Point(1, 158);
            this.grBomType.Margin = new System.Windows.Forms.Padding(0);
            this.grBomType.Name = "grBomType";
            this.grBomType.Padding = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.grBomType.Size = new System.Drawing.Size(492, 26);
            this.grBomType.TabIndex = 29;
            // 
            // cbBomType
            // 
            this.cbBomType.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cbBomType.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbBomType.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cbBomType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbBomType.Location = new System.Drawing.Point(101, 4);
            this.cbBomType.Name = "cbBomType";
            this.cbBomType.Size = new System.Drawing.Size(110, 24);
            this.cbBomType.TabIndex = 25;
            // 
            // lblCreateAccount
            // 
            this.lblCreateAccount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCreateAccount.AutoSize = true;
            this.lblCreateAccount.Location = new System.Drawing.Point(320, 132);
            this.lblCreateAccount.Margin = new System.Windows.Forms.Padding(0);
            this.lblCreateAccount.Name = "lblCreateAccount";
            this.lblCreateAccount.Size = new System.Drawing.Size(104, 17);
            this.lblCreateAccount.TabIndex = 30;
            this.lblCreateAccount.TabStop = true;
            this.lblCreateAccount.Text = "Create account";
            this.lblCreateAccount.Click += new System.EventHandler(this.lblCreateAccount_Click);
            // 
            // lblSignInWithSso
            // 
            this.lblSignInWithSso.AutoSize = true;
            this.lblSignInWithSso.Location = new System.Drawing.Point(0, 132);
            this.lblSignInWithSso.Margin = new System.Windows.Forms.Padding(0);
            this.lblSignInWithSso.Name = "lblSignInWithSso";
            this.lblSignInWithSso.Size = new System.Drawing.Size(104, 17);
            this.lblSignInWithSso.TabIndex = 30;
            this.lblSignInWithSso.TabStop = true;
            this.lblSignInWithSso.Text = "Sign-In with SSO";
            this.lblSignInWithSso.Click += new System.EventHandler(this.lblSignInWithSso_Click);
            // 
            // lblForgotPassword
            // 
            this.lblForgotPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblForgotPassword.AutoSize = true;
            this.lblForgotPassword.Location = new System.Drawing.Point(402, 132);
            this.lblForgotPassword.Margin = new System.Windows.Forms.Padding(0);
            this.lblForgotPassword.Name = "lblForgotPassword";
            this.lblForgotPassword.Size = new System.Drawing.Size(121, 17);
            this.lblForgotPassword.TabIndex = 31;
            this.lblForgotPassword.TabStop = true;
            this.lblForgotPassword.Text = "Forgot password?";
            this.lblForgotPassword.Click += new System.EventHandler(this.lblForgotPassword_Click);
            // 
            // lblUpdateLink
            // 
            this.lblUpdateLink.ActiveLinkColor = System.Drawing.Color.Blue;
            this.lblUpdateLink.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUpdateLink.ForeColor = System.Drawing.Color.Maroon;
            this.lblUpdateLink.LinkArea = new System.Windows.Forms.LinkArea(48, 4);
            this.lblUpdateLink.Location = new System.Drawing.Point(88, 6);
            this.lblUpdateLink.Margin = new System.Windows.Forms.Padding(0);
            this.lblUpdateLink.Name = "lblUpdateLink";
            this.lblUpdateLink.Size = new System.Drawing.Size(339, 12);
            this.lblUpdateLink.TabIndex = 32;
            this.lblUpdateLink.TabStop = true;
            this.lblUpdateLink.Text = "A new version of the plugin is available. Click here to download.";
            this.lblUpdateLink.UseCompatibleTextRendering = true;
            this.lblUpdateLink.Visible = false;
            this.lblUpdateLink.Click += new System.EventHandler(this.lblUpdateLink_Click);
            // 
            // BoMSettings
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoSize = true;
            this.Controls.Add(this.lblUpdateLink);
            this.Controls.Add(this.lblForgotPassword);
            this.Controls.Add(this.lblCreateAccount);
            this.Controls.Add(this.lblSignInWithSso);
            this.Controls.Add(this.grBomType);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.txtSelsaRixURL);
            this.Controls.Add(this.lblSelsaRixUrl);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtSsoUrl);
            this.Controls.Add(this.lblSsoUrl);
            this.Controls.Add(this.txtSsoUserName);
            this.Controls.Add(this.lblSsoUserName);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "BoMSettings";
            this.Size = new System.Drawing.Size(495, 184);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.grBomType.ResumeLayout(false);
            this.grBomType.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblBOMtype;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.TextBox txtSelsaRixURL;
        private System.Windows.Forms.Label lblSelsaRixUrl;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.ToolTip toolTipTemplateName;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.Panel grBomType;
        private System.Windows.Forms.ComboBox cbBomType;
        private System.Windows.Forms.CheckBox cbSendThumbnails;
        private System.Windows.Forms.LinkLabel lblForgotPassword;
        private System.Windows.Forms.LinkLabel lblCreateAccount;
        private System.Windows.Forms.LinkLabel lblSignInWithSso;
        private System.Windows.Forms.LinkLabel lblUpdateLink;
        private System.Windows.Forms.TextBox txtSsoUrl;
        private System.Windows.Forms.Label lblSsoUrl;
        private System.Windows.Forms.TextBox txtSsoUserName;
        private System.Windows.Forms.Label lblSsoUserName;
    }
}
