/*
 * Final page of the clone wizard: it lists the chosen settings in a grid, then clones the virtual
 * machine. finish hides the wizard, shows a modal progress window and runs cloneVirtualMachines on
 * a thread-pool thread. That method builds a storage repository spec, either existing or new, plus
 * a VmSpec per clone name and a CloneSpec. It then runs New-VscxVirtualMachineClone through
 * PowerShell. setModel must be called before render or finish, because both read the
 * CloneWizardModel it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using VSC.Wizard;
using VSC.Wizard.Common;
using VSC.Wizard.Provision;
using log4net;
using VSC.Wizard.Progress;
using System.Threading;

using System.Collections;
using Quatero.Cmdlets.spec;
using VSC.Wizard.Clone;
using System.Management.Automation;
using Quatero.Cmdlets;
using AlbeZo.data;

namespace VSC.Wizard.Clone
{
    internal class CloneWizardFinishPanel : FinishPanel
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CloneWizardFinishPanel));

        private CloneWizardModel wizardModel;
        private XenAPI.Session session;

        public CloneWizardFinishPanel(XenAPI.Session session)
        {
            this.session = session;
        }

        public override void setModel(WizardModel model)
        {
            // The cast expects a CloneWizardModel; any other model type throws
            // InvalidCastException here.
            this.wizardModel = (CloneWizardModel)model;
        }

        public override void render()
        {
            DataGridView grid = getPropertiesGrid();
            // Clearing first makes each render rebuild the summary instead of adding to rows left
            // by an earlier call.
            grid.Rows.Clear();
            grid.Rows.Add(new object[] { Properties.Resources.Target_Controller, wizardModel.controller.Name });
            // A pass-through controller adds rows labelled by controller type: a data VServer row
            // for ElsatraAdminVServer, otherwise vFiler context rows.
            if (wizardModel.passThroughController != null)
            {
                if (wizardModel.controller is ElsatraAdminVServer)
                {
                    grid.Rows.Add(new object[] { Properties.Resources.Data_VServer, wizardModel.passThroughController.Name });
                }
                else
                {
                    grid.Rows.Add(new object[] { Properties.Resources.Use_VFiler_Context, wizardModel.passThroughController != null });
                    grid.Rows.Add(new object[] { Properties.Resources.vfiler, wizardModel.passThroughController.Name });
                }
            }
            {
                string srName;
                // An existing SR takes precedence; otherwise the name comes from srModel, which
                // must then be set.
                if (wizardModel.existingStorageRepository != null)
                {
                    srName = wizardModel.existingStorageRepository.name_label;
                }
                else
                {
                    srName = wizardModel.srModel.name;
                }
                grid.Rows.Add(new object[] { Properties.Resources.Storage_Repository_Name, srName });
            }
            {
                // Expects at least one clone name. Longer lists are shortened: [a] gives "a", [a,
                // b] gives "a, b", and [a, b, c, d] gives "a, ... , d".
                string names = wizardModel.cloneNames[0];
                if (wizardModel.cloneNames.Count == 2)
                {
                    names = names + ", " + wizardModel.cloneNames[1];
                }
                else if (wizardModel.cloneNames.Count > 2)
                {
                    names = names + ", ... , " + wizardModel.cloneNames[wizardModel.cloneNames.Count - 1];
                }
                grid.Rows.Add(new object[] { Properties.Resources.Clone_Names, names });
            }
            // memory is converted from bytes to gigabytes for display.
            grid.Rows.Add(new object[] { Properties.Resources.Memory, AlbeZo.Sizes.Convert(wizardModel.memory, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE) + " " + Properties.Resources.GB });
            grid.Rows.Add(new object[] { Properties.Resources.CPUs, wizardModel.vCPUs });
            grid.Rows.Add(new object[] { Properties.Resources.Power_On, wizardModel.powerOn });
        }

        public override bool finish()
        {

            ProgressWindow progress = new ProgressWindow("Cloning", null, true);

            // Cloning runs off the UI thread so the modal progress dialog stays responsive; any
            // exception is logged and shown instead of being lost on the worker.
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    cloneVirtualMachines(progress);
                }
                catch (Exception ex)
                {
                    log.Error("Error cloning virtual machines", ex);
                    MessageBox.Show(ex.Message, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // Disposal is marshalled to the UI thread that owns the progress window.
                    // Closing it lets ShowDialog below return, whether cloning succeeded or
                    // failed.
                    this.Invoke(new MethodInvoker(() =>
                    {
                        progress.Dispose();
                    }));
                }
            });

            this.ParentWindow.Hide();
            // Blocks until the worker disposes the progress window; finish then returns true.
            progress.ShowDialog(this.ParentWindow);

            return true;
        }

        private void cloneVirtualMachines(ProgressWindow p)
        {
            Quatero.Cmdlets.spec.StorageRepositorySpec spec;
            // An existing SR is wrapped by fetching its live record by uuid. Otherwise a spec for
            // new storage is built from srModel and the volume preferences.
            if (wizardModel.existingStorageRepository != null)
            {
                log.Debug(String.Format("Using existing SR: {0} [{1}]", wizardModel.existingStorageRepository.name_label, wizardModel.existingStorageRepository.uuid));
                spec = new Quatero.Cmdlets.spec.StorageRepositorySpec(XenAPI.SR.get_by_uuid(session, wizardModel.existingStorageRepository.uuid));
            }
            else
            {
                CreateStorageRepositoryWizardModel model = wizardModel.srModel;
                log.Debug("Creating SR with the following spec:");
                Hashtable srPreferences = VSC.View.Preferences.getVolumePreferences();
                // Setting fractional reserve to 0 for DOT 8.2 and greater
                if (wizardModel.controller.OntapiMajorVersion >= 1)
                {
                    if (!(wizardModel.controller.OntapiMajorVersion == 1 &&
                        wizardModel.controller.OntapiMinorVersion <= 19))
                    {
                        // DOT version will always be either 8.2 or greater
                        if ((srPreferences.ContainsKey("fractional_reserve") &&
                            !srPreferences["fractional_reserve"].Equals("100")))
                        {
                            srPreferences["fractional_reserve"] = "0";
                            log.Info("Setting fractional_reserve to 0 for volume created on DOT 8.2 or later");
                        }
                    }
                }
                // One name gives a single-SR spec. Several names use model.name as the gold volume
                // plus the list of SR names. thinProvision true passes "none" and false passes
                // "volume".
                if (wizardModel.srModel.storageRepositoryNames.Count == 1)
                {
                    log.Debug("Name: " + model.name);
                    spec = new Quatero.Cmdlets.spec.StorageRepositorySpec(model.name, model.containerName, model.size.ToString(),
                        model.thinProvision ? "none" : "volume", model.autoGrow, model.growIncrement.ToString(), model.maxSize.ToString(), srPreferences);
                }
                else
                {
                    log.Debug("Gold volume: " + model.name);
                    log.Debug("SRs: " + model.storageRepositoryNames.ToList());
                    spec = new Quatero.Cmdlets.spec.StorageRepositorySpec(model.name, model.storageRepositoryNames.ToList(), model.containerName, model.size.ToString(),
                        model.thinProvision ? "none" : "volume", model.autoGrow, model.growIncrement.ToString(), model.maxSize.ToString(), srPreferences);
                }

                log.Debug("Aggr: " + model.containerName);
                log.Debug("Size (bytes): " + model.size);
                log.Debug("Thin provision: " + (model.thinProvision ? "none" : "volume"));
                log.Debug("Autogrow: " + model.autoGrow);
                log.Debug("Increment size: " + model.growIncrement);
                log.Debug("Max size: " + model.maxSize);
                log.Debug("Preferences: " + VSC.View.Preferences.getPrettyString(srPreferences));
            }

            Dictionary<string, VmSpec> vmSpecs = new Dictionary<string, VmSpec>();
            // Indexing by name means a repeated clone name overwrites the earlier entry instead of
            // adding a second one.
            foreach (string name in wizardModel.cloneNames)
            {
                vmSpecs[name] = new VmSpec(name, wizardModel.powerOn, null);
            }

            CloneSpec cloneSpec = new CloneSpec(wizardModel.vm, vmSpecs, spec);
            // Memory and CPU count are set once on the clone spec, not per VM.
            cloneSpec.Memory = wizardModel.memory;
            cloneSpec.NumberOfCPUs = wizardModel.vCPUs;

            // Same choice as GetController: when a pass-through controller is set, it is the one
            // used for the cmdlet and the volume refresh.
            ElsatraController theController;
            if (wizardModel.passThroughController != null)
            {
                theController = wizardModel.passThroughController;
            }
            else
            {
                theController = wizardModel.controller;
            }

            using (PowerShell pipeline = PowerShell.Create())
            {
                // Uses the application's shared runspace, so the cmdlet must be available in
                // Program.RUN_SPACE.
                pipeline.Runspace = Program.RUN_SPACE;
                pipeline.Commands.Clear();
                pipeline.AddCommand("New-VscxVirtualMachineClone");
                pipeline.AddParameter("CloneSpec", cloneSpec);
                pipeline.AddParameter("XenSession", session);
                pipeline.AddParameter("Controller", theController.ConnectionInfo.PSObject);
                pipeline.AddParameter("Preferences", VSC.View.Preferences.getUserPreferences());
                // PreferredIPAddress is passed and logged only for a physical filer; for other
                // controllers usableInterfaces is not sent.
                if (theController is AlbeZo.data.ElsatraPhysicalFiler)
                {
                    pipeline.AddParameter("PreferredIPAddress", wizardModel.usableInterfaces);
                }

                log.Debug("New-VscxVirtualMachineClone");
                log.Debug("CloneSpec: " + cloneSpec);
                log.Debug("XenSession: " + session);
                log.Debug("Controller: " + theController.ConnectionInfo.PSObject);
                log.Debug("Preferences: " + VSC.View.Preferences.getPrettyString(VSC.View.Preferences.getUserPreferences()));
                if (theController is AlbeZo.data.ElsatraPhysicalFiler)
                {
                    log.Debug("PreferredIPAddress: " + wizardModel.usableInterfaces);
                }

                log.InfoFormat("Creating {0} clone{1}", cloneSpec.Clones.Count, cloneSpec.Clones.Count == 1 ? "" : "s");
                // Each progress record sets the dialog status to the latest description. The
                // update is marshalled to the UI thread and skipped once the dialog is hidden.
                pipeline.Streams.Progress.DataAdded += delegate(object sender, DataAddedEventArgs e)
                {
                    if (p.Visible)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            p.SetProgress(0, 0, pipeline.Streams.Progress.Last().StatusDescription);
                        }));
                    }
                };

                WizardPowerShellInvoker.WizardPowerShellResult result = WizardPowerShellInvoker.Invoke(pipeline);
                if (result.HadErrors())
                {
                    // report any error messages that showed up in the console
                    int? code = result.GetErrorCode();
                    // With no error code, the message names the source VM (blank if its record
                    // can't be read), every pipeline exception is logged and the user-facing error
                    // text is appended. With a code, the result's own message is shown and the
                    // code goes in the title.
                    if (code == null)
                    {
                        XenAPI.VM theVm;
                        try
                        {
                            theVm = XenAPI.VM.get_record(session, wizardModel.vm);
                        }
                        catch (Exception)
                        {
                            theVm = null;
                        }
                        string errorMessage = Properties.Resources.Error_Cloning_Virtual_Machines.Replace("$1", theVm != null ? theVm.name_label : "");
                        log.Error("Error in pipeline from clone");
                        foreach (WizardPowerShellInvoker.WizardPowerShellError error in result.Errors)
                        {
                            log.Error(" ", error.Exception);
                        }
                        errorMessage = errorMessage + "\n" + GetUserErrorMessage(result);

                        MessageBox.Show(errorMessage, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        string message = result.GetErrorMessage();
                        MessageBox.Show(message, Properties.Resources.Error + " " + code, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    log.InfoFormat("Done creating {0} clone{1}", cloneSpec.Clones.Count, cloneSpec.Clones.Count == 1 ? "" : "s");
                }

                // Volumes are refreshed for the controller used, whether or not cloning succeeded.
                Program.CONTROLLER_MANAGER.UpdateVolumes(theController.Id);
            }
        }
    }
}
