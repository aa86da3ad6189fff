/*
 * Shows a read-only summary of the storage repository wizard's choices and, when the wizard
 * finishes, provisions that repository by running the New-VscxStorageRepository cmdlet in a
 * PowerShell pipeline. setModel must run before render or finish, since both read the cast wizard
 * model; the XenAPI session from the constructor is passed to the cmdlet and later used to find
 * the new SR. finish hides the parent window, picks the controller and branches by protocol into
 * an NFS path or a block-based path for iSCSI and FCP. Each path builds and invokes the command,
 * then either shows an error dialog or updates and saves the controller cache and records which
 * controller backs the new SR.
 */
using System;
using System.Collections;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.Windows.Forms;
using log4net;
using XenAPI;
using AlbeZo;
using AlbeZo.data;
using VSC.View;
using VSC.Wizard.Common;

using Quatero.Cmdlets;

namespace VSC.Wizard.Provision
{
    class CreateStorageRepositoryFinishPanel : FinishPanel
    {
        private static ILog log = LogManager.GetLogger(typeof(CreateStorageRepositoryFinishPanel));
        /// <summary>
        /// Assigned only in setModel, so render and finish would throw a NullReferenceException if
        /// called before it.
        /// </summary>
        private CreateStorageRepositoryWizardModel wizardModel;
        private Session session;

        public CreateStorageRepositoryFinishPanel(Session session)
        {
            this.session = session;
        }

        public override void setModel(WizardModel model)
        {
            // The cast throws InvalidCastException if the wizard hands over a model of any other
            // type.
            wizardModel = (CreateStorageRepositoryWizardModel)model;
        }

        public override void render()
        {
            DataGridView pg = getPropertiesGrid();
            // Clearing first means a second call to render replaces the summary instead of
            // appending a copy of every row.
            pg.Rows.Clear();

            pg.Rows.Add(new object[] { Properties.Resources.Target_Controller, wizardModel.controller.Name });
            // Pass-through rows appear only when one is chosen. An ElsatraAdminVServer target
            // labels it as the data vserver, and any other target shows a vFiler context flag plus
            // the vFiler name.
            if (wizardModel.passThroughController != null)
            {
                if (wizardModel.controller is ElsatraAdminVServer)
                {
                    pg.Rows.Add(new object[] { Properties.Resources.Data_VServer, wizardModel.passThroughController.Name });
                }
                else
                {
                    // This value is always true, because this branch runs only when
                    // passThroughController is not null.
                    pg.Rows.Add(new object[] { Properties.Resources.Use_VFiler_Context, (wizardModel.passThroughController != null) });
                    pg.Rows.Add(new object[] { Properties.Resources.vfiler, wizardModel.passThroughController.Name });
                }
            }

            // Sizes are held in bytes. Each is converted to the unit the user picked and printed
            // with two decimals followed by that unit's label, and the same conversion is used for
            // the grow increment and the maximum size.
            string displayType = StorageRepositoryDetailsPanel.GetSizeString(wizardModel.sizeDisplayType);
            pg.Rows.Add(new object[] { Properties.Resources.Size, (Sizes.Convert(wizardModel.size, AlbeZo.Size.BYTE, wizardModel.sizeDisplayType)).ToString("F2") + " " + displayType });
            pg.Rows.Add(new object[] { Properties.Resources.Name, wizardModel.name });
            pg.Rows.Add(new object[] { Properties.Resources.Thin_Provision, wizardModel.thinProvision.ToString() });
            pg.Rows.Add(new object[] { Properties.Resources.Protocol, wizardModel.srProtocol.ToString() });
            // NFS shows the aggregate and the auto-grow settings. The block protocols show the
            // wrapper choice instead, and containerName is labelled Aggregate when a wrapper
            // volume will be created, or Volume when the LUN goes into an existing volume.
            if (wizardModel.srProtocol.Equals(SrProtocols.NFS))
            {
                pg.Rows.Add(new object[] { Properties.Resources.Aggregate, wizardModel.containerName });
                pg.Rows.Add(new object[] { Properties.Resources.Auto_Grow, wizardModel.autoGrow });
                if (wizardModel.autoGrow)
                {
                    pg.Rows.Add(new object[] { Properties.Resources.Grow_Increment, (Sizes.Convert(wizardModel.growIncrement, AlbeZo.Size.BYTE, wizardModel.sizeDisplayType)).ToString("F2") + " " + displayType });
                    pg.Rows.Add(new object[] { Properties.Resources.Max_Storage_Repository_Size, (Sizes.Convert(wizardModel.maxSize, AlbeZo.Size.BYTE, wizardModel.sizeDisplayType)).ToString("F2") + " " + displayType });
                }
            }
            else
            {
                pg.Rows.Add(new object[] { Properties.Resources.Create_Volume_Wrapper, wizardModel.createVolumeWrapper});
                if (wizardModel.createVolumeWrapper)
                {
                    pg.Rows.Add(new object[] { Properties.Resources.Aggregate, wizardModel.containerName });
                }
                else
                {
                    pg.Rows.Add(new object[] { Properties.Resources.Volume, wizardModel.containerName });
                }
            }
        }

