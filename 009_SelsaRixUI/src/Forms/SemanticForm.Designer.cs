namespace SelsaRix.UI.Forms
{
    partial class SemanticForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SemanticForm));
            this.txtInfo = new System.Windows.Forms.TextBox();
            this.gbSemanticConfig = new System.Windows.Forms.GroupBox();
            this.lblPropertyList = new System.Windows.Forms.Label();
            this.txtProperty = new SelsaRix.UI.Models.CustomTextBox();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.categoryColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.catalogColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnClearAll = new System.Windows.Forms.Button();
            this.btnRemoveLine = new System.Windows.Forms.Button();
            this.btnSaveConfig = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gbPropertyList = new System.Windows.Forms.GroupBox();
            this.cbPropertiesSynonym = new System.Windows.Forms.ComboBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.cbPropertiesParameter = new System.Windows.Forms.ComboBox();
            this.gbWarnings = new System.Windows.Forms.GroupBox();
            this.txtEventAndWarning = new System.Windows.Forms.TextBox();
            this.gbCadProperties = new System.Windows.Forms.GroupBox();
            this.btnClearParameters = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.ParametersList = new System.Windows.Forms.CheckedListBox();
            this.gbSemanticConfig.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.gbPropertyList.SuspendLayout();
            this.gbWarnings.SuspendLayout();
            this.gbCadProperties.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtInfo
            // 
            this.txtInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtInfo.Location = new System.Drawing.Point(7, 7);
            this.txtInfo.Multiline = true;
            this.txtInfo.Name = "txtInfo";
            this.txtInfo.ReadOnly = true;
            this.txtInfo.Size = new System.Drawing.Size(680, 40);
            this.txtInfo.TabIndex = 0;
            this.txtInfo.Text = "This window is responsible for configuration of relationships between existing properties and those values that you can set manually.";
            this.txtInfo.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // gbSemanticConfig
            // 
            this.gbSemanticConfig.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbSemanticConfig.Controls.Add(this.lblPropertyList);
            this.gbSemanticConfig.Controls.Add(this.txtProperty);
            this.gbSemanticConfig.Controls.Add(this.dataGridView1);
            this.gbSemanticConfig.Controls.Add(this.btnClearAll);
            this.gbSemanticConfig.Controls.Add(this.btnRemoveLine);
            this.gbSemanticConfig.Location = new System.Drawing.Point(7, 196);
            this.gbSemanticConfig.Name = "gbSemanticConfig";
            this.gbSemanticConfig.Size = new System.Drawing.Size(680, 329);
            this.gbSemanticConfig.TabIndex = 1;
            this.gbSemanticConfig.TabStop = false;
            this.gbSemanticConfig.Text = "Configuration";
            // 
            // lblPropertyList
            // 
            this.lblPropertyList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPropertyList.AutoSize = true;
            this.lblPropertyList.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPropertyList.Location = new System.Drawing.Point(7, 28);
            this.lblPropertyList.Margin = new System.Windows.Forms.Padding(0, 6, 0, 6);
            this.lblPropertyList.Name = "lblPropertyList";
            this.lblPropertyList.Size = new System.Drawing.Size(66, 18);
            this.lblPropertyList.TabIndex = 19;
            this.lblPropertyList.Text = "Search:";
            this.lblPropertyList.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtProperty
            // 
            this.txtProperty.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtProperty.Location = new System.Drawing.Point(76, 27);
            this.txtProperty.Name = "txtProperty";
            this.txtProperty.Size = new System.Drawing.Size(238, 22);
            this.txtProperty.TabIndex = 18;
            this.txtProperty.TextChangedIventInterval = 100;
            this.txtProperty.TextChanged += new System.EventHandler(this.txbProperty_TextChanged);
            // 
            // dataGridView1
            // 
            this.dataGridView1.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(242)))), ((int)(((byte)(204)))));
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.categoryColumn,
            this.catalogColumn});
            this.dataGridView1.EnableHeadersVisualStyles = false;
            this.dataGridView1.Location = new System.Drawing.Point(7, 60);
            this.dataGridView1.Margin = new System.Windows.Forms.Padding(4);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersWidth = 15;
            this.dataGridView1.Size = new System.Drawing.Size(666, 262);
            this.dataGridView1.TabIndex = 15;
            this.dataGridView1.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            // 
            // categoryColumn
            // 
            this.categoryColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.categoryColumn.FillWeight = 90.90909F;
            this.categoryColumn.HeaderText = "Parameter";
            this.categoryColumn.MinimumWidth = 6;
            this.categoryColumn.Name = "categoryColumn";
            this.categoryColumn.ReadOnly = true;
            // 
            // catalogColumn
            // 
            this.catalogColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.catalogColumn.FillWeight = 109.0909F;
            this.catalogColumn.HeaderText = "sameAs (Synonym)";
            this.catalogColumn.MinimumWidth = 6;
            this.catalogColumn.Name = "catalogColumn";
            this.catalogColumn.ReadOnly = true;
            this.catalogColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // btnClearAll
            // 
            this.btnClearAll.Location = new System.Drawing.Point(445, 24);
            this.btnClearAll.Margin = new System.Windows.Forms.Padding(4);
            this.btnClearAll.Name = "btnClearAll";
            this.btnClearAll.Size = new System.Drawing.Size(106, 28);
            this.btnClearAll.TabIndex = 13;
            this.btnClearAll.Text = "Clear All";
            this.btnClearAll.UseVisualStyleBackColor = true;
            this.btnClearAll.Click += new System.EventHandler(this.btnClearAll_Click);
            // 
            // btnRemoveLine
            // 
            this.btnRemoveLine.Location = new System.Drawing.Point(321, 24);
            this.btnRemoveLine.Margin = new System.Windows.Forms.Padding(4);
            this.btnRemoveLine.Name = "btnRemoveLine";
            this.btnRemoveLine.Size = new System.Drawing.Size(116, 28);
            this.btnRemoveLine.TabIndex = 14;
            this.btnRemoveLine.Text = "Remove line";
            this.btnRemoveLine.UseVisualStyleBackColor = true;
            this.btnRemoveLine.Click += new System.EventHandler(this.btnRemoveLine_Click);
            // 
            // btnSaveConfig
            // 
            this.btnSaveConfig.AutoSize = true;
            this.btnSaveConfig.Location = new System.Drawing.Point(7, 794);
            this.btnSaveConfig.Margin = new System.Windows.Forms.Padding(4);
            this.btnSaveConfig.Name = "btnSaveConfig";
            this.btnSaveConfig.Size = new System.Drawing.Size(169, 29);
            this.btnSaveConfig.TabIndex = 12;
            this.btnSaveConfig.Text = "Save configuration";
            this.btnSaveConfig.UseVisualStyleBackColor = true;
            this.btnSaveConfig.Click += new System.EventHandler(this.btnSaveConfig_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(587, 794);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 29);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // gbPropertyList
            // 
            this.gbPropertyList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbPropertyList.Controls.Add(this.cbPropertiesSynonym);
            this.gbPropertyList.Controls.Add(this.btnAdd);
            this.gbPropertyList.Controls.Add(this.cbPropertiesParameter);
            this.gbPropertyList.Location = new System.Drawing.Point(7, 53);
            this.gbPropertyList.Name = "gbPropertyList";
            this.gbPropertyList.Size = new System.Drawing.Size(680, 61);
            this.gbPropertyList.TabIndex = 14;
            this.gbPropertyList.TabStop = false;
            this.gbPropertyList.Text = "Actions";
            // 
            // cbPropertiesSynonym
            // 
            this.cbPropertiesSynonym.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cbPropertiesSynonym.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbPropertiesSynonym.Location = new System.Drawing.Point(278, 23);
            this.cbPropertiesSynonym.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.cbPropertiesSynonym.Name = "cbPropertiesSynonym";
            this.cbPropertiesSynonym.Size = new System.Drawing.Size(265, 24);
            this.cbPropertiesSynonym.TabIndex = 36;
            this.cbPropertiesSynonym.SelectedValueChanged += new System.EventHandler(this.cbPropertiesParameter_SelectedValueChanged);
            this.cbPropertiesSynonym.TextChanged += new System.EventHandler(this.cbPropertiesParameter_TextChanged);
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.Location = new System.Drawing.Point(550, 19);
            this.btnAdd.Margin = new System.Windows.Forms.Padding(4);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(123, 35);
            this.btnAdd.TabIndex = 31;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // cbPropertiesParameter
            // 
            this.cbPropertiesParameter.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cbPropertiesParameter.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbPropertiesParameter.Location = new System.Drawing.Point(6, 23);
            this.cbPropertiesParameter.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.cbPropertiesParameter.Name = "cbPropertiesParameter";
            this.cbPropertiesParameter.Size = new System.Drawing.Size(265, 24);
            this.cbPropertiesParameter.TabIndex = 26;
            this.cbPropertiesParameter.SelectedValueChanged += new System.EventHandler(this.cbPropertiesParameter_SelectedValueChanged);
            this.cbPropertiesParameter.TextChanged += new System.EventHandler(this.cbPropertiesParameter_TextChanged);
            // 
            // gbWarnings
            // 
            this.gbWarnings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbWarnings.Controls.Add(this.txtEventAndWarning);
            this.gbWarnings.Location = new System.Drawing.Point(7, 120);
            this.gbWarnings.Name = "gbWarnings";
            this.gbWarnings.Size = new System.Drawing.Size(680, 70);
            this.gbWarnings.TabIndex = 16;
            this.gbWarnings.TabStop = false;
            this.gbWarnings.Text = "Warnings";
            // 
            // txtEventAndWarning
            // 
            this.txtEventAndWarning.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtEventAndWarning.Location = new System.Drawing.Point(6, 21);
            this.txtEventAndWarning.Multiline = true;
            this.txtEventAndWarning.Name = "txtEventAndWarning";
            this.txtEventAndWarning.ReadOnly = true;
            this.txtEventAndWarning.Size = new System.Drawing.Size(667, 36);
            this.txtEventAndWarning.TabIndex = 1;
            this.txtEventAndWarning.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // gbCadProperties
            // 
            this.gbCadProperties.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbCadProperties.Controls.Add(this.btnClearParameters);
            this.gbCadProperties.Controls.Add(this.btnDelete);
            this.gbCadProperties.Controls.Add(this.ParametersList);
            this.gbCadProperties.Location = new System.Drawing.Point(7, 531);
            this.gbCadProperties.Name = "gbCadProperties";
            this.gbCadProperties.Size = new System.Drawing.Size(680, 256);
            this.gbCadProperties.TabIndex = 17;
            this.gbCadProperties.TabStop = false;
            this.gbCadProperties.Text = "CAD parameters";
            // 
            // btnClearParameters
            // 
            this.btnClearParameters.Location = new System.Drawing.Point(214, 22);
            this.btnClearParameters.Margin = new System.Windows.Forms.Padding(4);
            this.btnClearParameters.Name = "btnClearParameters";
            this.btnClearParameters.Size = new System.Drawing.Size(167, 28);
            this.btnClearParameters.TabIndex = 15;
            this.btnClearParameters.Text = "Clear all parameters";
            this.btnClearParameters.UseVisualStyleBackColor = true;
            this.btnClearParameters.Click += new System.EventHandler(this.btnClearParameters_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(7, 22);
            this.btnDelete.Margin = new System.Windows.Forms.Padding(4);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(199, 28);
            this.btnDelete.TabIndex = 16;
            this.btnDelete.Text = "Delete selected parameters";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // ParametersList
            // 
            this.ParametersList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ParametersList.FormattingEnabled = true;
            this.ParametersList.Location = new System.Drawing.Point(7, 59);
            this.ParametersList.Name = "ParametersList";
            this.ParametersList.Size = new System.Drawing.Size(666, 191);
            this.ParametersList.TabIndex = 1;
            this.ParametersList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.RevitParametersList_ItemCheck);
            // 
            // SemanticForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(694, 830);
            this.Controls.Add(this.gbCadProperties);
            this.Controls.Add(this.gbWarnings);
            this.Controls.Add(this.gbPropertyList);
            this.Controls.Add(this.btnSaveConfig);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.gbSemanticConfig);
            this.Controls.Add(this.txtInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(554, 235);
            this.Name = "SemanticForm";
            this.Padding = new System.Windows.Forms.Padding(4);
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.gbSemanticConfig.ResumeLayout(false);
            this.gbSemanticConfig.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.gbPropertyList.ResumeLayout(false);
            this.gbWarnings.ResumeLayout(false);
            this.gbWarnings.PerformLayout();
            this.gbCadProperties.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txtInfo;
        private System.Windows.Forms.GroupBox gbSemanticConfig;
        private System.Windows.Forms.Button btnSaveConfig;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox gbPropertyList;
        private System.Windows.Forms.ComboBox cbPropertiesParameter;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button btnClearAll;
        private System.Windows.Forms.Button btnRemoveLine;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.GroupBox gbWarnings;
        private System.Windows.Forms.TextBox txtEventAndWarning;
        private System.Windows.Forms.DataGridViewTextBoxColumn categoryColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn catalogColumn;
        private System.Windows.Forms.Label lblPropertyList;
        private SelsaRix.UI.Models.CustomTextBox txtProperty;
        private System.Windows.Forms.ComboBox cbPropertiesSynonym;
        private System.Windows.Forms.GroupBox gbCadProperties;
        private System.Windows.Forms.Button btnClearParameters;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.CheckedListBox ParametersList;
    }
}
