/*
 * Shows a wizard page that lists the controller's storage repositories, plus an optional new one
 * described by srModel, and checks each has room for the clones. render first sums the physical
 * size of the VM's disks into totalClonesSizeBytes. It then calls populateGrid, which adds the
 * rows, puts ErrorText on any row that is short of space or badly split, and reruns validate and
 * enableButtons. isValid accepts a single selected row only if its size cell has no error text,
 * and saveState copies that choice into the model. Add replaces srModel through a dialog and
 * Delete drops it; setModel must come before any other call, since they all read wizardModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using XenAPI;
using AlbeZo;
using log4net;
using VSC.RBAC;
using VSC.Wizard.Common;
using VSC.Wizard.Provision;

namespace VSC.Wizard.Clone {
    public class StorageRepositoryPanel : VSC.Wizard.WizardPanel {

        /// <summary>
        /// Set only by setModel; the cast means a model of another type throws InvalidCastException
        /// there.
        /// </summary>
        private CloneWizardModel wizardModel;
        /// <summary>
        /// XenAPI session used for the VBD/VDI size queries and handed to the add-repository
        /// dialog.
        /// </summary>
        private Session session;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.DataGridView storageRepositoriesGrid;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.DataGridViewTextBoxColumn StorageRepository;
        private System.Windows.Forms.DataGridViewTextBoxColumn StorageRepositorySize;
        private System.Windows.Forms.DataGridViewTextBoxColumn Shared;

        private static readonly ILog log = LogManager.GetLogger(typeof(StorageRepositoryPanel));

        private delegate void PopulateGridCallback(List<SR> storageRepositories);

        public StorageRepositoryPanel(Session session) {
            InitializeComponent();
            this.PanelTitle = Properties.Resources.Storage_Repository_Panel_Title;
            this.PanelHeader = Properties.Resources.Storage_Repository_Panel_Header;
            this.descriptionLabel.Text = Properties.Resources.Storage_Repository_Panel_Description;
            this.addButton.Text = Properties.Resources.Add_Text + "...";
            this.deleteButton.Text = Properties.Resources.Delete_Text;
            this.session = session;
           
        }

        public override void setModel(WizardModel model) {
            this.wizardModel = (CloneWizardModel)model;
        }

        public override void saveState() {
            // Relies on isValid having confirmed exactly one selected row; with none,
            // SelectedRows[0] throws.
            String strName = storageRepositoriesGrid.SelectedRows[0].Cells[0].Value.ToString();

            // Choosing the new repository leaves existingStorageRepository untouched; any other
            // row is looked up by its name in controllerStorageRepositories.
            if (wizardModel.srModel == null || !wizardModel.srModel.name.Equals(strName)) {
                wizardModel.existingStorageRepository = wizardModel.controllerStorageRepositories[strName];
            }
        }

        public override void render() {
            // Order matters: getTotalVmSize, called from populateGrid, reads the
            // totalClonesSizeBytes computed here.
            calculateVMSize();
            populateGrid();
        }

        private void calculateVMSize() {
            // Reset first so that rendering the page again does not add the same disks twice.
            wizardModel.totalClonesSizeBytes = 0L;

            // Calculate physical size of all the disks
            foreach (XenRef<VBD> vbdRef in VM.get_VBDs(session, wizardModel.vm)) {
                // Only Disk-type VBDs count, so CD and other non-disk devices add nothing to the
                // required space.
                if (VBD.get_type(session, vbdRef) == vbd_type.Disk) {
                    XenRef<VDI> vdiRef = VBD.get_VDI(session, vbdRef);
                    // Uses the space the VDI actually occupies, not its virtual size.
                    wizardModel.totalClonesSizeBytes += VDI.get_physical_utilisation(session, vdiRef);
                }
            }
        }

        public override bool isValid() {
            errorProvider.Clear();
            errorProvider.SetIconAlignment(storageRepositoriesGrid, ErrorIconAlignment.TopLeft);
            bool ret = true;

            // No model yet: invalid, but no error icon is shown.
            if (wizardModel == null) {
                return false;
            } else if (storageRepositoriesGrid.SelectedRows.Count != 1) {
                errorProvider.SetError(storageRepositoriesGrid, Properties.Resources.Validation_Select_Storage_Repository);
                ret = false;
            } else {

                // The only check beyond selection is the ErrorText that populateGrid left on the
                // selected row's size cell; null or empty means it has enough space.
                String selectedStorageRepository = storageRepositoriesGrid.SelectedRows[0].Cells["StorageRepositorySize"].ErrorText;
                ret = (selectedStorageRepository == null || selectedStorageRepository.Equals(""));
            }
            return ret;
        }

        /// <summary>
        /// Example: 10 GB of disks, 20 clones, 2 repositories and a shared-blocks limit of 4 give
        /// 10 clones each, ceil(10/4)=3 snapshots, so 10 + 10*3 + 1 = 41 GB needed per repository.
        /// Clones per repository may be fractional, e.g. 5/2 = 2.5.
        /// </summary>
        private double getTotalVmSize(double numberOfStorageRepositories = 1) {
            double clonesSize = wizardModel.totalClonesSizeBytes;
            double sharedBlocksLimit = wizardModel.GetSharedBlocksLimit();
            double numberOfClones = wizardModel.cloneNames.Count() / numberOfStorageRepositories;
            double numberOfSnapshots = Math.Ceiling(numberOfClones / sharedBlocksLimit);

            // One gigabyte, expressed in bytes, added as fixed overhead.
            double overhead = Sizes.Convert(1, AlbeZo.Size.GIGABYTE, AlbeZo.Size.BYTE); // GB of overhead
            double clonesRequired = clonesSize + clonesSize * numberOfSnapshots + overhead;

            return clonesRequired;
        }

        /// <summary>
        /// Returns true only if free space is strictly greater than the requirement; both values
        /// are in bytes.
        /// </summary>
        private bool isSpaceAvailable(string srName, double totalVmSize) {
            double srSize;

            if (wizardModel.controllerStorageRepositories.Keys.Contains(srName)) {
                SR sr = wizardModel.controllerStorageRepositories[srName];
                // An existing repository's free space is its physical size minus what is already
                // used.
                srSize = sr.physical_size - sr.physical_utilisation;
            } else {
                // Any name not in the controller list is the new repository, whose requested size
                // counts as fully free; this needs srModel to be set.
                srSize = wizardModel.srModel.size;
            }

            log.DebugFormat("SR {0} has {1} bytes ({2} GB) of free space. It needs {3} ({4}).", srName, srSize,
                Sizes.Convert(srSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE).ToString("F2"), totalVmSize, Sizes.Convert(totalVmSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE).ToString("F2"));

            return srSize > totalVmSize;
        }

        private void addButton_Click(object sender, EventArgs e) {
            // Stops here when the controller user may not create storage, reporting error 1129
            // with the connection's user name.
            if (!Role.CanCreateStorage(wizardModel.controller)) {
                MessageBox.Show(String.Format(VSC.Properties.Resources.ERR1129, wizardModel.controller.ConnectionInfo.ConnectUserName), Properties.Resources.Error + " 1129", MessageBoxButtons.OK, MessageBoxIcon.Error); 
                return;
            }
            AddStorageRepositoryWindow addSRWindow = new AddStorageRepositoryWindow(session, wizardModel);
            addSRWindow.run();
            // The dialog's result replaces srModel, and the grid is rebuilt so the new row and its
            // space check appear.
            wizardModel.srModel = addSRWindow.getModel();
            populateGrid();
        }

        private void deleteButton_Click(object sender, EventArgs e) {

            // enableButtons only enables Delete when the new repository's row is selected, so this
            // removes that row.
            this.storageRepositoriesGrid.Rows.RemoveAt(this.storageRepositoriesGrid.SelectedRows[0].Index);
            // Restores the Add label that populateGrid changed to Edit, which enableButtons reads
            // to keep Add enabled.
            addButton.Text = Properties.Resources.Add_Text + "...";
            addButton.Enabled = true;
            wizardModel.srModel = null;
        }

        private void populateGrid() {
            // Clearing also drops ErrorText from earlier passes. Controller repositories are added
            // first and the new one last, which the lastRow lookup below relies on. Mono raises
            // SelectionChanged while a row is added, before its cells hold values, so the handler
            // is off until the grid is filled (validate and enableButtons run at the end).
            storageRepositoriesGrid.SelectionChanged -= storageRepositoriesGrid_SelectionChanged;
            storageRepositoriesGrid.Rows.Clear();

            SR sr;
            string units = Properties.Resources.MB;
            double size;

            // Unit thresholds in megabytes. A repository of 1 TB or more is shown in TB, one of 1
            // GB or more in GB, and anything smaller stays in MB.
            double szGB = AlbeZo.Sizes.Convert(1, AlbeZo.Size.GIGABYTE, AlbeZo.Size.MEGABYTE);
            double szTB = AlbeZo.Sizes.Convert(1, AlbeZo.Size.TERABYTE, AlbeZo.Size.MEGABYTE);

            foreach (String srName in wizardModel.controllerStorageRepositories.Keys) {
                sr = wizardModel.controllerStorageRepositories[srName];
                size = AlbeZo.Sizes.Convert(sr.physical_size, AlbeZo.Size.BYTE, AlbeZo.Size.MEGABYTE);
                units = Properties.Resources.MB;

                if (size >= szTB) {
                    size = AlbeZo.Sizes.Convert(size, AlbeZo.Size.MEGABYTE, AlbeZo.Size.TERABYTE);
                    units = Properties.Resources.TB;
                } else if (size >= szGB) {
                    size = AlbeZo.Sizes.Convert(size, AlbeZo.Size.MEGABYTE, AlbeZo.Size.GIGABYTE);
                    units = Properties.Resources.GB;
                }

                this.storageRepositoriesGrid.Rows.Add(srName, size.ToString("F2") + " " + units, sr.shared);
            }

            // Controller rows always assume one repository takes every clone.
            int numberOfStorageRepositories = 1;

            if (wizardModel.srModel != null && !Validators.IsNullOrEmpty(wizardModel.srModel.name)) {
                addButton.Text = Properties.Resources.Edit_Text + "...";

                size = Sizes.Convert(wizardModel.srModel.size, AlbeZo.Size.BYTE, wizardModel.srModel.sizeDisplayType);
                units = StorageRepositoryDetailsPanel.GetSizeString(wizardModel.srModel.sizeDisplayType);

                // The new entry may stand for several repositories that the clones are split
                // across, shown as "[xN]" in the size column.
                numberOfStorageRepositories = wizardModel.srModel.storageRepositoryNames.Count();
                storageRepositoriesGrid.Rows.Add(wizardModel.srModel.name, size.ToString("F2") + " " + units + " [x" + numberOfStorageRepositories + "]", bool.FalseString);

                // More repositories than clones would leave some empty; the error goes on the row
                // just added, which is the last one.
                if (numberOfStorageRepositories > wizardModel.cloneNames.Count) {
                    int lastRow = storageRepositoriesGrid.Rows.Count - 1;
                    storageRepositoriesGrid.Rows[lastRow].Cells["StorageRepositorySize"].ErrorText = string.Format(Properties.Resources.Validation_Too_Many_Storage_Repositories, this.wizardModel.cloneNames.Count);
                }
            }

            for (int i = 0; i < storageRepositoriesGrid.RowCount; i++) {
                String srName = storageRepositoriesGrid.Rows[i].Cells["StorageRepository"].Value.ToString();

                double totalVmSize;
                // With srModel null the comparison is with null and always false, so every row
                // uses the single-repository requirement.
                if (srName.Equals(this.wizardModel.srModel?.name)) {
                    totalVmSize = getTotalVmSize(numberOfStorageRepositories);
                    log.DebugFormat("Size required for new clones is {0} ({1} GB) for {2} storage repositories", totalVmSize, Sizes.Convert(totalVmSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE), numberOfStorageRepositories);
                } else {
                    totalVmSize = getTotalVmSize();
                    log.DebugFormat("Size required for new clones is {0} ({1} GB) for 1 storage repository", totalVmSize, Sizes.Convert(totalVmSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE));
                }

                // The requirement in the error message uses the model's display unit, not the
                // row's own unit.
                Size sizeDisplayType = this.wizardModel.sizeDisplayType;
                double displayTotalVmSize = AlbeZo.Sizes.Convert(totalVmSize, AlbeZo.Size.BYTE, sizeDisplayType);

                if (!isSpaceAvailable(srName, totalVmSize)) {
                    // This replaces any too-many-repositories text set on the same cell above.
                    storageRepositoriesGrid.Rows[i].Cells["StorageRepositorySize"].ErrorText = string.Format(Properties.Resources.Validation_Not_Enough_Space_For_Clones, displayTotalVmSize.ToString("F2") + " " + StorageRepositoryDetailsPanel.GetSizeString(sizeDisplayType));
                }
            }

            storageRepositoriesGrid.SelectionChanged += storageRepositoriesGrid_SelectionChanged;
            validate();
            enableButtons();
        }

        private void storageRepositoriesGrid_SelectionChanged(object sender, EventArgs e) {
            validate();
            enableButtons();
        }

        private void enableButtons() {
            if (wizardModel.srModel != null && storageRepositoriesGrid.SelectedRows.Count > 0) {
                String srName = storageRepositoriesGrid.SelectedRows[0].Cells["StorageRepository"].Value.ToString();
                // Delete is available only for the new repository's row; controller repositories
                // can't be removed here.
                this.deleteButton.Enabled = srName.Equals(wizardModel.srModel.name);
            } else {
                this.deleteButton.Enabled = false;
            }
            
            // Add stays enabled while no new repository exists (its label still reads Add); once
            // one exists, it acts as Edit and is enabled only with that row selected.
            addButton.Enabled = this.deleteButton.Enabled || addButton.Text.Contains(Properties.Resources.Add_Text);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid is read-only, single-select and full-row, so SelectedRows never holds more than
        /// one row, which saveState and enableButtons depend on.
        /// </summary>
        private void InitializeComponent() {
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.storageRepositoriesGrid = new System.Windows.Forms.DataGridView();
            this.addButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.StorageRepository = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.StorageRepositorySize = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Shared = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.storageRepositoriesGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.descriptionLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.descriptionLabel.Location = new System.Drawing.Point(20, 25);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(663, 96);
            this.descriptionLabel.TabIndex = 8;
            this.descriptionLabel.Text = "The number of virtual machines...";
            // 
            // storageRepositoriesGrid
            // 
            this.storageRepositoriesGrid.AllowUserToAddRows = false;
            this.storageRepositoriesGrid.AllowUserToDeleteRows = false;
            this.storageRepositoriesGrid.AllowUserToResizeRows = false;
            this.storageRepositoriesGrid.BackgroundColor = System.Drawing.Color.White;
            this.storageRepositoriesGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.storageRepositoriesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.storageRepositoriesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.StorageRepository,
            this.StorageRepositorySize,
            this.Shared});
            this.storageRepositoriesGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnF2;
            this.storageRepositoriesGrid.GridColor = System.Drawing.Color.White;
            this.errorProvider.SetIconAlignment(this.storageRepositoriesGrid, System.Windows.Forms.ErrorIconAlignment.TopLeft);
            this.storageRepositoriesGrid.Location = new System.Drawing.Point(36, 134);
            this.storageRepositoriesGrid.MultiSelect = false;
            this.storageRepositoriesGrid.Name = "storageRepositoriesGrid";
            this.storageRepositoriesGrid.ReadOnly = true;
            this.storageRepositoriesGrid.RowHeadersVisible = false;
            this.storageRepositoriesGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.storageRepositoriesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.storageRepositoriesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.storageRepositoriesGrid.Size = new System.Drawing.Size(513, 239);
            this.storageRepositoriesGrid.TabIndex = 10;
            this.storageRepositoriesGrid.SelectionChanged += new System.EventHandler(this.storageRepositoriesGrid_SelectionChanged);
            // 
            // addButton
            // 
            this.addButton.Location = new System.Drawing.Point(567, 134);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(78, 27);
            this.addButton.TabIndex = 11;
            this.addButton.Text = "Add...";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // deleteButton
            // 
            this.deleteButton.Enabled = false;
            this.deleteButton.Location = new System.Drawing.Point(567, 167);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(78, 27);
            this.deleteButton.TabIndex = 12;
            this.deleteButton.Text = "Delete";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // StorageRepository
            // 
            this.StorageRepository.HeaderText = "Storage Repository";
            this.StorageRepository.Name = "StorageRepository";
            this.StorageRepository.ReadOnly = true;
            this.StorageRepository.Width = 250;
            // 
            // StorageRepositorySize
            // 
            this.StorageRepositorySize.HeaderText = "Size";
            this.StorageRepositorySize.Name = "StorageRepositorySize";
            this.StorageRepositorySize.ReadOnly = true;
            this.StorageRepositorySize.Width = 150;
            // 
            // Shared
            // 
            this.Shared.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Shared.HeaderText = "Shared";
            this.Shared.Name = "Shared";
            this.Shared.ReadOnly = true;
            // 
            // StorageRepositoryPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 16F);
            // Not scaled by font: scaled to Mono's wider stand-in for Trebuchet MS, the Add and
            // Delete buttons fell outside the wizard's content area.
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.storageRepositoriesGrid);
            this.Controls.Add(this.descriptionLabel);
            this.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "StorageRepositoryPanel";
            this.Padding = new System.Windows.Forms.Padding(20, 25, 20, 25);
            this.Size = new System.Drawing.Size(703, 462);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.storageRepositoriesGrid)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
