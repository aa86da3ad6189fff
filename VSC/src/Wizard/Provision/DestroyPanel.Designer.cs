namespace VSC.Wizard.Provision
{
	partial class DestroyPanel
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
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.virtualMachinesGrid = new System.Windows.Forms.DataGridView();
            this.VirtualMachineName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PoweredOff = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.virtualMachinesGrid)).BeginInit();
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
            this.descriptionLabel.Text = "The storage repository and all of the virtual machines in the storage repository" +
                " will be removed from your system.";
            // 
            // virtualMachinesGrid
            // 
            this.virtualMachinesGrid.AllowUserToAddRows = false;
            this.virtualMachinesGrid.BackgroundColor = System.Drawing.Color.White;
            this.virtualMachinesGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.virtualMachinesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.virtualMachinesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.VirtualMachineName,
            this.PoweredOff});
            this.virtualMachinesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.virtualMachinesGrid.Location = new System.Drawing.Point(23, 103);
            this.virtualMachinesGrid.Name = "virtualMachinesGrid";
            this.virtualMachinesGrid.ReadOnly = true;
            this.virtualMachinesGrid.RowHeadersVisible = false;
            this.virtualMachinesGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.virtualMachinesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.virtualMachinesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.virtualMachinesGrid.Size = new System.Drawing.Size(630, 314);
            this.virtualMachinesGrid.TabIndex = 10;
            // 
            // VirtualMachineName
            // 
            this.VirtualMachineName.HeaderText = "Virtual Machine Name";
            this.VirtualMachineName.Name = "VirtualMachineName";
            this.VirtualMachineName.ReadOnly = true;
            this.VirtualMachineName.Width = 200;
            // 
            // PoweredOff
            // 
            this.PoweredOff.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.PoweredOff.HeaderText = "Virtual Machine State";
            this.PoweredOff.Name = "PoweredOff";
            this.PoweredOff.ReadOnly = true;
            this.PoweredOff.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // DestroyPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.virtualMachinesGrid);
            this.Controls.Add(this.descriptionLabel);
            this.Font = new System.Drawing.Font("Trebuchet MS", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "DestroyPanel";
            this.Padding = new System.Windows.Forms.Padding(23, 28, 23, 28);
            this.Size = new System.Drawing.Size(676, 445);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.virtualMachinesGrid)).EndInit();
            this.ResumeLayout(false);

		}
		private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.DataGridView virtualMachinesGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn VirtualMachineName;
        private System.Windows.Forms.DataGridViewTextBoxColumn PoweredOff;

		#endregion
	}
}
