/*
 * Collects the vCPU count and memory for the VMs that a clone wizard creates, and stores them on
 * the wizard's model. setModel has to run before render, isValid or saveState, because each of
 * them reads hosts, the source VM or controllers from that model. render fills the controls once
 * from the source VM, capping vCPUs at the smallest host CPU count. isValid checks the memory text
 * against a unit-dependent minimum and the smallest host memory. saveState writes vCPUs and memory
 * in bytes to the model, then reloads the chosen controller's NFS storage repositories into it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using VSC.Wizard.Provision;
using VSC.Wizard.Common;
using XenAPI;
using VSC.Properties;
using AlbeZo;
using AlbeZo.data;
using Chronophasia.data;
using Quatero.Cmdlets;

namespace VSC.Wizard.Clone
{

    public class SystemSettingsPanel : ProvisioningPanel
    {
    
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(SystemSettingsPanel));
        /// <summary>
        /// Set by setModel and null until then; the combo-box handler checks for this because
        /// setting SelectedIndex in the constructor fires it before any model exists.
        /// </summary>
        private CloneWizardModel wizardModel;
        /// <summary>
        /// The constructor's session, used only for the storage repository lookup; VM queries use
        /// the model's own session instead.
        /// </summary>
        private XenAPI.Session session;

        private IContainer components;
        private Label cpusCountLabel;
        private Label memoryLabel;
        private Label descriptionLabel;
        private NumericUpDown vCPUsUpAndDown;
        private ComboBox sizeComboBox;
        private TextBox memoryTextBox;

        public SystemSettingsPanel(XenAPI.Session session)
        {
            InitializeComponent();
            this.PanelTitle = Resources.System_Settings_Panel_Title;
            this.PanelHeader = Resources.System_Settings_Panel_Header;
            descriptionLabel.Text = Resources.System_Settngs_Panel_Description;

            // Replaces the designer's MB, GB and TB items, so index 0 means megabytes and 1 means
            // gigabytes, the only two cases that saveState and isValid handle.
            sizeComboBox.Items.Clear();
            sizeComboBox.Items.Add(Resources.MB);
            sizeComboBox.Items.Add(Resources.GB);
            sizeComboBox.SelectedIndex = 0;

            this.session = session;
        }

        public override void setModel(WizardModel model)
        {
            this.wizardModel = (CloneWizardModel)model;
        }

        public override void render()
        {
            if (!Rendered)
            {
                vCPUsUpAndDown.Maximum = getMaxNumberVCPUs();
                // The VM's startup count is clipped to the host limit, e.g. a VM started with 8
                // vCPUs on hosts with 4 and 6 CPUs shows 4.
                vCPUsUpAndDown.Value = Math.Min(GetCurrentVCPUs(), vCPUsUpAndDown.Maximum);
                // Memory is shown in megabytes, the unit of index 0 selected in the constructor,
                // converted from the byte target and truncated to a whole number.
                memoryTextBox.Text = ((long)Sizes.Convert(GetCurrentMemory(), AlbeZo.Size.BYTE, AlbeZo.Size.MEGABYTE)).ToString();

                base.render();
            }
        }

        public override void saveState()
        {
            Cursor.Current = Cursors.WaitCursor;

            wizardModel.vCPUs = (int)vCPUsUpAndDown.Value;
            long memoryTextBoxValue;
            // Text that is not a whole number leaves the value at 0, so memory becomes 0 bytes.
            long.TryParse(memoryTextBox.Text, out memoryTextBoxValue);
            // Any index other than 0 or 1 leaves the model's memory unchanged.
            switch (sizeComboBox.SelectedIndex)
            {
                case 0:
                    wizardModel.memory = (long)Sizes.Convert(memoryTextBoxValue, AlbeZo.Size.MEGABYTE, AlbeZo.Size.BYTE);
                    break;
                case 1:
                    wizardModel.memory = (long)Sizes.Convert(memoryTextBoxValue, AlbeZo.Size.GIGABYTE, AlbeZo.Size.BYTE);
                    break;
            }

		    preFetchControllerStorageRepositories();

            Cursor.Current = Cursors.Default;
        }

	private void preFetchControllerStorageRepositories()
	{
            // If a later call throws, the list stays empty rather than keeping earlier
            // repositories.
            wizardModel.controllerStorageRepositories.Clear();

            ElsatraController controller;

            // A pass-through controller, when set, takes precedence over the model's controller.
            if (wizardModel.passThroughController != null)
            {
                controller = wizardModel.passThroughController;
            }
            else
            {
                controller = wizardModel.controller;
            }

            controllerManager.UpdateVolumes(controller.Id);
            // Only NFS repositories are fetched (the clone cmdlet clones onto NFS only), and the
            // cast throws unless the chosen controller is a ElsatraDataController.
            wizardModel.controllerStorageRepositories = SRControllerFinder.GetStorageRepositories(session, (ElsatraDataController)controller, SrProtocols.NFS, true);
    }

        private long GetCurrentVCPUs()
        {
            return VM.get_VCPUs_at_startup(wizardModel.session, wizardModel.vm);
        }

        /// <summary>
        /// Returns the smallest CpuCount among the model's hosts, e.g. 8 and 4 give 4; with no
        /// hosts it returns int.MaxValue.
        /// </summary>
        private int getMaxNumberVCPUs()
        {
            int maxNumberCPUs = int.MaxValue;
            foreach (XenHost host in wizardModel.hosts)
            {
                if (host.CpuCount < maxNumberCPUs)
                {
                    maxNumberCPUs = host.CpuCount;
                }
            }
            return maxNumberCPUs;
        }

        private long GetCurrentMemory()
        {
            return VM.get_memory_target(wizardModel.session, wizardModel.vm);
        }

        /// <summary>
        /// Smallest host Memory, in bytes as isValid converts it; long.MaxValue when there are no
        /// hosts.
        /// </summary>
        private long getMaxMemory()
        {
            long maxMemory = long.MaxValue;
            foreach (XenHost host in wizardModel.hosts)
            {
                if (host.Memory < maxMemory)
                {
                    maxMemory = host.Memory;
                }
            }
            return maxMemory;
        }

        private void sizeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (wizardModel == null) return;
            validate();
        }

        private void memoryTextBox_TextChanged(object sender, EventArgs e)
        {
            validate();
        }

        /// <summary>
        /// Checks only the memory field; the vCPU count is bounded by the up-down control's own
        /// limits.
        /// </summary>
        public override bool isValid()
        {
            errorProvider.Clear();
            bool isValid = true;

            string memoryTextBoxValue = memoryTextBox.Text.Trim();
            // Bounds are 128 up to the smallest host's memory in MB, or, with GB selected, 1 up to
            // that memory in whole GB, each cast to int.
            int min = 128;
            int max = (int)Sizes.Convert(getMaxMemory(), AlbeZo.Size.BYTE, AlbeZo.Size.MEGABYTE);
            int sizeSelected = sizeComboBox.SelectedIndex;

            if(sizeSelected == 1)
            {
                min = 1;
                max = (int)Sizes.Convert(getMaxMemory(), AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE);
            }

            // Bounds are inclusive and the trimmed text must parse as an int, e.g. with GB
            // selected and a smallest host of 16 GB, "8" passes while "32" or "8.5" fails.
            isValid = Validators.IsIntInRange(memoryTextBoxValue, min, max);
            if (!isValid)
            {
                // The error appears beside the unit combo box, not the text box.
                errorProvider.SetError(sizeComboBox, string.Format(Resources.Validation_Memory_Out_Of_Range, min, max));
            }

            return isValid;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; the unit items and the 1 to 4 vCPU range set here are replaced by the
        /// constructor and render.
        /// </summary>
        private void InitializeComponent()
        {
            this.sizeComboBox = new System.Windows.Forms.ComboBox();
            this.vCPUsUpAndDown = new System.Windows.Forms.NumericUpDown();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.memoryLabel = new System.Windows.Forms.Label();
            this.cpusCountLabel = new System.Windows.Forms.Label();
            this.memoryTextBox = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.vCPUsUpAndDown)).BeginInit();
            this.SuspendLayout();
            // 
            // sizeComboBox
            // 
            this.sizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sizeComboBox.FormattingEnabled = true;
            this.sizeComboBox.Items.AddRange(new object[] {
            "MB",
            "GB",
            "TB"});
            this.sizeComboBox.Location = new System.Drawing.Point(309, 112);
            this.sizeComboBox.Name = "sizeComboBox";
            this.sizeComboBox.Size = new System.Drawing.Size(43, 21);
            this.sizeComboBox.TabIndex = 20;
            this.sizeComboBox.SelectedIndexChanged += new System.EventHandler(this.sizeComboBox_SelectedIndexChanged);
            // 
            // vCPUsUpAndDown
            // 
            this.vCPUsUpAndDown.AutoSize = true;
            this.vCPUsUpAndDown.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.vCPUsUpAndDown.Location = new System.Drawing.Point(192, 86);
            this.vCPUsUpAndDown.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.vCPUsUpAndDown.MaximumSize = new System.Drawing.Size(550, 0);
            this.vCPUsUpAndDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.vCPUsUpAndDown.Name = "vCPUsUpAndDown";
            this.vCPUsUpAndDown.Size = new System.Drawing.Size(111, 21);
            this.vCPUsUpAndDown.TabIndex = 9;
            this.vCPUsUpAndDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.descriptionLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.descriptionLabel.Location = new System.Drawing.Point(20, 20);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(591, 36);
            this.descriptionLabel.TabIndex = 8;
            this.descriptionLabel.Text = "Specify the number of virtual CPUs and the amount of memory that will be initially allocated to the new virtual machines.";
            // 
            // memoryLabel
            // 
            this.memoryLabel.AutoSize = true;
            this.memoryLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.memoryLabel.Location = new System.Drawing.Point(44, 114);
            this.memoryLabel.MaximumSize = new System.Drawing.Size(550, 0);
            this.memoryLabel.Name = "memoryLabel";
            this.memoryLabel.Size = new System.Drawing.Size(56, 18);
            this.memoryLabel.TabIndex = 3;
            this.memoryLabel.Text = "Memory:";
            // 
            // cpusCountLabel
            // 
            this.cpusCountLabel.AutoSize = true;
            this.cpusCountLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.cpusCountLabel.Location = new System.Drawing.Point(44, 88);
            this.cpusCountLabel.MaximumSize = new System.Drawing.Size(550, 0);
            this.cpusCountLabel.Name = "cpusCountLabel";
            this.cpusCountLabel.Size = new System.Drawing.Size(106, 18);
            this.cpusCountLabel.TabIndex = 1;
            this.cpusCountLabel.Text = "Number of vCPUs:";
            // 
            // memoryTextBox
            // 
            this.memoryTextBox.Location = new System.Drawing.Point(192, 112);
            this.memoryTextBox.Name = "memoryTextBox";
            this.memoryTextBox.Size = new System.Drawing.Size(111, 20);
            this.memoryTextBox.TabIndex = 21;
            this.memoryTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.memoryTextBox.TextChanged += new System.EventHandler(this.memoryTextBox_TextChanged);
            // 
            // SystemSettingsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.memoryTextBox);
            this.Controls.Add(this.sizeComboBox);
            this.Controls.Add(this.vCPUsUpAndDown);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.memoryLabel);
            this.Controls.Add(this.cpusCountLabel);
            this.Name = "SystemSettingsPanel";
            this.Size = new System.Drawing.Size(631, 409);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.vCPUsUpAndDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
