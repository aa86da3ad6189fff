/*
 * Shows the deduplication state of the volume behind one storage repository and lets the user
 * choose one deduplication action, which runs through a PowerShell cmdlet when the wizard
 * finishes. The session-and-uuid constructor looks up the repository record. render then finds its
 * storage controller, refreshes the volume and fills the status and settings labels. The three
 * check box handlers share the action field and enable or disable each other, so that only one
 * coherent choice can be made. validate blocks Finish on missing rights or license; finish runs
 * the cmdlet and refreshes the volume.
 */
using AlbeZo;
using AlbeZo.data;
using log4net;
using Quatero.Cmdlets;
using System;
using System.Management.Automation;
using System.Windows.Forms;
using VSC.Properties;
using VSC.RBAC;
using VSC.Wizard.Common;
using XenAPI;

namespace VSC.Wizard.Provision
{
	public partial class DeduplicationPanel : ProvisioningPanel
	{
		private static ILog log = LogManager.GetLogger(
			typeof(DeduplicationPanel));

		private string storageRepositoryName;
		private string uuid;
		private Session session;

		/// <summary>
		/// Set only by the check box handlers; if no box is toggled, dedupe passes the enum's
		/// default value.
		/// </summary>
		private DedupeActions action;
		/// <summary>
		/// dataController and volume are filled by findController; the check box handlers and
		/// dedupe read them without null checks.
		/// </summary>
		private ElsatraDataController dataController;
		private XenRef<SR> xenRef;
		private SR sr;
		private ElsatraVolume volume;

		public DeduplicationPanel()
		{
			InitializeComponent();

			PanelTitle = Resources.Dedupe_Panel_Title;
			PanelHeader = Resources.Dedupe_Panel_Header;
		}

		/// <summary>
		/// xenRef and sr are resolved here because findController and setValues need them, and the
		/// parameterless constructor leaves them null.
		/// </summary>
		public DeduplicationPanel(Session session, string uuid) : this()
		{
			this.session = session;
			this.uuid = uuid;

			xenRef = SR.get_by_uuid(session, uuid);
			sr = SR.get_record(session, xenRef);
		}


		public override void render()
		{
			base.render();
			findController();
		}