        public override bool finish()
        {
            // Provisioning runs synchronously after the window is hidden. finish returns true even
            // when provisioning fails, because failures are reported through a message box rather
            // than through the return value.
            ParentWindow.Hide();
            createStorageRepository();
            return true;
        }

        private void createStorageRepository()
        {
            ElsatraDataController controller;
            // A pass-through controller (data vserver or vFiler) takes precedence over the target
            // controller. The cast assumes whichever one is chosen is an ElsatraDataController.
            if (wizardModel.passThroughController != null)
            {
                controller = (ElsatraDataController)wizardModel.passThroughController;
            }
            else
            {
                controller = (ElsatraDataController)wizardModel.controller;
            }

            // An unexpected protocol is only logged. Nothing is provisioned and the user sees no
            // dialog.
            switch (wizardModel.srProtocol)
            {
                case SrProtocols.NFS:
                    ProvisionNFSStorageRepository(controller);
                    break;
                case SrProtocols.ISCSI:
                case SrProtocols.FCP:
                    ProvisionBlockBasedStorageRepository(controller);
                    break;
                default:
                    log.Error(string.Format("Request to provision a {0} SR.  Invalid option.", wizardModel.srProtocol.ToString()));
                    break;
            }
        }

        /// <summary>
        /// Changes the preferences table in place before the caller passes it as VolumeOptions. The
        /// change applies when the ONTAPI major version is above 1, or when it equals 1 and the
        /// minor version exceeds 19. For example, 1.19 is skipped while 1.20 and 2.0 are adjusted.
        /// Any fractional_reserve value other than "100" then becomes "0", and a table without that
        /// key is left untouched.
        /// </summary>
        private static void AdjustFractionalReserve(ElsatraDataController controller, Hashtable volumeOptions)
        {
            if (controller.OntapiMajorVersion >= 1
                && (controller.OntapiMajorVersion != 1 || controller.OntapiMinorVersion > 19))
            {
                if (volumeOptions.ContainsKey("fractional_reserve") && !volumeOptions["fractional_reserve"].Equals("100"))
                {
                    volumeOptions["fractional_reserve"] = "0";
                    log.Info("Setting fractional_reserve to 0 for volume created on DOT 8.2 or later");
                }
            }
        }

