namespace VSC.Wizard.Provision
{
    partial class ResizePanel
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.containerSettings = new System.Windows.Forms.GroupBox();
            this.thinProvisionedLabel = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.snapshotReserveLabel = new System.Windows.Forms.Label();
            this.snapshotReserve = new System.Windows.Forms.Label();
            this.usedSizeLabel = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.totalSizeLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.namePathLabel = new System.Windows.Forms.Label();
            this.namePath = new System.Windows.Forms.Label();
            this.storageRepositorySettings = new System.Windows.Forms.GroupBox();
            this.resizeBufferCheckbox = new System.Windows.Forms.CheckBox();
            this.resizeBufferLabel = new System.Windows.Forms.Label();
            this.sizeComboBox = new System.Windows.Forms.ComboBox();
            this.storageRepositoryNewSizeTextBox = new System.Windows.Forms.TextBox();
            this.storageRepositoryCurrentSizeLabel = new System.Windows.Forms.Label();
            this.storageRepositoryMaxSizeLabel = new System.Windows.Forms.Label();
            this.storageRepositoryMinSizeLabel = new System.Windows.Forms.Label();
            this.storageRepositoryNameLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.containerSettings.SuspendLayout();
            this.storageRepositorySettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.descriptionLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.descriptionLabel.Location = new System.Drawing.Point(23, 28);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(630, 75);
            this.descriptionLabel.TabIndex = 9;
            this.descriptionLabel.Text = "The storage repository will be resized. It should be noted that a storage repository can only grow in size, not shrink.";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.storageRepositorySettings, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.containerSettings, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(23, 103);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(630, 314);
            this.tableLayoutPanel1.TabIndex = 12;
            // 
            // containerSettings
            // 
            this.containerSettings.Controls.Add(this.thinProvisionedLabel);
            this.containerSettings.Controls.Add(this.label9);
            this.containerSettings.Controls.Add(this.snapshotReserveLabel);
            this.containerSettings.Controls.Add(this.snapshotReserve);
            this.containerSettings.Controls.Add(this.usedSizeLabel);
            this.containerSettings.Controls.Add(this.label5);
            this.containerSettings.Controls.Add(this.totalSizeLabel);
            this.containerSettings.Controls.Add(this.label3);
            this.containerSettings.Controls.Add(this.namePathLabel);
            this.containerSettings.Controls.Add(this.namePath);
            this.containerSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.containerSettings.Location = new System.Drawing.Point(3, 3);
            this.containerSettings.Name = "containerSettings";
            this.containerSettings.Size = new System.Drawing.Size(309, 308);
            this.containerSettings.TabIndex = 11;
            this.containerSettings.TabStop = false;
            this.containerSettings.Text = "Volume Settings";
            // 
            // thinProvisionedLabel
            // 
            this.thinProvisionedLabel.AutoSize = true;
            this.thinProvisionedLabel.Location = new System.Drawing.Point(130, 121);
            this.thinProvisionedLabel.Name = "thinProvisionedLabel";
            this.thinProvisionedLabel.Size = new System.Drawing.Size(0, 18);
            this.thinProvisionedLabel.TabIndex = 9;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(16, 121);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(103, 18);
            this.label9.TabIndex = 8;
            this.label9.Text = "Thin Provisioned:";
            // 
            // snapshotReserveLabel
            // 
            this.snapshotReserveLabel.AutoSize = true;
            this.snapshotReserveLabel.Location = new System.Drawing.Point(130, 150);
            this.snapshotReserveLabel.Name = "snapshotReserveLabel";
            this.snapshotReserveLabel.Size = new System.Drawing.Size(0, 18);
            this.snapshotReserveLabel.TabIndex = 7;
            this.snapshotReserveLabel.Visible = false;
            // 
            // snapshotReserve
            // 
            this.snapshotReserve.AutoSize = true;
            this.snapshotReserve.Location = new System.Drawing.Point(10, 150);
            this.snapshotReserve.Name = "snapshotReserve";
            this.snapshotReserve.Size = new System.Drawing.Size(109, 18);
            this.snapshotReserve.TabIndex = 6;
            this.snapshotReserve.Text = "Snapshot Reserve:";
            this.snapshotReserve.Visible = false;
            // 
            // usedSizeLabel
            // 
            this.usedSizeLabel.AutoSize = true;
            this.usedSizeLabel.Location = new System.Drawing.Point(131, 93);
            this.usedSizeLabel.Name = "usedSizeLabel";
            this.usedSizeLabel.Size = new System.Drawing.Size(0, 18);
            this.usedSizeLabel.TabIndex = 5;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(55, 93);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(64, 18);
            this.label5.TabIndex = 4;
            this.label5.Text = "Used Size:";
            // 
            // totalSizeLabel
            // 
            this.totalSizeLabel.AutoSize = true;
            this.totalSizeLabel.Location = new System.Drawing.Point(131, 65);
            this.totalSizeLabel.Name = "totalSizeLabel";
            this.totalSizeLabel.Size = new System.Drawing.Size(0, 18);
            this.totalSizeLabel.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(55, 65);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(65, 18);
            this.label3.TabIndex = 2;
            this.label3.Text = "Total Size:";
            // 
            // namePathLabel
            // 
            this.namePathLabel.AutoSize = true;
            this.namePathLabel.Location = new System.Drawing.Point(131, 37);
            this.namePathLabel.Name = "namePathLabel";
            this.namePathLabel.Size = new System.Drawing.Size(0, 18);
            this.namePathLabel.TabIndex = 1;
            // 
            // namePath
            // 
            this.namePath.AutoSize = true;
            this.namePath.Location = new System.Drawing.Point(33, 37);
            this.namePath.Name = "namePath";
            this.namePath.Size = new System.Drawing.Size(86, 18);
            this.namePath.TabIndex = 0;
            this.namePath.Text = "Volume Name:";
            // 
            // storageRepositorySettings
            // 
            this.storageRepositorySettings.Controls.Add(this.resizeBufferCheckbox);
            this.storageRepositorySettings.Controls.Add(this.resizeBufferLabel);
            this.storageRepositorySettings.Controls.Add(this.sizeComboBox);
            this.storageRepositorySettings.Controls.Add(this.storageRepositoryNewSizeTextBox);
            this.storageRepositorySettings.Controls.Add(this.storageRepositoryCurrentSizeLabel);
            this.storageRepositorySettings.Controls.Add(this.storageRepositoryMaxSizeLabel);
            this.storageRepositorySettings.Controls.Add(this.storageRepositoryMinSizeLabel);
            this.storageRepositorySettings.Controls.Add(this.storageRepositoryNameLabel);
            this.storageRepositorySettings.Controls.Add(this.label2);
            this.storageRepositorySettings.Controls.Add(this.label4);
            this.storageRepositorySettings.Controls.Add(this.label6);
            this.storageRepositorySettings.Controls.Add(this.label8);
            this.storageRepositorySettings.Controls.Add(this.label10);
            this.storageRepositorySettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.storageRepositorySettings.Location = new System.Drawing.Point(318, 3);
            this.storageRepositorySettings.Name = "storageRepositorySettings";
            this.storageRepositorySettings.Size = new System.Drawing.Size(309, 308);
            this.storageRepositorySettings.TabIndex = 12;
            this.storageRepositorySettings.TabStop = false;
            this.storageRepositorySettings.Text = "Storage Repository Settings";
            // 
            // resizeBufferCheckbox
            // 
            this.resizeBufferCheckbox.AutoSize = true;
            this.resizeBufferCheckbox.Location = new System.Drawing.Point(123, 179);
            this.resizeBufferCheckbox.Name = "resizeBufferCheckbox";
            this.resizeBufferCheckbox.Size = new System.Drawing.Size(15, 14);
            this.resizeBufferCheckbox.TabIndex = 21;
            this.resizeBufferCheckbox.UseVisualStyleBackColor = true;
            this.resizeBufferCheckbox.Visible = false;
            this.resizeBufferCheckbox.CheckedChanged += new System.EventHandler(this.resizeBufferCheckbox_CheckedChanged);
            // 
            // resizeBufferLabel
            // 
            this.resizeBufferLabel.AutoSize = true;
            this.resizeBufferLabel.Location = new System.Drawing.Point(10, 175);
            this.resizeBufferLabel.Name = "resizeBufferLabel";
            this.resizeBufferLabel.Size = new System.Drawing.Size(104, 18);
            this.resizeBufferLabel.TabIndex = 20;
            this.resizeBufferLabel.Text = "Resize Container:";
            this.resizeBufferLabel.Visible = false;
            // 
            // sizeComboBox
            // 
            this.sizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sizeComboBox.FormattingEnabled = true;
            this.sizeComboBox.Location = new System.Drawing.Point(215, 146);
            this.sizeComboBox.Name = "sizeComboBox";
            this.sizeComboBox.Size = new System.Drawing.Size(43, 26);
            this.sizeComboBox.TabIndex = 19;
            this.sizeComboBox.SelectedIndexChanged += new System.EventHandler(this.sizeComboBox_SelectedIndexChanged);
            // 
            // storageRepositoryNewSizeTextBox
            // 
            this.storageRepositoryNewSizeTextBox.Location = new System.Drawing.Point(123, 147);
            this.storageRepositoryNewSizeTextBox.Name = "storageRepositoryNewSizeTextBox";
            this.storageRepositoryNewSizeTextBox.Size = new System.Drawing.Size(86, 21);
            this.storageRepositoryNewSizeTextBox.TabIndex = 18;
            this.storageRepositoryNewSizeTextBox.TextChanged += new System.EventHandler(this.storageRepositoryNewSizeTextBox_TextChanged);
            // 
            // storageRepositoryCurrentSizeLabel
            // 
            this.storageRepositoryCurrentSizeLabel.AutoSize = true;
            this.storageRepositoryCurrentSizeLabel.Location = new System.Drawing.Point(120, 121);
            this.storageRepositoryCurrentSizeLabel.Name = "storageRepositoryCurrentSizeLabel";
            this.storageRepositoryCurrentSizeLabel.Size = new System.Drawing.Size(0, 18);
            this.storageRepositoryCurrentSizeLabel.TabIndex = 17;
            // 
            // storageRepositoryMaxSizeLabel
            // 
            this.storageRepositoryMaxSizeLabel.AutoSize = true;
            this.storageRepositoryMaxSizeLabel.Location = new System.Drawing.Point(120, 93);
            this.storageRepositoryMaxSizeLabel.Name = "storageRepositoryMaxSizeLabel";
            this.storageRepositoryMaxSizeLabel.Size = new System.Drawing.Size(0, 18);
            this.storageRepositoryMaxSizeLabel.TabIndex = 16;
            // 
            // storageRepositoryMinSizeLabel
            // 
            this.storageRepositoryMinSizeLabel.AutoSize = true;
            this.storageRepositoryMinSizeLabel.Location = new System.Drawing.Point(120, 65);
            this.storageRepositoryMinSizeLabel.Name = "storageRepositoryMinSizeLabel";
            this.storageRepositoryMinSizeLabel.Size = new System.Drawing.Size(0, 18);
            this.storageRepositoryMinSizeLabel.TabIndex = 15;
            // 
            // storageRepositoryNameLabel
            // 
            this.storageRepositoryNameLabel.AutoSize = true;
            this.storageRepositoryNameLabel.Location = new System.Drawing.Point(120, 37);
            this.storageRepositoryNameLabel.Name = "storageRepositoryNameLabel";
            this.storageRepositoryNameLabel.Size = new System.Drawing.Size(0, 18);
            this.storageRepositoryNameLabel.TabIndex = 14;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(53, 149);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 18);
            this.label2.TabIndex = 13;
            this.label2.Text = "New Size:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(34, 121);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(80, 18);
            this.label4.TabIndex = 12;
            this.label4.Text = "Current Size:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(27, 93);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(87, 18);
            this.label6.TabIndex = 11;
            this.label6.Text = "Maximum Size:";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(29, 65);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(85, 18);
            this.label8.TabIndex = 10;
            this.label8.Text = "Minimum Size:";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(72, 37);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(42, 18);
            this.label10.TabIndex = 9;
            this.label10.Text = "Name:";
            // 
            // ResizePanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.descriptionLabel);
            this.Font = new System.Drawing.Font("Trebuchet MS", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "ResizePanel";
            this.Padding = new System.Windows.Forms.Padding(23, 28, 23, 28);
            this.Size = new System.Drawing.Size(676, 445);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.containerSettings.ResumeLayout(false);
            this.containerSettings.PerformLayout();
            this.storageRepositorySettings.ResumeLayout(false);
            this.storageRepositorySettings.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.GroupBox storageRepositorySettings;
        private System.Windows.Forms.CheckBox resizeBufferCheckbox;
        private System.Windows.Forms.Label resizeBufferLabel;
        private System.Windows.Forms.ComboBox sizeComboBox;
        private System.Windows.Forms.TextBox storageRepositoryNewSizeTextBox;
        private System.Windows.Forms.Label storageRepositoryCurrentSizeLabel;
        private System.Windows.Forms.Label storageRepositoryMaxSizeLabel;
        private System.Windows.Forms.Label storageRepositoryMinSizeLabel;
        private System.Windows.Forms.Label storageRepositoryNameLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.GroupBox containerSettings;
        private System.Windows.Forms.Label thinProvisionedLabel;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label snapshotReserveLabel;
        private System.Windows.Forms.Label snapshotReserve;
        private System.Windows.Forms.Label usedSizeLabel;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label totalSizeLabel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label namePathLabel;
        private System.Windows.Forms.Label namePath;
    }
}
