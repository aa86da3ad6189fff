/*
 * Lets the user pick which of a controller's interfaces, aggregates and volumes count as usable,
 * as one page of a wizard. render fills three grids from the model's controller and preselects
 * rows. Each grid's SelectionChanged handler rewrites the matching name list in the shared
 * ControllerWizardModel, so those lists follow the grids' current selection. validate reapplies
 * the selection recorded by render. finish reads the three name lists back, rewrites the usable
 * maps of the controller got from the controller manager and of its VFilers, then saves. setModel
 * must run before render or finish, since both read wizardModel.
 */
#region

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using AlbeZo;
using AlbeZo.data;
using VSC.Properties;

#endregion

namespace VSC.Wizard.Controller
{
    /// <summary>
    /// Contains configuration for usable storage resources within the administrative UI.
    /// </summary>
    public class UsablesPanel : WizardPanel
    {
        /// <summary>
        /// The panel's model.
        /// </summary>
        private ControllerWizardModel wizardModel;

        /// <summary>
        /// The designer components.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// The Usables description.
        /// </summary>
        private Label usablesDescriptionLabel;

        /// <summary>
        /// A helper panel for the Usables dialog.
        /// </summary>
        private TableLayoutPanel tableLayoutPanel1;

        /// <summary>
        /// A data grid containing the usable aggregates.
        /// </summary>
        private DataGridView usableAggregatesGrid;

        /// <summary>
        /// A data grid containing the usable interfaces.
        /// </summary>
        private DataGridView usableInterfacesGrid;

        /// <summary>
        /// A column containing Aggregate names.
        /// </summary>
        private DataGridViewTextBoxColumn AggregateName;

        /// <summary>
        /// A column containing Interface names.
        /// </summary>
        private DataGridViewTextBoxColumn InterfaceName;

        /// <summary>
        /// The controller manager.
        /// </summary>
        private readonly ControllerManager controllerManager = Program.CONTROLLER_MANAGER;

        /// <summary>
        /// A data grid containing the usable volumes.
        /// </summary>
        private DataGridView usableVolumesGrid;

        /// <summary>
        /// A column containing the Volume names.
        /// </summary>
        private DataGridViewTextBoxColumn VolumeName;

        /// <summary>
        /// The rows render selected, selected again by validate once the panel is shown: Mono selects only
        /// a grid's first row when the grid gets its window.
        /// </summary>
        private readonly System.Collections.Generic.List<DataGridViewRow> marked = new System.Collections.Generic.List<DataGridViewRow>();

        /// <summary>
        /// Creates a usables panel.
        /// </summary>
        public UsablesPanel()
        {
            // InitializeComponent must run first because it creates the columns whose designer
            // header text is overwritten next with resource strings; VolumeName keeps its designer
            // text.
            InitializeComponent();
            PanelTitle = Resources.Usables_Panel_Title;
            PanelHeader = Resources.Usables_Panel_Header;
            InterfaceName.HeaderText = Resources.Interfaces;
            AggregateName.HeaderText = Resources.Aggregates;
        }

        #region WizardPanel Overrides

        /// <summary>
        /// Sets the wizard's model.
        /// </summary>
        /// <param name="model">The new model.</param>
        public override void setModel(WizardModel model)
        {
            // The cast throws InvalidCastException for any other WizardModel type, and every later
            // method reads this field.
            wizardModel = (ControllerWizardModel)model;
        }