        private void ProvisionNFSStorageRepository(ElsatraDataController controller)
        {
            using (PowerShell ps = PowerShell.Create())
            {
                // Every command runs in the shared application runspace held by Program.RUN_SPACE,
                // not in a fresh one.
                ps.Runspace = Program.RUN_SPACE;
                ps.AddCommand("New-VscxStorageRepository");
                ps.AddParameter("Name", wizardModel.name);
                ps.AddParameter("Aggregate", wizardModel.containerName);
                // The preferred IP addresses are passed only for an ElsatraPhysicalFiler, and the
                // matching debug line below repeats this check.
                if (controller is ElsatraPhysicalFiler)
                {
                    ps.AddParameter("PreferredIPAddress", wizardModel.usableInterfaces);
                }
                ps.AddParameter("Size", wizardModel.size);
                ps.AddParameter("XenSession", session);
                ps.AddParameter("Preferences", Preferences.getUserPreferences());
                Hashtable volumeOptions = Preferences.getVolumePreferences();
                AdjustFractionalReserve(controller, volumeOptions);
                ps.AddParameter("VolumeOptions", volumeOptions);
                // Thin provisioning maps to Reserve "none", and otherwise the whole volume is
                // reserved with "volume".
                ps.AddParameter("Reserve", wizardModel.thinProvision ? "none" : "volume");
                ps.AddParameter("Controller", controller.ConnectionInfo.PSObject);
                // The three auto-grow parameters are passed only when auto-grow is on; otherwise
                // they are left out entirely.
                if (wizardModel.autoGrow)
                {
                    ps.AddParameter("AutoGrow", wizardModel.autoGrow);
                    ps.AddParameter("Increment", wizardModel.growIncrement);
                    ps.AddParameter("MaxSize", wizardModel.maxSize);
                }

                log.Debug("New-VscxStorageRepository");
                log.Debug("Name: " + wizardModel.name);
                log.Debug("Aggregate: " + wizardModel.containerName);
                if (controller is ElsatraPhysicalFiler)
                {
                    log.Debug("PreferredIPAddress: " + wizardModel.usableInterfaces);
                }
                log.Debug("Size: " + wizardModel.size);
                log.Debug("XenSession: " + session);
                log.Debug("Preferences: " + Preferences.getPrettyString(Preferences.getUserPreferences()));
                log.Debug("VolumeOptions: " + Preferences.getPrettyString(Preferences.getVolumePreferences()));
                log.Debug("Reserve: " + (wizardModel.thinProvision ? "none" : "volume"));
                log.Debug("Controller: " + controller.ConnectionInfo.PSObject);
                if (wizardModel.autoGrow)
                {
                    log.Debug("AutoGrow: " + wizardModel.autoGrow);
                    log.Debug("Increment: " + wizardModel.growIncrement);
                    log.Debug("MaxSize: " + wizardModel.maxSize);
                }

                log.InfoFormat("Provisioning storage repository {0}", wizardModel.name);
                WizardPowerShellInvoker.WizardPowerShellResult output = WizardPowerShellInvoker.Invoke(ps);
                // IgnoreError runs before HadErrors is checked, and a positive count it returns is
                // only logged.
                if (output.IgnoreError(Properties.Resources.ERR1117) > 0)
                {
                    log.Debug("Ignoring error 1117 \"" + Properties.Resources.ERR1117 + "\"");
                }

                // On failure the method returns before touching the cache, so no volume entry and
                // no SR-controller link are recorded.
                if (output.HadErrors())
                {
                    ShowProvisioningError(output);
                    return;
                }

                ElsatraDataController manager = null;
                ControllerManager controllerManager = Program.CONTROLLER_MANAGER;

                // update the cache
                controllerManager.UpdateVolume(controller.Id, wizardModel.name, false);
                controllerManager.Save();

                log.InfoFormat("Done provisioning storage repository {0}", wizardModel.name);

                // This runs last, after the cache is saved; its own failures are only logged, so a
                // successful provision stays successful.
                PersistSRController(output, controller);
            }
        }

