namespace VSC.Wizard.Provision
{
	partial class DeduplicationPanel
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
			this.deduplicationStatus = new System.Windows.Forms.GroupBox();
			this.lastDedupeEndLabel = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.lastDedupeStartLabel = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.percentSavedLabel = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.spaceSavedLabel = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.dedupeStatusLabel = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.dedupeStateLabel = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.volumeLabel = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.storageRepositoryLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.deduplicationSettings = new System.Windows.Forms.GroupBox();
			this.scanCheckBox = new System.Windows.Forms.CheckBox();
			this.startDedupeCheckBox = new System.Windows.Forms.CheckBox();
			this.enableDedupeCheckBox = new System.Windows.Forms.CheckBox();
			this.scanLabel = new System.Windows.Forms.Label();
			this.dedupeSettingsStatusLabel = new System.Windows.Forms.Label();
			this.dedupeSettingsStateLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.warningProvider)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.deduplicationStatus.SuspendLayout();
			this.deduplicationSettings.SuspendLayout();
			this.SuspendLayout();
			// 
			// descriptionLabel
			// 
			this.descriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.descriptionLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
			this.descriptionLabel.Location = new System.Drawing.Point(23, 23);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new System.Drawing.Size(630, 75);
			this.descriptionLabel.TabIndex = 21;
			this.descriptionLabel.Text = "The storage repository will be resized. It should be noted that a storage reposi" +
		"tory can only grow in size, not shrink.";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 70F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
			this.tableLayoutPanel1.Controls.Add(this.deduplicationSettings, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.deduplicationStatus, 0, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(23, 98);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(630, 324);
			this.tableLayoutPanel1.TabIndex = 24;
			// 
			// deduplicationStatus
			// 
			this.deduplicationStatus.Controls.Add(this.lastDedupeEndLabel);
			this.deduplicationStatus.Controls.Add(this.label11);
			this.deduplicationStatus.Controls.Add(this.lastDedupeStartLabel);
			this.deduplicationStatus.Controls.Add(this.label13);
			this.deduplicationStatus.Controls.Add(this.percentSavedLabel);
			this.deduplicationStatus.Controls.Add(this.label15);
			this.deduplicationStatus.Controls.Add(this.spaceSavedLabel);
			this.deduplicationStatus.Controls.Add(this.label17);
			this.deduplicationStatus.Controls.Add(this.dedupeStatusLabel);
			this.deduplicationStatus.Controls.Add(this.label7);
			this.deduplicationStatus.Controls.Add(this.dedupeStateLabel);
			this.deduplicationStatus.Controls.Add(this.label5);
			this.deduplicationStatus.Controls.Add(this.volumeLabel);
			this.deduplicationStatus.Controls.Add(this.label3);
			this.deduplicationStatus.Controls.Add(this.storageRepositoryLabel);
			this.deduplicationStatus.Controls.Add(this.label1);
			this.deduplicationStatus.Dock = System.Windows.Forms.DockStyle.Fill;
			this.deduplicationStatus.Location = new System.Drawing.Point(3, 3);
			this.deduplicationStatus.Name = "deduplicationStatus";
			this.deduplicationStatus.Size = new System.Drawing.Size(435, 318);
			this.deduplicationStatus.TabIndex = 23;
			this.deduplicationStatus.TabStop = false;
			this.deduplicationStatus.Text = "Deduplication Status";
			// 
			// lastDedupeEndLabel
			// 
			this.lastDedupeEndLabel.AutoSize = true;
			this.lastDedupeEndLabel.Location = new System.Drawing.Point(202, 200);
			this.lastDedupeEndLabel.Name = "lastDedupeEndLabel";
			this.lastDedupeEndLabel.Size = new System.Drawing.Size(0, 18);
			this.lastDedupeEndLabel.TabIndex = 15;
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(53, 200);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(138, 18);
			this.label11.TabIndex = 14;
			this.label11.Text = "Last Deduplication End:";
			// 
			// lastDedupeStartLabel
			// 
			this.lastDedupeStartLabel.AutoSize = true;
			this.lastDedupeStartLabel.Location = new System.Drawing.Point(202, 177);
			this.lastDedupeStartLabel.Name = "lastDedupeStartLabel";
			this.lastDedupeStartLabel.Size = new System.Drawing.Size(0, 18);
			this.lastDedupeStartLabel.TabIndex = 13;
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(46, 177);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(145, 18);
			this.label13.TabIndex = 12;
			this.label13.Text = "Last Deduplication Start:";
			// 
			// percentSavedLabel
			// 
			this.percentSavedLabel.AutoSize = true;
			this.percentSavedLabel.Location = new System.Drawing.Point(202, 154);
			this.percentSavedLabel.Name = "percentSavedLabel";
			this.percentSavedLabel.Size = new System.Drawing.Size(0, 18);
			this.percentSavedLabel.TabIndex = 11;
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.Location = new System.Drawing.Point(99, 154);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(92, 18);
			this.label15.TabIndex = 10;
			this.label15.Text = "Percent Saved:";
			// 
			// spaceSavedLabel
			// 
			this.spaceSavedLabel.AutoSize = true;
			this.spaceSavedLabel.Location = new System.Drawing.Point(202, 131);
			this.spaceSavedLabel.Name = "spaceSavedLabel";
			this.spaceSavedLabel.Size = new System.Drawing.Size(0, 18);
			this.spaceSavedLabel.TabIndex = 9;
			// 
			// label17
			// 
			this.label17.AutoSize = true;
			this.label17.Location = new System.Drawing.Point(111, 132);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(80, 18);
			this.label17.TabIndex = 8;
			this.label17.Text = "Space Saved:";
			// 
			// dedupeStatusLabel
			// 
			this.dedupeStatusLabel.AutoSize = true;
			this.dedupeStatusLabel.Location = new System.Drawing.Point(203, 109);
			this.dedupeStatusLabel.Name = "dedupeStatusLabel";
			this.dedupeStatusLabel.Size = new System.Drawing.Size(0, 18);
			this.dedupeStatusLabel.TabIndex = 7;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(65, 109);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(126, 18);
			this.label7.TabIndex = 6;
			this.label7.Text = "Deduplication Status:";
			// 
			// dedupeStateLabel
			// 
			this.dedupeStateLabel.AutoSize = true;
			this.dedupeStateLabel.Location = new System.Drawing.Point(203, 86);
			this.dedupeStateLabel.Name = "dedupeStateLabel";
			this.dedupeStateLabel.Size = new System.Drawing.Size(0, 18);
			this.dedupeStateLabel.TabIndex = 5;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(70, 86);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(121, 18);
			this.label5.TabIndex = 4;
			this.label5.Text = "Deduplication State:";
			// 
			// volumeLabel
			// 
			this.volumeLabel.AutoSize = true;
			this.volumeLabel.Location = new System.Drawing.Point(203, 63);
			this.volumeLabel.Name = "volumeLabel";
			this.volumeLabel.Size = new System.Drawing.Size(0, 18);
			this.volumeLabel.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(138, 63);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(52, 18);
			this.label3.TabIndex = 2;
			this.label3.Text = "Volume:";
			// 
			// storageRepositoryLabel
			// 
			this.storageRepositoryLabel.AutoSize = true;
			this.storageRepositoryLabel.Location = new System.Drawing.Point(203, 40);
			this.storageRepositoryLabel.Name = "storageRepositoryLabel";
			this.storageRepositoryLabel.Size = new System.Drawing.Size(0, 18);
			this.storageRepositoryLabel.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(74, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(117, 18);
			this.label1.TabIndex = 0;
			this.label1.Text = "Storage Repository:";
			// 
			// deduplicationSettings
			// 
			this.deduplicationSettings.Controls.Add(this.scanCheckBox);
			this.deduplicationSettings.Controls.Add(this.startDedupeCheckBox);
			this.deduplicationSettings.Controls.Add(this.enableDedupeCheckBox);
			this.deduplicationSettings.Controls.Add(this.scanLabel);
			this.deduplicationSettings.Controls.Add(this.dedupeSettingsStatusLabel);
			this.deduplicationSettings.Controls.Add(this.dedupeSettingsStateLabel);
			this.deduplicationSettings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.deduplicationSettings.Location = new System.Drawing.Point(444, 3);
			this.deduplicationSettings.Name = "deduplicationSettings";
			this.deduplicationSettings.Size = new System.Drawing.Size(183, 318);
			this.deduplicationSettings.TabIndex = 24;
			this.deduplicationSettings.TabStop = false;
			this.deduplicationSettings.Text = "Deduplication Settings";
			// 
			// scanCheckBox
			// 
			this.scanCheckBox.AutoSize = true;
			this.scanCheckBox.Enabled = false;
			this.scanCheckBox.Location = new System.Drawing.Point(159, 89);
			this.scanCheckBox.Name = "scanCheckBox";
			this.scanCheckBox.Size = new System.Drawing.Size(15, 14);
			this.scanCheckBox.TabIndex = 14;
			this.scanCheckBox.UseVisualStyleBackColor = true;
			this.scanCheckBox.CheckedChanged += new System.EventHandler(this.scanCheckBox_CheckedChanged);
			// 
			// startDedupeCheckBox
			// 
			this.startDedupeCheckBox.AutoSize = true;
			this.startDedupeCheckBox.Enabled = false;
			this.startDedupeCheckBox.Location = new System.Drawing.Point(159, 66);
			this.startDedupeCheckBox.Name = "startDedupeCheckBox";
			this.startDedupeCheckBox.Size = new System.Drawing.Size(15, 14);
			this.startDedupeCheckBox.TabIndex = 13;
			this.startDedupeCheckBox.UseVisualStyleBackColor = true;
			this.startDedupeCheckBox.CheckedChanged += new System.EventHandler(this.startDedupeCheckBox_CheckedChanged);
			// 
			// enableDedupeCheckBox
			// 
			this.enableDedupeCheckBox.AutoSize = true;
			this.enableDedupeCheckBox.Location = new System.Drawing.Point(159, 43);
			this.enableDedupeCheckBox.Name = "enableDedupeCheckBox";
			this.enableDedupeCheckBox.Size = new System.Drawing.Size(15, 14);
			this.enableDedupeCheckBox.TabIndex = 12;
			this.enableDedupeCheckBox.UseVisualStyleBackColor = true;
			this.enableDedupeCheckBox.CheckedChanged += new System.EventHandler(this.enableDedupeCheckBox_CheckedChanged);
			// 
			// scanLabel
			// 
			this.scanLabel.AutoSize = true;
			this.scanLabel.Location = new System.Drawing.Point(115, 86);
			this.scanLabel.Name = "scanLabel";
			this.scanLabel.Size = new System.Drawing.Size(38, 18);
			this.scanLabel.TabIndex = 11;
			this.scanLabel.Text = "Scan:";
			// 
			// dedupeSettingsStatusLabel
			// 
			this.dedupeSettingsStatusLabel.AutoSize = true;
			this.dedupeSettingsStatusLabel.Location = new System.Drawing.Point(36, 63);
			this.dedupeSettingsStatusLabel.Name = "dedupeSettingsStatusLabel";
			this.dedupeSettingsStatusLabel.Size = new System.Drawing.Size(117, 18);
			this.dedupeSettingsStatusLabel.TabIndex = 10;
			this.dedupeSettingsStatusLabel.Text = "Stop Deduplication:";
			// 
			// dedupeSettingsStateLabel
			// 
			this.dedupeSettingsStateLabel.AutoSize = true;
			this.dedupeSettingsStateLabel.Location = new System.Drawing.Point(23, 40);
			this.dedupeSettingsStateLabel.Name = "dedupeSettingsStateLabel";
			this.dedupeSettingsStateLabel.Size = new System.Drawing.Size(130, 18);
			this.dedupeSettingsStateLabel.TabIndex = 9;
			this.dedupeSettingsStateLabel.Text = "Disable Deduplication:";
			// 
			// DeduplicationPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
			// Not scaled: the settings labels are placed in code at design-time coordinates.
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.AutoSize = true;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.descriptionLabel);
			this.Font = new System.Drawing.Font("Trebuchet MS", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.Name = "DeduplicationPanel";
			this.Padding = new System.Windows.Forms.Padding(23);
			this.Size = new System.Drawing.Size(676, 445);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.warningProvider)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.deduplicationStatus.ResumeLayout(false);
			this.deduplicationStatus.PerformLayout();
			this.deduplicationSettings.ResumeLayout(false);
			this.deduplicationSettings.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion
		private System.Windows.Forms.Label descriptionLabel;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.GroupBox deduplicationSettings;
		private System.Windows.Forms.CheckBox scanCheckBox;
		private System.Windows.Forms.CheckBox startDedupeCheckBox;
		private System.Windows.Forms.CheckBox enableDedupeCheckBox;
		private System.Windows.Forms.Label scanLabel;
		private System.Windows.Forms.Label dedupeSettingsStatusLabel;
		private System.Windows.Forms.Label dedupeSettingsStateLabel;
		private System.Windows.Forms.GroupBox deduplicationStatus;
		private System.Windows.Forms.Label lastDedupeEndLabel;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label lastDedupeStartLabel;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label percentSavedLabel;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label spaceSavedLabel;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label dedupeStatusLabel;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label dedupeStateLabel;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label volumeLabel;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label storageRepositoryLabel;
		private System.Windows.Forms.Label label1;
	}
}