		/// <summary>
		/// Rights are checked before the license. Either failure shows its message, disables Finish
		/// and returns without calling base.validate. A null controller, left when findController
		/// failed, skips both checks.
		/// </summary>
		public override void validate()
		{
			if (dataController != null)
			{
                if (!Role.CanModifyStorage(dataController))
                {
                    MessageBox.Show(string.Format(Resources.ERR1130, dataController.ConnectionInfo.ConnectUserName),
                        Resources.Error + " 1130", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    this.ParentWindow.disableFinish();
                    return;
                }

				if (!sisLicenseAvailable(dataController))   
				{
					MessageBox.Show(Resources.ERR1143,
					                Resources.Error + " 1143", MessageBoxButtons.OK,
					                MessageBoxIcon.Error);
					ParentWindow.disableFinish();
					return;
				}

				base.validate();
			}
			else
			{
				base.validate();
			}
		}


		private void findController()
		{
			// The catch never rethrows, so the default cursor is restored on both paths.
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				// find storage controller
				this.dataController = findController(session, xenRef, sr);

				// volume name
				bool isActiveActive;
				string volumeName = SRControllerFinder.GetVolumeName(controllerManager, dataController, session, sr.uuid,
					out isActiveActive);

				// update volume
				volume = dataController.Volumes[volumeName];
				// Reads the entry again after the update, so that volume is whatever the
				// collection holds once refreshed.
				controllerManager.UpdateVolume(dataController, volume.Name, true);
				volume = dataController.Volumes[volume.Name];

				// display values
				setValues(dataController, AlbeZo.Size.GIGABYTE, Resources.GB);
			}
			catch (Exception e)
			{
				string errorMessage = Resources.Error;
				string message = e.Message;
				// Messages shaped like "1107|Volume not found" give the title "Error text 1107"
				// and the body "Volume not found"; text after a second '|' is dropped.
				if (message.Contains("|"))
				{
					string[] results = message.Split('|');
					errorMessage = errorMessage + " " + results[0];
					message = results[1];
				}
				MessageBox.Show(message, errorMessage,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				// A failed lookup ends the whole wizard instead of showing an empty panel.
				ParentWindow.Showable = false;
				ParentWindow.Dispose();
			}

			Cursor.Current = Cursors.Default;
		}


		private void setValues(ElsatraDataController controller, Size size, string denomination)
		{
			// Without the license the value labels keep their empty designer text; validate then
			// reports the error.
			if (!sisLicenseAvailable(controller))
			{
				return;
			}

			storageRepositoryLabel.Text = sr.name_label;
			volumeLabel.Text = volume.Name;
			dedupeStateLabel.Text = volume.IsSisEnabled ? Resources.Enabled : Resources.Disabled;
			dedupeStatusLabel.Text = volume.SisStatus.ToString();

			adjustSettings(volume.IsSisEnabled, volume.SisStatus);

			// The byte count is shown in GB with two decimals: 1.5 GB prints as "1.50 GB".
			double spaceSaved = Sizes.Convert(volume.SisSavedSize, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE);
			spaceSavedLabel.Text = string.Format("{0:F2} GB", spaceSaved);
			percentSavedLabel.Text = volume.SisSavedPercentage + "%";

			// A missing date leaves its label empty. Otherwise it reads as the local short date,
			// the "at" resource and the long time.
			if (volume.LastSisBeginDate != null)
			{
				lastDedupeStartLabel.Text = volume.LastSisBeginDate.ToLocalTime().ToShortDateString() + " " + Resources.at + " " + volume.LastSisBeginDate.ToLocalTime().ToLongTimeString();
			}

			if (volume.LastSisEndDate != null)
			{
				lastDedupeEndLabel.Text = volume.LastSisEndDate.ToLocalTime().ToShortDateString() + " " + Resources.at + " " + volume.LastSisEndDate.ToLocalTime().ToLongTimeString();
			}
		}


		public void setStorageRepository(string storageRepositoryName)
		{
			this.storageRepositoryName = storageRepositoryName;
			// Every "$1" in the description becomes the repository name. The wizard calls this
			// right after construction, and dedupe sends the same name as the cmdlet's Name.
			descriptionLabel.Text = Resources.Dedupe_Panel_Description.Replace("$1", storageRepositoryName);
		}


		public override bool finish()
		{
			// The window is hidden while the cmdlet runs synchronously. Errors are shown inside
			// dedupe, so this always returns true.
			ParentWindow.Hide();
			dedupe();
			return true;
		}


		private void dedupe()
		{
			Cursor.Current = Cursors.WaitCursor;

			// Let the cmdlet do all the work

			using (PowerShell ps = PowerShell.Create())
			{
				ps.Runspace = Program.RUN_SPACE;
				ps.AddCommand("Invoke-VscxStorageRepositoryDedupe");
				ps.AddParameter("Name", storageRepositoryName);
				ps.AddParameter("DedupeAction", action);
				ps.AddParameter("Controller", dataController.ConnectionInfo.PSObject);
				ps.AddParameter("XenSession", session);

				log.Debug("Invoke-VscxStorageRepositoryDedupe");

				log.Debug("Name: " + storageRepositoryName);
				log.Debug("DedupeAction: " + action);
				log.Debug("Controller: " + dataController.ConnectionInfo.PSObject);
				log.Debug("XenSession: " + session);

				log.InfoFormat("Deduplicating storage repository {0}", storageRepositoryName);

				WizardPowerShellInvoker.WizardPowerShellResult result = WizardPowerShellInvoker.Invoke(ps);
				if (result.HadErrors())
				{
					// With no error code, the generic 1107 message is shown and each exception is
					// logged. With a code, the cmdlet's own message is shown under that code.
					int? err = result.GetErrorCode();

					if (err == null)
					{
						string message = Resources.ERR1107 + "\n";

						log.Error("Error in pipeline from dedupe");
						foreach (WizardPowerShellInvoker.WizardPowerShellError error in result.Errors)
						{
							Exception e = error.Exception;
							log.Error(" ", e);
						}
						message += ("\n" + GetUserErrorMessage(result));

						MessageBox.Show(message, Resources.Error + " 1107",
										MessageBoxButtons.OK, MessageBoxIcon.Error);

					}
					else
					{
						string message = result.GetErrorMessage();
                        
						MessageBox.Show(message, Resources.Error + " " + err,
									    MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
				else
				{
					log.InfoFormat("Successfully deduplicated storage repository {0}", storageRepositoryName);
				}


				// Runs whether or not the cmdlet failed.
				Program.CONTROLLER_MANAGER.UpdateVolume(dataController.Id, storageRepositoryName, false);
			}

			Cursor.Current = Cursors.Default;
		}


		/// <summary>
		/// The box means "change the current state": a ticked box on an enabled volume gives
		/// DISABLE, and on a disabled volume gives ENABLE.
		/// </summary>
		private void enableDedupeCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// The action depends on both the volume's current state and the box. The start box is
			// usable only while the action is Enable.
			if (volume.IsSisEnabled)
			{
				if (enableDedupeCheckBox.Checked)
				{
					action = DedupeActions.DISABLE;
					startDedupeCheckBox.Enabled = false;
				}
				else
				{
					action = DedupeActions.ENABLE;
					startDedupeCheckBox.Enabled = true;
				}
			}
			else
			{
				if (enableDedupeCheckBox.Checked)
				{
					action = DedupeActions.ENABLE;
					startDedupeCheckBox.Enabled = true;
				}
				else
				{
					action = DedupeActions.DISABLE;
					startDedupeCheckBox.Enabled = false;
				}
			}
		}


		private void startDedupeCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// An IDLE volume with the box ticked gives START and unlocks Scan; a busy volume with
			// the box ticked gives STOP.
			if (volume.SisStatus.Equals(ElsatraVolume.SisStatuses.IDLE))
			{
				if (startDedupeCheckBox.Checked)
				{
					action = DedupeActions.START;
					scanCheckBox.Enabled = true;
				}
				else
				{
					action = DedupeActions.STOP;
					scanCheckBox.Enabled = false;
				}
			}
			else
			{
				if (startDedupeCheckBox.Checked)
				{
					action = DedupeActions.STOP;
					scanCheckBox.Enabled = false;
				}
				else
				{
					action = DedupeActions.START;
					scanCheckBox.Enabled = true;
				}
			}

			// The enable box is locked while Start is ticked, so its handler can't overwrite the
			// action.
			enableDedupeCheckBox.Enabled = !startDedupeCheckBox.Checked;
		}

		private void scanCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// The scan box is usable only while the action is Start, so unticking it goes back to Start.
			if (scanCheckBox.Checked)
			{
				action = DedupeActions.SCAN;
			}
			else
			{
				action = DedupeActions.START;
			}

			startDedupeCheckBox.Enabled = !scanCheckBox.Checked;
		}

		/// <summary>
		/// The parameter is the volume's SIS status. Positions are set by hand because the panel
		/// does not auto-scale. The start box is enabled here only when SIS is already on;
		/// otherwise it waits for the enable box to be ticked.
		/// </summary>
		private void adjustSettings(bool sisEnabled, ElsatraVolume.SisStatuses action)
		{
			if (sisEnabled)
			{
				dedupeSettingsStateLabel.Text = Resources.Disable_Deduplication;
				dedupeSettingsStateLabel.Location = new System.Drawing.Point(23, 40);
				startDedupeCheckBox.Enabled = true;
			}
			else
			{
				dedupeSettingsStateLabel.Text = Resources.Enable_Deduplication;
				dedupeSettingsStateLabel.Location = new System.Drawing.Point(25, 40);
			}

			switch (action)
			{
				case ElsatraVolume.SisStatuses.IDLE:
					dedupeSettingsStatusLabel.Text = Resources.Start_Deduplication;
					dedupeSettingsStatusLabel.Location = new System.Drawing.Point(34, 63);
					break;
				default:
					dedupeSettingsStatusLabel.Text = Resources.Stop_Deduplication;
					dedupeSettingsStatusLabel.Location = new System.Drawing.Point(36, 63);
					break;
			}
		}


		/// <summary>
		/// Only a physical filer or a data vserver with an admin vserver is checked for "a_sis".
		/// Any other controller counts as licensed.
		/// </summary>
		private bool sisLicenseAvailable(ElsatraController controller)
		{
			bool result = true;

			if (controller is ElsatraPhysicalFiler)
			{
				ElsatraPhysicalFiler filer = (ElsatraPhysicalFiler) controller;
				result = filer.IsLicensed("a_sis");
			}
			else if (controller is ElsatraDataVServer && ((ElsatraDataVServer) controller).AdminVServer != null)
			{
				ElsatraAdminVServer filer = ((ElsatraDataVServer) controller).AdminVServer;
				result = filer.IsLicensed("a_sis");
			}

			return result;
		}

	}
}