        private void ProvisionBlockBasedStorageRepository(ElsatraDataController controller)
        {
            using (PowerShell ps = PowerShell.Create())
            {
                ps.Runspace = Program.RUN_SPACE;
                ps.AddCommand("New-VscxStorageRepository");
                ps.AddParameter("Name", wizardModel.name);
                // Unlike the NFS path, this path passes the chosen aggregate or existing volume as
                // Container, with the protocol and no auto-grow settings.
                ps.AddParameter("Container", wizardModel.containerName);
                ps.AddParameter("Preferences", Preferences.getUserPreferences());
                Hashtable volumeOptions = Preferences.getVolumePreferences();
                AdjustFractionalReserve(controller, volumeOptions);
                ps.AddParameter("VolumeOptions", volumeOptions);
                ps.AddParameter("Size", wizardModel.size);
                ps.AddParameter("Protocol", wizardModel.srProtocol);
                ps.AddParameter("Reserve", wizardModel.thinProvision ? "none" : "volume");

                log.Debug("New-VscxStorageRepository");
                log.Debug("Name: " + wizardModel.name);
                log.Debug("Preferences: " + Preferences.getPrettyString(Preferences.getUserPreferences()));
                log.Debug("VolumeOptions: " + Preferences.getPrettyString(Preferences.getVolumePreferences()));
                log.Debug("Container: " + wizardModel.containerName);
                log.Debug("Size: " + wizardModel.size);
                log.Debug("Protocol: " + wizardModel.srProtocol.ToString());
                log.Debug("Reserve: " + (wizardModel.thinProvision ? "none" : "volume"));
                if (wizardModel.createVolumeWrapper)
                {
                    // CreateVolumeWrapper is a switch parameter, so it is added with no value and
                    // only when the wrapper is chosen.
                    ps.AddParameter("CreateVolumeWrapper");
                }
                log.Debug("Create volume wrapper: " + wizardModel.createVolumeWrapper);

                // FCP passes the whole WWPN collection. The log joins the names with trailing
                // spaces, so the names a and b are logged as "a b ".
                if (wizardModel.srProtocol.Equals(SrProtocols.FCP))
                {
                    ps.AddParameter("WorldWidePortName", wizardModel.wwpn);
                    StringBuilder portNames = new StringBuilder();
                    foreach (string portName in wizardModel.wwpn)
                    {
                        portNames.Append(portName).Append(" ");
                    }
                    log.Debug("WorldWidePortName: " + portNames.ToString());
                }

                ps.AddParameter("Controller", controller.ConnectionInfo.PSObject);
                ps.AddParameter("XenSession", session);
                log.Debug("Controller: " + controller.ConnectionInfo.PSObject);
                log.Debug("XenSession: " + session);

                log.InfoFormat("Provisioning storage repository {0}", wizardModel.name);
                WizardPowerShellInvoker.WizardPowerShellResult output = WizardPowerShellInvoker.Invoke(ps);
                if (output.IgnoreError(Properties.Resources.ERR1117) > 0)
                {
                    log.Debug("Ignoring error 1117 \"" + Properties.Resources.ERR1117 + "\"");
                }

                if (output.HadErrors())
                {
                    ShowProvisioningError(output);
                    return;
                }

                // The LUN path uses the SR name as its volume when a wrapper was created. For
                // example, an SR named sr1 gives /vol/sr1/sr1, while sr1 placed in an existing
                // vol7 gives /vol/vol7/sr1.
                string volumeName = wizardModel.createVolumeWrapper ? wizardModel.name : wizardModel.containerName;
                string path = string.Format("/vol/{0}/{1}", volumeName, wizardModel.name);

                ControllerManager manager = Program.CONTROLLER_MANAGER;

                // update the cache
                manager.UpdateVolume(controller.Id, wizardModel.name, false);
                manager.UpdateLun(controller, path, true);
                // For an ElsatraFiler with a new wrapper volume, the cached volume entry is copied
                // into UsableVolumes under the SR name. This lookup depends on that entry already
                // being present in Volumes.
                if (controller is ElsatraFiler && wizardModel.createVolumeWrapper)
                {
                    ElsatraFiler filer = (ElsatraFiler)manager.GetController(controller.Id);
                    filer.UsableVolumes[wizardModel.name] = filer.Volumes[wizardModel.name];
                }
                manager.Save();

                log.InfoFormat("Done provisioning storage repository {0}", wizardModel.name);

                PersistSRController(output, controller);
            }
        }

        private void ShowProvisioningError(WizardPowerShellInvoker.WizardPowerShellResult output)
        {
            // Without an error code, the user sees the generic 1106 message plus
            // GetUserErrorMessage text, and every pipeline exception is logged. With a code, the
            // dialog shows the result's own message, and a code of 42 would give a title ending in
            // " 42".
            int? errCode = output.GetErrorCode();
            if (!errCode.HasValue)
            {
                string errMsg = Properties.Resources.ERR1106 + "\n";
                log.Debug("Error in pipeline from provisioning");
                foreach (WizardPowerShellInvoker.WizardPowerShellError error in output.Errors)
                {
                    Exception exception = error.Exception;
                    log.Error(" ", exception);
                }

                errMsg += "\n" + GetUserErrorMessage(output);

                MessageBox.Show(errMsg, Properties.Resources.Error + " 1106",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                string errMsg = output.GetErrorMessage();
                MessageBox.Show(errMsg, Properties.Resources.Error + " " + errCode,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reads the SR name from the first pipeline output object, finds the SRs with that name
        /// label through XenAPI and takes the first match. It then stores that SR's UUID together
        /// with the controller and the wizard's hosts. Empty output, a non-string result or no
        /// matching SR all end in the catch and are logged at debug level only.
        /// </summary>
        private void PersistSRController(WizardPowerShellInvoker.WizardPowerShellResult output, ElsatraDataController controller)
        {
            // Persist the controller-sr relationship
            try
            {
                string srName = (string)output.Output.First().BaseObject;
                XenRef<SR> sr = SR.get_by_name_label(session, srName).First();

                SRControllerFinder.PersistSRController(SR.get_uuid(session, sr), session, controller,
                                                       wizardModel.hosts);
            }
            catch (Exception e)
            {
                log.Debug("Error persisting SR-controller", e);
            }
        }
    }
}
