/*
 * Collects the size, unit, name, target aggregate or volume, thin provisioning and auto-grow or
 * volume-wrapper choices for a new storage repository, plus, in clone mode, how many repositories
 * to create and their names. The constructor snapshots existing SRs through the XenAPI session.
 * setModel must then supply the model before render, which fills the container list through
 * renderFields and loadAggregates or loadVolumes. Control events rerun validation; isValid checks
 * input limits, isNextAllowed and finish check for name clashes on the server and controller, and
 * saveState writes the controls back into the model. In each container list entry, the first
 * space-separated token is the container name.
 */
namespace VSC.Wizard.Provision
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using AlbeZo;
    using AlbeZo.data;
    using Quatero.Cmdlets;
    using Properties;
    using VSC.Wizard.Clone;
    using VSC.Wizard.Common;
    using log4net;
    using Chronophasia;
    using Chronophasia.data;
    using XenAPI;

    /// <summary>
    /// Wizard panel for capturing details on a storage repository.
    /// </summary>
    public class StorageRepositoryDetailsPanel : WizardPanel
    {
        /// <summary>
        /// Writes debug messages about skipped volumes and failed space checks.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(StorageRepositoryDetailsPanel));

        /// <summary>
        /// Model that saveState fills, set by setModel. Even in clone mode it supplies srProtocol,
        /// createVolumeWrapper and containerName, while the unit and controller come from the clone
        /// model through GetWizardModel.
        /// </summary>
        private CreateStorageRepositoryWizardModel wizardModel;
        /// <summary>
        /// Null unless the panel was built for cloning. When set, it holds the clone names and the
        /// controller used for container lookups.
        /// </summary>
        private CloneWizardModel cloneWizardModel;
        private Session session;
        /// <summary>
        /// Set once in the constructor: cloning when a clone model is passed, multipleClones when
        /// that model names more than one clone. Together they gate the count combo box, the names
        /// grid and the generated names.
        /// </summary>
        private bool cloning;
        private bool multipleClones;
        private readonly ControllerManager controllerManager = Program.CONTROLLER_MANAGER;
        /// <summary>
        /// Pairs of export path and server for each existing SR whose device config has a
        /// serverPath entry. loadVolumes compares them with each volume's mount path.
        /// </summary>
        private IList<KeyValuePair<String, String>> nfsSrVolumePaths = new List<KeyValuePair<String, String>>();
        /// <summary>
        /// Existing SRs, fetched once in the constructor. isValid looks typed names up here, so an
        /// SR created after the panel opens is not seen by that check.
        /// </summary>
        private IDictionary<string, StorageRepository> srCache;
        // This flag is to prevent the events from being fired while the panel is loaded.
        private bool loading = true;

        private IContainer components;
        private Label descriptionLabel;
        private Panel mainPanel;
        private TextBox maxStorageRepositoryTextBox;
        private TextBox growIncrementTextBox;
        private Label maxStorageRepositorySizeLabel;
        private Label growIncrementLabel;
        private CheckBox autoGrowVolWrapperCheckBox;
        private Label autoGrowVolWrapperLabel;
        private TextBox storageRepositoryNameTextBox;
        private Label storageRepositoryNameLabel;
        private ComboBox sizeComboBox;
        private TextBox storageRepositorySizeTextBox;
        private Label srSizeLabel;
        private CheckBox thinProvisionCheckBox;
        private ComboBox aggVolComboBox;
        private Label aggVolLabel;
        private Label label3;
        private CheckBox setStorageRepositoryNamesCheckBox;
        private Label setStorageRepositoriesLabel;
        private Label numberOfStorageRepositoriesLabel;
        private Label maxStorageRepositorySizeTypeLabel;
        private Label growIncrementSizeTypeLabel;
        private ComboBox numberOfStorageRepositoriesComboBox;
        /// <summary>
        /// One-column grid with a row per SR name when several SRs are made for clones. It is shown
        /// and editable only while setStorageRepositoryNamesCheckBox is checked.
        /// </summary>
        private DataGridView storageRepositoriesGrid;
        private DataGridViewTextBoxColumn StorageRepositoryGridName;

        /// <summary>
        /// Constructor. Initializes components.
        /// </summary>
        public StorageRepositoryDetailsPanel()
        {
            // The controls must exist before the titles are set and before the other constructors,
            // which chain to this one, configure visibility and items.
            InitializeComponent();
            PanelTitle = Resources.Storage_Repository_Details_Title;
            PanelHeader = Resources.Storage_Repository_Details_Header;
            descriptionLabel.Text = Resources.Storage_Repository_Details_Description;
        }

        /// <summary>
        /// Without a clone model the panel creates a single SR, so cloning and multipleClones stay
        /// false.
        /// </summary>
        public StorageRepositoryDetailsPanel(Session session)
            : this(session, null)
        {
        }

        /// <summary>
        /// Constructor. Initializes components.
        /// </summary>
        public StorageRepositoryDetailsPanel(Session session, CloneWizardModel cloneWizardModel)
            : this()
        {
            this.session = session;
            this.cloneWizardModel = cloneWizardModel;
            cloning = cloneWizardModel != null;
            // Example: three clone names make multipleClones true; one clone name makes it false,
            // which hides the count and naming controls below.
            multipleClones = cloning && cloneWizardModel.cloneNames.Count > 1;
            

            // The count and naming controls show only when there are several clones;
            // multipleClones already implies cloning.
            setStorageRepositoriesLabel.Visible = cloning && multipleClones;
            setStorageRepositoryNamesCheckBox.Visible = cloning && multipleClones;
            numberOfStorageRepositoriesLabel.Visible = cloning && multipleClones;
            numberOfStorageRepositoriesComboBox.Visible = cloning && multipleClones;

            // The grid starts hidden even with several clones; the names checkbox handler shows
            // it.
            storageRepositoriesGrid.Visible = false;
            // Set up the combobox for the numer of storage repositories to create.
            if (cloning)
            {
                // Offers only divisors of the clone count, so the clones split evenly across the
                // SRs. Example: 6 clone names give the choices 1, 2, 3 and 6.
                for (int i = 1; i <= cloneWizardModel.cloneNames.Count; i++)
                {
                    if (cloneWizardModel.cloneNames.Count % i == 0)
                    {
                        numberOfStorageRepositoriesComboBox.Items.Add(i);
                    }
                }
                // Picks the first divisor, 1, whenever any clone name exists. The change handler
                // this fires returns at once, because setModel has not yet supplied wizardModel.
                if (numberOfStorageRepositoriesComboBox.Items.Count > 0)
                {
                    numberOfStorageRepositoriesComboBox.SelectedIndex = 0;
                }
            }
            // Existing SRs are read once here and reused by isValid and by the NFS path scan
            // below.
            this.srCache = StorageRepositoryUtil.GetStorageRepositoriesMap(session);

            nfsSrVolumePaths = new List<KeyValuePair<String, String>>();
            // This lists the export path and server of each existing NFS SR, with one server call
            // per SR. loadVolumes uses it to hide volumes that already back an NFS SR. Two SRs on
            // different servers may share an export path.
            foreach (StorageRepository sr in srCache.Values)
            {
                // Each SR is looked up again by UUID to get the reference needed to read its
                // device config.
                XenRef<SR> staticSR = SR.get_by_uuid(session, sr.Uuid);
                IDictionary<String, String> device_config = StorageRepositoryUtil.GetSRDeviceConfig(session, staticSR);
                // SRs without a serverPath entry in their device config add no pair.
                if (device_config != null && device_config.ContainsKey("serverPath"))
                {
                    nfsSrVolumePaths.Add(new KeyValuePair<String, String>(device_config["serverPath"], device_config["server"]));
                }
            }
        }

        /// <summary>
        /// Sets the wizard model.
        /// </summary>
        /// <param name="model">Wizard model</param>
        public override void setModel(WizardModel model)
        {
            // Casts the shared model, so a model of another type throws InvalidCastException. This
            // must run before render, because render's handlers dereference wizardModel.
            this.wizardModel = (CreateStorageRepositoryWizardModel) model;
        }

        /// <summary>
        /// Gets the wizard model.
        /// </summary>
        /// <returns>Wizard model</returns>
        public CreateStorageRepositoryWizardModel getModel()
        {
            return wizardModel;
        }

        /// <summary>
        /// Runs when the panel is shown. While loading is set, choosing the unit fires the unit
        /// combo's handler, but renderFields returns at once. After loading is cleared, the
        /// auto-grow handler is called directly so the protocol flags are set and renderFields
        /// loads the container list. populateFields then restores earlier clone input onto that
        /// list.
        /// </summary>
        public override void render()
        {
            loading = true;
            Size size = GetWizardModel().sizeDisplayType;
            // Indexes 0, 1 and 2 match the MB, GB and TB items of sizeComboBox and
            // GetSizeFromIndex. Any other unit, such as bytes, falls back to GB.
            switch (size)
            {
                case AlbeZo.Size.MEGABYTE:
                    sizeComboBox.SelectedIndex = 0;
                    break;
                case AlbeZo.Size.TERABYTE:
                    sizeComboBox.SelectedIndex = 2;
                    break;
                case AlbeZo.Size.GIGABYTE:
                default:
                    sizeComboBox.SelectedIndex = 1;
                    break;
            }
            if (cloning)
            {
                // Clones go only to NFS SRs. This must be set before
                // autoGrowCheckBox_CheckedChanged reads srProtocol below.
                wizardModel.srProtocol = SrProtocols.NFS;
            }

            loading = false;
            // Null sender and arguments are fine here, because the handler reads only the checkbox
            // and the model.
            autoGrowCheckBox_CheckedChanged(null, null);
            this.populateFields();
        }

        /// <summary>
        /// Renders certain UI elements based on the display size.
        /// </summary>
        /// <param name="sizeType">size type</param>
        private void renderFields(Size sizeType)
        {
            // Skips all work during render's unit selection, so the container list is loaded only
            // once the protocol flags are in place.
            if (loading)
            {
                return;
            }

            // The wait cursor stays on while the container list is rebuilt and is cleared at the
            // end of this method.
            Application.UseWaitCursor = true;

            // Only NFS can auto-grow.
            bool sizeAdjustable = false;

            // Clone mode and an NFS protocol take the same path: aggregates are listed and the
            // auto-grow fields are shown.
            if (cloning)
            {
                // Cloning can only occur to an NFS storage repository.
                aggVolLabel.Text = Resources.Aggregate + ":";
                autoGrowVolWrapperLabel.Text = Resources.Auto_Grow + ":";
                sizeAdjustable = true;

                // Load the aggregates, since NFS doesn't need volume wrappers.
                loadAggregates(sizeType, GetSizeString(sizeType));
            }
            else if (wizardModel.srProtocol.Equals(SrProtocols.NFS))
            {
                aggVolLabel.Text = Resources.Aggregate + ":";
                autoGrowVolWrapperLabel.Text = Resources.Auto_Grow + ":";
                sizeAdjustable = true;

                // Load the aggregates, since NFS doesn't need volume wrappers.
                loadAggregates(sizeType, GetSizeString(sizeType));
            }
            // This applies to iSCSI and HBA cases.
            else
            {
                // For iSCSI and HBA the same checkbox means creating a volume wrapper. With a
                // wrapper the list shows aggregates to hold a new volume; without one it shows
                // existing volumes to hold the LUN.
                autoGrowVolWrapperLabel.Text = Resources.Volume_Wrapper + ":";

                if (wizardModel.createVolumeWrapper)
                {
                    aggVolLabel.Text = Resources.Aggregate + ":";

                    // This method takes care of loading aggregates as well.
                    loadAggregates(sizeType, GetSizeString(sizeType));
                }
                else
                {
                    aggVolLabel.Text = Resources.Volume + ":";

                    loadVolumes(sizeType, GetSizeString(sizeType));
                }
            }

            // Each caption ends 6 px before its field, wherever font scaling has put the field.
            aggVolLabel.Left = aggVolComboBox.Left - 6 - aggVolLabel.Width;
            autoGrowVolWrapperLabel.Left = autoGrowVolWrapperCheckBox.Left - 6 - autoGrowVolWrapperLabel.Width;

            // The grow increment and maximum size fields appear only when sizeAdjustable is true.
            // Their unit captions follow the current unit index, for example GB for index 1.
            growIncrementLabel.Visible = sizeAdjustable;
            growIncrementTextBox.Visible = sizeAdjustable;
            growIncrementSizeTypeLabel.Visible = sizeAdjustable;
            growIncrementSizeTypeLabel.Text = GetSizeStringFromIndex(sizeComboBox.SelectedIndex);

            maxStorageRepositorySizeLabel.Visible = sizeAdjustable;
            maxStorageRepositorySizeTypeLabel.Visible = sizeAdjustable;
            maxStorageRepositoryTextBox.Visible = sizeAdjustable;
            maxStorageRepositorySizeTypeLabel.Text = GetSizeStringFromIndex(sizeComboBox.SelectedIndex);
            // Reruns the panel's validation now that the container list and captions have changed.
            validate();

            Application.UseWaitCursor = false;
        }

        /// <summary>
        /// Stores the choice in the model. While checked, it shifts mainPanel from x 73 to x 20 so
        /// the grid docked on the right has room, and it enables the grid only while checked.
        /// </summary>
        private void setStorageRepositoryNamesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            wizardModel.automaticallySetStorageRepositoryNames = setStorageRepositoryNamesCheckBox.Checked;
            
            if (setStorageRepositoryNamesCheckBox.Checked)
            {
                this.mainPanel.Location = new System.Drawing.Point(20, 103);
            }
            else
            {
                this.mainPanel.Location = new System.Drawing.Point(73, 103);
            }

            storageRepositoriesGrid.Visible = setStorageRepositoryNamesCheckBox.Checked;
            storageRepositoriesGrid.Enabled = setStorageRepositoryNamesCheckBox.Checked;
        }

        /// <summary>
        /// Chooses the model that owns the unit and controller data: the clone model when cloning,
        /// otherwise the SR model. Both derive from TargetControllerWizardModel.
        /// </summary>
        private TargetControllerWizardModel GetWizardModel()
        {
            TargetControllerWizardModel model = wizardModel;
            if (cloning)
            {
                model = cloneWizardModel;
            }

            return model;
        }

        /// <summary>
        /// Loads the aggregate combo box with all the available aggregates.
        /// </summary>
        /// <param name="convertTo"></param>
        /// <param name="displaySize"></param>
        private void loadAggregates(Size convertTo, String displaySize)
        {
            // Lists the aggregates of the active controller, sorted by name through a
            // SortedDictionary copy. A pass-through V-Filer uses its physical filer's usable
            // aggregates, and any other pass-through is cast to a data vServer. A data vServer
            // controller uses its own aggregates, and any other controller is cast to a physical
            // filer.
            TargetControllerWizardModel model = GetWizardModel();
            // Null only when setModel has not run and the panel is not cloning; the list is then
            // left as it is.
            if (model == null)
            {
                return;
            }

            // A V-Filer gets its aggregates from the physical FAS it belongs to.
            IDictionary<String, ElsatraAggregate> aggregates;
            if (model.passThroughController != null)
            {
                if (model.passThroughController is ElsatraVFiler)
                {
                    ElsatraVFiler passThroughVFiler = (ElsatraVFiler)model.passThroughController;
                    ElsatraPhysicalFiler physicalFiler = (ElsatraPhysicalFiler)passThroughVFiler.PhysicalFiler;
                    aggregates = new SortedDictionary<String, ElsatraAggregate>(physicalFiler.UsableAggregates);
                }
                else
                {
                    // A data vServer.
                    ElsatraDataVServer dataVServer = (ElsatraDataVServer)model.passThroughController;
                    aggregates = new SortedDictionary<String, ElsatraAggregate>(dataVServer.Aggregates);
                }
            }
            else if (model.controller is ElsatraDataVServer)
            {
                ElsatraDataVServer dataVServer = (ElsatraDataVServer)model.controller;
                aggregates = new SortedDictionary<string, ElsatraAggregate>(dataVServer.Aggregates);
            }
            else
            {
                ElsatraPhysicalFiler physicalFiler = (ElsatraPhysicalFiler)model.controller;
                aggregates = new SortedDictionary<String, ElsatraAggregate>(physicalFiler.UsableAggregates);
            }

            // Clearing also resets the selection to -1, which the fallback after the loop depends
            // on.
            aggVolComboBox.Items.Clear();

            double availableSize = 0;
            foreach (String name in aggregates.Keys)
            {
                // Only add aggregates that aren't striped and online.
                if (!aggregates[name].IsStriped && 
                    aggregates[name].State != ElsatraAggregate.States.OFFLINE)
                {
                    // Each entry joins, with spaces, the name, a dash, the free size with two
                    // decimals in the chosen unit, the unit text and the free caption. Example:
                    // aggr1 with 500 units free gives the tokens aggr1, -, 500.00, so callers
                    // split on spaces and read token 0 as the name and token 2 as the size.
                    availableSize = Sizes.Convert(aggregates[name].AvailableSize, AlbeZo.Size.BYTE, convertTo);
                    aggVolComboBox.Items.Add(name + " - " + availableSize.ToString("F2") + " " + displaySize + " " + Resources.Free);

                    // Keep the previously chosen container selected.
                    if (wizardModel != null && name.Equals(wizardModel.containerName))
                    {
                        aggVolComboBox.SelectedIndex = aggVolComboBox.Items.Count - 1;
                    }
                }
            }

            // Falls back to the first entry. With no entries the selection stays -1 and isValid
            // reports the missing aggregate.
            if (aggVolComboBox.SelectedIndex == -1 && aggVolComboBox.Items.Count > 0)
            {
                aggVolComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Loads the volume combo box with all the available volumes.
        /// </summary>
        /// <param name="convertTo">Sets the size type.</param>
        /// <param name="displaySize">Sets the display size.</param>
        private void loadVolumes(Size convertTo, String displaySize)
        {
            // Lists the volumes that can hold the new SR, sorted by name. A pass-through V-Filer
            // uses its own volumes minus its etc volume, and a data vServer, whether pass-through
            // or controller, drops its root volume. A physical filer drops vol0 and every
            // V-Filer's etc volume. dataController is kept for the mount-path style and the
            // ownership test.
            TargetControllerWizardModel model = GetWizardModel();
            if (model == null)
            {
                return;
            }

            IDictionary<String, ElsatraVolume> volumes;
            ElsatraDataController dataController;

            // If we're dealing with a pass-through controller, like a V-Filer or data vServer.
            if (model.passThroughController != null)
            {
                // A V-Filer...use its own volumes, except its etc/ volume.
                if (model.passThroughController is ElsatraVFiler)
                {
                    ElsatraVFiler passThroughVFiler = (ElsatraVFiler)model.passThroughController;
                    dataController = passThroughVFiler;
                    volumes = new SortedDictionary<String, ElsatraVolume>(passThroughVFiler.Volumes);
                    volumes.Remove(passThroughVFiler.EtcVolumeName);
                }
                // A data vServer.
                else
                {
                    ElsatraDataVServer passThroughDataVServer = (ElsatraDataVServer)model.passThroughController;
                    dataController = passThroughDataVServer;
                    volumes = new SortedDictionary<string, ElsatraVolume>(passThroughDataVServer.Volumes);
                    // Remove the root volume because we can't create NFS SRs on the root volume.
                    volumes.Remove(passThroughDataVServer.RootVolumeName);
                }
            }
            // A data vServer.
            else if (model.controller is ElsatraDataVServer)
            {
                ElsatraDataVServer dataVServer = (ElsatraDataVServer)model.controller;
                dataController = dataVServer;
                volumes = new SortedDictionary<string, ElsatraVolume>(dataVServer.Volumes);
                // Remove the root volume because we can't create NFS SRs on the root volume.
                volumes.Remove(dataVServer.RootVolumeName);
            }
            else
            {
                // A physical filer.
                ElsatraPhysicalFiler physicalFiler = (ElsatraPhysicalFiler)model.controller;
                dataController = physicalFiler;
                volumes = new SortedDictionary<String, ElsatraVolume>(physicalFiler.UsableVolumes);

                // Remove certain volumes we don't want users to have access to.
                volumes.Remove("vol0");
                foreach (ElsatraVFiler vFiler in physicalFiler.VFilers.Values)
                {
                    volumes.Remove(vFiler.EtcVolumeName);
                }
            }

            // clear the combo box
            aggVolComboBox.Items.Clear();

            double availableSize = 0;
            // Cluster-mode controllers mount volumes at /name and others at /vol/name. Example:
            // volume data1 gives /data1 or /vol/data1.
            String volPath = dataController.isClusterModeController() ? "" : "/vol";
            String volumeMountPath;
            foreach (String name in volumes.Keys)
            {
                // Skip offline volumes.
                if (volumes[name].State == ElsatraVolume.States.OFFLINE)
                {
                    log.DebugFormat("Ignoring volume {0} because it is offline.", name);
                    continue;
                }

                volumeMountPath = volPath + "/" + name;

                // Ignore this volume if it is associated with an existing NFS SR.
                if (nfsSrVolumePaths.Any(path => path.Key == volumeMountPath &&
                    dataController.Owns(path.Value, volumeMountPath)))
                {
                    log.DebugFormat("Ignoring volume {0} because it belongs to an NFS SR", name);
                    continue;
                }

                // Entries use the same text layout as in loadAggregates, so the same token parsing
                // applies.
                availableSize = Sizes.Convert(volumes[name].AvailableSize, AlbeZo.Size.BYTE, convertTo);
                aggVolComboBox.Items.Add(name + " - " + availableSize.ToString("F2") + " " + displaySize + " " + Resources.Free);

                // Keep the previously chosen container selected.
                if (wizardModel != null && name.Equals(wizardModel.containerName))
                {
                    aggVolComboBox.SelectedIndex = aggVolComboBox.Items.Count - 1;
                }
            }

            if (aggVolComboBox.SelectedIndex == -1 && aggVolComboBox.Items.Count > 0)
            {
                aggVolComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Saves the state in the wizard model. This method is to be called before control is passed to another wizard panel.
        /// </summary>
        public override void saveState()
        {
            // Copies the controls into wizardModel, converting each size to bytes with the current
            // unit index; for example, 2 with TB selected becomes the byte count of 2 TB.
            // Double.Parse throws FormatException on non-numeric text, and SelectedItem must be
            // set, so this expects input that isValid has accepted.
            wizardModel.sizeDisplayType = GetSizeFromIndex(sizeComboBox.SelectedIndex);
            wizardModel.size = getSizeInBytes(Double.Parse(storageRepositorySizeTextBox.Text));
            wizardModel.name = storageRepositoryNameTextBox.Text;
            // Keeps only the first space-separated token of the entry, which is the container
            // name.
            wizardModel.containerName = aggVolComboBox.SelectedItem.ToString().Split(' ')[0].Trim();
            wizardModel.thinProvision = thinProvisionCheckBox.Checked;
            // Auto-grow is stored only for NFS. For iSCSI and FCP the checkbox means a volume
            // wrapper, so autoGrow is false.
            wizardModel.autoGrow = wizardModel.srProtocol.Equals(SrProtocols.NFS) && autoGrowVolWrapperCheckBox.Checked;
            if (wizardModel.autoGrow)
            {
                wizardModel.growIncrement = getSizeInBytes(Double.Parse(growIncrementTextBox.Text));
                wizardModel.maxSize = getSizeInBytes(Double.Parse(maxStorageRepositoryTextBox.Text));
            }

            // The name list is rebuilt on each save: grid values when the user set the names,
            // generated names otherwise, and empty when not cloning. The else branch replaces the
            // list object rather than filling it.
            wizardModel.storageRepositoryNames.Clear();
            if (cloning)
            {
               if (setStorageRepositoryNamesCheckBox.Checked)
               {
                   for (int i = 0; i < storageRepositoriesGrid.RowCount; i++)
                   {
                       wizardModel.storageRepositoryNames.Add(storageRepositoriesGrid.Rows[i].Cells[0].Value.ToString());
                   }
               }
               else
               {
                   wizardModel.storageRepositoryNames = this.getStorageRepositoryNames();
               }
            }
        }

        /// <summary>
        /// Populates fields based on whether or not we are cloning or not.
        /// </summary>
        private void populateFields()
        {
            // Restores the clone model's earlier SR choices when the user comes back to this
            // panel. Sizes go back from bytes into the unit they were entered in, and the
            // container is reselected by name. Setting the checkboxes fires their handlers, which
            // may reload the container list. saveState then copies the restored values into
            // wizardModel.
            if (cloning && cloneWizardModel.srModel != null &&
                !Validators.IsNullOrEmpty(cloneWizardModel.srModel.name))
            {
                Cursor.Current = Cursors.WaitCursor;
                CreateStorageRepositoryWizardModel model = cloneWizardModel.srModel;

                storageRepositorySizeTextBox.Text = Sizes.Convert(model.size, AlbeZo.Size.BYTE, model.sizeDisplayType).ToString("F2");
                storageRepositoryNameTextBox.Text = model.name;
                
                // Matches on the name token. Names are unique keys of the loaded dictionary, so at
                // most one entry matches.
                for (int i=0; i<aggVolComboBox.Items.Count; i++)
                {
                    if (aggVolComboBox.Items[i].ToString().Split(' ')[0].Trim().Equals(model.containerName))
                    {
                        aggVolComboBox.SelectedIndex = i;
                    }
                }

                thinProvisionCheckBox.Checked = model.thinProvision;
                autoGrowVolWrapperCheckBox.Checked = model.autoGrow;
                if (model.autoGrow)
                {
                    growIncrementTextBox.Text = Sizes.Convert(model.growIncrement, AlbeZo.Size.BYTE, model.sizeDisplayType).ToString("F2");
                    maxStorageRepositoryTextBox.Text = Sizes.Convert(model.maxSize, AlbeZo.Size.BYTE, model.sizeDisplayType).ToString("F2");
                }

                // Fires the names checkbox handler, which shows or hides the grid.
                setStorageRepositoryNamesCheckBox.Checked = model.automaticallySetStorageRepositoryNames;

                // Saved names are restored only when there is more than one. The count is capped
                // at the clone count, and selecting it regenerates names through its handler. The
                // grid is then cleared and refilled with the saved names so that user edits are
                // kept.
                if (model.storageRepositoryNames.Count > 1)
                {
                    int count = model.storageRepositoryNames.Count;
                    if (count > cloneWizardModel.cloneNames.Count)
                    {
                        count = cloneWizardModel.cloneNames.Count;
                    }
                    numberOfStorageRepositoriesComboBox.SelectedItem = count;
                    storageRepositoriesGrid.Rows.Clear();

                    for (int i = 0; i < model.storageRepositoryNames.Count; i++)
                    {
                        this.storageRepositoriesGrid.Rows.Add(model.storageRepositoryNames[i]);
                    }
                }

                this.saveState();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns the appropriate size type from the index.
        /// </summary>
        /// <param name="idx">combo box size index</param>
        /// <returns>size type</returns>
        internal static Size GetSizeFromIndex(int idx)
        {
            // Inverse of the mapping in render: 0 is MB, 1 is GB and 2 is TB. Any other index,
            // including -1 for no selection, gives BYTE.
            switch (idx)
            {
                case 0:
                    return AlbeZo.Size.MEGABYTE;
                case 1:
                    return AlbeZo.Size.GIGABYTE;
                case 2:
                    return AlbeZo.Size.TERABYTE;
                default:
                    return AlbeZo.Size.BYTE;
            }
        }

        /// <summary>
        /// Returns a storage repository size string to show in the UI.
        /// </summary>
        /// <param name="size">size type</param>
        /// <returns>storage repository size string (e.g., MB, GB, TB)</returns>
        internal static string GetSizeString(Size size)
        {
            // Units other than MB, GB and TB, such as BYTE, give an empty caption.
            switch (size)
            {
                case AlbeZo.Size.MEGABYTE:
                    return Resources.MB;
                case AlbeZo.Size.GIGABYTE:
                    return Resources.GB;
                case AlbeZo.Size.TERABYTE:
                    return Resources.TB;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns a storage repository size string to show in the UI from the index of the combo box.
        /// </summary>
        /// <param name="idx">combo box size index</param>
        /// <returns>size type by combobox index</returns>
        internal static String GetSizeStringFromIndex(int idx)
        {
            // Same captions as GetSizeString, but keyed by combo index; -1 or any other index
            // gives an empty caption.
            switch (idx)
            {
                case 0:
                    return Resources.MB;
                case 1:
                    return Resources.GB;
                case 2:
                    return Resources.TB;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Converts a size to bytes. 
        /// 'size' must be based on the size type currently selected in the Size combo box.
        /// </summary>
        /// <param name="size">size in MB, GB, or TB.</param>
        /// <returns>size in bytes</returns>
        private double getSizeInBytes(double size)
        {
            // Reads the unit from the combo at call time, so a value typed before a unit change is
            // read in the new unit.
            return Sizes.Convert(size, GetSizeFromIndex(sizeComboBox.SelectedIndex), AlbeZo.Size.BYTE);
        }

        private void sizeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Records the new unit on the active model, then rebuilds the container list so free
            // sizes show in that unit. Typed sizes stay as they are and are now read in the new
            // unit. During render, renderFields returns early because loading is set.
            TargetControllerWizardModel model = GetWizardModel();
            model.sizeDisplayType = GetSizeFromIndex(sizeComboBox.SelectedIndex);
            Application.UseWaitCursor = true;
            this.renderFields(model.sizeDisplayType);
        }

        /// <summary>
        /// Checks the names against live data before moving on, with one server call for the SR
        /// names. It fails when the trimmed name is an existing SR name, names an existing volume
        /// (NFS or wrapper), or otherwise matches an existing LUN path. In clone mode with user-set
        /// names, each grid name is also checked against SR names and volumes. One message box
        /// reports the first raised flag; a grid clash raises none of them and returns false
        /// without a message.
        /// </summary>
        public override Boolean isNextAllowed()
        {
            Cursor.Current = Cursors.WaitCursor;

            bool next = true;

            // Check that no storage repository with this name already exists.
            bool volumeExists = false;
            bool lunExists = false;
            bool gvnExists = false;
            String srName = storageRepositoryNameTextBox.Text.Trim();

            List<String> srNames = StorageRepositoryUtil.GetStorageRepositoryNames(session);
            volumeExists = srNames.Contains(srName);
            next = next && !volumeExists;

            ElsatraDataController dataController = null;
            if (next)
            {
                if (cloning)
                {
                    // The controller comes from the clone model when cloning; the cast assumes a
                    // data controller.
                    dataController = (ElsatraDataController) cloneWizardModel.GetController();
                }
                else
                {
                    dataController = (ElsatraDataController)wizardModel.GetController();
                }

                // Example: container vol1 and name sr1 without a wrapper give the LUN path
                // /vol/vol1/sr1; with a wrapper, the check is for a volume named sr1.
                if (wizardModel.srProtocol.Equals(SrProtocols.ISCSI) || wizardModel.srProtocol.Equals(SrProtocols.FCP))
                {
                    // If the checkbox is checked, we are creating a volume wrapper and we're making a vol called 'srName'.
                    if (wizardModel.createVolumeWrapper)
                    {
                        gvnExists = dataController.Volumes.Keys.Contains(srName);
                        next = next && !gvnExists;
                    }
                    else
                    {
                        // This will be the name of the GVN, which will mimic the volume name (e.g. /vol/my-volume/my-volume). For purpose of checking if this new GVN exists, hackishly generate it here.
                        String gvnName = "/vol/" + wizardModel.containerName + "/" + srName;
                        lunExists = dataController.Luns.Keys.Contains(gvnName);
                        next = next && !lunExists;
                    }
                }
                else // NFS.
                {
                    gvnExists = dataController.Volumes.Keys.Contains(srName);
                    next = next && !gvnExists;
                }
            }

            // Reaching the grid loop with next true means the block above ran, so dataController
            // is set.
            if (cloning)
            {
                // If we're creating multiple clones and a different SR for each then we need to check
                // that none of the new SR names already exist.
                if (next && this.setStorageRepositoryNamesCheckBox.Checked)
                {
                    String name;
                    for (int i = 0; i < storageRepositoriesGrid.RowCount; i++)
                    {
                        name = storageRepositoriesGrid.Rows[i].Cells[0].Value.ToString();
                        if ( srNames.Contains(name) || 
                            dataController.Volumes.Keys.Contains(name))
                        {
                            next = false;
                            break;
                        }
                    }
                }
            }

            if (!next)
            {
                if (volumeExists)
                {
                    System.Windows.Forms.MessageBox.Show(Resources.ERR1109, Resources.Error + " 1109", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (gvnExists)
                {
                    String msg = String.Format(Resources.ERR1138, srName);
                    System.Windows.Forms.MessageBox.Show(msg, Resources.Error + " 1138", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (lunExists)
                {
                    String msg = String.Format(Resources.ERR1139, "/vol/" + wizardModel.containerName + "/" + srName);
                    System.Windows.Forms.MessageBox.Show(msg, Resources.Error + " 1139", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return next;
            }
            else if (HasIndirectDataAccess())
            {
                System.Windows.Forms.MessageBox.Show(Resources.ERR1111, Resources.Error + " 1111", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return next;
        }

        /// <summary>
        /// Only NFS on an admin vServer with a listed aggregate can return true. The selected
        /// aggregate is looked up in the pass-through data vServer. If no interface of that vServer
        /// lists nfs on the aggregate's home node, access is indirect. Example: an aggregate homed
        /// on node2, with an nfs interface only on node1, gives true. An aggregate not found in the
        /// vServer gives false.
        /// </summary>
        private bool HasIndirectDataAccess()
        {
            bool indirectDataAccess = false;
            // We need to do this check because it directly impacts the protocol of a newly created SR.
            if (wizardModel.srProtocol.Equals(SrProtocols.NFS))
            {
                // A data vServer will be the pass-through controller created in the model.
                ElsatraController administerController = cloning? cloneWizardModel.controller : wizardModel.controller;
                if (administerController is ElsatraAdminVServer && aggVolComboBox.Items.Count > 0)
                {
                    // An admin vServer controller has a data vServer as its pass-through, which is
                    // cast here.
                    ElsatraDataVServer dataVserver = cloning ? (ElsatraDataVServer)cloneWizardModel.passThroughController : (ElsatraDataVServer)wizardModel.passThroughController;
                    String selectedAgg = aggVolComboBox.SelectedItem.ToString().Split(' ')[0].Trim();
                    if (dataVserver.Aggregates.ContainsKey(selectedAgg))
                    {
                        ElsatraAggregate aggr = dataVserver.Aggregates[selectedAgg];
                        ElsatraInterface lif = dataVserver.Interfaces.Values.FirstOrDefault(x => x.Protocols.Contains("nfs") && x.HomeNodeName == aggr.HomeNodeName);
                        indirectDataAccess = lif == null;
                    }
                }
            }
            return indirectDataAccess;
        }

        /// <summary>
        /// Validates the values in the text fields. True will be returned if all values are valid.
        /// </summary>
        /// <returns>true if all fields are validId, false otherwise</returns>
        public override Boolean isValid()
        {
            // Runs every check and marks each failure on its control rather than stopping at the
            // first. Clearing both providers first removes marks left by the previous run. Grid
            // rows keep their own ErrorText, which is reset row by row below.
            errorProvider.Clear();
            warningProvider.Clear();

            Boolean error = false;

            // Keep a list of the different names being used for the new storage repositories.
            // We need to make sure that no two are the same.
            List<String> srNames = new List<String>();

            // The typed name is checked without trimming, against the SR snapshot taken in the
            // constructor.
            if (!Validators.IsValidStorageRepositoryName(storageRepositoryNameTextBox.Text))
            {
                errorProvider.SetError(storageRepositoryNameTextBox, Resources.Validation_Invalid_SR_Name);
                error = true;
            }
            else if (srCache.ContainsKey(storageRepositoryNameTextBox.Text))
            {
                errorProvider.SetError(storageRepositoryNameTextBox, Resources.Validation_Duplicate_SR_Name);
                error = true;
            }
            // Only bother checking our grid if there are ros to check.
            if (storageRepositoriesGrid.RowCount > 0)
            {
                // Validate the grid items are valid and unique.
                srNames.Add(storageRepositoryNameTextBox.Text);
                // Each row is checked for a valid name, then against existing SRs and every name
                // seen so far, starting with the main name. Example: with main name sr and rows
                // sr1, sr1, only the second row is marked as a duplicate; a row equal to sr is
                // also a duplicate. An empty cell is validated as an empty string.
                String name;
                foreach (DataGridViewRow row in this.storageRepositoriesGrid.Rows)
                {
                    if (row.Cells[0].Value == null)
                    {
                        name = "";
                    }
                    else
                    {
                        name = row.Cells[0].Value.ToString();
                    }

                    if (!Validators.IsValidStorageRepositoryName(name))
                    {
                        row.Cells[0].ErrorText = Resources.Validation_Invalid_SR_Name;
                        error = true;
                    }
                    else if ( srCache.ContainsKey(name) || srNames.Contains(name))
                    {
                        row.Cells[0].ErrorText = Resources.Validation_Duplicate_SR_Name;
                        error = true;
                    }
                    else
                    {
                        row.Cells[0].ErrorText = null;
                    }
                    srNames.Add(name);
                }
            }

            // An unparsable size becomes 0 through getDoubleValue and fails the 100 MB minimum
            // below.
            double size = getDoubleValue(storageRepositorySizeTextBox.Text.Trim());
            double sizeInBytes = getSizeInBytes(size);
            double minSizeInBytes = Sizes.Convert(100, AlbeZo.Size.MEGABYTE, AlbeZo.Size.BYTE);

            double requiredAggregateSpace = 0;

            if (sizeInBytes < minSizeInBytes)
            {
                errorProvider.SetError(sizeComboBox, Resources.Validation_100_MB_Minimum);
                error = true;
            }
            // Ensure size/pre-clone shared blocks doesn't exceed boundaries.
            else if (cloning)
            {
                // The clone count is split evenly across the chosen number of SRs, then divided by
                // the shared-blocks limit and rounded up. Example: 6 clones over 2 SRs gives 3 per
                // SR; with a limit of 2 that rounds up to 2, so the SR needs the total clone size
                // three times plus 1 GB.
                long totalClonesSize = cloneWizardModel.totalClonesSizeBytes;
                double masterLimit = cloneWizardModel.GetSharedBlocksLimit();
                double numberOfMasterClonesNeeded = cloneWizardModel.cloneNames.Count / int.Parse(numberOfStorageRepositoriesComboBox.SelectedItem.ToString());
                double numberOfMasterClones = Math.Ceiling(numberOfMasterClonesNeeded / masterLimit);
                long oneGB = (long)Sizes.Convert(1, AlbeZo.Size.GIGABYTE, AlbeZo.Size.BYTE);
                requiredAggregateSpace = totalClonesSize + totalClonesSize * numberOfMasterClones + oneGB;

                // The shortfall is shown in the active model's unit with two decimals.
                if (sizeInBytes < requiredAggregateSpace)
                {
                    Size dt = GetWizardModel().sizeDisplayType;
                    String displayType = GetSizeString(dt);
                    requiredAggregateSpace = Sizes.Convert(requiredAggregateSpace, AlbeZo.Size.BYTE, dt);
                    errorProvider.SetError(sizeComboBox, String.Format(Resources.Validation_Not_Enough_Space_For_Clones, requiredAggregateSpace.ToString("F2") + " " + displayType));
                    error = true;
                }
            }

            // Ensure enough space on the aggregate exists for the size of the volume needed.
            if (aggVolComboBox.Items.Count == 0)
            {
                // With no containers listed the protocol size checks are skipped, since they read
                // the selected entry.
                errorProvider.SetError(aggVolComboBox, Resources.Validation_No_Aggregates);
                error = true;
            }
            else if (wizardModel.srProtocol.Equals(SrProtocols.NFS))
            {
                // NFS receives requiredAggregateSpace, which stays 0 unless the clone branch above
                // computed it.
                if (!isValidNfsSrSize(size, sizeInBytes, requiredAggregateSpace))
                {
                    error = true;
                }
            }
            else if (wizardModel.srProtocol.Equals(SrProtocols.ISCSI) || wizardModel.srProtocol.Equals(SrProtocols.FCP))
            {
                if (!isValidLvmSrSize(size, sizeInBytes))
                {
                    error = true;
                }
            }

            // Auto-grow limits apply only to NFS. The increment must be at least 100 MB;
            // otherwise, an increment plus size above the maximum gives only a warning. The
            // maximum must be positive and larger than both the size and the increment, compared
            // as raw values in one unit. Example: size 100, increment 50 and maximum 120 gives a
            // warning (150 > 120) but passes, while a maximum of 100 fails.
            if (autoGrowVolWrapperCheckBox.Checked && wizardModel.srProtocol.Equals(SrProtocols.NFS))
            {
                // The increment size must be at least the minimum storage repository size.
                double growIncrement = getDoubleValue(growIncrementTextBox.Text.Trim());
                double maxSize = getDoubleValue(maxStorageRepositoryTextBox.Text.Trim());
                double minIncrement = minSizeInBytes;
                if (getSizeInBytes(growIncrement) < minIncrement)
                {
                    // Size can not be smaller than 100 MB.
                    errorProvider.SetError(growIncrementSizeTypeLabel, Resources.Validation_Minimum_Auto_Grow_Size);
                    error = true;
                }
                // Warn if a single increment would grow past the maximum SR size.
                else if (growIncrement + size > maxSize)
                {
                    warningProvider.SetError(growIncrementSizeTypeLabel, Resources.Validation_Grow_Size_Overcommits);
                }

                // The maximum SR size must be 0 < maxSR < maximum file size that data ONTAP disallows.
                if (maxSize <= 0)
                {
                    errorProvider.SetError(maxStorageRepositorySizeTypeLabel, Resources.Validation_Enter_Positive_Number);
                    error = true;
                }
                else if (maxSize <= size)
                {
                    errorProvider.SetError(maxStorageRepositorySizeTypeLabel, Resources.Validation_Max_Size_Must_Be_Greater);
                    error = true;
                }
                else if (maxSize <= growIncrement)
                {
                    errorProvider.SetError(maxStorageRepositorySizeTypeLabel, Resources.Validation_Max_Size_Must_Be_Greater);
                    error = true;
                }

                // The maximum auto-grow size may not exceed the largest dense volume the selected
                // aggregate allows. With no aggregate to choose, the missing-aggregate error above is shown.
                if (aggVolComboBox.SelectedItem != null)
                {
                    // The aggregate is looked up by the entry's name token in the data controller
                    // from GetDataController, which for a V-Filer is its physical filer.
                    ElsatraDataController elsatraController = GetDataController();
                    String[] aggName = aggVolComboBox.SelectedItem.ToString().Split(' ');
                    double maxVolSize = VolumeMaximums.GetMaxDenseVolSize(elsatraController, elsatraController.Aggregates[aggName[0].Trim()]);
                    if (getSizeInBytes(maxSize) > maxVolSize)
                    {
                        // The limit is shown converted into the combo's unit.
                        String maxDisplaySize = Sizes.Convert(maxVolSize, AlbeZo.Size.BYTE, GetSizeFromIndex(sizeComboBox.SelectedIndex)).ToString();
                        String displayType = GetSizeStringFromIndex(sizeComboBox.SelectedIndex);
                        errorProvider.SetError(maxStorageRepositorySizeTypeLabel, String.Format(Resources.Validation_Max_Size_Too_Large, maxDisplaySize, displayType));
                        error = true;
                    }
                }
            }

            return !error;
        }

        /// <summary>
        /// Message decimals follow the unit: 0 for MB, 2 for GB and 4 for TB. Thin provisioning
        /// ignores free space except for clone space, and caps the size at the aggregate's largest
        /// dense volume. Otherwise the free size parsed from the entry text must cover the size
        /// times the SR count.
        /// </summary>
        private bool isValidNfsSrSize(double srSizeRaw, double srSizeInBytes, double requiredAggregateSpace)
        {
            int numDecimals = 0;
            switch (GetSizeFromIndex(sizeComboBox.SelectedIndex))
            {
                case AlbeZo.Size.GIGABYTE:
                    numDecimals = 2;
                    break;
                case AlbeZo.Size.TERABYTE:
                    numDecimals = 4;
                    break;
                default:
                    break;
            }
            String msg;

            // If we're thin-provisioning we won't care about the aggregate size, but we will need to check the maximum dense volume size.
            if (thinProvisionCheckBox.Checked)
            {
                ElsatraDataController elsatraController = GetDataController();
                String[] aggName = aggVolComboBox.SelectedItem.ToString().Split(' ');
                ElsatraAggregate aggr = elsatraController.Aggregates[aggName[0].Trim()];
                double volSizeLimit = VolumeMaximums.GetMaxDenseVolSize(elsatraController, aggr);
                String displayType = GetSizeStringFromIndex(sizeComboBox.SelectedIndex);
                Size convertTo = GetSizeFromIndex(sizeComboBox.SelectedIndex);

                // Compares bytes with bytes: the clone requirement from isValid against the
                // aggregate's free space.
                if (cloning && requiredAggregateSpace > aggr.AvailableSize)
                {
                    double overallocation = Sizes.Convert(requiredAggregateSpace, AlbeZo.Size.BYTE, convertTo);
                    String size = overallocation.ToString("F" + numDecimals);

                    msg = String.Format(Resources.Validation_Aggregate_Needs_Space_For_Clones, size, displayType);
                    log.Debug(msg);
                    errorProvider.SetError(aggVolComboBox, msg);
                    return false;
                }

                // The size in bytes must not exceed the largest dense volume the aggregate allows.
                if (srSizeInBytes > volSizeLimit)
                {
                    String maxDisplaySize = Sizes.Convert(volSizeLimit, AlbeZo.Size.BYTE, convertTo).ToString("F" + numDecimals);

                    msg = String.Format(Resources.Validation_Size_Must_Be_Maximum, maxDisplaySize, displayType);
                    errorProvider.SetError(sizeComboBox, msg);
                    return false;
                }
            }
            else if (aggVolComboBox.SelectedItem != null)
            {
                String[] aggName = aggVolComboBox.SelectedItem.ToString().Split(' ');
                // Token 2 of the entry is the free size in the display unit, rounded to two
                // decimals, so it compares directly with the raw size.
                double aggSize = double.Parse(aggName[2].Trim()); // Available size in the display unit.
                double numberOfClones = 1;
                if ( cloning )
                {
                // We must account for the possibility that we're going to create multiple storage repositories.
                           numberOfClones = getStorageRepositoryNames().Count();
                           // Example: three generated names make the count 4, so three 100 GB SRs
                           // need 400 GB shown as free; a single SR needs only its own size.
                           if(numberOfClones>1)
                           {
                               numberOfClones=numberOfClones+1;
                           }
                }
                if (aggSize < (srSizeRaw * numberOfClones))
                {
                    msg = Resources.Validation_Not_Enough_Space_For_SR;
                    log.Debug(msg);
                    errorProvider.SetError(aggVolComboBox, msg);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks iSCSI and FCP sizes against the configured max_lvm_storage_repository_size cap
        /// and the container. With a wrapper the limit comes from the aggregate. Thin without a
        /// wrapper is limited only by the cap; thick without a wrapper is limited by the selected
        /// volume's free space.
        /// </summary>
        private bool isValidLvmSrSize(double srSizeRaw, double srSizeInBytes)
        {
			int numDecimals = 0;
            switch (GetSizeFromIndex(sizeComboBox.SelectedIndex))
            {
                case AlbeZo.Size.GIGABYTE:
                    numDecimals = 2;
                    break;
                case AlbeZo.Size.TERABYTE:
                    numDecimals = 4;
                    break;
                default:
                    break;
            }

			// Check against our own deemed LVM maximum.
			double managementMax = Properties.Settings.Default.max_lvm_storage_repository_size;
			// Token 0 names an aggregate when a wrapper is created and a volume otherwise,
			// matching the list renderFields loaded.
			String[] volAgg = aggVolComboBox.SelectedItem.ToString().Split(' ');
            ElsatraDataController elsatraController = GetDataController();
			
			if (autoGrowVolWrapperCheckBox.Checked) // We're using a volume wrapper, so the GVN doesn't really matter.
            {
                ElsatraAggregate aggr = elsatraController.Aggregates[volAgg[0].Trim()];
                // volume_wrapper_buffer is read in GB and converted to bytes before subtraction.
                // Example without thin provisioning: 500 GB free, a 10 GB buffer, a larger dense
                // limit and a 2 TB cap give a 490 GB maximum.
                double maxDenseVolSize = VolumeMaximums.GetMaxDenseVolSize(elsatraController, aggr);
                double maxWrapperSize;
                // Data ONTAP will never create a space-reserved volume wrapper greater than the available size of the aggregate.
                if (thinProvisionCheckBox.Checked)
                {
                    // Data ONTAP will never thin-provision a volume wrapper greater than the available size of the aggregate.
                    double thinAggrSize = Properties.Settings.Default.space_reserve_volume_wrapper ? Math.Min(maxDenseVolSize, aggr.AvailableSize) : maxDenseVolSize;
                    double buffer = Sizes.Convert(Properties.Settings.Default.volume_wrapper_buffer, AlbeZo.Size.GIGABYTE, AlbeZo.Size.BYTE);
                    double availableSpace = thinAggrSize - buffer;
                    maxWrapperSize = Math.Min(availableSpace, managementMax);
                }
                else
                {
                    double availableAggrSize = aggr.AvailableSize;
                    double buffer = Sizes.Convert(Properties.Settings.Default.volume_wrapper_buffer, AlbeZo.Size.GIGABYTE, AlbeZo.Size.BYTE);
                    double availableSpace = availableAggrSize - buffer;
                    maxWrapperSize = Math.Min(Math.Min(maxDenseVolSize, availableSpace), managementMax);
                }
                // A buffer at least as large as the remaining space gives zero or less, which is
                // reported as an aggregate too small for a wrapper.
                if (maxWrapperSize <= 0)
                {
                    errorProvider.SetError(sizeComboBox, Resources.Validation_Aggregate_Too_Small_For_Wrapper);
                    return false;
                }
                if (srSizeInBytes > maxWrapperSize)
                {
                    String displaySize = Sizes.Convert(maxWrapperSize, AlbeZo.Size.BYTE, GetSizeFromIndex(sizeComboBox.SelectedIndex)).ToString("F" + numDecimals);
                    String displayType = GetSizeStringFromIndex(sizeComboBox.SelectedIndex);
                    errorProvider.SetError(sizeComboBox, String.Format(Resources.Validation_Size_Must_Be_Maximum, displaySize, displayType));
                    return false;
                }
            }
            else if (thinProvisionCheckBox.Checked)
            {
                // A thin LUN in an existing volume is limited only by the configured cap.
                if (srSizeInBytes > managementMax)
                {
                    String displaySize = Sizes.Convert(managementMax, AlbeZo.Size.BYTE, GetSizeFromIndex(sizeComboBox.SelectedIndex)).ToString("F" + numDecimals);
                    String displayType = GetSizeStringFromIndex(sizeComboBox.SelectedIndex);
                    errorProvider.SetError(sizeComboBox, String.Format(Resources.Validation_Size_Must_Be_Maximum, displaySize, displayType));
                    return false;
                }
            }
            else // Created fully allocated GVN.
            {
                // A fully allocated LUN must fit within both the volume's free space and the cap.
                ElsatraVolume volume = elsatraController.Volumes[volAgg[0].Trim()];
                double availableVolSize = Math.Min(volume.AvailableSize, managementMax);
                if (srSizeInBytes > availableVolSize)
                {
                    String displaySize = Sizes.Convert(availableVolSize, AlbeZo.Size.BYTE, GetSizeFromIndex(sizeComboBox.SelectedIndex)).ToString("F" + numDecimals);
                    String displayType = GetSizeStringFromIndex(sizeComboBox.SelectedIndex);
                    errorProvider.SetError(sizeComboBox, String.Format(Resources.Validation_Size_Must_Be_Maximum, displaySize, displayType));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Picks the controller that holds the aggregates and volumes. An admin vServer defers to
        /// its pass-through data vServer, a pass-through V-Filer to its physical filer, and any
        /// other pass-through to itself; with no pass-through, the controller is used. The clone
        /// branch and the other branch apply the same rules to their own model.
        /// </summary>
        private ElsatraDataController GetDataController()
        {
            if (cloning)
            {
                if (cloneWizardModel.controller is ElsatraAdminVServer)
                {
                    return (ElsatraDataController)cloneWizardModel.passThroughController;
                }
                else if (cloneWizardModel.passThroughController != null)
                {
                    if (cloneWizardModel.passThroughController is ElsatraVFiler)
                    {
                        ElsatraVFiler elsatraVFiler = (ElsatraVFiler)cloneWizardModel.passThroughController;
                        return elsatraVFiler.PhysicalFiler;
                    }
                    else
                    {
                        return (ElsatraDataController)cloneWizardModel.passThroughController;
                    }
                }
                return (ElsatraDataController)cloneWizardModel.controller;
            }
            else
            {
                if (wizardModel.controller is ElsatraAdminVServer)
                {
                    return (ElsatraDataController)wizardModel.passThroughController;
                }
                else if (wizardModel.passThroughController != null)
                {
                    if (wizardModel.passThroughController is ElsatraVFiler)
                    {
                        ElsatraVFiler elsatraVFiler = (ElsatraVFiler)wizardModel.passThroughController;
                        return elsatraVFiler.PhysicalFiler;
                    }
                    else
                    {
                        return (ElsatraDataController)wizardModel.passThroughController;
                    }
                }
                return (ElsatraDataController)wizardModel.controller;
            }
        }

        /// <summary>
        /// For NFS the checkbox toggles auto-grow, enabling its fields and clearing
        /// createVolumeWrapper. For iSCSI and HBA it toggles createVolumeWrapper and clears
        /// autoGrow. renderFields then swaps between aggregates and volumes. render calls this
        /// directly with null arguments.
        /// </summary>
        private void autoGrowCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (wizardModel.srProtocol.Equals(SrProtocols.NFS))
            {
                growIncrementLabel.Enabled = autoGrowVolWrapperCheckBox.Checked;
                growIncrementTextBox.Enabled = autoGrowVolWrapperCheckBox.Checked;
                maxStorageRepositorySizeLabel.Enabled = autoGrowVolWrapperCheckBox.Checked;
                maxStorageRepositoryTextBox.Enabled = autoGrowVolWrapperCheckBox.Checked;
                maxStorageRepositorySizeTypeLabel.Enabled = autoGrowVolWrapperCheckBox.Checked;
                growIncrementSizeTypeLabel.Enabled = autoGrowVolWrapperCheckBox.Checked;
                wizardModel.autoGrow = autoGrowVolWrapperCheckBox.Checked;
                wizardModel.createVolumeWrapper = false;
            }
            else // iSCSI or HBA.
            {
                // override behavior for volume wrappers.
                wizardModel.createVolumeWrapper = autoGrowVolWrapperCheckBox.Checked;
                wizardModel.autoGrow = false;
            }
            Application.UseWaitCursor = true;
            this.renderFields(GetWizardModel().sizeDisplayType);
        }

        /// <summary>
        /// Returns the generated storage repository names.
        /// </summary>
        private IList<String> getStorageRepositoryNames()
        {
            // Builds one name per SR from the name text, replacing every $ID with a 1-based number
            // padded to the digit count of the total. Example: text sr with 12 SRs gives sr01 to
            // sr12, and web-$ID-a with 3 gives web-1-a to web-3-a. Totals of 10000 or more use
            // five digits.
            IList<String> names = new List<String>();

            // Needs a selection in the count combo; the constructor makes one whenever clone names
            // exist.
            int number = int.Parse(numberOfStorageRepositoriesComboBox.SelectedItem.ToString());
            String nameScheme = storageRepositoryNameTextBox.Text;
            // add $ID on the end if there is no existing tag in the name.
            if (!nameScheme.Contains("$ID"))
            {
                nameScheme = nameScheme + "$ID";
            }
            String id;
            // Number of padded zeros to use on the end number.
            // We always use atleast one, to ensure our SRs sort nicely.
            String formatString = "{0:00000}";

            if (number < 10)
            {
                formatString = "{0:0}";
            }
            else if (number < 100)
            {
                formatString = "{0:00}";
            }
            else if (number < 1000)
            {
                formatString = "{0:000}";
            }
            else if (number < 10000)
            {
                formatString = "{0:0000}";
            }

            for (int i = 1; i <= number; i++)
            {
                id = string.Format(formatString, i);
                names.Add(nameScheme.Replace("$ID", id));
            }

            return names;
        }

        private void numberOfStorageRepositoriesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returns for the selection the constructor makes before setModel has run.
            if (wizardModel == null)
            {
                return;
            }

            // With one SR, the name field holds the SR name and custom names are switched off,
            // which also hides the grid through the checkbox handler. With more, it holds the gold
            // volume name. The label's x position changes with its text.
            if (int.Parse(numberOfStorageRepositoriesComboBox.SelectedItem.ToString()) == 1)
            {
                storageRepositoryNameLabel.Text = Resources.Storage_Repository_Name + ":";
                storageRepositoryNameLabel.Location = new System.Drawing.Point(53, 40);
                setStorageRepositoryNamesCheckBox.Enabled = false;
                setStorageRepositoriesLabel.Enabled = false;
                setStorageRepositoryNamesCheckBox.Checked = false;
            }
            else
            {
                storageRepositoryNameLabel.Text = Resources.Gold_Volume_Name + ":";
                storageRepositoryNameLabel.Location = new System.Drawing.Point(89, 40);
                setStorageRepositoryNamesCheckBox.Enabled = true;
                setStorageRepositoriesLabel.Enabled = true;
            }
            // Regenerating the names replaces any names typed into the grid.
            this.validate();
            this.populateStorageRepositoryNames();
        }

        private void storageRepositoryNameTextBox_TextChanged(object sender, EventArgs e)
        {
            // Each edit to the name regenerates the grid, replacing names typed into it.
            this.validate();
            this.populateStorageRepositoryNames();
        }

        private void populateStorageRepositoryNames()
        {
            // Only multiple clones use the grid, and its rows are rebuilt from scratch.
            if (cloning && multipleClones)
            {
                // Populate the storage repository list with the proper names.
                this.storageRepositoriesGrid.Rows.Clear();
                foreach (String storageRepositoryName in getStorageRepositoryNames())
                {
                    this.storageRepositoriesGrid.Rows.Add(storageRepositoryName);
                }
            }
        }

        /// <summary>
        /// Allows for some test conditions before going next.
        /// Use this method sparingly, as most validation tests should 
        /// be done in isValid(), which will guarantee tests first before
        /// saving state.
        /// </summary>
        /// <returns>true if next is allowed, false otherwise</returns>
        public override Boolean finish()
        {
            // Checks indirect data access first; in clone mode it also reruns the name-clash
            // checks of isNextAllowed. State is saved and the panel hidden only when both pass.
            if (HasIndirectDataAccess())
            {
                System.Windows.Forms.MessageBox.Show(Resources.ERR1111, Resources.Error + " 1111", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else if (cloning && !isNextAllowed())
            {
                return false;
            }
            this.saveState();
            Hide();
            return true;
        }

        private void storageRepositorySizeTextBox_TextChanged(object sender, EventArgs e)
        {
            // Size edits are revalidated at once.
            this.validate();
        }

        private double getDoubleValue(String value)
        {
            // double.TryParse sets the out value to 0 when parsing fails, so unparsable text
            // returns 0 rather than -1. Parsing uses the current culture.
            double aDouble = -1;
            double.TryParse(value, out aDouble);
            return aDouble;
        }

        private void aggregateComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (wizardModel != null)
            {
                // Records the chosen container name so later list reloads can reselect it. Before
                // setModel runs there is no model to record into.
                wizardModel.containerName = aggVolComboBox.SelectedItem.ToString().Split(' ')[0].Trim();
            }
            this.validate();
        }

        private void growIncrementTextBox_TextChanged(object sender, EventArgs e)
        {
            // Increment edits are revalidated at once.
            this.validate();
        }

        private void maxStorageRepositoryTextBox_TextChanged(object sender, EventArgs e)
        {
            // Maximum size edits are revalidated at once.
            this.validate();
        }

        private void thinProvisionCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Thin provisioning changes which size limit applies, so the panel is revalidated.
            this.validate();
        }
        private void storageRepositoriesGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // With full-row selection, clicking a row puts its name cell straight into edit mode.
            if (storageRepositoriesGrid.SelectedRows.Count > 0)
            {
                DataGridViewCell cell = storageRepositoriesGrid.SelectedRows[0].Cells[0];
                storageRepositoriesGrid.CurrentCell = cell;
                storageRepositoriesGrid.BeginEdit(true);
            }
        }

        private void storageRepositoriesGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Edits are revalidated only after render has cleared loading.
            if (!loading)
            {
                this.validate();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the component container when present, then lets the base class dispose the
            // controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the controls and wires every event handler this panel relies on. The
        /// unit combo holds MB, GB and TB in the index order GetSizeFromIndex uses. The size text
        /// starts at 100, and the name is limited to 42 characters. The container combo's initial
        /// items are replaced on the first container load. The grid is docked right, hidden and
        /// disabled until the names checkbox enables it, and it starts editing on entry.
        /// </summary>
        private void InitializeComponent()
        {
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.numberOfStorageRepositoriesComboBox = new System.Windows.Forms.ComboBox();
            this.maxStorageRepositorySizeTypeLabel = new System.Windows.Forms.Label();
            this.growIncrementSizeTypeLabel = new System.Windows.Forms.Label();
            this.numberOfStorageRepositoriesLabel = new System.Windows.Forms.Label();
            this.setStorageRepositoryNamesCheckBox = new System.Windows.Forms.CheckBox();
            this.setStorageRepositoriesLabel = new System.Windows.Forms.Label();
            this.maxStorageRepositoryTextBox = new System.Windows.Forms.TextBox();
            this.growIncrementTextBox = new System.Windows.Forms.TextBox();
            this.maxStorageRepositorySizeLabel = new System.Windows.Forms.Label();
            this.growIncrementLabel = new System.Windows.Forms.Label();
            this.autoGrowVolWrapperCheckBox = new System.Windows.Forms.CheckBox();
            this.autoGrowVolWrapperLabel = new System.Windows.Forms.Label();
            this.storageRepositoryNameTextBox = new System.Windows.Forms.TextBox();
            this.storageRepositoryNameLabel = new System.Windows.Forms.Label();
            this.sizeComboBox = new System.Windows.Forms.ComboBox();
            this.storageRepositorySizeTextBox = new System.Windows.Forms.TextBox();
            this.srSizeLabel = new System.Windows.Forms.Label();
            this.thinProvisionCheckBox = new System.Windows.Forms.CheckBox();
            this.aggVolComboBox = new System.Windows.Forms.ComboBox();
            this.aggVolLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.storageRepositoriesGrid = new System.Windows.Forms.DataGridView();
            this.StorageRepositoryGridName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).BeginInit();
            this.mainPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.storageRepositoriesGrid)).BeginInit();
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
            this.descriptionLabel.Text = "Enter all the details for the storage repository below.";
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.numberOfStorageRepositoriesComboBox);
            this.mainPanel.Controls.Add(this.maxStorageRepositorySizeTypeLabel);
            this.mainPanel.Controls.Add(this.growIncrementSizeTypeLabel);
            this.mainPanel.Controls.Add(this.numberOfStorageRepositoriesLabel);
            this.mainPanel.Controls.Add(this.setStorageRepositoryNamesCheckBox);
            this.mainPanel.Controls.Add(this.setStorageRepositoriesLabel);
            this.mainPanel.Controls.Add(this.maxStorageRepositoryTextBox);
            this.mainPanel.Controls.Add(this.growIncrementTextBox);
            this.mainPanel.Controls.Add(this.maxStorageRepositorySizeLabel);
            this.mainPanel.Controls.Add(this.growIncrementLabel);
            this.mainPanel.Controls.Add(this.autoGrowVolWrapperCheckBox);
            this.mainPanel.Controls.Add(this.autoGrowVolWrapperLabel);
            this.mainPanel.Controls.Add(this.storageRepositoryNameTextBox);
            this.mainPanel.Controls.Add(this.storageRepositoryNameLabel);
            this.mainPanel.Controls.Add(this.sizeComboBox);
            this.mainPanel.Controls.Add(this.storageRepositorySizeTextBox);
            this.mainPanel.Controls.Add(this.srSizeLabel);
            this.mainPanel.Controls.Add(this.thinProvisionCheckBox);
            this.mainPanel.Controls.Add(this.aggVolComboBox);
            this.mainPanel.Controls.Add(this.aggVolLabel);
            this.mainPanel.Controls.Add(this.label3);
            this.mainPanel.Location = new System.Drawing.Point(73, 106);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(460, 300);
            this.mainPanel.TabIndex = 10;
            // 
            // numberOfStorageRepositoriesComboBox
            // 
            this.numberOfStorageRepositoriesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.numberOfStorageRepositoriesComboBox.FormattingEnabled = true;
            this.numberOfStorageRepositoriesComboBox.Location = new System.Drawing.Point(209, 222);
            this.numberOfStorageRepositoriesComboBox.Name = "numberOfStorageRepositoriesComboBox";
            this.numberOfStorageRepositoriesComboBox.Size = new System.Drawing.Size(214, 26);
            this.numberOfStorageRepositoriesComboBox.TabIndex = 8;
            this.numberOfStorageRepositoriesComboBox.SelectedIndexChanged += new System.EventHandler(this.numberOfStorageRepositoriesComboBox_SelectedIndexChanged);
            // 
            // maxStorageRepositorySizeTypeLabel
            // 
            this.maxStorageRepositorySizeTypeLabel.AutoSize = true;
            this.maxStorageRepositorySizeTypeLabel.Enabled = false;
            this.maxStorageRepositorySizeTypeLabel.Location = new System.Drawing.Point(391, 194);
            this.maxStorageRepositorySizeTypeLabel.Name = "maxStorageRepositorySizeTypeLabel";
            this.maxStorageRepositorySizeTypeLabel.Size = new System.Drawing.Size(23, 18);
            this.maxStorageRepositorySizeTypeLabel.TabIndex = 56;
            this.maxStorageRepositorySizeTypeLabel.Text = "GB";
            // 
            // growIncrementSizeTypeLabel
            // 
            this.growIncrementSizeTypeLabel.AutoSize = true;
            this.growIncrementSizeTypeLabel.Enabled = false;
            this.growIncrementSizeTypeLabel.Location = new System.Drawing.Point(391, 163);
            this.growIncrementSizeTypeLabel.Name = "growIncrementSizeTypeLabel";
            this.growIncrementSizeTypeLabel.Size = new System.Drawing.Size(23, 18);
            this.growIncrementSizeTypeLabel.TabIndex = 55;
            this.growIncrementSizeTypeLabel.Text = "GB";
            // 
            // numberOfStorageRepositoriesLabel
            // 
            this.numberOfStorageRepositoriesLabel.AutoSize = true;
            this.numberOfStorageRepositoriesLabel.Location = new System.Drawing.Point(16, 226);
            this.numberOfStorageRepositoriesLabel.Name = "numberOfStorageRepositoriesLabel";
            this.numberOfStorageRepositoriesLabel.Size = new System.Drawing.Size(188, 18);
            this.numberOfStorageRepositoriesLabel.TabIndex = 53;
            this.numberOfStorageRepositoriesLabel.Text = "Number of Storage Repositories:";
            // 
            // setStorageRepositoryNamesCheckBox
            // 
            this.setStorageRepositoryNamesCheckBox.AutoSize = true;
            this.setStorageRepositoryNamesCheckBox.Enabled = false;
            this.setStorageRepositoryNamesCheckBox.Location = new System.Drawing.Point(209, 257);
            this.setStorageRepositoryNamesCheckBox.Name = "setStorageRepositoryNamesCheckBox";
            this.setStorageRepositoryNamesCheckBox.Size = new System.Drawing.Size(15, 14);
            this.setStorageRepositoryNamesCheckBox.TabIndex = 9;
            this.setStorageRepositoryNamesCheckBox.UseVisualStyleBackColor = true;
            this.setStorageRepositoryNamesCheckBox.CheckedChanged += new System.EventHandler(this.setStorageRepositoryNamesCheckBox_CheckedChanged);
            // 
            // setStorageRepositoriesLabel
            // 
            this.setStorageRepositoriesLabel.AutoSize = true;
            this.setStorageRepositoriesLabel.Enabled = false;
            this.setStorageRepositoriesLabel.Location = new System.Drawing.Point(26, 255);
            this.setStorageRepositoriesLabel.Name = "setStorageRepositoriesLabel";
            this.setStorageRepositoriesLabel.Size = new System.Drawing.Size(178, 18);
            this.setStorageRepositoriesLabel.TabIndex = 51;
            this.setStorageRepositoriesLabel.Text = "Set Storage Repository Names:";
            // 
            // maxStorageRepositoryTextBox
            // 
            this.maxStorageRepositoryTextBox.Enabled = false;
            this.maxStorageRepositoryTextBox.Location = new System.Drawing.Point(210, 192);
            this.maxStorageRepositoryTextBox.Name = "maxStorageRepositoryTextBox";
            this.maxStorageRepositoryTextBox.Size = new System.Drawing.Size(175, 21);
            this.maxStorageRepositoryTextBox.TabIndex = 7;
            this.maxStorageRepositoryTextBox.TextChanged += new System.EventHandler(this.maxStorageRepositoryTextBox_TextChanged);
            // 
            // growIncrementTextBox
            // 
            this.growIncrementTextBox.Enabled = false;
            this.growIncrementTextBox.Location = new System.Drawing.Point(210, 160);
            this.growIncrementTextBox.Name = "growIncrementTextBox";
            this.growIncrementTextBox.Size = new System.Drawing.Size(175, 21);
            this.growIncrementTextBox.TabIndex = 6;
            this.growIncrementTextBox.TextChanged += new System.EventHandler(this.growIncrementTextBox_TextChanged);
            // 
            // maxStorageRepositorySizeLabel
            // 
            this.maxStorageRepositorySizeLabel.AutoSize = true;
            this.maxStorageRepositorySizeLabel.Enabled = false;
            this.maxStorageRepositorySizeLabel.Location = new System.Drawing.Point(8, 194);
            this.maxStorageRepositorySizeLabel.Name = "maxStorageRepositorySizeLabel";
            this.maxStorageRepositorySizeLabel.Size = new System.Drawing.Size(196, 18);
            this.maxStorageRepositorySizeLabel.TabIndex = 46;
            this.maxStorageRepositorySizeLabel.Text = "Maximum Storage Repository Size:";
            // 
            // growIncrementLabel
            // 
            this.growIncrementLabel.AutoSize = true;
            this.growIncrementLabel.Enabled = false;
            this.growIncrementLabel.Location = new System.Drawing.Point(102, 163);
            this.growIncrementLabel.Name = "growIncrementLabel";
            this.growIncrementLabel.Size = new System.Drawing.Size(102, 18);
            this.growIncrementLabel.TabIndex = 45;
            this.growIncrementLabel.Text = "Grow Increment:";
            // 
            // autoGrowVolWrapperCheckBox
            // 
            this.autoGrowVolWrapperCheckBox.AutoSize = true;
            this.autoGrowVolWrapperCheckBox.Location = new System.Drawing.Point(210, 134);
            this.autoGrowVolWrapperCheckBox.Name = "autoGrowVolWrapperCheckBox";
            this.autoGrowVolWrapperCheckBox.Size = new System.Drawing.Size(15, 14);
            this.autoGrowVolWrapperCheckBox.TabIndex = 5;
            this.autoGrowVolWrapperCheckBox.UseVisualStyleBackColor = true;
            this.autoGrowVolWrapperCheckBox.CheckedChanged += new System.EventHandler(this.autoGrowCheckBox_CheckedChanged);
            // 
            // autoGrowVolWrapperLabel
            // 
            this.autoGrowVolWrapperLabel.AutoSize = true;
            this.autoGrowVolWrapperLabel.Location = new System.Drawing.Point(133, 131);
            this.autoGrowVolWrapperLabel.Name = "autoGrowVolWrapperLabel";
            this.autoGrowVolWrapperLabel.Size = new System.Drawing.Size(71, 18);
            this.autoGrowVolWrapperLabel.TabIndex = 43;
            this.autoGrowVolWrapperLabel.Text = "Auto-Grow:";
            this.autoGrowVolWrapperLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // storageRepositoryNameTextBox
            // 
            this.storageRepositoryNameTextBox.Location = new System.Drawing.Point(210, 40);
            this.storageRepositoryNameTextBox.MaxLength = 42;
            this.storageRepositoryNameTextBox.Name = "storageRepositoryNameTextBox";
            this.storageRepositoryNameTextBox.Size = new System.Drawing.Size(214, 21);
            this.storageRepositoryNameTextBox.TabIndex = 2;
            this.storageRepositoryNameTextBox.TextChanged += new System.EventHandler(this.storageRepositoryNameTextBox_TextChanged);
            // 
            // storageRepositoryNameLabel
            // 
            this.storageRepositoryNameLabel.AutoSize = true;
            this.storageRepositoryNameLabel.Location = new System.Drawing.Point(53, 40);
            this.storageRepositoryNameLabel.Name = "storageRepositoryNameLabel";
            this.storageRepositoryNameLabel.Size = new System.Drawing.Size(151, 18);
            this.storageRepositoryNameLabel.TabIndex = 41;
            this.storageRepositoryNameLabel.Text = "Storage Repository Name:";
            // 
            // sizeComboBox
            // 
            this.sizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sizeComboBox.FormattingEnabled = true;
            this.sizeComboBox.Items.AddRange(new object[] {
            "MB",
            "GB",
            "TB"});
            this.sizeComboBox.Location = new System.Drawing.Point(391, 9);
            this.sizeComboBox.Name = "sizeComboBox";
            this.sizeComboBox.Size = new System.Drawing.Size(43, 26);
            this.sizeComboBox.TabIndex = 1;
            this.sizeComboBox.SelectedIndexChanged += new System.EventHandler(this.sizeComboBox_SelectedIndexChanged);
            // 
            // storageRepositorySizeTextBox
            // 
            this.storageRepositorySizeTextBox.Location = new System.Drawing.Point(210, 10);
            this.storageRepositorySizeTextBox.Name = "storageRepositorySizeTextBox";
            this.storageRepositorySizeTextBox.Size = new System.Drawing.Size(175, 21);
            this.storageRepositorySizeTextBox.TabIndex = 0;
            this.storageRepositorySizeTextBox.Text = "100";
            this.storageRepositorySizeTextBox.TextChanged += new System.EventHandler(this.storageRepositorySizeTextBox_TextChanged);
            // 
            // srSizeLabel
            // 
            this.srSizeLabel.AutoSize = true;
            this.srSizeLabel.Location = new System.Drawing.Point(171, 12);
            this.srSizeLabel.Name = "srSizeLabel";
            this.srSizeLabel.Size = new System.Drawing.Size(33, 18);
            this.srSizeLabel.TabIndex = 38;
            this.srSizeLabel.Text = "Size:";
            // 
            // thinProvisionCheckBox
            // 
            this.thinProvisionCheckBox.AutoSize = true;
            this.thinProvisionCheckBox.Location = new System.Drawing.Point(210, 106);
            this.thinProvisionCheckBox.Name = "thinProvisionCheckBox";
            this.thinProvisionCheckBox.Size = new System.Drawing.Size(15, 14);
            this.thinProvisionCheckBox.TabIndex = 4;
            this.thinProvisionCheckBox.UseVisualStyleBackColor = true;
            this.thinProvisionCheckBox.CheckedChanged += new System.EventHandler(this.thinProvisionCheckBox_CheckedChanged);
            // 
            // aggVolComboBox
            // 
            this.aggVolComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.aggVolComboBox.FormattingEnabled = true;
            this.aggVolComboBox.Items.AddRange(new object[] {
            "sample-aggr-1",
            "sample-aggr-1"});
            this.aggVolComboBox.Location = new System.Drawing.Point(210, 70);
            this.aggVolComboBox.Name = "aggVolComboBox";
            this.aggVolComboBox.Size = new System.Drawing.Size(214, 26);
            this.aggVolComboBox.TabIndex = 3;
            this.aggVolComboBox.SelectedIndexChanged += new System.EventHandler(this.aggregateComboBox_SelectedIndexChanged);
            // 
            // aggVolLabel
            // 
            this.aggVolLabel.AutoSize = true;
            this.aggVolLabel.Location = new System.Drawing.Point(137, 73);
            this.aggVolLabel.Name = "aggVolLabel";
            this.aggVolLabel.Size = new System.Drawing.Size(67, 18);
            this.aggVolLabel.TabIndex = 34;
            this.aggVolLabel.Text = "Aggregate:";
            this.aggVolLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(115, 104);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(89, 18);
            this.label3.TabIndex = 35;
            this.label3.Text = "Thin Provision:";
            // 
            // storageRepositoriesGrid
            // 
            this.storageRepositoriesGrid.AllowUserToAddRows = false;
            this.storageRepositoriesGrid.AllowUserToDeleteRows = false;
            this.storageRepositoriesGrid.AllowUserToResizeColumns = false;
            this.storageRepositoriesGrid.AllowUserToResizeRows = false;
            this.storageRepositoriesGrid.BackgroundColor = System.Drawing.Color.White;
            this.storageRepositoriesGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.storageRepositoriesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.storageRepositoriesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.StorageRepositoryGridName});
            this.storageRepositoriesGrid.Dock = System.Windows.Forms.DockStyle.Right;
            this.storageRepositoriesGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.storageRepositoriesGrid.Enabled = false;
            this.storageRepositoriesGrid.Location = new System.Drawing.Point(474, 103);
            this.storageRepositoriesGrid.Name = "storageRepositoriesGrid";
            this.storageRepositoriesGrid.RowHeadersVisible = false;
            this.storageRepositoriesGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.storageRepositoriesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.storageRepositoriesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.storageRepositoriesGrid.Size = new System.Drawing.Size(179, 314);
            this.storageRepositoriesGrid.TabIndex = 10;
            this.storageRepositoriesGrid.Visible = false;
            this.storageRepositoriesGrid.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.storageRepositoriesGrid_CellClick);
            this.storageRepositoriesGrid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.storageRepositoriesGrid_CellValueChanged);
            // 
            // StorageRepositoryGridName
            // 
            this.StorageRepositoryGridName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.StorageRepositoryGridName.HeaderText = "Storage Repository Names";
            this.StorageRepositoryGridName.Name = "StorageRepositoryGridName";
            // 
            // StorageRepositoryDetailsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.storageRepositoriesGrid);
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.descriptionLabel);
            this.Font = new System.Drawing.Font("Trebuchet MS", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "StorageRepositoryDetailsPanel";
            this.Padding = new System.Windows.Forms.Padding(23, 28, 23, 28);
            this.Size = new System.Drawing.Size(676, 445);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).EndInit();
            this.mainPanel.ResumeLayout(false);
            this.mainPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.storageRepositoriesGrid)).EndInit();
            this.ResumeLayout(false);
        }

    }
}
