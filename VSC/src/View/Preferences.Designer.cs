namespace VSC.View
{
    partial class Preferences
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Preferences));
            this.bannerPanel = new System.Windows.Forms.Panel();
            this.banner = new System.Windows.Forms.Label();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.preferencesGrid = new System.Windows.Forms.DataGridView();
            this.PropertyName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PropertyValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PropertyDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.restoreDefaultsButton = new System.Windows.Forms.ToolStripButton();
            this.saveButton = new System.Windows.Forms.ToolStripButton();
            this.bannerPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.preferencesGrid)).BeginInit();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // bannerPanel
            // 
            this.bannerPanel.BackColor = System.Drawing.Color.White;
            this.bannerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.bannerPanel.Controls.Add(this.banner);
            this.bannerPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.bannerPanel.Location = new System.Drawing.Point(0, 0);
            this.bannerPanel.Name = "bannerPanel";
            this.bannerPanel.Size = new System.Drawing.Size(66, 616);
            this.bannerPanel.TabIndex = 0;
            // 
            // banner
            // 
            this.banner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.banner.Location = new System.Drawing.Point(-3, 374);
            this.banner.Name = "banner";
            this.banner.Size = new System.Drawing.Size(70, 240);
            this.banner.TabIndex = 0;
            // 
            // mainPanel
            // 
            this.mainPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.mainPanel.Controls.Add(this.preferencesGrid);
            this.mainPanel.Controls.Add(this.toolStrip);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(66, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(856, 616);
            this.mainPanel.TabIndex = 1;
            // 
            // preferencesGrid
            // 
            this.preferencesGrid.AllowUserToAddRows = false;
            this.preferencesGrid.AllowUserToDeleteRows = false;
            this.preferencesGrid.AllowUserToResizeRows = false;
            this.preferencesGrid.BackgroundColor = System.Drawing.Color.White;
            this.preferencesGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.preferencesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.preferencesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.PropertyName,
            this.PropertyValue,
            this.PropertyDescription});
            this.preferencesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.preferencesGrid.Location = new System.Drawing.Point(0, 25);
            this.preferencesGrid.Name = "preferencesGrid";
            this.preferencesGrid.RowHeadersVisible = false;
            this.preferencesGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.preferencesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.preferencesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.preferencesGrid.Size = new System.Drawing.Size(854, 589);
            this.preferencesGrid.TabIndex = 3;
            this.preferencesGrid.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.preferencesGrid_CellClick);
            this.preferencesGrid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dirtyGrid);
            this.preferencesGrid.KeyUp += new System.Windows.Forms.KeyEventHandler(this.preferencesGrid_KeyUp);
            // 
            // PropertyName
            // 
            this.PropertyName.HeaderText = "Name";
            this.PropertyName.Name = "PropertyName";
            this.PropertyName.ReadOnly = true;
            this.PropertyName.Width = 240;
            // 
            // PropertyValue
            // 
            this.PropertyValue.HeaderText = "Value";
            this.PropertyValue.Name = "PropertyValue";
            this.PropertyValue.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // PropertyDescription
            // 
            this.PropertyDescription.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.PropertyDescription.HeaderText = "Description";
            this.PropertyDescription.Name = "PropertyDescription";
            this.PropertyDescription.ReadOnly = true;
            // 
            // toolStrip
            // 
            this.toolStrip.GripMargin = new System.Windows.Forms.Padding(4);
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.restoreDefaultsButton,
            this.saveButton});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(854, 25);
            this.toolStrip.TabIndex = 2;
            this.toolStrip.Text = "toolStrip1";
            // 
            // restoreDefaultsButton
            // 
            this.restoreDefaultsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.restoreDefaultsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.restoreDefaultsButton.Name = "restoreDefaultsButton";
            this.restoreDefaultsButton.Size = new System.Drawing.Size(23, 22);
            this.restoreDefaultsButton.ToolTipText = "Restore Default Values";
            this.restoreDefaultsButton.Click += new System.EventHandler(this.restoreDefaultsButton_Click);
            // 
            // saveButton
            // 
            this.saveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(23, 22);
            this.saveButton.Text = "Save";
            this.saveButton.ToolTipText = "Save Button";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // Preferences
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(922, 616);
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.bannerPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Preferences";
            this.Text = "User Preferences";
            this.bannerPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.mainPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.preferencesGrid)).EndInit();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel bannerPanel;
        private System.Windows.Forms.Label banner;
        private System.Windows.Forms.Panel mainPanel;
        private System.Windows.Forms.DataGridView preferencesGrid;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton saveButton;
        private System.Windows.Forms.ToolStripButton restoreDefaultsButton;
        private System.Windows.Forms.DataGridViewTextBoxColumn PropertyName;
        private System.Windows.Forms.DataGridViewTextBoxColumn PropertyValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn PropertyDescription;
    }
}
