/*
 * Lists the virtual machines on a storage repository and, once the user confirms, removes the
 * repository through a PowerShell cmdlet. The constructor resolves the repository reference from
 * its uuid. render finds the data controller and fills the grid, and closes the parent window if
 * that fails. render and validate both check the controller's destroy permission. finish asks for
 * confirmation, requires a controller, then calls destroyStorageRepository, which reports errors
 * in message boxes and drops the uuid from SRControllerFinder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Management.Automation;
using System.IO;

using XenAPI;

using log4net;

using VSC.Wizard.Common;

namespace VSC.Wizard.Provision
{
	public partial class DestroyPanel : ProvisioningPanel
	{
		private static ILog log = LogManager.GetLogger(typeof(DestroyPanel));
		
		private string storageRepositoryName;
		private Session session;
		private String uuid;
		/// <summary>
		/// Set by render from findController; stays null when that call throws, which validate and
		/// finish both test.
		/// </summary>
		private AlbeZo.data.ElsatraDataController dataController;
		/// <summary>
		/// Resolved once from uuid in the constructor and reused by render and
		/// destroyStorageRepository.
		/// </summary>
		private XenAPI.XenRef<XenAPI.SR> xenRef;

		public DestroyPanel()
		{
			InitializeComponent();
			PanelTitle = VSC.Properties.Resources.Destroy_Panel_Title;
			PanelHeader = VSC.Properties.Resources.Destroy_Panel_Header;
       	}
		
		/// <summary>
		/// Chains to the parameterless constructor so the designer controls and panel titles exist
		/// before SR.get_by_uuid runs; an exception from that call escapes the constructor.
		/// </summary>
		public DestroyPanel(Session session, String uuid) : this()
		{
			this.session = session;
			this.uuid = uuid;
			this.xenRef = SR.get_by_uuid(session, uuid);
		}

        public void setStorageRepository(string storageRepositoryName)
        {
            this.storageRepositoryName = storageRepositoryName;
            // The label text set here is replaced by loadVirtualMachines once render succeeds.
            descriptionLabel.Text = VSC.Properties.Resources.Error;
        }

        public override void render()
        {
            base.render();
            Cursor.Current = Cursors.WaitCursor;

            // This call is outside the try block, so an exception from it leaves render without
            // the message box and window disposal below.
            SR sr = SR.get_record(session, xenRef);

            try
            {
                dataController = findController(session,xenRef,sr);

                this.loadVirtualMachines();
            }
            catch(Exception ex)
            {
                String caption = VSC.Properties.Resources.Error;
                String message = ex.Message;

                // A message such as "Timeout|Host unreachable" is split so the caption gets
                // "Timeout" after the Error text and the body shows only "Host unreachable"; any
                // further pieces are dropped.
                if (message.Contains("|"))
                {
                    String[] messageSplit = message.Split(new Char[] { '|' });

                    caption = caption + " " + messageSplit[0];
                    message = messageSplit[1];
                }
                
                System.Windows.Forms.MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Clearing Showable before Dispose also keeps the permission check below from
                // showing a second message.
                this.ParentWindow.Showable = false;
                this.ParentWindow.Dispose();
            }
            Cursor.Current = Cursors.Default;

            // Only checked when loading succeeded and a controller exists; a user lacking destroy
            // rights is told so here, and validate then disables Finish.
            if (this.ParentWindow.Showable && this.dataController != null && !VSC.RBAC.Role.CanDestroyStorage(this.dataController))
            {
                MessageBox.Show(String.Format(VSC.Properties.Resources.ERR1131, this.dataController.ConnectionInfo.ConnectUserName), VSC.Properties.Resources.Error + " 1131", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public override void validate()
        {
            // Returning before base.validate leaves Finish disabled for a user without destroy
            // rights; with no controller the check is skipped and only the base rules apply.
            if (this.dataController != null && !VSC.RBAC.Role.CanDestroyStorage(this.dataController))
            {
                ParentWindow.disableFinish();
                return;
            }
            base.validate();
        }

        private void loadVirtualMachines()
        {
            Cursor.Current = Cursors.WaitCursor;
            
            List<Chronophasia.data.VirtualMachine> virtualMachines = Chronophasia.StorageRepositoryUtil.FindVMsInStorageRepository(this.session, this.xenRef);

            virtualMachinesGrid.Visible = true;
            virtualMachinesGrid.Rows.Clear();
            string virtualMachineStatus = VSC.Properties.Resources.Unknown;

            foreach (Chronophasia.data.VirtualMachine vm in virtualMachines)
            {
                vm_power_state vmPowerState = vm.PowerState;
                // Maps the power state to a resource label; any state outside the four listed
                // shows as Unknown.
                switch (vmPowerState)
                {
                    case vm_power_state.Halted:
                        virtualMachineStatus = VSC.Properties.Resources.Halted;
                        break;
                    case vm_power_state.Paused:
                        virtualMachineStatus = VSC.Properties.Resources.Paused;
                        break;
                    case vm_power_state.Running:
                        virtualMachineStatus = VSC.Properties.Resources.Running;
                        break;
                    case vm_power_state.Suspended:
                        virtualMachineStatus = VSC.Properties.Resources.Suspended;
                        break;
                    default:
                        virtualMachineStatus = VSC.Properties.Resources.Unknown;
                        break;
                }
                virtualMachinesGrid.Rows.Add(vm.Name, virtualMachineStatus);
            }

            // With zero machines the no-VMs description is shown and the empty grid hidden; with
            // three, three rows appear under the standard description. Both texts insert the
            // repository name.
            if (virtualMachines.Count > 0)
            {
                descriptionLabel.Text = String.Format(VSC.Properties.Resources.Destroy_Panel_Description, storageRepositoryName);
            }
            else
            {
                descriptionLabel.Text = String.Format(VSC.Properties.Resources.Destroy_Panel_Description_NoVMs, storageRepositoryName);
                virtualMachinesGrid.Visible = false;
            }

            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Returns false on "No", when no controllers are known or when none was found for the
        /// repository. Once the script has run it returns true; script errors are reported in
        /// message boxes inside destroyStorageRepository.
        /// </summary>
        public override Boolean finish()
        {
            DialogResult res = MessageBox.Show(VSC.Properties.Resources.Destroy_Storage_Repository_Question, VSC.Properties.Resources.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (res.Equals(DialogResult.Yes))
            {
                ICollection <AlbeZo.data.ElsatraController> controllers = this.controllerManager.GetControllers();
                // The controller list comes from the inherited controllerManager; an empty list or
                // a failed lookup in render both end with error 1104 and no removal.
                if (controllers.Count == 0 || this.dataController == null)
                {
			        MessageBox.Show(String.Format(VSC.Properties.Resources.ERR1104, "IBM N series"), VSC.Properties.Resources.Error + " 1104", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                this.ParentWindow.Hide();
                destroyStorageRepository();
                return true;
            }
            return false;
        }
		
		private void destroyStorageRepository()
		{
			// The using block disposes the PowerShell instance after the cmdlet and error handling
			// finish; the runspace is the shared Program.RUN_SPACE.
			using(PowerShell destroySTR = PowerShell.Create())
			{
				destroySTR.Runspace = Program.RUN_SPACE;

                // The name is read again from the server instead of using storageRepositoryName,
                // which only feeds the description text.
                String strName = SR.get_record(this.session, this.xenRef).name_label;

				destroySTR.AddCommand("Remove-VscxStorageRepository");
				destroySTR.AddParameter("Name", strName);
				destroySTR.AddParameter("Controller", dataController.ConnectionInfo.PSObject);
				destroySTR.AddParameter("XenSession", session);
				destroySTR.AddParameter("Preferences", VSC.View.Preferences.getUserPreferences());
				// Confirm false stops the cmdlet asking again, since finish already asked the
				// user.
				destroySTR.AddParameter("Confirm", false);
				
				log.Debug("Remove-VscxStorageRepository");
				log.Debug("Name: "         + strName);
				log.Debug("Controller: "   + dataController.ConnectionInfo.PSObject);
				log.Debug("XenSession: "   + session);
				log.Debug("Preferences: "  + VSC.View.Preferences.getPrettyString(VSC.View.Preferences.getUserPreferences()));
				log.Debug("Confirm: "      + false);
				
				log.InfoFormat("Removing storage repository {0}", strName);
				
				WizardPowerShellInvoker.WizardPowerShellResult result = WizardPowerShellInvoker.Invoke(destroySTR);

                // Errors matching ERR1117 go to IgnoreError before HadErrors is checked; a
                // positive count is only logged.
                if (result.IgnoreError(Properties.Resources.ERR1117) > 0)
                {
                    log.Debug("Ignoring error 1117 \"" + Properties.Resources.ERR1117 + "\"");
                }

                if (result.HadErrors())
                {
                    int? errorCode = result.GetErrorCode();
                    String errorMessage;

                    // Without an error code, the ERR1108 text is combined with GetUserErrorMessage
                    // and each exception is logged; with a code, that error's message is shown and
                    // the code goes into the caption.
                    if (!errorCode.HasValue)
                    {
                        errorMessage = Properties.Resources.ERR1108 + "\n";

                        log.Error("Error in pipeline from destroy");
                        foreach (WizardPowerShellInvoker.WizardPowerShellError error in result.Errors)
                        {
                            Exception ex = error.Exception;
                            log.Error(" ", ex);
                        }

                        errorMessage = errorMessage + "\n" + GetUserErrorMessage(result);
                        MessageBox.Show(errorMessage, Properties.Resources.Error + " 1108", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        errorMessage = result.GetErrorMessage();

                        MessageBox.Show(errorMessage, Properties.Resources.Error +" "+ errorCode, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
					log.InfoFormat("Successfully removed storage repository {0}", strName);
                }
				// Runs whether or not the cmdlet reported errors.
				SRControllerFinder.RemoveSR(this.uuid);
			}
		}
	}
}