        /// <summary>
        /// Used to create the required portions of the user interface.
        /// </summary>
        public override void render()
        {
            Cursor.Current = Cursors.WaitCursor;

            // Each load clears and refills a grid and sets its selection; those selection changes
            // can raise the grid's SelectionChanged handler, which rebuilds the model's name list
            // as a side effect.
            loadInterfaces();
            loadAggregates();
            loadVolumes();
            // Taken after all three loads so marked holds the final preselection of every grid;
            // Clear drops rows kept from an earlier render, which the loads have already removed
            // from the grids.
            marked.Clear();
            marked.AddRange(usableInterfacesGrid.SelectedRows.Cast<DataGridViewRow>().Concat(usableAggregatesGrid.SelectedRows.Cast<DataGridViewRow>())
                .Concat(usableVolumesGrid.SelectedRows.Cast<DataGridViewRow>()));

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Called once the panel is shown: the rows render selected are selected again.
        /// </summary>
        public override void validate()
        {
            // A row not in marked is deselected, so each grid ends with exactly the rows render
            // selected, and the resulting SelectionChanged events resync the model's lists.
            foreach (DataGridView grid in new[] { usableInterfacesGrid, usableAggregatesGrid, usableVolumesGrid })
            {
                foreach (DataGridViewRow row in grid.Rows)
                {
                    row.Selected = marked.Contains(row);
                }
            }
            base.validate();
        }

        /// <summary>
        /// Loads the usable interfaces to the grid.
        /// </summary>
        private void loadInterfaces()
        {
            // The model's controller must be an ElsatraPhysicalFiler, or this cast throws.
            var controller = (ElsatraPhysicalFiler)wizardModel.controller;
            // Only the keys are shown; the grid has one text column, so each row holds one
            // interface name.
            System.Collections.Generic.ICollection<string> interfaces = controller.Interfaces.Keys;

            usableInterfacesGrid.Rows.Clear();

            foreach (string controllerInterface in interfaces)
            {
                usableInterfacesGrid.Rows.Add(controllerInterface);
            }

            // Clearing first means only the loop below decides which rows start selected.
            usableInterfacesGrid.ClearSelection();

            for (int i = 0; i < usableInterfacesGrid.Rows.Count; i++)
            {
                string rowName = usableInterfacesGrid.Rows[i].Cells[0].Value.ToString();
                // When creating (EditMode false) every row is selected; when editing, only names
                // already in UsableInterfaces are. Example: interfaces e0a and e0b with
                // UsableInterfaces holding only e0b selects both rows when creating and only e0b
                // when editing.
                if (!wizardModel.EditMode || controller.UsableInterfaces.Keys.Contains(rowName))
                {
                    usableInterfacesGrid.Rows[i].Selected = true;
                }
            }
        }

        /// <summary>
        /// Loads the usable aggregates to the grid.
        /// </summary>
        private void loadAggregates()
        {
            var controller = (ElsatraPhysicalFiler)wizardModel.controller;

            usableAggregatesGrid.Rows.Clear();

            foreach (string aggregateName in controller.Aggregates.Keys)
            {
                // Striped aggregates and INCONSISTENT ones get no row, so they can't be chosen
                // here, and an existing usable one of that kind is dropped when finish rebuilds
                // the maps from the selected names.
                if (!controller.Aggregates[aggregateName].IsStriped && controller.Aggregates[aggregateName].State != ElsatraAggregate.States.INCONSISTENT)
                {
                    usableAggregatesGrid.Rows.Add(aggregateName);
                }
            }

            usableAggregatesGrid.ClearSelection();

            for (int i = 0; i < usableAggregatesGrid.Rows.Count; i++)
            {
                string rowName = usableAggregatesGrid.Rows[i].Cells[0].Value.ToString();
                // Same rule as for interfaces, checked against UsableAggregates; only rows that
                // passed the filter above can be selected.
                if (!wizardModel.EditMode || controller.UsableAggregates.Keys.Contains(rowName))
                {
                    usableAggregatesGrid.Rows[i].Selected = true;
                }
            }
        }

        /// <summary>
        /// Loads the usable volumes to the grid.
        /// </summary>
        private void loadVolumes()
        {
            var controller = (ElsatraPhysicalFiler)wizardModel.controller;

            usableVolumesGrid.Rows.Clear();

            foreach (string volumeName in controller.Volumes.Keys)
            {
                // A volume is offered only when it is ONLINE, not listed in VfilerVolumes and not
                // named "vol0"; that name comparison is exact and case-sensitive.
                if (controller.Volumes[volumeName].State == ElsatraVolume.States.ONLINE && !controller.VfilerVolumes.Contains(volumeName) &&
                    !volumeName.Equals("vol0"))
                {
                    usableVolumesGrid.Rows.Add(volumeName);
                }
            }

            usableVolumesGrid.ClearSelection();

            for (int i = 0; i < usableVolumesGrid.Rows.Count; i++)
            {
                string rowName = usableVolumesGrid.Rows[i].Cells[0].Value.ToString();
                // Same selection rule, checked against UsableVolumes.
                if (!wizardModel.EditMode || controller.UsableVolumes.Keys.Contains(rowName))
                {
                    usableVolumesGrid.Rows[i].Selected = true;
                }
            }
        }

        /// <summary>
        /// Adds nothing to the base cancel; no model or controller state is touched here.
        /// </summary>
        public override void cancel()
        {
            base.cancel();
        }

        /// <summary>
        /// Saves the changes that the user has made in the wizard.
        /// </summary>
        /// <returns></returns>
        public override bool finish()
        {
            Cursor.Current = Cursors.WaitCursor;

            // Clear out the controller's usable items first.
            var controller = (ElsatraPhysicalFiler)controllerManager.AddConnection(wizardModel.controller.ConnectionInfo);

            // The controller comes from the manager's AddConnection for the model's connection
            // info rather than straight from wizardModel.controller, and every name below is
            // looked up in its maps. Clearing before refilling makes the result match the current
            // selection exactly, so a name deselected in a grid is dropped.
            controller.UsableAggregates.Clear();
            controller.UsableInterfaces.Clear();
            controller.UsableVolumes.Clear();

            // Each VFiler's interface and aggregate lists are reset too; their volumes aren't
            // touched, since usable volumes are kept on the controller only.
            foreach (ElsatraVFiler filer in controller.VFilers.Values)
            {
                filer.UsableInterfaces.Clear();
                filer.UsableAggregates.Clear();
            }

            // Configure the usable interfaces.
            foreach (string interfaceName in wizardModel.UsableInterfaceNames)
            {
                // Each selected interface is set on the controller and on every VFiler, so all
                // VFilers get the same usable interface set. Indexer assignment overwrites, so
                // writing a name twice leaves one entry.
                controller.UsableInterfaces[interfaceName] = controller.Interfaces[interfaceName];

                foreach (ElsatraVFiler filer in controller.VFilers.Values)
                {
                    filer.UsableInterfaces[interfaceName] = controller.Interfaces[interfaceName];
                }
            }

            // Configure the usable aggregates.
            foreach (string aggregateName in wizardModel.UsableAggregateNames)
            {
                // Aggregates follow the same pattern: controller first, then every VFiler.
                controller.UsableAggregates[aggregateName] = controller.Aggregates[aggregateName];

                foreach (ElsatraVFiler filer in controller.VFilers.Values)
                {
                    filer.UsableAggregates[aggregateName] = controller.Aggregates[aggregateName];
                }
            }

            // Configure the usable volumes.
            foreach (string volumeName in wizardModel.UsableVolumeNames)
            {
                // Volumes are set on the controller only.
                controller.UsableVolumes[volumeName] = controller.Volumes[volumeName];
            }

            // Persists only after all maps have been rebuilt.
            controllerManager.Save();

            Cursor.Current = Cursors.Default;

            // Reports success in every case; an empty selection simply saves empty usable maps.
            return true;
        }

        /// <summary>
        /// Handles usable interface selections.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void usableInterfacesGrid_SelectionChanged(object sender, EventArgs e)
        {
            // The list is rebuilt from scratch on each event rather than patched, so it matches
            // the grid after any change, including the clearing and reselecting done by render and
            // validate. Names follow grid row order, not click order.
            wizardModel.UsableInterfaceNames.Clear();

            for (int i = 0; i < usableInterfacesGrid.Rows.Count; i++)
            {
                if (usableInterfacesGrid.Rows[i].Selected)
                {
                    wizardModel.UsableInterfaceNames.Add(usableInterfacesGrid.Rows[i].Cells[0].Value.ToString());
                }
            }
        }

        /// <summary>
        /// Handles usable aggregate selections.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void usableAggregatesGrid_SelectionChanged(object sender, EventArgs e)
        {
            // Same rebuild as for interfaces, for aggregate names.
            wizardModel.UsableAggregateNames.Clear();

            for (int i = 0; i < usableAggregatesGrid.Rows.Count; i++)
            {
                if (usableAggregatesGrid.Rows[i].Selected)
                {
                    wizardModel.UsableAggregateNames.Add(usableAggregatesGrid.Rows[i].Cells[0].Value.ToString());
                }
            }
        }

        /// <summary>
        /// Handles usable volume selections.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void usableVolumesGrid_SelectionChanged(object sender, EventArgs e)
        {
            // Same rebuild as for interfaces, for volume names.
            wizardModel.UsableVolumeNames.Clear();

            for (int i = 0; i < usableVolumesGrid.Rows.Count; i++)
            {
                if (usableVolumesGrid.Rows[i].Selected)
                {
                    wizardModel.UsableVolumeNames.Add(usableVolumesGrid.Rows[i].Cells[0].Value.ToString());
                }
            }
        }

        // end event handlers

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">Dispose managed resources?</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when it exists; base.Dispose runs either way.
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
            this.usablesDescriptionLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.usableVolumesGrid = new System.Windows.Forms.DataGridView();
            this.VolumeName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.usableAggregatesGrid = new System.Windows.Forms.DataGridView();
            this.AggregateName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.usableInterfacesGrid = new System.Windows.Forms.DataGridView();
            this.InterfaceName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.usableVolumesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.usableAggregatesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.usableInterfacesGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // usablesDescriptionLabel
            // 
            this.usablesDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.usablesDescriptionLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.usablesDescriptionLabel.Location = new System.Drawing.Point(23, 28);
            this.usablesDescriptionLabel.Name = "usablesDescriptionLabel";
            this.usablesDescriptionLabel.Size = new System.Drawing.Size(630, 75);
            this.usablesDescriptionLabel.TabIndex = 9;
            this.usablesDescriptionLabel.Text = "Configure the interfaces and aggregates you would like to use for provisioning an" +
    "d cloning below.  The items you select from the lists will be deemed as usable i" +
    "nterfaces and aggregates.";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.Controls.Add(this.usableVolumesGrid, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.usableAggregatesGrid, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.usableInterfacesGrid, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(23, 103);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(630, 314);
            this.tableLayoutPanel1.TabIndex = 10;
            // 
            // usableVolumesGrid
            // 
            this.usableVolumesGrid.AllowUserToAddRows = false;
            this.usableVolumesGrid.AllowUserToResizeRows = false;
            this.usableVolumesGrid.BackgroundColor = System.Drawing.Color.White;
            this.usableVolumesGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.usableVolumesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.usableVolumesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.VolumeName});
            this.usableVolumesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usableVolumesGrid.Location = new System.Drawing.Point(423, 3);
            this.usableVolumesGrid.Name = "usableVolumesGrid";
            this.usableVolumesGrid.RowHeadersVisible = false;
            this.usableVolumesGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.usableVolumesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.usableVolumesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.usableVolumesGrid.Size = new System.Drawing.Size(204, 308);
            this.usableVolumesGrid.TabIndex = 34;
            this.usableVolumesGrid.SelectionChanged += new System.EventHandler(this.usableVolumesGrid_SelectionChanged);
            // 
            // VolumeName
            // 
            this.VolumeName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.VolumeName.HeaderText = "Volumes";
            this.VolumeName.Name = "VolumeName";
            this.VolumeName.ReadOnly = true;
            // 
            // usableAggregatesGrid
            // 
            this.usableAggregatesGrid.AllowUserToAddRows = false;
            this.usableAggregatesGrid.AllowUserToResizeRows = false;
            this.usableAggregatesGrid.BackgroundColor = System.Drawing.Color.White;
            this.usableAggregatesGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.usableAggregatesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.usableAggregatesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.AggregateName});
            this.usableAggregatesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usableAggregatesGrid.Location = new System.Drawing.Point(213, 3);
            this.usableAggregatesGrid.Name = "usableAggregatesGrid";
            this.usableAggregatesGrid.RowHeadersVisible = false;
            this.usableAggregatesGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.usableAggregatesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.usableAggregatesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.usableAggregatesGrid.Size = new System.Drawing.Size(204, 308);
            this.usableAggregatesGrid.TabIndex = 33;
            this.usableAggregatesGrid.SelectionChanged += new System.EventHandler(this.usableAggregatesGrid_SelectionChanged);
            // 
            // AggregateName
            // 
            this.AggregateName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.AggregateName.HeaderText = "Aggregates";
            this.AggregateName.Name = "AggregateName";
            this.AggregateName.ReadOnly = true;
            // 
            // usableInterfacesGrid
            // 
            this.usableInterfacesGrid.AllowUserToAddRows = false;
            this.usableInterfacesGrid.AllowUserToResizeRows = false;
            this.usableInterfacesGrid.BackgroundColor = System.Drawing.Color.White;
            this.usableInterfacesGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.usableInterfacesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.usableInterfacesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.InterfaceName});
            this.usableInterfacesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usableInterfacesGrid.Location = new System.Drawing.Point(3, 3);
            this.usableInterfacesGrid.Name = "usableInterfacesGrid";
            this.usableInterfacesGrid.RowHeadersVisible = false;
            this.usableInterfacesGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.usableInterfacesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.usableInterfacesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.usableInterfacesGrid.Size = new System.Drawing.Size(204, 308);
            this.usableInterfacesGrid.TabIndex = 32;
            this.usableInterfacesGrid.SelectionChanged += new System.EventHandler(this.usableInterfacesGrid_SelectionChanged);
            // 
            // InterfaceName
            // 
            this.InterfaceName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.InterfaceName.HeaderText = "Interfaces";
            this.InterfaceName.Name = "InterfaceName";
            this.InterfaceName.ReadOnly = true;
            // 
            // UsablesPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.usablesDescriptionLabel);
            this.Font = new System.Drawing.Font("Trebuchet MS", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "UsablesPanel";
            this.Padding = new System.Windows.Forms.Padding(23, 28, 23, 28);
            this.Size = new System.Drawing.Size(676, 445);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.usableVolumesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.usableAggregatesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.usableInterfacesGrid)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
