/*
 * Shows a wizard step that checks what the user of the controller being added may do, for four
 * capabilities: create clones, create storage, modify storage and destroy storage. setModel stores
 * the shared wizard model, and render then picks seven or cluster mode and the API version before
 * LoadRoles runs the Role checks. LoadRoles sets a check or cross next to each capability and
 * keeps what each check found missing. Clicking a capability fills the Required box with its list
 * and the lists of the capabilities below it, and fills the Missing box only when that check
 * failed. In seven mode the wizard goes on with Next, which refreshes the filer's interfaces,
 * aggregates and volumes; in cluster mode it ends here with Finish, which registers the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Size = System.Drawing.Size;
using System.Data;
using System.Text;
using System.Windows.Forms;
using VSC.RBAC;
using System.Security.Principal;
using AlbeZo;
using AlbeZo.data;
using VSC.Properties;

namespace VSC.Wizard.Controller
{
	public class RolesPanel : WizardPanel
	{
		/// <summary>
		/// Null until setModel runs; every other method reads the controller through it.
		/// </summary>
		private ControllerWizardModel wizardModel;

		/// <summary>
		/// Taken from Program.CONTROLLER_MANAGER when the panel is built; used to refresh the filer
		/// on Next and to add the connection on Finish.
		/// </summary>
		private ControllerManager controllerManager = Program.CONTROLLER_MANAGER;

		/// <summary>
		/// Set by render and read by LoadRoles, validate and every text builder, so all of them
		/// must run after render.
		/// </summary>
		private Boolean sevenMode;
		private Boolean isDOT82;

		/// <summary>
		/// False until LoadRoles sets them; a click handler fills the Missing box only when its
		/// flag is false.
		/// </summary>
		private Boolean canCreateClones;
		private Boolean canCreateStorage;
		private Boolean canModifyStorage;
		private Boolean canDestroyStorage;

		//The images to display on the roles panel for pass/fail indications.
		private Image checkImage = IBMResources.Check;
		private Image crossImage = IBMResources.Delete;
		private Image warningImage = IBMResources.Warning;
		// What each capability's check found missing, by the capability's name (Resources.CreateClones, ...).
		private Dictionary<string, List<String>> missingPrivs = new Dictionary<string, List<String>>();
		/// <summary>
		/// Cluster-mode counterpart of missingPrivs, keyed by capability name and then by access
		/// level (Role.RO or Role.RW), each holding the missing commands.
		/// </summary>
		private Dictionary<string, Dictionary<string, List<string>>> missingCmds = new Dictionary<string, Dictionary<string, List<string>>>();

		private IContainer components;
		private Label descriptionLabel;
		private GroupBox rolesGroupBox;
		private Label destroyStorageImage;
		private Label modifyStorageImage;
		private Label createStorageImage;
		private Label createClonesImage;
		private Label destroyStorageLabel;
		private Label modifyStorageLabel;
		private Label createStorageLabel;
		private Label createClonesLabel;
		private GroupBox zapisGroupBox;
		/// <summary>
		/// Read-only box for the required list; it is overwritten on every capability click.
		/// </summary>
		private TextBox zapis;
		private GroupBox missingZapisGroupBox;
		/// <summary>
		/// Read-only box for the missing list; it stays empty when the selected capability passed.
		/// </summary>
		private TextBox missingZapis;

		/// <summary>
		/// Default constructor
		/// </summary>
		public RolesPanel()
		{
			// Builds the controls and wires the four capability labels to their click handlers.
			InitializeComponent();
			PanelTitle = Resources.Roles_Panel_Title;
			PanelHeader = Resources.Roles_Panel_Header;
		}

		/// <summary>
		/// Requires setModel first. isDOT82 is true from ONTAPI 1.20 up: 1.19 and 0.x give false,
		/// while 1.20 and 2.0 give true.
		/// </summary>
		public override void render()
		{
			// Only an ElsatraFiler counts as seven mode; any other controller is treated as cluster
			// mode and cast to ElsatraAdminVServer in LoadRoles.
			sevenMode = wizardModel.controller is ElsatraFiler;

			// Version 8.2 of ontapi has additional required privileges
			isDOT82 = (wizardModel.controller.OntapiMajorVersion < 1 || ((wizardModel.controller.OntapiMajorVersion == 1) && wizardModel.controller.OntapiMinorVersion < 20)) ? false : true;

			// The two list titles depend on sevenMode, so they are set after it.
			this.rolesGroupBox.Text = Resources.RolesFor + ": " + wizardModel.Username;
			this.zapisGroupBox.Text = Resources.Required + " " + (sevenMode ? Resources.APIS : Resources.CommandDirectory);
			this.missingZapisGroupBox.Text = Resources.Missing + " " + (sevenMode ? Resources.APIS : Resources.CommandDirectory);
			
			// LoadRoles must run first, because it sets the capability flags and missing lists
			// that the click handler reads.
			this.LoadRoles();

			// Shows the Create Clones details as the initial selection.
			this.createClonesLabel_Click(null, null);
		}

		/// <summary>
		/// Only seven mode has later steps, which need the filer refreshed in isNextAllowed;
		/// cluster mode can only finish from this panel.
		/// </summary>
		public override void validate()
		{
			//client can still go back to check privileges, but can't go forward
			if (!sevenMode)
			{
				this.ParentWindow.disableNext();
				this.ParentWindow.enableFinish();
				return;
			}
			
			ParentWindow.enableNext();
			ParentWindow.disableFinish();
		}

		public override Boolean isNextAllowed()
		{
			// The wait cursor covers the three refresh calls, which run one after another before
			// the wizard moves on.
			Cursor.Current = Cursors.WaitCursor;
			// Reached only after validate enables Next, which happens only in seven mode, so the
			// controller must be an ElsatraPhysicalFiler.
			ElsatraPhysicalFiler physicalFiler = (ElsatraPhysicalFiler)wizardModel.controller;
			this.controllerManager.UpdateInterfaces(physicalFiler);
			this.controllerManager.UpdateAggregates(physicalFiler);
			this.controllerManager.UpdateVolumes(physicalFiler, false);
			
			Cursor.Current = Cursors.Default;
			// Always returns true, so the wizard moves to the next step whatever the refresh calls
			// found.
			return true;
		}

		public override void setModel(WizardModel model)
		{
			// Must be called before render, which reads wizardModel.controller. Any other model
			// type throws InvalidCastException.
			wizardModel = (ControllerWizardModel)model;
		}

		/// <summary>
		/// Reached in cluster mode, the only mode in which validate enables Finish. It always
		/// returns true.
		/// </summary>
		public override Boolean finish()
		{
			Cursor.Current = Cursors.WaitCursor;
			// Registers the controller's own ConnectionInfo, not the model's ConnectionInfo
			// property.
			this.controllerManager.AddConnection(wizardModel.controller.ConnectionInfo);
			Cursor.Current = Cursors.Default;

			return true;
		}

		/// <summary>
		/// Sets the four capability flags, stores what each check found missing in the dictionary
		/// for the current mode, and sets the status images.
		/// </summary>
		private void LoadRoles()
		{
			ElsatraController controller = wizardModel.controller;

			// Privileges cannot be read for a direct-connect vserver. Both boxes show an
			// explanation, the flags keep their earlier values, and the click handlers leave this
			// text in place.
			if (controller.isDirectConnectVServer())
			{
				this.createClonesImage.Image = warningImage;
				this.createStorageImage.Image = warningImage;
				this.modifyStorageImage.Image = warningImage;
				this.destroyStorageImage.Image = warningImage;

				this.zapis.Clear();

				string text = Resources.CannotDeterminePrivileges;
				
				this.zapis.Text = text;
				this.missingZapis.Clear();
				this.missingZapis.Text = text;

				return;
			}

			if (sevenMode)
			{
				// sevenMode was set from the same 'is ElsatraFiler' test in render, so this cast
				// matches.
				ElsatraFiler filer = (ElsatraFiler)controller;
				List<String> clones, create, modify, destroy;

				// Each check returns whether the capability passes and, through its out list, what
				// is missing.
				this.canCreateClones = Role.CanCreateClones(filer, out clones);
				this.canCreateStorage = Role.CanCreateStorage(filer, out create);
				this.canModifyStorage = Role.CanModifyStorage(filer, out modify);
				this.canDestroyStorage = Role.CanDestroyStorage(filer, out destroy);
				// The keys are the same Resources strings that the click handlers later pass to
				// GetMissingPrivsText, so a lookup finds the list stored here. Assigning by key
				// replaces the lists from an earlier render.
				this.missingPrivs[Resources.CreateClones] = clones;
				this.missingPrivs[Resources.CreateStorage] = create;
				this.missingPrivs[Resources.ModifyStorage] = modify;
				this.missingPrivs[Resources.DestroyStorage] = destroy;
			}
			else
			{
				ElsatraAdminVServer vserverAdmin = (ElsatraAdminVServer)controller;
				Dictionary<string, List<string>> clones, create, modify, destroy;

				this.canCreateClones = Role.CanCreateClones(vserverAdmin, out clones);
				this.canCreateStorage = Role.CanCreateStorage(vserverAdmin, out create);
				this.canModifyStorage = Role.CanModifyStorage(vserverAdmin, out modify);
				this.canDestroyStorage = Role.CanDestroyStorage(vserverAdmin, out destroy);
				this.missingCmds[Resources.CreateClones] = clones;
				this.missingCmds[Resources.CreateStorage] = create;
				this.missingCmds[Resources.ModifyStorage] = modify;
				this.missingCmds[Resources.DestroyStorage] = destroy;
			}

			// A check image for a passing capability, a cross for a failing one.
			this.createClonesImage.Image = this.canCreateClones ? this.checkImage : this.crossImage;
			this.createStorageImage.Image = this.canCreateStorage ? this.checkImage : this.crossImage;
			this.modifyStorageImage.Image = this.canModifyStorage ? this.checkImage : this.crossImage;
			this.destroyStorageImage.Image = this.canDestroyStorage ? this.checkImage : this.crossImage;
		}

		/// <summary>
		/// Lists every API or command the Create Clones capability requires, not only the missing
		/// ones.
		/// </summary>
		private string GetCreateClonesText()
		{
			StringBuilder sb = new StringBuilder();

			// Each section starts with a " -- title -- " header and a blank line. The click
			// handlers join these sections with further blank lines.
			sb.Append(" -- ").Append(Resources.CreateClones).Append(" -- ").Append(Environment.NewLine).Append(Environment.NewLine);

			if (sevenMode)
			{
				// On ONTAPI 1.20 and up, the 8.2 list is used.
				List<string> roleCmds = isDOT82 ? Role.sevenModeCreateClones82 : Role.sevenModeCreateClones;

				foreach (string role in roleCmds)
				{
					sb.Append(role).Append(Environment.NewLine);
				}
			}
			else
			{
				// Cluster mode lists read-only and read-write commands separately, keyed by
				// Role.RO and Role.RW.
				sb.Append("[ ").Append(Resources.ReadOnly).Append(" ]").Append(Environment.NewLine);

				foreach (string role in Role.clusterModeCreateClones[Role.RO])
				{
					sb.Append(role).Append(Environment.NewLine);
				}

				sb.Append(Environment.NewLine).Append("[ ").Append(Resources.ReadWrite).Append(" ]").Append(Environment.NewLine);

				foreach (string role in Role.clusterModeCreateClones[Role.RW])
				{
					sb.Append(role).Append(Environment.NewLine);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds the same layout as GetCreateClonesText, using the Create Storage lists.
		/// </summary>
		private string GetCreateStorageText()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(" -- ").Append(Resources.CreateStorage).Append(" -- ").Append(Environment.NewLine).Append(Environment.NewLine);

			if (sevenMode)
			{
				List<string> roleCmds = isDOT82 ? Role.sevenModeCreateStorage82 : Role.sevenModeCreateStorage;

				foreach (string role in roleCmds)
				{
					sb.Append(role).Append(Environment.NewLine);
				}
			}
			else
			{
				sb.Append("[ ").Append(Resources.ReadOnly).Append(" ]").Append(Environment.NewLine);

				foreach (string role in Role.clusterModeCreateStorage[Role.RO])
				{
					sb.Append(role).Append(Environment.NewLine);
				}

				sb.Append(Environment.NewLine).Append("[ ").Append(Resources.ReadWrite).Append(" ]").Append(Environment.NewLine);

				foreach (string role in Role.clusterModeCreateStorage[Role.RW])
				{
					sb.Append(role).Append(Environment.NewLine);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Unlike the clone and create builders, both modes append one ready-made string, so this
		/// method adds no line breaks between names.
		/// </summary>
		private string GetModifyStorageText()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(" -- ").Append(Resources.ModifyStorage).Append(" -- ").Append(Environment.NewLine).Append(Environment.NewLine);

			if (sevenMode)
			{
				string roleCmds = isDOT82 ? Wizard.Controller.SevenModeRoles.ModifyStorage82 : Wizard.Controller.SevenModeRoles.ModifyStorage;
				sb.Append(roleCmds);
			}
			else
			{
				// Cluster mode lists only read-write commands for modify.
				sb.Append("[ ").Append(Resources.ReadWrite).Append(" ]").Append(Environment.NewLine);
				sb.Append(Wizard.Controller.ClusterModeRoles.ModifyStorageReadWrite);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds the same layout as GetModifyStorageText, using the Destroy Storage strings.
		/// </summary>
		private string GetDestroyStorageText()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(" -- ").Append(Resources.DestroyStorage).Append(" -- ").Append(Environment.NewLine).Append(Environment.NewLine);
			
			if (sevenMode)
			{
				string roleCmds = isDOT82 ? Wizard.Controller.SevenModeRoles.DestroyStorage82 : Wizard.Controller.SevenModeRoles.DestroyStorage;
				sb.Append(roleCmds);
			}
			else
			{
				sb.Append("[ ").Append(Resources.ReadWrite).Append(" ]").Append(Environment.NewLine);
				sb.Append(Wizard.Controller.ClusterModeRoles.DestroyStorageReadWrite);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Called only when a capability check failed, after LoadRoles has filled missingPrivs
		/// (seven mode) or missingCmds (cluster mode); lists what that capability's check found missing.
		/// </summary>
		private string GetMissingPrivsText(string access)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(" -- ").Append(access).Append(" -- ").Append(Environment.NewLine).Append(Environment.NewLine);

			if (this.sevenMode)
			{
				// Seven mode lists the missing names one per line, taken from the list LoadRoles
				// stored under this access string.
				foreach (string role in this.missingPrivs[access])
				{
					sb.Append(role).Append(Environment.NewLine);
				}
			}
			else
			{
				// An access level appears only if its key is present. An empty dictionary yields
				// just the header.
				Dictionary<string, List<string>> missingCmds = this.missingCmds[access];
				if (missingCmds.ContainsKey(Role.RO))
				{
					sb.Append("[ ").Append(Resources.ReadOnly).Append(" ]").Append(Environment.NewLine);

					foreach (string role in missingCmds[Role.RO])
					{
						sb.Append(role).Append(Environment.NewLine);
					}
					
					// This blank line separates the read-only section from a following read-write
					// section. If only RW is present, the output is the header followed directly
					// by the read-write section.
					sb.Append(Environment.NewLine);
				}
				
				if (missingCmds.ContainsKey(Role.RW))
				{
					sb.Append("[ ").Append(Resources.ReadWrite).Append(" ]").Append(Environment.NewLine);

					foreach (string role in missingCmds[Role.RW])
					{
						sb.Append(role).Append(Environment.NewLine);
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Click handler for the Create Clones label; render also calls it with null arguments,
		/// which are unused.
		/// </summary>
		private void createClonesLabel_Click(object sender, EventArgs e)
		{
			// For a direct-connect vserver, this returns early and leaves the explanation text
			// from LoadRoles in both boxes.
			if (wizardModel.controller.isDirectConnectVServer())
			{
				return;
			}

			this.zapis.Clear();
			this.zapis.Text = this.GetCreateClonesText();
			// The Missing box is cleared first, so the text of an earlier failed selection does
			// not remain when this capability passed.
			this.missingZapis.Clear();

			if (!this.canCreateClones)
			{
				this.missingZapis.Text = this.GetMissingPrivsText(Resources.CreateClones);
			}
		}

		/// <summary>
		/// Handles the Create Storage click in the same way as createClonesLabel_Click, but uses
		/// the Create Storage flag and key.
		/// </summary>
		private void createStorageLabel_Click(object sender, EventArgs e)
		{
			if (wizardModel.controller.isDirectConnectVServer())
			{
				return;
			}

			this.zapis.Clear();
			// Create Storage's required list also includes the clone list beneath it.
			this.zapis.Text = this.GetCreateStorageText() + Environment.NewLine + Environment.NewLine + this.GetCreateClonesText();
			this.missingZapis.Clear();

			if (!this.canCreateStorage)
			{
				this.missingZapis.Text = this.GetMissingPrivsText(Resources.CreateStorage);
			}
		}

		/// <summary>
		/// Handles the Modify Storage click in the same way, using the Modify Storage flag and key.
		/// </summary>
		private void modifyStorageLabel_Click(object sender, EventArgs e)
		{
			if (wizardModel.controller.isDirectConnectVServer())
			{
				return;
			}

			this.zapis.Clear();
			// Each higher capability shows its own list followed by those of the capabilities
			// below it: modify, then create, then clones.
			this.zapis.Text = this.GetModifyStorageText() + Environment.NewLine + Environment.NewLine + this.GetCreateStorageText() + Environment.NewLine + Environment.NewLine + this.GetCreateClonesText();
			this.missingZapis.Clear();

			if (!this.canModifyStorage)
			{
				this.missingZapis.Text = this.GetMissingPrivsText(Resources.ModifyStorage);
			}
		}

		/// <summary>
		/// Handles the Destroy Storage click in the same way, using the Destroy Storage flag and
		/// key.
		/// </summary>
		private void destroyStorageLabel_Click(object sender, EventArgs e)
		{
			if (wizardModel.controller.isDirectConnectVServer())
			{
				return;
			}

			this.zapis.Clear();
			// Destroy shows all four lists, from destroy down to clones.
			this.zapis.Text = this.GetDestroyStorageText() + Environment.NewLine + Environment.NewLine + this.GetModifyStorageText() + Environment.NewLine + Environment.NewLine + this.GetCreateStorageText() + Environment.NewLine + Environment.NewLine + this.GetCreateClonesText();
			this.missingZapis.Clear();

			if (!this.canDestroyStorage)
			{
				this.missingZapis.Text = this.GetMissingPrivsText(Resources.DestroyStorage);
			}
		}

		/// <summary>
		/// Standard dispose pattern: container components are released only on explicit disposal,
		/// then the base panel disposes itself.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The group box titles and status images set here are overwritten by
		/// render and LoadRoles.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(RolesPanel));
			this.descriptionLabel = new Label();
			this.rolesGroupBox = new GroupBox();
			this.destroyStorageImage = new Label();
			this.modifyStorageImage = new Label();
			this.createStorageImage = new Label();
			this.createClonesImage = new Label();
			this.destroyStorageLabel = new Label();
			this.modifyStorageLabel = new Label();
			this.createStorageLabel = new Label();
			this.createClonesLabel = new Label();
			this.zapisGroupBox = new GroupBox();
			this.zapis = new TextBox();
			this.missingZapisGroupBox = new GroupBox();
			this.missingZapis = new TextBox();
			((ISupportInitialize)(this.errorProvider)).BeginInit();
			((ISupportInitialize)(this.warningProvider)).BeginInit();
			this.rolesGroupBox.SuspendLayout();
			this.zapisGroupBox.SuspendLayout();
			this.missingZapisGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// descriptionLabel
			// 
			this.descriptionLabel.Dock = DockStyle.Top;
			this.descriptionLabel.Font = new Font("Trebuchet MS", 8.5F);
			this.descriptionLabel.Location = new Point(20, 20);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new Size(636, 75);
			this.descriptionLabel.TabIndex = 22;
			this.descriptionLabel.Text = resources.GetString("descriptionLabel.Text");
			// 
			// rolesGroupBox
			// 
			this.rolesGroupBox.Controls.Add(this.destroyStorageImage);
			this.rolesGroupBox.Controls.Add(this.modifyStorageImage);
			this.rolesGroupBox.Controls.Add(this.createStorageImage);
			this.rolesGroupBox.Controls.Add(this.createClonesImage);
			this.rolesGroupBox.Controls.Add(this.destroyStorageLabel);
			this.rolesGroupBox.Controls.Add(this.modifyStorageLabel);
			this.rolesGroupBox.Controls.Add(this.createStorageLabel);
			this.rolesGroupBox.Controls.Add(this.createClonesLabel);
			this.rolesGroupBox.Font = new Font("Trebuchet MS", 8.5F);
			this.rolesGroupBox.Location = new Point(42, 133);
			this.rolesGroupBox.Name = "rolesGroupBox";
			this.rolesGroupBox.Size = new Size(129, 196);
			this.rolesGroupBox.TabIndex = 32;
			this.rolesGroupBox.TabStop = false;
			this.rolesGroupBox.Text = "Roles: {0}";
			// 
			// destroyStorageImage
			// 
			this.destroyStorageImage.Font = new Font("Trebuchet MS", 8.5F);
			this.destroyStorageImage.Image = GaldaLorResources.Delete;
			this.destroyStorageImage.Location = new Point(2, 143);
			this.destroyStorageImage.Name = "destroyStorageImage";
			this.destroyStorageImage.Size = new Size(26, 18);
			this.destroyStorageImage.TabIndex = 39;
			// 
			// modifyStorageImage
			// 
			this.modifyStorageImage.Font = new Font("Trebuchet MS", 8.5F);
			this.modifyStorageImage.Image = GaldaLorResources.Delete;
			this.modifyStorageImage.Location = new Point(2, 110);
			this.modifyStorageImage.Name = "modifyStorageImage";
			this.modifyStorageImage.Size = new Size(26, 18);
			this.modifyStorageImage.TabIndex = 38;
			// 
			// createStorageImage
			// 
			this.createStorageImage.Font = new Font("Trebuchet MS", 8.5F);
			this.createStorageImage.Image = GaldaLorResources.Delete;
			this.createStorageImage.Location = new Point(2, 75);
			this.createStorageImage.Name = "createStorageImage";
			this.createStorageImage.Size = new Size(26, 18);
			this.createStorageImage.TabIndex = 37;
			// 
			// createClonesImage
			// 
			this.createClonesImage.Font = new Font("Trebuchet MS", 8.5F);
			this.createClonesImage.Image = GaldaLorResources.Delete;
			this.createClonesImage.Location = new Point(2, 41);
			this.createClonesImage.Name = "createClonesImage";
			this.createClonesImage.Size = new Size(26, 18);
			this.createClonesImage.TabIndex = 36;
			// 
			// destroyStorageLabel
			// 
			this.destroyStorageLabel.AutoSize = true;
			this.destroyStorageLabel.Font = new Font("Trebuchet MS", 8.5F);
			this.destroyStorageLabel.Location = new Point(28, 143);
			this.destroyStorageLabel.Name = "destroyStorageLabel";
			this.destroyStorageLabel.Size = new Size(96, 18);
			this.destroyStorageLabel.TabIndex = 35;
			this.destroyStorageLabel.Text = "Destroy Storage";
			this.destroyStorageLabel.Click += new EventHandler(this.destroyStorageLabel_Click);
			// 
			// modifyStorageLabel
			// 
			this.modifyStorageLabel.AutoSize = true;
			this.modifyStorageLabel.Font = new Font("Trebuchet MS", 8.5F);
			this.modifyStorageLabel.Location = new Point(28, 110);
			this.modifyStorageLabel.Name = "modifyStorageLabel";
			this.modifyStorageLabel.Size = new Size(91, 18);
			this.modifyStorageLabel.TabIndex = 34;
			this.modifyStorageLabel.Text = "Modify Storage";
			this.modifyStorageLabel.Click += new EventHandler(this.modifyStorageLabel_Click);
			// 
			// createStorageLabel
			// 
			this.createStorageLabel.AutoSize = true;
			this.createStorageLabel.Font = new Font("Trebuchet MS", 8.5F);
			this.createStorageLabel.Location = new Point(28, 75);
			this.createStorageLabel.Name = "createStorageLabel";
			this.createStorageLabel.Size = new Size(91, 18);
			this.createStorageLabel.TabIndex = 33;
			this.createStorageLabel.Text = "Create Storage";
			this.createStorageLabel.Click += new EventHandler(this.createStorageLabel_Click);
			// 
			// createClonesLabel
			// 
			this.createClonesLabel.AutoSize = true;
			this.createClonesLabel.Font = new Font("Trebuchet MS", 8.5F);
			this.createClonesLabel.Location = new Point(28, 41);
			this.createClonesLabel.Name = "createClonesLabel";
			this.createClonesLabel.Size = new Size(85, 18);
			this.createClonesLabel.TabIndex = 32;
			this.createClonesLabel.Text = "Create Clones";
			this.createClonesLabel.Click += new EventHandler(this.createClonesLabel_Click);
			// 
			// zapisGroupBox
			// 
			this.zapisGroupBox.Controls.Add(this.zapis);
			this.zapisGroupBox.Font = new Font("Trebuchet MS", 8.5F);
			this.zapisGroupBox.Location = new Point(177, 133);
			this.zapisGroupBox.Name = "zapisGroupBox";
			this.zapisGroupBox.Size = new Size(225, 196);
			this.zapisGroupBox.TabIndex = 33;
			this.zapisGroupBox.TabStop = false;
			this.zapisGroupBox.Text = "Required APIs";
			// 
			// zapis
			// 
			this.zapis.Dock = DockStyle.Fill;
			this.zapis.Font = new Font("Trebuchet MS", 8.5F);
			this.zapis.Location = new Point(3, 17);
			this.zapis.Multiline = true;
			this.zapis.Name = "zapis";
			this.zapis.ReadOnly = true;
			this.zapis.ScrollBars = ScrollBars.Vertical;
			this.zapis.Size = new Size(219, 176);
			this.zapis.TabIndex = 0;
			this.zapis.WordWrap = false;
			// 
			// missingZapisGroupBox
			// 
			this.missingZapisGroupBox.Controls.Add(this.missingZapis);
			this.missingZapisGroupBox.Font = new Font("Trebuchet MS", 8.5F);
			this.missingZapisGroupBox.Location = new Point(408, 133);
			this.missingZapisGroupBox.Name = "missingZapisGroupBox";
			this.missingZapisGroupBox.Size = new Size(225, 196);
			this.missingZapisGroupBox.TabIndex = 34;
			this.missingZapisGroupBox.TabStop = false;
			this.missingZapisGroupBox.Text = "Missing APIs";
			// 
			// missingZapis
			// 
			this.missingZapis.Dock = DockStyle.Fill;
			this.missingZapis.Font = new Font("Trebuchet MS", 8.5F);
			this.missingZapis.ForeColor = Color.DarkRed;
			this.missingZapis.Location = new Point(3, 17);
			this.missingZapis.Multiline = true;
			this.missingZapis.Name = "missingZapis";
			this.missingZapis.ReadOnly = true;
			this.missingZapis.ScrollBars = ScrollBars.Vertical;
			this.missingZapis.Size = new Size(219, 176);
			this.missingZapis.TabIndex = 0;
			this.missingZapis.WordWrap = false;
			// 
			// RolesPanel
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			// Not scaled: scaled to Mono's default font, the Missing box ran past the wizard. Unscaled,
			// Mono wrapped the text render puts in the two boxes before they are shown at about half
			// their width; they hold one name a line, so they do not wrap.
			this.AutoScaleMode = AutoScaleMode.None;
			this.Controls.Add(this.missingZapisGroupBox);
			this.Controls.Add(this.zapisGroupBox);
			this.Controls.Add(this.rolesGroupBox);
			this.Controls.Add(this.descriptionLabel);
			this.Name = "RolesPanel";
			this.Size = new Size(676, 445);
			((ISupportInitialize)(this.errorProvider)).EndInit();
			((ISupportInitialize)(this.warningProvider)).EndInit();
			this.rolesGroupBox.ResumeLayout(false);
			this.rolesGroupBox.PerformLayout();
			this.zapisGroupBox.ResumeLayout(false);
			this.zapisGroupBox.PerformLayout();
			this.missingZapisGroupBox.ResumeLayout(false);
			this.missingZapisGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
