/*
 * Lets the user choose NFS, iSCSI or Fibre Channel for a new storage repository and records the
 * choice as srProtocol in the CreateStorageRepositoryWizardModel. setModel must run before render,
 * because render, isValid and the helpers read the model without a null check, while the radio
 * handlers ignore events until the model is set. render works out which protocols the selected
 * controller allows. For filer controllers it asks the hosts through the XenAPI session whether
 * multipathing is on. When Fibre Channel is allowed, it also collects every host's port names over
 * SSH into the model's wwpn array. It then marks refused choices with warnings, clears their
 * selection and calls validate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using XenAPI;

using AlbeZo;
using AlbeZo.data;

using Chronophasia.data;

using Quatero.Cmdlets;

using log4net;

namespace VSC.Wizard.Provision
{
    public class StorageRepositoryTypePanel : WizardPanel
    {
        private RadioButton nfsRadioButton;
        private RadioButton iscsiRadioButton;
        private RadioButton fibreChannelRadioButton;
        private Label descriptionLabel;

        /// <summary>
        /// Supplied by setModel. render reads the controllers and hosts from it, and this panel
        /// writes srProtocol and wwpn back into it.
        /// </summary>
        private CreateStorageRepositoryWizardModel wizardModel;
        private Session session;
        private String uuid;

        //Logger
        private static ILog log = LogManager.GetLogger(typeof(StorageRepositoryTypePanel));
        /// <summary>
        /// Used only by loadWwpn, to run the port-name command on each host over SSH.
        /// </summary>
        private ControllerManager controllerManager = Program.CONTROLLER_MANAGER;

        /// <summary>
        /// Keeps the session for the per-host XenAPI lookups in MultipathEnabled. The model is not
        /// available yet; it arrives later through setModel.
        /// </summary>
        public StorageRepositoryTypePanel(Session session, String uuid) : base()
        {
            this.InitializeComponent();
            this.PanelTitle = VSC.Properties.Resources.Storage_Repository_Type_Title;
            this.PanelHeader = VSC.Properties.Resources.Storage_Repository_Type_Header;
            this.descriptionLabel.Text = VSC.Properties.Resources.Storage_Repository_Type_Description;

            this.session = session;
            this.uuid = uuid;
        }

        /// <summary>
        /// Every protocol stays allowed unless a matching controller type says otherwise. A
        /// pass-through controller takes precedence over the wizard's controller.
        /// </summary>
        public override void render()
        {
            // A null pass-through controller together with a null or unmatched wizard controller
            // leaves all three protocols enabled.
            Boolean nfsAllowed = true;
            Boolean iscsiAllowed = true;
            Boolean fcAllowed = true;
            // Stays false unless a filer branch ran the multipathing scan. A refused iSCSI on a
            // DataVServer therefore gets the ERR1132 warning rather than ERR1137.
            Boolean multiPathingEnabled = false;

            // Drops the warnings from an earlier render, so a protocol that is now allowed loses
            // its icon.
            warningProvider.Clear();


            if (wizardModel.passThroughController != null)
            {
                if (wizardModel.passThroughController is ElsatraVFiler)
                {
                    // For VFiler and physical filer controllers, iSCSI is refused when any host
                    // has multipathing on. DataVServer controllers skip this check.
                    multiPathingEnabled = MultipathEnabled();

                    ElsatraVFiler controller = (ElsatraVFiler) wizardModel.passThroughController;
                    nfsAllowed = controller.IsNfsEnabled;
                    // Example: the controller has iSCSI enabled but one host reports multipathing
                    // "true". iscsiAllowed becomes false and the iSCSI warning below uses ERR1137.
                    iscsiAllowed = controller.IsIscsiEnabled && !multiPathingEnabled;
                    fcAllowed = controller.IsFcpEnabled;
                }
                else if (wizardModel.passThroughController is ElsatraDataVServer)
                {
                    ElsatraDataVServer controller = (ElsatraDataVServer)wizardModel.passThroughController;
                    nfsAllowed = controller.IsNfsEnabled;
                    iscsiAllowed = controller.IsIscsiEnabled;
                    fcAllowed = controller.IsFcpEnabled;
                }
            }
            else if (wizardModel.controller is ElsatraDataVServer)
            {
                ElsatraDataVServer controller = (ElsatraDataVServer)wizardModel.controller;
                nfsAllowed = controller.IsNfsEnabled;
                iscsiAllowed = controller.IsIscsiEnabled;
                fcAllowed = controller.IsFcpEnabled;
            }
            else if (wizardModel.controller is ElsatraPhysicalFiler)
			{
                multiPathingEnabled = MultipathEnabled();

                ElsatraPhysicalFiler controller = (ElsatraPhysicalFiler)wizardModel.controller;
                nfsAllowed = controller.IsNfsEnabled;
                iscsiAllowed = controller.IsIscsiEnabled && !multiPathingEnabled;
                fcAllowed = controller.IsFcpEnabled;
			}
            // Set from scratch on each render, so a re-render can re-enable a button that an
            // earlier render disabled. The port-name check below can still disable Fibre Channel
            // again.
            nfsRadioButton.Enabled = nfsAllowed;
            iscsiRadioButton.Enabled = iscsiAllowed;
            fibreChannelRadioButton.Enabled = fcAllowed;

            if (!nfsAllowed)
            {
                warningProvider.SetError(this.nfsRadioButton, VSC.Properties.Resources.ERR1114);
                // Unchecking raises CheckedChanged, whose handler sets this protocol in the model.
                // The reset to NONE must therefore come after this line.
                this.nfsRadioButton.Checked = false;
                // The model is cleared only when it held this protocol, so a still-allowed choice
                // made earlier survives the render.
                if (wizardModel.srProtocol.Equals(SrProtocols.NFS))
                {
                    wizardModel.srProtocol = SrProtocols.UNKNOWN;
                }
            }
            if (!iscsiAllowed)
            {
                // Multipathing takes precedence in the message, even when the controller's iSCSI
                // service is also disabled.
                if (multiPathingEnabled)
                {
                    warningProvider.SetError(this.iscsiRadioButton, VSC.Properties.Resources.ERR1137);
                }
                else
                {
                    warningProvider.SetError(this.iscsiRadioButton, VSC.Properties.Resources.ERR1132);
                }
                this.iscsiRadioButton.Checked = false;
                if (wizardModel.srProtocol.Equals(SrProtocols.ISCSI))
                {
                    wizardModel.srProtocol = SrProtocols.UNKNOWN;
                }
            }
            if (!fcAllowed)
            {
                warningProvider.SetError(this.fibreChannelRadioButton, VSC.Properties.Resources.ERR1133);
                this.fibreChannelRadioButton.Checked = false;
                if (wizardModel.srProtocol.Equals(SrProtocols.FCP))
                {
                    wizardModel.srProtocol = SrProtocols.UNKNOWN;
                }
            }
            else
            {
                // Load the WWPN data here so we don't need to reload it during pipeline execution later
                loadWwpn();
                // If no host reports a port name, Fibre Channel is disabled. isValid refuses it in
                // the same case.
                if (wizardModel.wwpn == null || wizardModel.wwpn.Length == 0)
                {
                    // Unlike the refused cases above, the button keeps its checked state and the
                    // model keeps FCP. isValid is what refuses it.
                    fibreChannelRadioButton.Enabled = false;
                    warningProvider.SetError(this.fibreChannelRadioButton, VSC.Properties.Resources.ERR1135);
                }
            }
            // Recomputes navigation state after the model protocol may have been reset above.
            validate();
        }

        public override void setModel(WizardModel model)
        {
            // A model of any other type makes this cast throw InvalidCastException.
            this.wizardModel = (CreateStorageRepositoryWizardModel)model;
        }

        private void InitializeComponent()
        {
            this.descriptionLabel = new Label();
            this.nfsRadioButton = new RadioButton();
            this.iscsiRadioButton = new RadioButton();
            this.fibreChannelRadioButton = new RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Dock = DockStyle.Top;
            this.descriptionLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.descriptionLabel.Location = new System.Drawing.Point(20, 20);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(636, 75);
            this.descriptionLabel.TabIndex = 23;
            this.descriptionLabel.Text = "Select the type of Storage Repository you would like to create.";
            // 
            // nfsRadioButton
            // 
            this.nfsRadioButton.AutoSize = true;
            this.nfsRadioButton.Location = new System.Drawing.Point(273, 152);
            this.nfsRadioButton.Name = "nfsRadioButton";
            this.nfsRadioButton.Size = new System.Drawing.Size(46, 22);
            this.nfsRadioButton.TabIndex = 24;
            this.nfsRadioButton.TabStop = true;
            this.nfsRadioButton.Text = "NFS";
            this.nfsRadioButton.UseVisualStyleBackColor = true;
            this.nfsRadioButton.CheckedChanged += new EventHandler(nfsRadioButton_CheckedChanged);
            // 
            // iscsiRadioButton
            // 
            this.iscsiRadioButton.AutoSize = true;
            this.iscsiRadioButton.Location = new System.Drawing.Point(273, 190);
            this.iscsiRadioButton.Name = "iscsiRadioButton";
            this.iscsiRadioButton.Size = new System.Drawing.Size(51, 22);
            this.iscsiRadioButton.TabIndex = 25;
            this.iscsiRadioButton.TabStop = true;
            this.iscsiRadioButton.Text = "iSCSI";
            this.iscsiRadioButton.UseVisualStyleBackColor = true;
            this.iscsiRadioButton.CheckedChanged += new EventHandler(iscsiRadioButton_CheckedChanged);
            // 
            // fibreChannelRadioButton
            // 
            this.fibreChannelRadioButton.AutoSize = true;
            this.fibreChannelRadioButton.Location = new System.Drawing.Point(273, 228);
            this.fibreChannelRadioButton.Name = "fibreChannelRadioButton";
            this.fibreChannelRadioButton.Size = new System.Drawing.Size(102, 22);
            this.fibreChannelRadioButton.TabIndex = 26;
            this.fibreChannelRadioButton.TabStop = true;
            this.fibreChannelRadioButton.Text = "Fibre Channel";
            this.fibreChannelRadioButton.UseVisualStyleBackColor = true;
            this.fibreChannelRadioButton.CheckedChanged += new EventHandler(fibreChannelRadioButton_CheckedChanged);
            //
            // Control
            //
            this.Controls.Add(this.fibreChannelRadioButton);
            this.Controls.Add(this.iscsiRadioButton);
            this.Controls.Add(this.nfsRadioButton);

            this.Controls.Add(this.descriptionLabel);
            this.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.Name = "StorageRepositoryTypePanel";
            this.Size = new System.Drawing.Size(676, 445);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void nfsRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Changes are ignored until setModel has supplied the model.
            if (this.wizardModel == null)
            {
                return;
            }
            // Sets NFS whether this button was checked or unchecked, then lets validate recompute
            // the navigation state.
            wizardModel.srProtocol = SrProtocols.NFS;
            this.validate();
        }

        private void iscsiRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.wizardModel == null)
            {
                return;
            }
            wizardModel.srProtocol = SrProtocols.ISCSI;
            this.validate();
        }

        private void fibreChannelRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.wizardModel == null)
            {
                return;
            }
            wizardModel.srProtocol = SrProtocols.FCP;
            this.validate();
        }

        /// <summary>
        /// NONE is never valid. Fibre Channel is valid only with at least one WWPN loaded.
        /// </summary>
        public override bool isValid()
        {
            // Example: FCP with an empty wwpn array returns false, and UNKNOWN returns false.
            return wizardModel.srProtocol.Equals(SrProtocols.NFS) ||
                wizardModel.srProtocol.Equals(SrProtocols.ISCSI) ||
                (wizardModel.srProtocol.Equals(SrProtocols.FCP) && wizardModel.wwpn != null && wizardModel.wwpn.Length > 0);
        }

        private void loadWwpn()
        {
            // One command reads the port name of every FC host adapter on the machine.
            String CMD_FIND_WWPN = "cat /sys/class/fc_host/host*/port_name";
            String sshOutput;
            List<String> wwpnList = new List<String>();
            // Hosts are queried one after another, and render waits for every SSH call to return.
            foreach (XenHost host in wizardModel.hosts)
            {
                // Hosts lacking a username or password are skipped, so their ports contribute
                // nothing.
                if (host.Username != null && host.Password != null)
                {
                    // A null result is skipped, so that host adds no entries.
                    sshOutput = controllerManager.InvokeSsh(host.Address, host.Username, host.Password, CMD_FIND_WWPN);
                    log.Debug("WWPN found for: " + host.Name + Environment.NewLine + sshOutput);
                    if (sshOutput != null)
                    {
                        // Splits on any whitespace and drops empty entries. "0x10\n0x20" yields
                        // "10" and "20". Output that trims to nothing yields no entries.
                        // Duplicates across hosts are kept.
                        foreach (String wwpn in sshOutput.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // Clean WWPN string
                            if (wwpn.StartsWith("0x"))
                            {
                                // After StartsWith, IndexOf returns 0, so exactly the first two
                                // characters are removed.
                                wwpnList.Add(wwpn.Substring(wwpn.IndexOf("0x") + 2));
                            }
                            else
                            {
                                // Entries without the prefix are kept unchanged.
                                wwpnList.Add(wwpn);
                            }
                        }
                    }
                }
                else
                {
                    // Such a host contributes no port names and does not stop the loop.
                    log.Debug("WWPN found for " + host.Name + " could not be found (no credentials)!");
                }
            }
            // Replaces any earlier list on each render. If nothing was found, the result is an
            // empty array.
            wizardModel.wwpn = wwpnList.ToArray();
        }

        /// <summary>
        /// Reads each host's other_config through XenAPI. Hosts with a null config or no
        /// "multipathing" key count as off, and an empty host list gives false.
        /// </summary>
        private Boolean MultipathEnabled()
        {
            Boolean enabled = false;

            XenRef<Host> xenRef;
            IDictionary<String, String> xenValues;

            foreach (XenHost host in wizardModel.hosts)
            {
                // Any XenAPI failure in these lookups is not caught here and propagates out of
                // render.
                xenRef = Host.get_by_uuid(session, host.Uuid);
                xenValues = Host.get_other_config(session, xenRef);

                // bool.Parse accepts only "true" or "false", ignoring case; any other value
                // throws. The first host with multipathing on ends the scan.
                if (xenValues != null && xenValues.ContainsKey("multipathing") && bool.Parse(xenValues["multipathing"]))
                {
                    enabled = true;
                    break;
                }
            }
            return enabled;
        }
    }
}
