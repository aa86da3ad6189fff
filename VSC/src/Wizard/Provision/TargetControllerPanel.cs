/*
 * Wizard page that picks the storage controller to work on and, where the controller has them, a
 * pass-through vFiler or data vServer, writing the choice into a shared
 * TargetControllerWizardModel. setModel must run before render, since render and every handler
 * read that model. render loads the Xen hosts once and fills the controller list, and the combo
 * box events keep controller and passThroughController in step with the screen. isValid checks the
 * selection, and isNextAllowed verifies connectivity and role rights and refreshes the chosen
 * controller's data. saveState copies the network interface names of the controller in use into
 * the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using AlbeZo;
using AlbeZo.data;
using Quatero.Cmdlets;
using VSC.Wizard.Common;
using VSC.RBAC;
using VSC.Wizard;
using XenAPI;
using log4net;

namespace VSC.Wizard.Provision
{
    public class TargetControllerPanel : WizardPanel
    {
        /// <summary>
        /// Shared controller registry taken from Program; every controller lookup, refresh and save
        /// on this page goes through it.
        /// </summary>
        private readonly ControllerManager controllerManager = Program.CONTROLLER_MANAGER;
        private TargetControllerWizardModel wizardModel;
		private Session session;
		/// <summary>
		/// The action the wizard performs; isNextAllowed uses it to pick the role check (create
		/// storage or clone) and to require NFS only when cloning.
		/// </summary>
		private Program.Control control;
		
        public TargetControllerPanel(XenAPI.Session session, Program.Control control)
        {
            InitializeComponent();
            PanelTitle = VSC.Properties.Resources.Target_Controller;
            PanelHeader = VSC.Properties.Resources.Target_Controller_Panel_Header;
            descriptionLabel.Text = VSC.Properties.Resources.Target_Controller_Panel_Description;
			this.session = session;
			this.control = control;
        }

        /// <summary>
        /// Shows a wait cursor and fetches the Xen hosts from the session only when the model has
        /// none yet, so returning to this page reuses them. It then repopulates the controller
        /// list.
        /// </summary>
        public override void render()
        {
            base.render();
            Application.UseWaitCursor = true;
            // Pumps pending messages so the wait cursor appears before the host query blocks the
            // UI thread.
            Application.DoEvents();
            if(wizardModel.hosts == null || wizardModel.hosts.Count == 0)
            {
                wizardModel.hosts = Chronophasia.HostUtil.GetXenHosts(session).Values;
            }
            if (wizardModel.hosts.Count >= 0)
            {
                loadControllers();
            }
            else
            {
                MessageBox.Show(VSC.Properties.Resources.ERR1142, VSC.Properties.Resources.Error + " 1142", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
			Application.UseWaitCursor = false;
        }

        /// <summary>
        /// The model must be a TargetControllerWizardModel or a subclass such as
        /// CreateStorageRepositoryWizardModel; any other type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public override void setModel(WizardModel model)
        {
            wizardModel = (TargetControllerWizardModel) model;
        }
        
        /// <summary>
        /// Lists direct-connect controllers sorted by name, leaving out data vServers that are not
        /// RUNNING; other controller types are listed whatever their state. For example, B (running
        /// vServer), A (filer) and C (stopped vServer) give the list A, B.
        /// </summary>
        private void loadControllers()
        {
            ICollection<ElsatraController> ctrls = controllerManager.GetControllers();

            controllerComboBox.Items.Clear();
            foreach (ElsatraController ctrl in ctrls.OrderBy(c => c.Name))
            {
                if (ctrl.isDirectConnectController())
                {
                    if (!(ctrl is ElsatraDataVServer) 
                    || ((ElsatraDataVServer)ctrl).State.Equals(ElsatraDataVServer.States.RUNNING))
                    {
                        controllerComboBox.Items.Add(ctrl);
                    }
                }
            }
            if (controllerComboBox.Items.Count > 0) 
            {
                // Selecting index 0 raises controllerComboBox_SelectedIndexChanged, which stores
                // the controller in the model. With an empty list nothing is selected and the box
                // is disabled, and isValid then reports it.
                controllerComboBox.SelectedIndex = 0;
            }
            controllerComboBox.Enabled = controllerComboBox.Items.Count > 0;
            // This runs after the selection handler, so the context box always starts unchecked on
            // reload. If it was checked, its CheckedChanged handler clears the pass-through choice
            // unless the controller is an admin vServer.
            vFilerContextCheckBox.Checked = false;
        }



        /// <summary>
        /// Fails when there is no controller to choose, or when an admin vServer is chosen without
        /// a data vServer under it.
        /// </summary>
        public override bool isValid()
        {
            errorProvider.Clear();
            if (controllerComboBox.Items.Count <= 0)
            {
                errorProvider.SetError(controllerComboBox, VSC.Properties.Resources.Validation_Select_From_Dropdown);
                return false;
            }
            if (wizardModel.controller is ElsatraAdminVServer && wizardModel.passThroughController == null)
            {
                errorProvider.SetError(passThroughComboBox, VSC.Properties.Resources.Validation_Select_From_Dropdown);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resets the pass-through choice, stores the new controller, then reshapes the lower
        /// controls by controller type. An admin vServer lists its running data vServers, a data
        /// vServer has no pass-through, and a physical filer lists its running vFilers behind the
        /// opt-in context check box.
        /// </summary>
        private void controllerComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            passThroughComboBox.Items.Clear();
            wizardModel.passThroughController = null;
            // The as cast yields null when nothing is selected, and then none of the type branches
            // below match.
            wizardModel.controller = controllerComboBox.SelectedItem as ElsatraController;

            if (wizardModel.controller is ElsatraAdminVServer)
            {
                ElsatraAdminVServer admin = (ElsatraAdminVServer)wizardModel.controller;

                foreach (ElsatraDataVServer ctrl in admin.DataVServers.Values.OrderBy(vs => vs.Name))
                {
                    if (ctrl.State.Equals(ElsatraDataVServer.States.RUNNING))
                    {
                        passThroughComboBox.Items.Add(ctrl.Name);
                    }
                }

                useVFilerContextLabel.Hide();
                vFilerContextCheckBox.Hide();
                passThroughLabel.Show();
                passThroughComboBox.Show();
                passThroughComboBox.Enabled = true;
                passThroughLabel.Text = VSC.Properties.Resources.Data_VServer + ":";
                // The label is repositioned in code because its text changes per branch: x is 195
                // here and 235 for vFilers, with the combo box at x 282.
                passThroughLabel.Location = new System.Drawing.Point(195, 186);
            }
            else if (wizardModel.controller is ElsatraDataVServer)
            {
                useVFilerContextLabel.Hide();
                vFilerContextCheckBox.Hide();
                passThroughLabel.Hide();
                passThroughComboBox.Hide();
            }
            else if (wizardModel.controller is ElsatraPhysicalFiler)
            {
                ElsatraPhysicalFiler physFiler = (ElsatraPhysicalFiler)wizardModel.controller;

                foreach (ElsatraVFiler vf in physFiler.VFilers.Values.OrderBy(vf => vf.Name))
                {

                    // A single vFiler with UNKNOWN status is enough to refresh all of the filer's
                    // children and save the registry once; the loop stops at the first one.
                    if ( vf.Status.Equals(ElsatraVFiler.StatusType.UNKNOWN) )
                    {
                        controllerManager.UpdateChildren(physFiler);
                        controllerManager.Save();
                        break;
                    }
                }

                // Reads the filer again from the manager by Id, so the vFiler list below comes
                // from the registry's current entry rather than the object held by the combo box.
                physFiler = (ElsatraPhysicalFiler)controllerManager.GetController(physFiler.Id);
                foreach (ElsatraVFiler vf in physFiler.VFilers.Values.OrderBy(vf => vf.Name))
                {
                    if (vf.Status.Equals(ElsatraVFiler.StatusType.RUNNING))
                    {
                        passThroughComboBox.Items.Add(vf.Name);
                    }
                }
                useVFilerContextLabel.Show();
                vFilerContextCheckBox.Show();
                passThroughLabel.Show();
                passThroughComboBox.Show();
                // For a filer, the vFiler list is usable only while the context box is ticked; for
                // an admin vServer it was enabled unconditionally above.
                passThroughComboBox.Enabled = vFilerContextCheckBox.Checked;
                passThroughLabel.Text = VSC.Properties.Resources.vfiler + ":";
                passThroughLabel.Location = new System.Drawing.Point(235, 186);
            }
            if (passThroughComboBox.Items.Count > 0)
            {
                // Selecting the first entry raises passThroughComboBox_SelectedIndexChanged. An
                // admin vServer therefore gets its first running data vServer as pass-through at
                // once, while a filer's vFiler is taken only if the context box is checked.
                passThroughComboBox.SelectedIndex = 0;
            }
            else 
            {
                // With nothing to choose, the context box is unchecked and then disabled, so no
                // pass-through stays selected for a filer without running vFilers.
                vFilerContextCheckBox.Checked = false;
            }
            vFilerContextCheckBox.Enabled = passThroughComboBox.Items.Count > 0;
        }

        /// <summary>
        /// Toggling the context box enables or disables the vFiler list and re-runs the
        /// pass-through handler. Checking the box picks the currently selected vFiler, and
        /// unchecking it sets passThroughController back to null.
        /// </summary>
        private void vFilerContextCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            passThroughComboBox.Enabled = vFilerContextCheckBox.Checked;
            passThroughComboBox_SelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Items hold names, so the chosen controller is looked up by name in the parent's
        /// DataVServers or VFilers dictionary. Admin vServers always use the selection, and
        /// physical filers only when the context box is checked. Otherwise, or with no selection,
        /// the pass-through is cleared.
        /// </summary>
        private void passThroughComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ((vFilerContextCheckBox.Checked || wizardModel.controller is ElsatraAdminVServer)
                && passThroughComboBox.SelectedItem != null)
            {
                string controllerName = passThroughComboBox.SelectedItem.ToString();
                if (wizardModel.controller is ElsatraAdminVServer)
                {
                    ElsatraAdminVServer admin = (ElsatraAdminVServer)wizardModel.controller;
                    wizardModel.passThroughController = admin.DataVServers[controllerName];
                }
                else if (wizardModel.controller is ElsatraPhysicalFiler)
                {
                    ElsatraPhysicalFiler physFiler = (ElsatraPhysicalFiler)wizardModel.controller;
                    wizardModel.passThroughController = physFiler.VFilers[controllerName];
                }
            }
            else
            {
                wizardModel.passThroughController = null;
            }
        }

        /// <summary>
        /// Copies the interface names of the controller actually in use into usableInterfaces: the
        /// pass-through when set, otherwise the chosen controller. vFilers and physical filers
        /// supply UsableInterfaces keys, and data vServers supply their Interfaces keys. For any
        /// other type the model value is left unchanged.
        /// </summary>
        public override void saveState()
        {
            base.saveState();
            if (wizardModel.passThroughController != null)
            {
                if (wizardModel.passThroughController is ElsatraVFiler)
                {
                    ElsatraVFiler controller = (ElsatraVFiler)wizardModel.passThroughController;
                    wizardModel.usableInterfaces = new List<string>(controller.UsableInterfaces.Keys).ToArray();
                }
                else if (wizardModel.passThroughController is ElsatraDataVServer)
                {
                    ElsatraDataVServer controller = (ElsatraDataVServer)wizardModel.passThroughController;
                    wizardModel.usableInterfaces = new List<string>(controller.Interfaces.Keys).ToArray();
                }
            }
            else
            {
                if (wizardModel.controller is ElsatraDataVServer)
                {
                    ElsatraDataVServer controller = (ElsatraDataVServer)wizardModel.controller;
                    wizardModel.usableInterfaces = new List<string>(controller.Interfaces.Keys).ToArray();
                }
                else if (wizardModel.controller is ElsatraPhysicalFiler)
                {
                    ElsatraPhysicalFiler controller = (ElsatraPhysicalFiler)wizardModel.controller;
                    wizardModel.usableInterfaces = new List<string>(controller.UsableInterfaces.Keys).ToArray();
                }
            }
        }
        /// <summary>
        /// Checks connectivity first and role rights second, then refreshes services, aggregates,
        /// volumes and LUNs of the controller in use before allowing the page change. Each failure
        /// shows an error dialog and returns false.
        /// </summary>
        public override bool isNextAllowed()
        {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            // A null result means the controller could not be reached. Hosts are cleared so they
            // are fetched again on a later pass.
            ElsatraController ret = controllerManager.ConnectivityChecker.verifyConnectivity(wizardModel.controller.ConnectionInfo);
            if (ret == null)
            {
                MessageBox.Show(VSC.Properties.Resources.ERR1113, VSC.Properties.Resources.Error + " 1113", MessageBoxButtons.OK, MessageBoxIcon.Error);
                wizardModel.hosts = null;
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return false;
            }
            // The role check runs against the top-level controller, not the pass-through. Creating
            // storage needs create-storage rights, and cloning needs clone rights.
            if (control.Equals(Program.Control.CreateStorageRepository)
            &&!Role.CanCreateStorage(wizardModel.controller))
            {
                MessageBox.Show(String.Format(VSC.Properties.Resources.ERR1129, wizardModel.controller.ConnectionInfo.ConnectUserName), VSC.Properties.Resources.Error + " 1129", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (control.Equals(Program.Control.Clone)
            && !Role.CanCreateClones(wizardModel.controller))
            {
                MessageBox.Show(String.Format(VSC.Properties.Resources.ERR1128, wizardModel.controller.ConnectionInfo.ConnectUserName), VSC.Properties.Resources.Error + " 1128", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (wizardModel.passThroughController != null)
            {
                if (wizardModel.passThroughController is ElsatraVFiler)
                {
                    ElsatraVFiler controller = (ElsatraVFiler)wizardModel.passThroughController;
                        logger.Debug("Updating services info for passthrough vfiler " + controller.Name);
                    // Services are refreshed before IsNfsEnabled is read, and a clone stops here
                    // if NFS is off.
                    controllerManager.UpdateServices(controller);
                    if ( control.Equals(Program.Control.Clone) && ! controller.IsNfsEnabled )
                    {
                        MessageBox.Show( VSC.Properties.Resources.ERR1114, VSC.Properties.Resources.Error + " 1114", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    // A vFiler's aggregates are refreshed on its physical filer, and its volumes
                    // on both the physical filer and the vFiler. Its LUNs are refreshed only on
                    // the vFiler.
                    ElsatraPhysicalFiler physFiler = (ElsatraPhysicalFiler) controller.PhysicalFiler;
                    controllerManager.UpdateAggregates(physFiler);
                    controllerManager.UpdateVolumes(physFiler, false);
                    controllerManager.UpdateVolumes(controller, false);
                    controllerManager.UpdateLuns(controller);
                }
                else if (wizardModel.passThroughController is ElsatraDataVServer)
                {
                    ElsatraDataVServer controller = (ElsatraDataVServer)wizardModel.passThroughController;
                    logger.Debug("Updating services info for passthrough vserver " + controller.Name);
                    controllerManager.UpdateServices(controller);
                    if ( control.Equals(Program.Control.Clone) && ! controller.IsNfsEnabled )
                    {
                        MessageBox.Show( VSC.Properties.Resources.ERR1114, VSC.Properties.Resources.Error + " 1114", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    controllerManager.UpdateAggregates(controller);
                    controllerManager.UpdateVolumes(controller, false);
                    controllerManager.UpdateLuns(controller);
                }
            }
            else
            {
                // With no pass-through, only a data vServer or a physical filer is refreshed. Any
                // other controller type goes on with no refresh.
                if (wizardModel.controller is ElsatraDataVServer)
                {
                    ElsatraDataVServer ctrl = (ElsatraDataVServer)wizardModel.controller;
                    logger.Debug("Updating services info for direct-connect vserver " + ctrl.Name);
                    controllerManager.UpdateServices(ctrl);
                    if ( control.Equals(Program.Control.Clone) && ! ctrl.IsNfsEnabled )
                    {
                        MessageBox.Show( VSC.Properties.Resources.ERR1114, VSC.Properties.Resources.Error + " 1114", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    controllerManager.UpdateAggregates(ctrl);
                    controllerManager.UpdateVolumes(ctrl, false);
                    controllerManager.UpdateLuns(ctrl);
                }
                else if (wizardModel.controller is ElsatraPhysicalFiler)
                {
                    ElsatraPhysicalFiler physFiler = (ElsatraPhysicalFiler)wizardModel.controller;
                    logger.Debug("Updating services info for physical filer " + physFiler.Name);
                    controllerManager.UpdateServices(physFiler);
                    if ( control.Equals(Program.Control.Clone) && ! physFiler.IsNfsEnabled )
                    {
                        MessageBox.Show( VSC.Properties.Resources.ERR1114, VSC.Properties.Resources.Error + " 1114", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    controllerManager.UpdateAggregates(physFiler);
                    controllerManager.UpdateVolumes(physFiler, false);
                    controllerManager.UpdateLuns(physFiler);
                }
            }
            // Fills hosts again when empty, for example after a failed connectivity check cleared
            // them on an earlier attempt.
            if (wizardModel.hosts == null || wizardModel.hosts.Count == 0)
            {
                wizardModel.hosts = Chronophasia.HostUtil.GetXenHosts(session).Values;
            }
            System.Windows.Forms.Cursor.Current = Cursors.Default;
            return true;
        }
        
        /// <summary>
        /// Disposes the designer's component container only on an explicit dispose and only if it
        /// exists, then lets the base class release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.passThroughLabel = new System.Windows.Forms.Label();
            this.useVFilerContextLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.controllerComboBox = new System.Windows.Forms.ComboBox();
            this.vFilerContextCheckBox = new System.Windows.Forms.CheckBox();
            this.passThroughComboBox = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).BeginInit();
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
            this.descriptionLabel.Text = "Select the storage controller where the storage repository will be provisioned.  " +
                "Storage repositories can also be provisioned in pass-through controllers such as" +
                " vFilers or vServers.";
            // 
            // passThroughLabel
            // 
            this.passThroughLabel.AutoSize = true;
            this.passThroughLabel.Location = new System.Drawing.Point(195, 186);
            this.passThroughLabel.Name = "passThroughLabel";
            this.passThroughLabel.Size = new System.Drawing.Size(81, 18);
            this.passThroughLabel.TabIndex = 4;
            this.passThroughLabel.Text = "Data Vserver:";
            // 
            // useVFilerContextLabel
            // 
            this.useVFilerContextLabel.AutoSize = true;
            this.useVFilerContextLabel.Location = new System.Drawing.Point(163, 152);
            this.useVFilerContextLabel.Name = "useVFilerContextLabel";
            this.useVFilerContextLabel.Size = new System.Drawing.Size(113, 18);
            this.useVFilerContextLabel.TabIndex = 2;
            this.useVFilerContextLabel.Text = "Use vFiler Context:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(122, 116);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(154, 18);
            this.label1.TabIndex = 0;
            this.label1.Text = "Target Storage Controller:";
            // 
            // controllerComboBox
            // 
            this.controllerComboBox.DisplayMember = "Name";
            this.controllerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.controllerComboBox.FormattingEnabled = true;
            this.controllerComboBox.Location = new System.Drawing.Point(282, 113);
            this.controllerComboBox.Name = "controllerComboBox";
            this.controllerComboBox.Size = new System.Drawing.Size(188, 26);
            this.controllerComboBox.TabIndex = 10;
            this.controllerComboBox.SelectedIndexChanged += new System.EventHandler(this.controllerComboBox_SelectedIndexChanged);
            // 
            // vFilerContextCheckBox
            // 
            this.vFilerContextCheckBox.AutoSize = true;
            this.vFilerContextCheckBox.Enabled = false;
            this.vFilerContextCheckBox.Location = new System.Drawing.Point(282, 154);
            this.vFilerContextCheckBox.Name = "vFilerContextCheckBox";
            this.vFilerContextCheckBox.Size = new System.Drawing.Size(15, 14);
            this.vFilerContextCheckBox.TabIndex = 11;
            this.vFilerContextCheckBox.UseVisualStyleBackColor = true;
            this.vFilerContextCheckBox.CheckedChanged += new System.EventHandler(this.vFilerContextCheckBox_CheckedChanged);
            // 
            // passThroughComboBox
            // 
            this.passThroughComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.passThroughComboBox.Enabled = false;
            this.passThroughComboBox.FormattingEnabled = true;
            this.passThroughComboBox.Location = new System.Drawing.Point(282, 183);
            this.passThroughComboBox.Name = "passThroughComboBox";
            this.passThroughComboBox.Size = new System.Drawing.Size(188, 26);
            this.passThroughComboBox.TabIndex = 12;
            this.passThroughComboBox.SelectedIndexChanged += new System.EventHandler(this.passThroughComboBox_SelectedIndexChanged);
            // 
            // TargetControllerPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            // Not scaled: the Data Vserver / vFiler label is placed in code at design-time coordinates.
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.Controls.Add(this.passThroughComboBox);
            this.Controls.Add(this.vFilerContextCheckBox);
            this.Controls.Add(this.controllerComboBox);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.useVFilerContextLabel);
            this.Controls.Add(this.passThroughLabel);
            this.Font = new System.Drawing.Font("Trebuchet MS", 9F);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "TargetControllerPanel";
            this.Padding = new System.Windows.Forms.Padding(23, 28, 23, 28);
            this.Size = new System.Drawing.Size(676, 445);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public System.Windows.Forms.Label descriptionLabel;
        private IContainer components;
        private Label label1;
        private Label passThroughLabel;
        private Label useVFilerContextLabel;
        private ComboBox controllerComboBox;
        private CheckBox vFilerContextCheckBox;
        private ComboBox passThroughComboBox;

        /// <summary>
        /// One static logger shared by all instances, used for the refresh debug messages in
        /// isNextAllowed.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(TargetControllerPanel));
    }
}
