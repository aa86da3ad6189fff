/*
 * Shows the storage controllers held by the process-wide controller manager next to the hypervisor
 * hosts reachable through the given XenAPI sessions, and lets the user add, edit, delete and
 * deep-refresh controllers. Selecting a controller row fills either the pass-through grid with its
 * child controllers or, when the repository tab is open, the list of repositories it backs.
 * Selecting a repository then resolves its volume, LUN and aggregate and fills the detail labels.
 * The hosts tab is built on its first visit: each host's credentials are validated, and its
 * iscsid.conf and multipath.conf are read over SSH into hostSettings and checked against
 * recommended values from resources. The Apply buttons back up each selected host's file, rebuild
 * it from that cached text and write it back with a shell echo redirect, while manager add and
 * remove events are marshalled onto the UI thread to rebuild the controller grid until Dispose
 * detaches them.
 */
namespace VSC.View {
    using Chronophasia;
    using Chronophasia.data;
    using AlbeZo;
    using AlbeZo.data;
    using Quatero.Cmdlets;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using VSC.Properties;
    using VSC.Wizard.Controller;
    using XenAPI;

    /// <summary>
    /// Dialog with two top-level tabs: storage controllers (with sub-tabs for pass-through
    /// controllers and storage repositories) and hypervisor hosts. Controller add and remove events
    /// from the shared controller manager rebuild the controller grid.
    /// </summary>
    public class StorageControllers : Form {
        /// <summary>
        /// One logger for this form type. It records controller deletion, missing volumes, unknown
        /// SR types and the raw output of each configuration write.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(StorageControllers));

        /// <summary>
        /// The process-wide manager instance. Events subscribed here outlive any single call, and
        /// delete() detaches one of them temporarily.
        /// </summary>
        private readonly ControllerManager controllerManager = Program.CONTROLLER_MANAGER;
        /// <summary>
        /// Keyed by session URL. Storage repository rows store that URL and look the session up
        /// again when a row is selected.
        /// </summary>
        private IDictionary<string, Session> sessions;

        // XenHost data
        private IDictionary<string, XenHost> hosts;

        /// <summary>
        /// Set once the repository list for the current controller selection is filled, so
        /// populateStorageRepositories does not query again. Cleared by refresh() and by every
        /// controller selection change.
        /// </summary>
        private bool storageRepositoriesLoaded;
        /// <summary>
        /// The hosts tab is built on its first visit only. RefreshHosts clears this to force a
        /// rebuild.
        /// </summary>
        private bool hostInformationLoaded;
        /// <summary>
        /// Per host name: index 0 holds the iscsid.conf text and index 1 the multipath.conf text,
        /// both read over SSH. The apply methods rewrite from this cached text, so a host must be
        /// checked before it can be applied. RefreshHosts empties it.
        /// </summary>
        private IDictionary<string, string[]> hostSettings = new Dictionary<string, string[]>();
        /// <summary>
        /// Internal so the credentials window can set it. It is read after that modal dialog
        /// closes.
        /// </summary>
        internal bool DoRefreshHosts;
        /// <summary>
        /// The settings cells are compared by reference to these exact instances in
        /// hostsGrid_SelectionChanged. Any image put in those cells must come from these two
        /// fields.
        /// </summary>
        private readonly Image CheckImage;
        /// <summary>
        /// Also fills the authentication image column for hosts whose credentials fail. That column
        /// is shown only and is never compared.
        /// </summary>
        private readonly Image CrossImage;
        /// <summary>
        /// Volume names and LUN paths already fetched from the controller during this dialog's
        /// lifetime. Each is updated at most once, and the lists are never cleared.
        /// </summary>
        private IList<string> updatedVolumes = new List<string>();
        /// <summary>
        /// Keyed by the LUN path that SRControllerFinder.GetLunPath returns. A path is added only
        /// after UpdateLun has run for it, so each LUN is refreshed from the controller at most
        /// once.
        /// </summary>
        private IList<string> updatedLuns = new List<string>();
        /// <summary>
        /// True while FillData rebuilds the rows. Rows.Clear and Rows.Add raise SelectionChanged,
        /// and this flag stops detail loading against a half-filled grid.
        /// </summary>
        private bool loadingStorageRepositories;
        /// <summary>
        /// Set to false only by the refresh button, for the next repository load, which then sets
        /// it back to true.
        /// </summary>
        private bool useCachedHosts = true;

        /// <summary>
        /// sessions must be keyed by session URL. The first refresh() runs before the manager
        /// events are attached, so the initial fill never comes from an event.
        /// </summary>
        public StorageControllers(IDictionary<string, Session> sessions) {
            // InitializeComponent must run first, because every control used below is created
            // there, including the grid that refresh() fills.
            InitializeComponent();
            // Stored before refresh(), which walks sessions.Values to build the host map.
            this.sessions = sessions;
            this.Icon = IBMResources.Icon;
            banner.Image = IBMResources.NarrowBanner;
            addButton.Image = IBMResources.Add;
            editButton.Image = IBMResources.Edit;
            deleteButton.Image = IBMResources.Delete;
            refreshButton.Image = IBMResources.Refresh;
            hostEditButton.Image = IBMResources.Edit;
            hostsRefreshButton.Image = IBMResources.Refresh;
            // Each image is read once into a field, so every settings cell gets the same instance
            // and the reference comparisons in the selection handler match.
            CheckImage = IBMResources.Check;
            // Comes from the same resource property as the delete button image.
            CrossImage = IBMResources.Delete;

            // The designer texts carry a {0} placeholder that is filled here with the storage
            // product label.
            this.recommendedValuesTab.Text =
                string.Format(this.recommendedValuesTab.Text, "IBM N series");
            this.tabSettings62.Text =
                string.Format(this.tabSettings62.Text, "IBM N series");

            // Fills the host map and the controller grid. The grid has no selection or sort yet,
            // so refresh() has nothing to restore.
            refresh();
            // Sets the initial order to name ascending. Later refresh() calls read SortedColumn
            // and reapply whatever sort the user has chosen since.
            controllersGrid.Sort(controllersGrid.Columns["ControllerName"], ListSortDirection.Ascending);
			// Add and remove share one handler. delete() detaches the remove handler while it
			// works.
			controllerManager.AddEvent += refreshEvent;
			controllerManager.RemoveEvent += refreshEvent;

            // Both settings tabs show the same warning text.
            multipathWarningTextBox.Text = Resources.Multipath_Warning;
            this.txtMultipathWarning62.Text = Resources.Multipath_Warning;

            // Pre-6.2 text: defaults, blacklist and device blocks separated by blank lines. The
            // 6.2 text below shares only the blacklist block.
            multipathTextBox.Text =
                Resources.multipath_defaults_block + Environment.NewLine +
                Environment.NewLine +
                Resources.multipath_blacklist_block + Environment.NewLine +
                Environment.NewLine +
                Resources.multipath_device_alua_block;
            // Both tabs show the same recommended iscsid.conf text. Only the multipath text
            // differs between the two versions.
            iscsiTextBox.Text =
                Resources.iscsi_recommended_values;

            // Built from the same three resources that applyMultipathSettingsPost62 adds when a
            // host's file has none of the blocks. The pre-6.2 text above likewise matches what the
            // pre-6.2 rewrite adds.
            this.txtMultipath62.Text =
                Resources.multipath_defaults_block_xs_62 + Environment.NewLine +
                Environment.NewLine +
                Resources.multipath_blacklist_block + Environment.NewLine +
                Environment.NewLine +
                Resources.multipath_device_alua_block_xs_62;
            this.txtiSCSI62.Text =
                Resources.iscsi_recommended_values;
        }

        /// <summary>
        /// Add stays disabled until the wizard reports a single controller added or a cancel.
        /// Maximum 1 is a placeholder until add events supply the real total. Discovery shows the
        /// progress bar, which blocks closing the form and the toolbar buttons.
        /// </summary>
        private void addButton_Click(object sender, EventArgs e) {
            // Disabled here so a second wizard cannot be started. Add comes back through the
            // AddOneController or Cancel callbacks, or when refreshEvent sees the last action
            // done.
            this.addButton.Enabled = false;
            // Resets the bar for a new run. refreshEvent raises Maximum and Value as add events
            // report progress.
            progressBar1.Value = 0;
            progressBar1.Maximum = 1;
            ControllerWizard wizard = new ControllerWizard();
            wizard.AddOneController += delegate(object o, EventArgs e1) {
                this.addButton.Enabled = true;
            };
            // Once the bar is visible, enableToolBarButtons and StorageControllers_FormClosing
            // both treat discovery as running until refreshEvent hides the bar again.
            wizard.DiscoverControllers += delegate(object o, EventArgs e1) {
                this.progressBar1.Visible = true;
                Application.UseWaitCursor = true;
            };
            // An edit made through this wizard rebuilds the grid directly instead of waiting for a
            // manager event.
            wizard.EditController += delegate(object o, EventArgs e1) {
                refresh();
            };
            wizard.Cancel += delegate(object o, EventArgs e1) {
                this.addButton.Enabled = true;
            };
            wizard.show();
        }

		/// <summary>
		/// Manager events may be raised off the UI thread, so all grid work is marshalled with
		/// Invoke. Invoke also blocks the raising thread until the handler finishes.
		/// </summary>
		private void refreshEvent(object sender, EventArgs e) {
			Invoke((MethodInvoker)delegate() {
                ControllerManager.AddEventData addEvent;
			    Exception ex;
                // A null argument or a remove event skips the progress handling and goes straight
                // to the rebuild below.
                if (e != null) {
                    if (e is ControllerManager.AddEventData) {
                        addEvent = (ControllerManager.AddEventData)e;
                        // An add that failed carries the exception as Data. The message shown
                        // depends on the failure text, and the grid is not rebuilt in either case.
                        if (addEvent.Data is Exception) {
                            ex = (Exception) addEvent.Data;
                            // The failure text is matched by substring. A message containing this
                            // text gets the dedicated 1124 dialog, and any other failure gets the
                            // generic dialog, titled with the exception message.
                            if (ex.Message.Contains("Cannot connect to cluster using node_mgmt LIF")) {
                                MessageBox.Show(Resources.ERR1124, Resources.Error + " 1124", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            } else {
                                MessageBox.Show(Resources.ERR1200, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            // Returning here leaves the progress bar, the Add button and the grid
                            // as they were before the event.
                            return;
                        }
                        // Progress only advances forward. When ActionsDone reaches TotalActions
                        // the bar is hidden and Add is enabled again, which also lets the form
                        // close.
                        if (progressBar1.Visible) {
                            // Example: with TotalActions 4, events with ActionsDone 1, 2 and 3
                            // move the bar to 1/4, 2/4 and 3/4. The event with 4 hides the bar
                            // instead of filling it.
                            if (addEvent.ActionsDone == addEvent.TotalActions) {
                                progressBar1.Visible = false;
                                addButton.Enabled = true;
                            } else if (progressBar1.Value < addEvent.ActionsDone) {
                                progressBar1.Maximum = addEvent.TotalActions;
                                progressBar1.Value = addEvent.ActionsDone;
                            }
                        }
                    }
                }

                // Only the first selected row is remembered. Rows are matched by address
                // afterwards, so every row with that address ends up selected.
                string controllerAddress = null;
                if (controllersGrid.SelectedRows.Count > 0) {
                    controllerAddress =
                        controllersGrid.SelectedRows[0].Cells["ControllerAddress"].Value.ToString();
                }
                // Clearing first means refresh() sees no selection and skips its own restore. The
                // loop below restores it instead.
                controllersGrid.ClearSelection();

                refresh();
                // Cleared again so that only rows matching the remembered address are selected
                // once the rebuild is done.
                controllersGrid.ClearSelection();
                // With no remembered address, controllerAddress is null and Equals never matches,
                // so the grid ends with nothing selected.
                for (int x = 0; x < controllersGrid.RowCount; x++) {
                    var address = controllersGrid.Rows[x].Cells["ControllerAddress"].Value.ToString();
                    if (address.Equals(controllerAddress)) {
                        controllersGrid.Rows[x].Selected = true;
                    }
                }

                // refresh() always turns the wait cursor off, so it is turned back on while
                // discovery is still running.
                if (progressBar1.Visible) {
                    Application.UseWaitCursor = true;
                }
			});
		}

        /// <summary>
        /// Rebuilds the host map from every session, where a later session overwrites a host with
        /// the same key. It then lists top-level controllers, and then connection infos that no
        /// listed controller covers. deepRefresh updates the selected controller from the storage
        /// system, or every authenticated one when nothing is selected.
        /// </summary>
        public void refresh(bool deepRefresh = false) {
            Application.UseWaitCursor = true;
            // The map is replaced rather than updated, so a host that no longer appears in any
            // session drops out of it.
            this.hosts = new Dictionary<string, XenHost>();
            foreach (Session session in sessions.Values) {
                // Each pair's key is used as given. editCredentials and the apply handlers later
                // index this map with the host name taken from the grid.
                HostUtil.GetXenHosts(session).ToList().ForEach(x => {
                    this.hosts[x.Key] = x.Value;
                });
            }
            // Makes the next populateStorageRepositories query again, because the controllers and
            // hosts behind the list may have changed.
            this.storageRepositoriesLoaded = false;

            ICollection<string> visibleAddresses;
            // Read before Rows.Clear, which drops the selection.
            string selectedControllerId = null;
            if (controllersGrid.SelectedRows.Count > 0) {
                selectedControllerId =
                    controllersGrid.SelectedRows[0].Cells["ControllerAddress"].Value.ToString();
            }
            // Captured before Rows.Clear for the same reason. SortedColumn is null when the grid
            // has never been sorted, and then no sort is reapplied.
            DataGridViewColumn sortColumn = controllersGrid.SortedColumn;
            // Any order other than Descending, including None, maps to Ascending.
            ListSortDirection sortDirection =
                controllersGrid.SortOrder == SortOrder.Descending ?
                ListSortDirection.Descending : ListSortDirection.Ascending;

            controllersGrid.Rows.Clear();
            visibleAddresses = new HashSet<string>();
            // ToList snapshots the manager's controllers before any of them is checked or updated
            // below.
            foreach (var c in controllerManager.GetControllers().ToList()) {
                // Addresses are collected before the filter below. A nested controller's connect
                // and interface addresses therefore also hide a matching connection info.
                visibleAddresses.Add(c.ConnectionInfo.ConnectIpAddress);
                foreach (var ipInterface in c.Interfaces.Keys) {
                    visibleAddresses.Add(ipInterface);
                }

                // Only physical filers, admin vServers, vFilers with no physical filer and data
                // vServers with no admin vServer get a row. The nested ones appear in the
                // pass-through tab.
                if (!(c is ElsatraPhysicalFiler || c is ElsatraAdminVServer
                    || (c is ElsatraVFiler && ((ElsatraVFiler)c).PhysicalFiler == null)
                    || (c is ElsatraDataVServer && ((ElsatraDataVServer)c).AdminVServer == null)))
                {
                    continue;
                }

                log.Debug("Checking authentication for controller: " + c);
                // One connectivity check per controller on every refresh. The result is stored on
                // the controller and shown in the Authenticated column.
                ElsatraController verifiedConn = controllerManager.ConnectivityChecker.verifyConnectivity(c.ConnectionInfo);
                // Any non-null controller from the checker counts as authenticated. The returned
                // object is used for nothing else.
                c.Authenticated = (verifiedConn != null);
                if (c.Authenticated) {
                    if (deepRefresh) {
                        // Example: with the row for address A selected, only the controller whose
                        // connect address is A is updated. With no selection, every authenticated
                        // top-level controller is updated.
                        if (selectedControllerId == null || selectedControllerId.Equals(c.ConnectionInfo.ConnectIpAddress)) {
                            log.Debug("Refreshing controller " + c.Name);
                            controllerManager.UpdateController(c);
                        }
                    }
                }
                // Values must follow the designer column order: id, name, address, type, version,
                // user, authenticated.
                this.controllersGrid.Rows.Add(
                        c.Id,
                        c.Name,
                        c.ConnectionInfo.ConnectIpAddress,
                        this.getControllerType(c),
                        c.GetMajorMinorMaintenanceVersion(),
                        c.ConnectionInfo.ConnectUserName,
                        c.Authenticated
                );
            }

            // A connection info with no controller gets a placeholder row: empty id, the address
            // as name, and not authenticated. Code that reads the id must handle the empty string.
            foreach (var connectionInfo in controllerManager.GetConnectionInfos().ToList()) {
                // visibleAddresses holds the connect and interface addresses of every controller,
                // including the nested ones skipped above. A connection info matching any of them
                // gets no placeholder row.
                if (!visibleAddresses.Contains(connectionInfo.ConnectIpAddress)) {
                    controllersGrid.Rows.Add(
                        "",
                        connectionInfo.ConnectIpAddress,
                        connectionInfo.ConnectIpAddress,
                        Resources.Storage_Controller,
                        Resources.NA,
                        "",
                        false
                    );
                }
            }

            // Restore column sorting
            if (sortColumn != null) {
                // Rows were cleared and re-added in manager order, so the earlier sort is
                // reapplied before the selection is restored.
                controllersGrid.Sort(sortColumn, sortDirection);
            }

            // Selection is restored by address rather than by row index, because the rows were
            // recreated and re-sorted.
            if (selectedControllerId != null) {
                controllersGrid.ClearSelection();
                for (int x = 0; x < controllersGrid.RowCount; x++) {
                    var address = controllersGrid.Rows[x].Cells["ControllerAddress"].Value.ToString();
                    if (address.Equals(selectedControllerId)) {
                        controllersGrid.Rows[x].Selected = true;
                    }
                }
            }

            Application.UseWaitCursor = false;
        }

        /// <summary>
        /// Any other controller type falls back to the same label as a physical filer.
        /// </summary>
        private string getControllerType(ElsatraController controller) {
            // The first matching test wins, so a type that passes more than one test gets the
            // label of the earliest one.
            if (controller is ElsatraPhysicalFiler) {
                return Resources.Storage_Controller;
            }
            if (controller is ElsatraAdminVServer) {
                return Resources.cluster;
            }
            if (controller is ElsatraDataVServer) {
                return Resources.vserver;
            }
            if (controller is ElsatraVFiler) {
                return Resources.vfiler;
            }
            return Resources.Storage_Controller;
        }

        /// <summary>
        /// The question is asked only when rows are selected. With nothing selected, refresh(true)
        /// deep-refreshes every authenticated controller.
        /// </summary>
        private void refreshButton_Click(object sender, EventArgs e) {
            // One selected row and several selected rows get different confirmation texts. A No
            // answer returns before any controller is updated.
            if (this.controllersGrid.SelectedRows.Count == 1) {
                if (MessageBox.Show(Resources.Refresh_Single_Controller_Question, Resources.Warning,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question).Equals(DialogResult.No)) {
                    return;
                }
            } else if (this.controllersGrid.SelectedRows.Count > 1) {
                if (MessageBox.Show(Resources.Refresh_Controllers_Question, Resources.Warning,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question).Equals(DialogResult.No)) {
                    return;
                }
            }

            // Each selected row's controller is updated by id first. refresh(true) then
            // deep-refreshes the controller at the first selected address, or every authenticated
            // one when nothing is selected.
            Application.UseWaitCursor = true;
            for (int x = 0; x < controllersGrid.SelectedRows.Count; x++) {
                // Placeholder rows pass their empty id to UpdateController.
                string id = (string)controllersGrid.SelectedRows[x].Cells["id"].Value;
                controllerManager.UpdateController(id);
            }
            // Makes the next repository load bypass cached host data. That load resets the flag.
            this.useCachedHosts = false;
            this.refresh(true);
        }

        /// <summary>
        /// Edit needs exactly one selected row. All three buttons stay disabled while the progress
        /// bar shows a discovery.
        /// </summary>
        private void enableToolBarButtons(int count) {
            editButton.Enabled = (count == 1 && !progressBar1.Visible);
            // Delete and refresh work on several rows, so they need only one selected row.
            deleteButton.Enabled = (count > 0 && !progressBar1.Visible);
            refreshButton.Enabled = (count > 0 && !progressBar1.Visible);
        }

        /// <summary>
        /// On the repository tab this reloads synchronously on the UI thread. Switching to the tab
        /// uses a worker thread instead.
        /// </summary>
        private void controllersGrid_SelectionChanged(object sender, EventArgs e) {
            // The cursor is cleared at the end of this handler even when the load below returns
            // early.
            Application.UseWaitCursor = true;
            // Any selection change, even back to the same controller, invalidates the repository
            // list so the next load queries again.
            this.storageRepositoriesLoaded = false;
            // Update Storage Repository details

            switch (this.tabControl.SelectedIndex) {
            case 0:
                populatePassThroughControllers();
                break;

            case 1:
                clearDetails();
                populateStorageRepositories();
                break;
            }
            Application.UseWaitCursor = false;
        }

        /// <summary>
        /// Lists the children of the first selected controller. A missing controller, or a null
        /// child map, leaves the grid empty.
        /// </summary>
        private void populatePassThroughControllers() {
            // Cleared first, so an empty selection or an unknown controller leaves an empty grid
            // instead of the previous controller's children.
            this.passThroughControllersGrid.Rows.Clear();
            // Toolbar state is updated only here, so it follows the controller selection only
            // while the pass-through tab is showing.
            enableToolBarButtons(this.controllersGrid.SelectedRows.Count);
            if (controllersGrid.SelectedRows.Count == 0) {
                return;
            }
            string selectedId = (string)controllersGrid.SelectedRows[0].Cells["id"].Value;
            ElsatraController controller = controllerManager.GetController(selectedId);
            if (controller == null) {
                return;
            }
            if (controller is ElsatraPhysicalFiler) {
                ElsatraPhysicalFiler filer = (ElsatraPhysicalFiler)controller;
                if (filer.VFilers == null) {
                    return;
                }
                // Any status other than running or stopped is shown as unknown.
                foreach (ElsatraVFiler vFiler in filer.VFilers.Values) {
                    String status;
                    // Each vFiler gets one row holding its name, its type label and the mapped
                    // status.
                    if (vFiler.Status.Equals(ElsatraVFiler.StatusType.RUNNING)) {
                        status = Resources.Running;
                    } else if (vFiler.Status.Equals(ElsatraVFiler.StatusType.STOPPED)) {
                        status = Resources.Stopped;
                    } else {
                        status = Resources.Unknown;
                    }
                    passThroughControllersGrid.Rows.Add(
                        vFiler.Name,
                        this.getControllerType(vFiler),
                        status
                    );
                }
            } else if (controller is ElsatraAdminVServer) {
                ElsatraAdminVServer cluster = (ElsatraAdminVServer)controller;
                if (cluster.DataVServers == null) {
                    return;
                }
                foreach (ElsatraDataVServer vFiler in cluster.DataVServers.Values) {
                    String status;
                    if (vFiler.State.Equals(ElsatraDataVServer.States.RUNNING)) {
                        status = Resources.Running;
                    } else if (vFiler.State.Equals(ElsatraDataVServer.States.STOPPED)) {
                        status = Resources.Stopped;
                    } else if (vFiler.State.Equals(ElsatraDataVServer.States.STARTING)) {
                        status = Resources.Starting;
                    } else if (vFiler.State.Equals(ElsatraDataVServer.States.STOPPING)) {
                        // A stopping vServer is given the stopped label, not a label of its own.
                        status = Resources.Stopped;
                    } else {
                        status = Resources.Unknown;
                    }
                    passThroughControllersGrid.Rows.Add(
                        vFiler.Name,
                        this.getControllerType(vFiler),
                        status
                    );
                }
            }
        }

        /// <summary>
        /// Lets FillData pass itself to Control.Invoke with the row list as its only argument.
        /// </summary>
        private delegate void FillDataDelegate(List<object[]> data);


        /// <summary>
        /// May be called from the worker thread started by tabControl_SelectedIndexChanged, and
        /// then re-invokes itself on the UI thread. Each row must be uuid, name, session URL to
        /// match srUuid, srName and srSessionUrl.
        /// </summary>
        public void FillData(List<object[]> data) {
            // True on the worker thread started by tabControl_SelectedIndexChanged. False when
            // controllersGrid_SelectionChanged calls this on the UI thread.
            if (this.storageRepositoriesGrid.InvokeRequired) {
                FillDataDelegate fill = new FillDataDelegate(FillData);
                // Invoke blocks the worker until the rows are in, so storageRepositoriesLoaded is
                // set only after the grid is filled.
                this.storageRepositoriesGrid.Invoke(fill, new object[] { data });
                return;
            }

            loadingStorageRepositories = true;
            this.storageRepositoriesGrid.Rows.Clear();
            foreach (object[] row in data) {
                this.storageRepositoriesGrid.Rows.Add(row);
            }
            // Clears any row that Rows.Add selected while the loading flag still blocks detail
            // loads, so the selection below is the one that triggers them.
            this.storageRepositoriesGrid.ClearSelection();
            // The flag is reset before the first row is selected, so that selection is what loads
            // the details.
            loadingStorageRepositories = false;
            // With empty data no row is selected, and the detail panes stay as clearDetails left
            // them.
            if (data.Count > 0) {
                // This selection raises SelectionChanged, which loads the first repository's
                // details on the UI thread.
                this.storageRepositoriesGrid.Rows[0].Selected = true;
            }
        }

        /// <summary>
        /// Can run on a worker thread. It gathers NFS, iSCSI and FC repositories for the selected
        /// controller from every session. An SR seen through two sessions gives two rows, one per
        /// session URL.
        /// </summary>
        private void populateStorageRepositories() {
            // Coming back to the repository tab without a new controller selection finds the flag
            // still set and keeps the list already shown.
            if (controllersGrid.SelectedRows.Count == 0 || this.storageRepositoriesLoaded) {
                Application.UseWaitCursor = false;
                return;
            }
            string selectedId = (string)controllersGrid.SelectedRows[0].Cells["id"].Value;
            ElsatraController controller = controllerManager.GetController(selectedId);

            List<object[]> rows = new List<object[]>();
            // When GetController returns null, as for an unknown id, the session loop is skipped
            // and FillData gets an empty list, which clears the grid.
            if (controller != null) {
                // The outer loop runs over sessions, so rows from one session stay together, in
                // the order of the session keys.
                foreach (String sessionUrl in sessions.Keys) {
                    Session session = sessions[sessionUrl];

                    // Data controllers are queried directly. The admin vServer and physical filer
                    // branches below fan out over their children instead.
                    if (controller is ElsatraDataController) {
                        ElsatraDataController dataController = (ElsatraDataController)controller;

                        IDictionary<String, XenAPI.SR> storageRepositories =
                            SRControllerFinder.GetStorageRepositories(session, dataController,
                                SrProtocols.ALL,
                                this.useCachedHosts
                            );

                        foreach (var xenSr in storageRepositories.Values) {
                            // Each row follows the uuid, name, session URL layout that FillData
                            // and the hidden columns expect.
                            rows.Add(new object[] { xenSr.uuid, xenSr.name_label, sessionUrl });
                        }
                    }

                    // An admin vServer has no repositories of its own and is queried through each
                    // data vServer. continue skips the physical filer branch.
                    if (controller is ElsatraAdminVServer) {
                        ElsatraAdminVServer cluster = (ElsatraAdminVServer)controller;
                        if (cluster.DataVServers == null) {
                            continue;
                        }
                        foreach (var vserver in cluster.DataVServers.Values) {
                            IDictionary<string, XenAPI.SR> storageRepositories =
                                SRControllerFinder.GetStorageRepositories(session, vserver,
                                    SrProtocols.ALL,
                                    this.useCachedHosts
                                );

                            foreach (var xenSr in storageRepositories.Values) {
                                rows.Add(new object[] { xenSr.uuid, xenSr.name_label, sessionUrl });
                            }
                        }
                        continue;
                    }

                    // A physical filer is queried through each of its vFilers.
                    if (controller is ElsatraPhysicalFiler) {
                        ElsatraPhysicalFiler filer = (ElsatraPhysicalFiler)controller;
                        foreach (var vfiler in filer.VFilers.Values) {
                            IDictionary<String, XenAPI.SR> storageRepositories =
                                SRControllerFinder.GetStorageRepositories(session, vfiler,
                                    SrProtocols.ALL,
                                    this.useCachedHosts
                                );

                            foreach (var xenSr in storageRepositories.Values) {
                                rows.Add(new object[] { xenSr.uuid, xenSr.name_label, sessionUrl });
                            }
                        }
                    }
                }
            }

            // Called even with no rows, so a controller with no repositories clears the previous
            // list.
            FillData(rows);
            this.storageRepositoriesLoaded = true;
            // Goes back to cached host data after the single uncached load that the refresh button
            // asked for.
            this.useCachedHosts = true;
            Application.UseWaitCursor = false;
        }

        /// <summary>
        /// The format argument adds a plural "s" when more than one row is selected.
        /// </summary>
        private void deleteButton_Click(object sender, EventArgs e) {
            // Example: with two rows selected the resource is formatted with "s", and with one row
            // with an empty string.
            string message = string.Format(
                Resources.Verify_Controller_Removal,
                controllersGrid.SelectedRows.Count > 1 ? "s" : ""
            );
            if (MessageBox.Show(message, Resources.Confirm, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question).Equals(DialogResult.Yes)) {
                delete();
            }
        }

        /// <summary>
        /// Removes the controller by id and the connection info by address for every selected row.
        /// Placeholder rows have an empty id, so only their connection info is removed.
        /// </summary>
        private void delete() {
            Application.UseWaitCursor = true;
			// Each removal raises RemoveEvent. With the handler attached, the grid would be
			// rebuilt while this loop walks its rows. One refresh() runs at the end instead, and
			// then the handler is attached again.
			controllerManager.RemoveEvent -= refreshEvent;
            foreach (DataGridViewRow row in controllersGrid.Rows) {
				if (row.Selected) {
					// Placeholder rows give an empty id here and skip the controller removal
					// below.
					string controllerId = row.Cells["id"].Value.ToString();
                    string connectIpAddr = row.Cells["ControllerAddress"].Value.ToString();
			        bool authenticated = bool.Parse(row.Cells["ControllerAuthenticated"].Value.ToString());

			        if (!string.IsNullOrEmpty(controllerId)) {
				        log.DebugFormat("Deleting controller {0}", connectIpAddr);
				        ElsatraController controller = controllerManager.GetController(controllerId);
				        if (controller != null) {
	                        controllerManager.RemoveController(controller);
				        }
			        }
                    // The connection info is removed for every selected row with an address, so a
                    // controller row loses both its controller and its connection entry.
                    if (!string.IsNullOrEmpty(connectIpAddr)) {
				        log.DebugFormat("Deleting connection info {0}", connectIpAddr);
				        ElsatraConnectionInfo connectionInfo = controllerManager.GetConnectionInfoByIp(connectIpAddr);
				        if (connectionInfo != null) {
	                        controllerManager.RemoveConnectionInfo(connectionInfo);
				        }
			        }
		        }
            }
			Application.UseWaitCursor = false;
            // Rebuilds once after all removals. RemoveEvent is still detached, so this is the only
            // rebuild.
            refresh();
			// Reattached after the rebuild, so later removals made elsewhere update the grid
			// again.
			controllerManager.RemoveEvent += refreshEvent;
        }

        private void editButton_Click(object sender, EventArgs e) {
            edit();
        }

        /// <summary>
        /// Authenticated rows take the connection info from the live controller. Other rows,
        /// including placeholders, look it up by address. When no info is found, only a debug line
        /// is written.
        /// </summary>
        private void edit() {
            // Only the first selected row is read. The edit button is enabled only with exactly
            // one row selected.
            string controllerId = controllersGrid.SelectedRows[0].Cells["id"].Value.ToString();
            string connectIpAddr = controllersGrid.SelectedRows[0].Cells["ControllerAddress"].Value.ToString();
            // The Authenticated cell holds the bool stored by refresh(). Its ToString text is True
            // or False, which bool.Parse reads back.
            bool authenticated = bool.Parse(controllersGrid.SelectedRows[0].Cells["ControllerAuthenticated"].Value.ToString());
            ElsatraConnectionInfo connectionInfo = null;

            if (authenticated) {
				ElsatraController controller = controllerManager.GetController(controllerId);
                if (controller != null) {
				    connectionInfo = controller.ConnectionInfo;
                }
			} else {
                connectionInfo = controllerManager.GetConnectionInfoByIp(connectIpAddr);
			}
			if (connectionInfo != null) {
	            // The wizard gets the row id, which is empty for a placeholder row.
	            ControllerWizard wizard = new ControllerWizard(controllerId, connectionInfo);
				wizard.show();
			} else {
                log.Debug("Connection info for " + connectIpAddr + " is null");
			}
        }

        /// <summary>
        /// Closing is refused while discovery progress is visible.
        /// </summary>
        private void StorageControllers_FormClosing(object sender, FormClosingEventArgs e) {
            if (progressBar1.Visible) {
                // Cancelling the closing event keeps the form open until refreshEvent hides the
                // bar at the end of discovery.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Each lookup step that fails returns early. The details stay cleared, and the wait cursor
        /// is turned off before each return.
        /// </summary>
        private void loadStorageRepositoryDetails() {
            // Clear out last row selection
            clearDetails();
            // While FillData runs, the flag is set, so the SelectionChanged events raised by its
            // Rows.Clear and Rows.Add stop here after the panes are cleared.
            if (this.loadingStorageRepositories || this.storageRepositoriesGrid.SelectedRows.Count == 0) {
                return;
            }
            Application.UseWaitCursor = true;
            // Both hidden columns are filled by FillData. The session URL must be a key of
            // sessions for the lookup below.
            String currentUuid = storageRepositoriesGrid.SelectedRows[0].Cells["srUuid"].Value.ToString();
            String currentSessionUrl = storageRepositoriesGrid.SelectedRows[0].Cells["srSessionUrl"].Value.ToString();
            Session currentSession = sessions[currentSessionUrl];

            // The finder maps the SR UUID seen in this session to one of the manager's data
            // controllers. Null means no known controller backs this SR.
            ElsatraDataController controller = SRControllerFinder.GetController(this.controllerManager,
                currentSession, currentUuid);
            if (controller == null) {
                Application.UseWaitCursor = false;
                return;
            }

            // Two XenAPI calls: one turns the UUID into a reference and one fetches the full
            // record. The record's type, sizes, utilisation and PBDs are used below.
            XenAPI.SR xenSr = XenAPI.SR.get_record(currentSession, SR.get_by_uuid(currentSession, currentUuid));
            var srType = xenSr.type;
            // SR types are lower case, so the unknown marker is lowered before the comparison.
            if (srType.Equals(Resources.Unknown.ToLower())) {
                Application.UseWaitCursor = false;
                log.Debug("Unknown SR type: " + xenSr.type);
                return;
            }

            bool found;
            // found reports whether the volume was matched from data the controller already holds.
            // False triggers the one-time update below.
            var volumeName = SRControllerFinder.GetVolumeName(this.controllerManager, controller, currentSession, 
                                currentUuid, out found);
            ElsatraVolume volume = null;
            if (volumeName != null) {
                // A volume the finder could not match is fetched from the controller once per
                // name. If it is still absent, volume stays null and nothing is shown.
                if (!found && !this.updatedVolumes.Contains(volumeName)) {
                    this.controllerManager.UpdateVolume(controller, volumeName, true);
                    this.updatedVolumes.Add(volumeName);
                }
                // Read after the possible update, so a volume that UpdateVolume fetched is picked
                // up.
                volume = controller.Volumes.ContainsKey(volumeName) ? controller.Volumes[volumeName] : null;
            }

            if (volume == null) {
                log.DebugFormat("Volume is null for SR UUID {0} in controller {1}",
                    currentUuid, controller.Name);
                Application.UseWaitCursor = false;
                return;
            }

            ElsatraAggregate aggr = null;
            ElsatraLun lun = null;

            // A LUN applies only to lvmohba and lvmoiscsi repositories. NFS repositories show
            // volume data only.
            if (srType.Equals(Resources.lvmohba) || srType.Equals(Resources.lvmoiscsi)) {
                bool assume;
                var lunPath = SRControllerFinder.GetLunPath(this.controllerManager, controller, currentSession, currentUuid, out assume);
                // A path that the controller does not hold in Luns leaves lun null, which later
                // disables the LUN group and hides the LUN usage row.
                if (lunPath != null && controller.Luns.ContainsKey(lunPath)) {
                    lun = controller.Luns[lunPath];
                    if (lun != null && !this.updatedLuns.Contains(lunPath)) {
                        this.controllerManager.UpdateLun(controller, lun.Path, false);
                        this.updatedLuns.Add(lunPath);

                        // Read again after UpdateLun, which may replace the dictionary entry.
                        lun = controller.Luns[lun.Path];
                    }
                }
            }

            // A vFiler's aggregates live on its physical filer, so the volume's aggregate name is
            // resolved there.
            if (controller is ElsatraVFiler) {
                ElsatraVFiler vFiler = (ElsatraVFiler)controller;
                ElsatraPhysicalFiler filer = (ElsatraPhysicalFiler)vFiler.PhysicalFiler;
                // A vFiler with no physical filer leaves aggr null, which loadCapacityDetails
                // shows as N/A.
                if (filer != null) {
                    aggr = filer.Aggregates[volume.ContainingAggregateName];
                }
            } else {
                // Other controllers resolve the aggregate in their own Aggregates map.
                aggr = controller.Aggregates[volume.ContainingAggregateName];
            }

            // Every earlier return leaves all panes as clearDetails set them. From here on, all
            // five loaders fill their own labels.
            loadStorageRepositoryDetails(controller.Name, xenSr, currentSession);
            loadHosts(currentUuid);
            loadVolumeDetails(volume);
            // A null LUN here disables the LUN group.
            loadLunDetails(lun);
            loadCapacityDetails(xenSr, volume, aggr, lun);

            Application.UseWaitCursor = false;
        }

        /// <summary>
        /// Each label is repainted at once because the caller goes on to make remote calls on the
        /// UI thread. The LUN usage row is hidden until loadCapacityDetails shows it.
        /// </summary>
        private void clearDetails() {
            srControllerLabel.Text = "";
            srControllerLabel.Refresh();
            srTypeLabel.Text = "";
            srTypeLabel.Refresh();
            srStatusLabel.Text = "";
            srStatusLabel.Refresh();
            srSizeLabel.Text = "";
            srSizeLabel.Refresh();
            // The host list is part of the cleared state, and only loadHosts fills it again.
            hostsList.Items.Clear();
            hostsList.Refresh();
            srCapacityPercentage.Text = "";
            srCapacityPercentage.Refresh();
            volumeCapacityPercentage.Text = "";
            volumeCapacityPercentage.Refresh();
            aggregateCapacityPercentage.Text = "";
            aggregateCapacityPercentage.Refresh();
            lunCapacityPercentage.Text = "";
            // Hidden, not just emptied, because loadCapacityDetails shows this row only for block
            // repositories that have a LUN.
            lunCapacityPercentage.Visible = false;
            lunCapacityPercentage.Refresh();
            lunCapacityLabel.Visible = false;
            volumeNameLabel.Text = "";
            volumeNameLabel.Refresh();
            volumeStatusLabel.Text = "";
            volumeStatusLabel.Refresh();
            volumeTypeLabel.Text = "";
            volumeTypeLabel.Refresh();
            spaceGuaranteeLabel.Text = "";
            spaceGuaranteeLabel.Refresh();
            aggregateLabel.Text = "";
            aggregateLabel.Refresh();
            snapshotReserveLabel.Text = "";
            snapshotReserveLabel.Refresh();
            autoGrowLabel.Text = "";
            autoGrowLabel.Refresh();
            maxAutoGrowLabel.Text = "";
            maxAutoGrowLabel.Refresh();
            fractionalReserveLabel.Text = "";
            fractionalReserveLabel.Refresh();
            lunNameLabel.Text = "";
            lunNameLabel.Refresh();
            lunPathLabel.Text = "";
            lunPathLabel.Refresh();
            lunSerialNumberLabel.Text = "";
            lunSerialNumberLabel.Refresh();
            lunMaxResizeLabel.Text = "";
            lunMaxResizeLabel.Refresh();
            lunSpaceReservationLabel.Text = "";
            lunSpaceReservationLabel.Refresh();
            lunTypeLabel.Text = "";
            lunTypeLabel.Refresh();

        }
        /**
         * Loads up information from the Xen API.
         */
        private void loadStorageRepositoryDetails(string name, XenAPI.SR xenSr, Session session) {
            // Storage Repository details
            this.srControllerLabel.Text = name;
            // Only nfs and lvmoiscsi are named. Every other type, including lvmohba, is labelled
            // FC.
            if (xenSr.type.Equals(Resources.nfs.ToLower())) {
                // The nfs resource is lowered before the comparison, while lvmoiscsi is compared
                // as stored.
                this.srTypeLabel.Text = Resources.nfs;
            } else if (xenSr.type.Equals(Resources.lvmoiscsi)) {
                this.srTypeLabel.Text = Resources.iscsi;
            } else {
                this.srTypeLabel.Text = Resources.fc;
            }

            // physical_size is a byte count in the XenAPI SR record. getAdjustedValue picks MB, GB
            // or TB for it.
            this.srSizeLabel.Text = getAdjustedValue(xenSr.physical_size);

            var enabled = Resources.Enabled;
            List<XenRef<PBD>> PBDs = xenSr.PBDs;
            // One API call per PBD. Any PBD that is not attached marks the SR disabled. An SR with
            // no PBDs shows as enabled.
            foreach (var pbd in PBDs) {
                // Each check is a separate XenAPI call made on the UI thread.
                if (!PBD.get_currently_attached(session, pbd)) {
                    // Stops at the first detached PBD, and the remaining PBDs are not queried.
                    enabled = Resources.Disabled;
                    break;
                }
            }
            this.srStatusLabel.Text = enabled;
        }

        /// <summary>
        /// Lists each host whose repositories include this UUID, once per host name. The list
        /// control sorts the names in ascending order.
        /// </summary>
        private void loadHosts(string srUuid) {
            // The set removes duplicate names, for example when two entries in the host map share
            // a name or a host lists the SR twice.
            HashSet<string> visibleHosts = new System.Collections.Generic.HashSet<string> ();
            foreach (XenHost host in hosts.Values){
                foreach (StorageRepository xenSr in host.StorageRepositories) {
                    if (xenSr.Uuid.Equals(srUuid) && !visibleHosts.Contains(host.Name)) {
                        visibleHosts.Add(host.Name);
                    }
                }     
            }

            foreach (var name in visibleHosts) {
                hostsList.Items.Add(name);
            }
            // Sizes the single column to the longest host name.
            hostsList.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }

        /// <summary>
        /// Percentages are truncated toward zero. For example, used 30 of 120 gives 25%, and 2 of 3
        /// gives 66%, not 67%.
        /// </summary>
        private void loadCapacityDetails(XenAPI.SR xenSr, ElsatraVolume volume, ElsatraAggregate aggr,
                ElsatraLun lun) {

            // The LUN row is shown only for block repositories that have a LUN.
            if (lun != null && (xenSr.type.Equals(Resources.lvmoiscsi) || xenSr.type.Equals(Resources.lvmohba))) {
                // Shown only here. clearDetails hides the row again before every load.
                lunCapacityPercentage.Visible = true;
                lunCapacityLabel.Visible = true;
                // Multiplying by 100.0 first makes the division floating point even when both
                // sizes are integers. For example, 1 of 8 gives 12.5, shown as 12%.
                var percentage = (int)(100.0 * lun.UsedSize / lun.TotalSize);
                lunCapacityPercentage.Text = percentage + "%";
                lunCapacityPercentage.Refresh();
            }
            // physical_utilisation and physical_size come from the same SR record used for the
            // size label.
            int srPercentage = (int)(100.0 * xenSr.physical_utilisation / xenSr.physical_size);
            int volumePercentage = (int)(100.0 * volume.UsedSize / volume.TotalSize);
            // -1 marks a missing aggregate, so the single negative test below also covers it.
            int aggrPercentage = aggr == null ? -1 : (int)(100.0 * aggr.UsedSize / aggr.TotalSize);

            this.srCapacityPercentage.Text = srPercentage + "%";
            this.srCapacityPercentage.Refresh();
            this.volumeCapacityPercentage.Text = volumePercentage + "%";
            this.volumeCapacityPercentage.Refresh();
            // A missing aggregate, or a negative result from a negative used or total size, is
            // shown as N/A.
            if (aggrPercentage < 0) {
                this.aggregateCapacityPercentage.Text = Resources.NA;
            } else {
                this.aggregateCapacityPercentage.Text = aggrPercentage + "%";
            }
            this.aggregateCapacityPercentage.Refresh();
        }

        /// <summary>
        /// Any enum value that is not listed in a switch shows as unknown.
        /// </summary>
        private void loadVolumeDetails(ElsatraVolume volume) {
            // Volume details
            this.volumeNameLabel.Text = volume.Name;
            this.volumeNameLabel.Refresh();

            switch (volume.State) {
                case ElsatraVolume.States.ONLINE:
                    this.volumeStatusLabel.Text = Resources.Online;
                    break;
                case ElsatraVolume.States.OFFLINE:
                    this.volumeStatusLabel.Text = Resources.Offline;
                    break;
                case ElsatraVolume.States.RESTRICTED:
                    this.volumeStatusLabel.Text = Resources.Restricted;
                    break;
                default:
                    this.volumeStatusLabel.Text = Resources.Unknown;
                    break;
            }
            this.volumeStatusLabel.Refresh();

            switch (volume.Type) {
                case ElsatraVolume.Types.FLEX:
                    this.volumeTypeLabel.Text = Resources.FlexibleVolume;
                    break;
                case ElsatraVolume.Types.TRAD:
                    this.volumeTypeLabel.Text = Resources.TraditionalVolume;
                    break;
                default:
                    this.volumeTypeLabel.Text = Resources.Unknown;
                    break;
            }
            this.volumeTypeLabel.Refresh();

            switch (volume.SpaceGuarantee) {
                case ElsatraVolume.SpaceGuarantees.FILE:
                    this.spaceGuaranteeLabel.Text = Resources.SpaceGuaranteeFile;
                    break;
                case ElsatraVolume.SpaceGuarantees.VOLUME:
                    this.spaceGuaranteeLabel.Text = Resources.SpaceGuaranteeVolume;
                    break;
                case ElsatraVolume.SpaceGuarantees.PARTIAL:
                    this.spaceGuaranteeLabel.Text = Resources.SpaceGuaranteePartial;
                    break;
                case ElsatraVolume.SpaceGuarantees.NONE:
                    this.spaceGuaranteeLabel.Text = Resources.SpaceGuaranteeNone;
                    break;
                default:
                    this.spaceGuaranteeLabel.Text = Resources.Unknown;
                    break;
            }
            this.spaceGuaranteeLabel.Refresh();

            this.aggregateLabel.Text = volume.ContainingAggregateName;
            this.aggregateLabel.Refresh();

            // Percentage fields show the raw value with a % sign, with no rounding or scaling.
            this.snapshotReserveLabel.Text = volume.SnapshotReservePercentage + "%";
            this.snapshotReserveLabel.Refresh();

            this.autoGrowLabel.Text = volume.IsAutoSizeEnabled ? Resources.Yes : Resources.No;
            this.autoGrowLabel.Refresh();

            // AutoSizeMaximum is treated as a byte count and goes through the same MB, GB or TB
            // choice as the SR size.
            this.maxAutoGrowLabel.Text = getAdjustedValue(volume.AutoSizeMaximum);
            this.maxAutoGrowLabel.Refresh();

            this.fractionalReserveLabel.Text = volume.FractionalReservePercentage + "%";
            this.fractionalReserveLabel.Refresh();
        }

        /// <summary>
        /// Sets only the LUN group's enabled state and labels. The LUN usage percentage is set in
        /// loadCapacityDetails.
        /// </summary>
        private void loadLunDetails(ElsatraLun lun) {
            // A null LUN disables the group and leaves the labels cleared by clearDetails.
            if (lun == null) {
                this.lunGroup.Enabled = false;
                return;
            }

            this.lunGroup.Enabled = true;
            this.lunNameLabel.Text = lun.Name;
            this.lunNameLabel.Refresh();
            this.lunPathLabel.Text = lun.Path;
            this.lunPathLabel.Refresh();
            this.lunSerialNumberLabel.Text = lun.SerialNumber;
            this.lunSerialNumberLabel.Refresh();
            this.lunMaxResizeLabel.Text = getAdjustedValue(lun.MaxResizeSize);
            this.lunMaxResizeLabel.Refresh();
            this.lunSpaceReservationLabel.Text = lun.IsSpaceReserved ? Resources.Yes : Resources.No;
            this.lunSpaceReservationLabel.Refresh();
            // Concatenating with an empty string gives the value's ToString text, and an empty
            // label for a null value.
            this.lunTypeLabel.Text = lun.MultiProtocolType + "";
            this.lunTypeLabel.Refresh();
        }

        /// <summary>
        /// Loads the repository list on a worker thread. FillData marshals back to the UI, and
        /// populateStorageRepositories turns off the wait cursor.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, EventArgs e) {
            // Only the repository tab loads on a switch. The pass-through grid is refreshed by
            // controller selection changes.
            if (tabControl.SelectedIndex == 1) {
                Application.UseWaitCursor = true;
                clearDetails();
                // A new thread for each switch to this tab. It is not joined, so the UI keeps
                // handling events while SRs are queried.
                Thread populateSrs = new Thread(new ThreadStart(populateStorageRepositories));
                populateSrs.Start();
            }
        }

        /// <summary>
        /// Picks the largest unit that keeps the value at or above one, with two decimals. For
        /// example, a size that converts to 512 MB gives "512.00 MB", and exactly 1 GB gives "1.00
        /// GB".
        /// </summary>
        private string getAdjustedValue(double value) {
            // The first test compares the MB value with one GB expressed in MB, so the threshold
            // follows whatever factor Sizes.Convert uses.
            double adjusted = Sizes.Convert(value, AlbeZo.Size.BYTE, AlbeZo.Size.MEGABYTE);
            if (adjusted < Sizes.Convert(1, AlbeZo.Size.GIGABYTE, AlbeZo.Size.MEGABYTE)) {
                return adjusted.ToString("F2") + " " + Resources.MB;
            }

            adjusted = Sizes.Convert(value, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE);
            // The same step one unit up. Values of one TB or more fall through to TB.
            if (adjusted < Sizes.Convert(1, AlbeZo.Size.TERABYTE, AlbeZo.Size.GIGABYTE)) {
                return adjusted.ToString("F2") + " " + Resources.GB;
            }

            adjusted = Sizes.Convert(value, AlbeZo.Size.BYTE, AlbeZo.Size.TERABYTE);
            // There is no larger unit, so very large values still show in TB, for example "2048.00
            // TB".
            return adjusted.ToString("F2") + " " + Resources.TB;
        }

        /// <summary>
        /// Index 1 is the hosts tab, and it is built on the first visit only.
        /// </summary>
        private void mainControl_SelectedIndexChanged(object sender, EventArgs e) {
            // Index 0, the controllers tab, needs no work on a switch.
            switch (mainControl.SelectedIndex) {
                case 1:
                    if (!this.hostInformationLoaded) {
                        loadHostInformation();
                    }
                    break;
            }
        }

        /// <summary>
        /// Validates credentials for every host. For each authenticated host it reads
        /// multipath.conf and iscsid.conf over SSH unless they are already cached. Unauthenticated
        /// hosts show a cross in both settings columns.
        /// </summary>
        private void loadHostInformation() {

            this.hostsGrid.Rows.Clear();
            foreach (var host in hosts.Values) {
                // One credential check per host on every build. The result sets the authentication
                // image and decides whether the SSH reads below run.
                bool authenticated = HostCredentialsUtil.ValidateCredentials(host.Address, host.Username, host.Password);
                // Values follow the designer column order. The hidden xenAuthenticated cell holds
                // the bool that the selection handler parses. xenMixedMode gets no value.
                // Made with its values before it is added: Mono adds a row before setting its values,
                // and the first row's selection event reads its cells.
                DataGridViewRow row = new DataGridViewRow();
                // && short-circuits, so an unauthenticated host gets no SSH call. Memory is
                // converted to GB and rounded up with Math.Ceiling before formatting, so 7.2 GB
                // shows as "8.00".
                row.CreateCells(hostsGrid, new object[] {
                    host.Uuid,
                    host.Name,
                    host.Address,
                    authenticated ? this.CheckImage : this.CrossImage,
                    authenticated,
                    host.CpuCount,
                    Math.Ceiling(Sizes.Convert(host.Memory, AlbeZo.Size.BYTE, AlbeZo.Size.GIGABYTE)).ToString("F2"),
                    host.Version,
                    (authenticated && IsXenHostMultipathConfigured(host)) ? CheckImage : CrossImage,
                    (authenticated && IsXenHostIscsiConfigured(host)) ? CheckImage : CrossImage,
                });
                hostsGrid.Rows.Add(row);
            }
            // Sorts by the visible name column whatever order the host map gave.
            this.hostsGrid.Sort(hostsGrid.Columns["xenName"], ListSortDirection.Ascending);
            // Set only after a full build. An exception above leaves it false, so the next visit
            // to the tab tries again.
            this.hostInformationLoaded = true;
        }

        private void hostsRefreshButton_Click(object sender, EventArgs e) {
            RefreshHosts();
        }

        /// <summary>
        /// Clears the cached config texts so they are read again over SSH. The host map itself is
        /// rebuilt only by refresh().
        /// </summary>
        private void RefreshHosts() {
            Application.UseWaitCursor = true;
            // Reset before the rebuild, and loadHostInformation sets it again when done.
            this.hostInformationLoaded = false;
            hostSettings.Clear();
            loadHostInformation();
            Application.UseWaitCursor = false;
        }

        private void hostEditButton_Click(object sender, EventArgs e) {
            editCredentials();
        }

        /// <summary>
        /// Hosts are looked up by the name shown in xenName, so those names must be keys of the
        /// host map.
        /// </summary>
        private void editCredentials() {

            // Double-click and the edit button both come here, so an empty selection is simply
            // ignored.
            if (hostsGrid.SelectedRows.Count <= 0) {
                return;
            }
            List<XenHost> connections = new List<XenHost>();
            for (int x = 0; x < hostsGrid.SelectedRows.Count; x++) {
                String hostName = hostsGrid.SelectedRows[x].Cells["xenName"].Value.ToString();
                // Hosts are collected in selection order, which is the order the credentials
                // window receives them.
                connections.Add(hosts[hostName]);
            }

            using (HostCredentialsWindow window = new HostCredentialsWindow(connections, this) {
                // Add selected rows
                SelectedHosts = hostsGrid.SelectedRows
            }) {
                window.ShowDialog(this);
            }

            if (DoRefreshHosts) {
                RefreshHosts();
            }
        }

        /// <summary>
        /// Combines the selection: Apply is enabled only when every selected host is authenticated
        /// and shows a cross for that setting.
        /// </summary>
        private void hostsGrid_SelectionChanged(object sender, EventArgs e) {
            // The Apply buttons start disabled, so an empty selection leaves all four off.
            clearHostDetails();
            if (hostsGrid.SelectedRows.Count == 0) {
                return;
            }
            
            DataGridViewRow row = hostsGrid.SelectedRows[0];
            // xenAuthenticated holds the bool placed by loadHostInformation. Its ToString text is
            // True or False, which bool.Parse accepts.
            bool authenticated = bool.Parse(row.Cells["xenAuthenticated"].Value.ToString());
            // Example: with two rows selected, a cross on one and a check on the other give false,
            // so Apply stays disabled. Two crosses give true.
            var multipathMisconfig = hostsGrid.SelectedRows[0].Cells["xenMultipathSettings"].Value.Equals(
                CrossImage);
            var iscsiMisconfig = hostsGrid.SelectedRows[0].Cells["xenIscsiSettings"].Value.Equals(CrossImage);
            for (int x = 1; x < hostsGrid.SelectedRows.Count; x++) {
                authenticated = authenticated && bool.Parse(hostsGrid.SelectedRows[x].Cells["xenAuthenticated"].Value.ToString());
                multipathMisconfig = multipathMisconfig && hostsGrid.SelectedRows[x].Cells["xenMultipathSettings"].Value.Equals(
                    CrossImage);
                iscsiMisconfig = iscsiMisconfig && hostsGrid.SelectedRows[x].Cells["xenIscsiSettings"].Value.Equals(CrossImage);
            }
            loadHostDetails(authenticated, multipathMisconfig, iscsiMisconfig);
        }

        private void clearHostDetails() {
            applyMultipathSettingsButton.Enabled = false;
            applyIscsiSettingsButton.Enabled = false;
            this.btnMultipathApply62.Enabled = false;
            this.btniSCSIApply62.Enabled = false;
        }

        /// <summary>
        /// Both tabs' buttons get the same state whatever the host version. The multipath apply
        /// picks its variant per host.
        /// </summary>
        private void loadHostDetails(bool authenticated, bool multipathMisconf, bool iscsiMisconf) {
            // Example: one authenticated host with a cross under multipath and a check under iSCSI
            // enables only the two multipath Apply buttons.
            applyMultipathSettingsButton.Enabled = multipathMisconf && authenticated;
            applyIscsiSettingsButton.Enabled = iscsiMisconf && authenticated;
            this.btnMultipathApply62.Enabled = multipathMisconf && authenticated;
            this.btniSCSIApply62.Enabled = iscsiMisconf && authenticated;
        }

        /// <summary>
        /// Returns true only when the defaults, blacklist and vendor device blocks all carry the
        /// required keys with the recommended values. Empty SSH output is not cached and is read
        /// again on the next check.
        /// </summary>
        private bool IsXenHostMultipathConfigured(XenHost host) {
            // Creates the two-slot entry on first use. Either check can run first, so both guard
            // the same way.
            if (!hostSettings.ContainsKey(host.Name)) {
                hostSettings[host.Name] = new string[2];
            }

            if (string.IsNullOrEmpty(hostSettings[host.Name][1])) {
                // Slot 1 holds the raw output of cat, which the apply methods rebuild from later.
                hostSettings[host.Name][1] = controllerManager.InvokeSsh(
                    host.Address,
                    host.Username,
                    host.Password,
                    "cat /etc/multipath.conf"
                );
            }
            // host.Version must parse as System.Version with at least major and minor parts. "6"
            // alone makes the constructor throw.
            var xenVersion = new Version(host.Version);
            // Example: "6.1" is below 6.2 and uses the older key set. "6.2" and "7.0" use the
            // newer one.
            var isXenVersionMajor6Minor2Higher = xenVersion >= new Version(6, 2);

            string multipath = hostSettings[host.Name][1];

            // The block is sliced from text with comments removed, so a commented-out key does not
            // count.
            var defaultBlock = GetDefaultBlock(multipath);
            if (isXenVersionMajor6Minor2Higher) {
                // These are substring tests on the whole block, so a key name that appears only
                // inside another line's value still counts as present.
                if (!defaultBlock.Contains("flush_on_last_del")
                    || !defaultBlock.Contains("dev_loss_tmo")
                    || !defaultBlock.Contains("fast_io_fail_tmo"))
                {
                    return false;
                }
            } else {
                if (!defaultBlock.Contains("user_friendly_names")
                    || !defaultBlock.Contains("queue_without_daemon")
                    || !defaultBlock.Contains("flush_on_last_del")
                    || !defaultBlock.Contains("max_fds"))
                {
                    return false;
                }
            }
            // Values are checked by suffix only. A key that is absent passes here and is caught
            // only by the presence test above.
            foreach (var s in defaultBlock.Split('\n')) {
                var value = s.Trim();
                if (!string.IsNullOrEmpty(value)) {
                    // Every key is checked on both version branches, so a pre-6.2 key present in a
                    // 6.2 host's file must still carry its recommended value.
                    if (value.StartsWith("user_friendly_names") && !value.EndsWith(Resources.user_friendly_names)) {
                        return false;
                    }
                    if (value.StartsWith("queue_without_daemon") && !value.EndsWith(Resources.queue_without_daemon)) {
                        return false;
                    }
                    if (value.StartsWith("flush_on_last_del") && !value.EndsWith(Resources.flush_on_last_del)) {
                        return false;
                    }
                    if (value.StartsWith("max_fds") && !value.EndsWith(Resources.max_fds)) {
                        return false;
                    }
                    if (value.StartsWith("dev_loss_tmo") && !value.EndsWith(Resources.dev_loss_tmo)) {
                        return false;
                    }
                    if (value.StartsWith("fast_io_fail_tmo") && !value.EndsWith(Resources.fast_io_fail_tmo)) {
                        return false;
                    }
                }
            }

            // The blacklist needs at least one devnode line, and every devnode line must end with
            // one of the three recommended patterns.
            var blacklistBlock = GetBlacklistBlock(multipath);
            // Lines that do not start with devnode are not examined.
            if (!blacklistBlock.Contains("devnode")) {
                return false;
            }
            foreach (var s in blacklistBlock.Split('\n')) {
                var value = s.Trim();
                // The trimmed line is tested, so indentation does not matter.
                if (!string.IsNullOrEmpty(value) && value.StartsWith("devnode")
                    && !value.EndsWith(Resources.devnode_1)
                    && !value.EndsWith(Resources.devnode_2)
                    && !value.EndsWith(Resources.devnode_3)) {
                    return false;
                }
            }

            // Uses the 6.2 key set from version 6.2 on, and the older key set below 6.2.
            var galdaLorBlock = GetGaldaLorBlock(multipath);
            // An empty block, from a missing vendor entry, fails the first Contains test on either
            // branch.
            if (isXenVersionMajor6Minor2Higher) {
                if (!galdaLorBlock.Contains("product")
                    || !galdaLorBlock.Contains("prio")
                    || !galdaLorBlock.Contains("hardware_handler"))
                {
                    return false;
                }
            } else {
                if (!galdaLorBlock.Contains("product")
                    || !galdaLorBlock.Contains("path_grouping_policy")
                    || !galdaLorBlock.Contains("features")
                    || !galdaLorBlock.Contains("prio_callout")
                    || !galdaLorBlock.Contains("path_checker")
                    || !galdaLorBlock.Contains("failback")
                    || !galdaLorBlock.Contains("hardware_handler")
                    || !galdaLorBlock.Contains("rr_weight")
                    || !galdaLorBlock.Contains("rr_min_io")
                    || !galdaLorBlock.Contains("getuid_callout"))
                {
                    return false;
                }
            }
            // The value tests run on every line of the vendor slice, whichever presence branch
            // passed above.
            foreach (var s in galdaLorBlock.Split('\n')) {
                var value = s.Trim();
                if (!string.IsNullOrEmpty(value)) {
                    // The product value is checked against Resources.product below 6.2 and against
                    // Resources.product_xs_62 from 6.2 on. Each test applies to one version range
                    // only.
                    if (value.StartsWith("product")
                        && !value.EndsWith(Resources.product)
                        && !isXenVersionMajor6Minor2Higher) {
                        return false;
                    }
                    if (value.StartsWith("product")
                        && !value.EndsWith(Resources.product_xs_62)) {
                        if (isXenVersionMajor6Minor2Higher) {
                            return false;
                        }
                    }
                    // The trailing space keeps prio_callout lines out of this test.
                    if (value.StartsWith("prio ") && !value.EndsWith(Resources.prio)) {
                        return false;
                    }
                    if (value.StartsWith("path_grouping_policy") && !value.EndsWith(Resources.path_grouping_policy)) {
                        return false;
                    }
                    if (value.StartsWith("features") && !value.EndsWith(Resources.features)) {
                        return false;
                    }
                    if (value.StartsWith("prio_callout") && !value.EndsWith(Resources.prio_callout)) {
                        return false;
                    }
                    if (value.StartsWith("path_checker") && !value.EndsWith(Resources.path_checker)) {
                        return false;
                    }
                    if (value.StartsWith("failback") && !value.EndsWith(Resources.failback)) {
                        return false;
                    }
                    if (value.StartsWith("hardware_handler") && !value.EndsWith(Resources.hardware_handler)) {
                        return false;
                    }
                    if (value.StartsWith("rr_weight") && !value.EndsWith(Resources.rr_weight)) {
                        return false;
                    }
                    if (value.StartsWith("rr_min_io") && !value.EndsWith(Resources.rr_min_io)) {
                        return false;
                    }
                    if (value.StartsWith("getuid_callout") && !value.EndsWith(Resources.getuid_callout)) {
                        return false;
                    }
                }
            }
            
            // Reached only when all three blocks have passed their presence and value tests.
            return true;
        }

        /// <summary>
        /// Needs both node.startup and node.session.timeo.replacement_timeout as uncommented lines,
        /// and every such line must end with the recommended value. Comment lines are ignored.
        /// </summary>
        private bool IsXenHostIscsiConfigured(XenHost host) {
            if (!hostSettings.ContainsKey(host.Name)) {
                hostSettings[host.Name] = new string[2];
            }

            if (string.IsNullOrEmpty(hostSettings[host.Name][0])) {
                // Slot 0 holds the raw iscsid.conf text, read once for each fill of the cache.
                hostSettings[host.Name][0] = controllerManager.InvokeSsh(
                    host.Address,
                    host.Username,
                    host.Password,
                    "cat /etc/iscsi/iscsid.conf"
                );
            }

            string iscsi = hostSettings[host.Name][0];

            bool foundStartupSetting = false;
            bool foundSessionMinimum = false;
            // Example: a line with the key followed by exactly the recommended value passes. "#
            // node.startup = anything" is skipped as a comment.
            foreach (var s in iscsi.Split('\n')) {
                var value = s.Trim();
                // Leading whitespace is trimmed before the prefix test, so an indented key still
                // counts.
                if (!string.IsNullOrEmpty(value) && !value.StartsWith("#")) {
                    if (value.StartsWith("node.startup")) {
                        // The suffix test runs on the raw line, not the trimmed one, so trailing
                        // whitespace makes it fail.
                        if (!s.EndsWith(Resources.node_startup)) {
                            return false;
                        }
                        // Every node.startup line is checked, and any one that does not match
                        // fails the whole check.
                        foundStartupSetting = true;
                    } else if (value.StartsWith("node.session.timeo.replacement_timeout")) {
                        if (!s.EndsWith(Resources.node_session_timeo_replacement_timeout)) {
                            return false;
                        }
                        foundSessionMinimum = true;
                    }
                }
            }

            // Both flags must be set, so a file missing either key fails even if the other one is
            // correct.
            if (!foundStartupSetting || !foundSessionMinimum) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the text from the first "defaults" up to and including the first "}" after it,
        /// after comments and blank lines are removed. It is empty when the keyword is absent. When
        /// no "}" follows, IndexOf gives -1, and Substring(0, 0) also yields an empty block.
        /// </summary>
        private static string GetDefaultBlock(string multipath) {
            // Comments are stripped first, so the word defaults inside a comment cannot start the
            // block.
            multipath = RemoveCommentsAndWhitespace(multipath);

            String defaultBlock = string.Empty;
            if (multipath.Contains("defaults")) {
                // Example: for "a\ndefaults {\nx y\n}\nb\n" the slice is "defaults {\nx y\n}".
                defaultBlock = multipath.Substring(multipath.IndexOf("defaults"));
                defaultBlock = defaultBlock.Substring(0, defaultBlock.IndexOf("}") + 1);
            }

            return defaultBlock;
        }

        /// <summary>
        /// Same slicing as GetDefaultBlock, keyed on the first "blacklist".
        /// </summary>
        private static string GetBlacklistBlock(string multipath) {
            multipath = RemoveCommentsAndWhitespace(multipath);

            String blacklistBlock = string.Empty;
            if (multipath.Contains("blacklist")) {
                blacklistBlock = multipath.Substring(multipath.IndexOf("blacklist"));
                blacklistBlock = blacklistBlock.Substring(0, blacklistBlock.IndexOf("}") + 1);
            }

            return blacklistBlock;
        }

        /// <summary>
        /// Matches the vendor line literally, with quotes and a single space. The block ends at the
        /// first "}", which closes the device entry and not the surrounding devices section.
        /// </summary>
        /// <summary>
        /// Puts the device block right after the first "{" that follows "devices", or adds a devices
        /// section holding it when the text has none.
        /// </summary>
        private static string InsertDeviceBlock(string text, string deviceBlock) {
            // The block is framed by newlines so it sits on its own lines inside the braces.
            var toAppend = "\n" + deviceBlock + "\n";
            if (text.IndexOf("devices") < 0) {
                // Example: text "x" with block "B" becomes "x\n\ndevices {\nB\n}\n".
                return text + "\n\ndevices {" + toAppend + "}\n";
            }
            var devicesIndex = text.IndexOf("devices") + "devices".Length;
            // Searching from the end of the keyword finds the brace that opens that section.
            var devicesOpenBracketIndex = text.IndexOf("{", devicesIndex) + "{".Length;
            return text.Insert(devicesOpenBracketIndex, toAppend);
        }

        /// <summary>
        /// The configuration check tests keys against this slice. The apply methods call it on the
        /// rebuilt text to decide whether InsertDeviceBlock must add the vendor entry.
        /// </summary>
        private static string GetGaldaLorBlock(string multipath) {
            multipath = RemoveCommentsAndWhitespace(multipath);

            String galdaLorBlock = string.Empty;
            if (multipath.Contains("vendor \"GALDALOR\"")) {
                galdaLorBlock = multipath.Substring(multipath.IndexOf("vendor \"GALDALOR\""));
                galdaLorBlock = galdaLorBlock.Substring(0, galdaLorBlock.IndexOf("}") + 1);
            }

            return galdaLorBlock;
        }

        /// <summary>
        /// Trims each line, drops blank lines and lines starting with "#", and joins the rest with
        /// "\n". A comment after a value on the same line is kept. For example, "  # x\n  a b
        /// \n\n" becomes "a b\n".
        /// </summary>
        private static string RemoveCommentsAndWhitespace(string text) {
            StringBuilder sb = new StringBuilder();
            foreach (var s in text.Split('\n')) {
                var value = s.Trim();
                // Lines are split on \n only, and Trim removes a trailing \r left by CRLF text.
                if (!string.IsNullOrEmpty(value) && !value.StartsWith("#")) {
                    sb.Append(value).Append("\n");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// POSIX single-quoting: each ' becomes '\'' (close, escaped quote, reopen). For example,
        /// it's becomes 'it'\''s'. Newlines pass through literally inside the quotes.
        /// </summary>
        private static string QuoteForShell(string text) {
            return "'" + text.Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Rebuilds iscsid.conf from the text cached at the last check, so changes made on the host
        /// since then are overwritten. Comment lines are dropped. Any line containing a key is
        /// replaced with the recommended line, and keys missing from the file are not added.
        /// </summary>
        private void applyIscsiSettings(XenHost host) {
            // Reads the slot filled by IsXenHostIscsiConfigured. The Apply button is enabled only
            // for hosts that went through that check.
            string iscsi = hostSettings[host.Name][0];

            StringBuilder sb = new StringBuilder();
            foreach (var s in iscsi.Split('\n')) {
                var value = s.Trim();
                // Unlike the check, blank lines are kept. Every kept line is written trimmed, so
                // indentation is lost.
                if (!value.StartsWith("#")) {
                    // Example: an uncommented "node.startup = other" line becomes "node.startup =
                    // " followed by the resource value.
                    if (value.Contains("node.startup")) {
                        value = "node.startup = " + Resources.node_startup;
                    } else if (value.Contains("node.session.timeo.replacement_timeout")) {
                        value = "node.session.timeo.replacement_timeout = " + Resources.node_session_timeo_replacement_timeout;
                    }
                    sb.Append(value).Append('\n');
                }
            }
            String text = sb.ToString();
            // Quoting lets the whole multi-line text reach echo as a single argument.
            text = QuoteForShell(text);

            // The redirect replaces the whole file. The SSH output is only logged.
            string command = string.Format("echo {0} > /etc/iscsi/iscsid.conf", text);
            var result = controllerManager.InvokeSsh(
                host.Address,
                host.Username,
                host.Password,
                command
            );
            log.Debug(result);
        }

        /// <summary>
        /// Below 6.2 uses the pre-6.2 resources, otherwise the 6.2 ones. Any exception from either
        /// path lands in this catch, not only a version parse failure, and is only logged, so
        /// nothing is written for that host.
        /// </summary>
        private void applyMultipathSettings(XenHost host) {
            try {
                // The same parse as in IsXenHostMultipathConfigured, so the rewrite chosen matches
                // the key set that check used.
                var xenVersion = new Version(host.Version);
                if (xenVersion < new Version(6, 2)) {
                    // 6.0 & 6.1
                    this.applyMultipathSettingsPre62(host);
                } else {
                    // 6.2, 6.5, 7.0
                    this.applyMultipathSettingsPost62(host);
                }
            } catch (Exception) {
                log.Error("unable to parse Version");
            }
        }

        /// <summary>
        /// Copies the cached multipath.conf but swaps each defaults, blacklist and vendor device
        /// block for the recommended text. Original lines are skipped from the block's first line
        /// through the next line that starts with "}". Comment lines are dropped, and blank lines
        /// are kept.
        /// </summary>
        private void applyMultipathSettingsPre62(XenHost host) {
            // Slot 1 was filled by IsXenHostMultipathConfigured when the host was listed as
            // authenticated.
            string multipath = hostSettings[host.Name][1];

            StringBuilder sb = new StringBuilder();
            bool skip = false;
            foreach (var s in multipath.Split('\n')) {
                var value = s.Trim();
                // Blank lines match none of the tests below and are copied as they are.
                if (value.StartsWith("#") == false) {
                    // Example: "defaults {\n  a b\n}" is replaced by the defaults resource. The
                    // inner line is skipped and the closing brace is dropped.
                    if (value.StartsWith("defaults")) {
                        skip = true;
                        sb.Append(Resources.multipath_defaults_block).Append("\n");
                    } else if (value.StartsWith("blacklist")) {
                        skip = true;
                        sb.Append(Resources.multipath_blacklist_block).Append("\n");
                    } else if (value.Contains("vendor \"GALDALOR\"")) {
                        skip = true;
                        // An existing device entry is replaced with the snippet resource. A
                        // missing one gets the full block resource, inserted below.
                        sb.Append(Resources.multipath_device_alua_snippet).Append("\n");
                    } else if (value.StartsWith("}")) {
                        // Only the "}" that ends a replaced block is dropped. Other closing
                        // braces, such as the one closing devices, are copied.
                        if (skip) {
                            skip = false;
                            continue;
                        }
                    }
                    if (skip == false) {
                        // The raw line is copied, so its original indentation is kept.
                        sb.Append(s).Append('\n');
                    }
                }
            }
            // Blocks still missing after the pass are appended. The vendor entry goes into the
            // devices section (InsertDeviceBlock).
            String text = sb.ToString();
            // Each slice check runs on the rebuilt text, so a block written in the pass above is
            // not added a second time.
            if (string.IsNullOrEmpty(GetBlacklistBlock(text))) {
                text += "\n\n" + Resources.multipath_blacklist_block;
            }
            if (string.IsNullOrEmpty(GetDefaultBlock(text))) {
                text += "\n\n" + Resources.multipath_defaults_block;
            }
            if (string.IsNullOrEmpty(GetGaldaLorBlock(text))) {
                // A missing vendor entry goes into the devices section, not at the end of the
                // file.
                text = InsertDeviceBlock(text, Resources.multipath_device_alua_block);
            }
            text = QuoteForShell(text);

            // The echoed text replaces the whole file. The caller has copied it to a .bak file
            // first.
            string command = string.Format("echo {0} > /etc/multipath.conf", text);
            var result = controllerManager.InvokeSsh(
                host.Address,
                host.Username,
                host.Password,
                command
            );
            log.Debug(result);
        }

        /// <summary>
        /// Same as the pre-6.2 rewrite with the 6.2 resources, except that blank lines are dropped
        /// as well.
        /// </summary>
        private void applyMultipathSettingsPost62(XenHost host) {
            // Reads the same cached slot 1 as the pre-6.2 rewrite.
            string multipath = hostSettings[host.Name][1];

            StringBuilder sb = new StringBuilder();
            bool skip = false;
            foreach (var s in multipath.Split('\n')) {
                var value = s.Trim();
                if (!string.IsNullOrEmpty(value) && !value.StartsWith("#")) {
                    if (value.StartsWith("defaults")) {
                        skip = true;
                        sb.Append(Resources.multipath_defaults_block_xs_62).Append("\n");
                    } else if (value.StartsWith("blacklist")) {
                        skip = true;
                        sb.Append(Resources.multipath_blacklist_block).Append("\n");
                    } else if (value.Contains("vendor \"GALDALOR\"")) {
                        skip = true;
                        // An existing vendor entry gets the 6.2 snippet resource, and a missing
                        // one gets the 6.2 full block added below.
                        sb.Append(Resources.multipath_device_alua_snippet_xs_62).Append("\n");
                    } else if (value.StartsWith("}")) {
                        if (skip) {
                            skip = false;
                            continue;
                        }
                    }
                    if (skip == false) {
                        sb.Append(s).Append('\n');
                    }
                }
            }
            String text = sb.ToString();
            if (string.IsNullOrEmpty(GetBlacklistBlock(text))) {
                text += "\n\n" + Resources.multipath_blacklist_block;
            }
            if (string.IsNullOrEmpty(GetDefaultBlock(text))) {
                // Missing defaults get the 6.2 resource, which carries the key set the 6.2 check
                // requires.
                text += "\n\n" + Resources.multipath_defaults_block_xs_62;
            }
            if (string.IsNullOrEmpty(GetGaldaLorBlock(text))) {
                text = InsertDeviceBlock(text, Resources.multipath_device_alua_block_xs_62);
            }
            text = QuoteForShell(text);

            string command = string.Format("echo {0} > /etc/multipath.conf", text);
            var result = controllerManager.InvokeSsh(
                host.Address,
                host.Username,
                host.Password,
                command
            );
            log.Debug(result);
        }

        /// <summary>
        /// For each selected host: back up iscsid.conf to .bak, then rewrite it. The cell is marked
        /// with the check image without reading the file again.
        /// </summary>
        private void applyIscsiValues_Click(object sender, EventArgs e) {
            // Example: one selected host formats the warning with an empty string, and two or more
            // with "s".
            string message = string.Format(Resources.Iscsi_Warning_Dialog,
                (hostsGrid.SelectedRows.Count == 1 ? "" : "s"));
            DialogResult result = MessageBox.Show(message, Resources.Warning, MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning);
            // Any answer other than OK, including closing the box, returns before any SSH call.
            if (result != DialogResult.OK) {
                return;
            }

            Application.UseWaitCursor = true;

            for (int x = 0; x < hostsGrid.SelectedRows.Count; x++) {
                String hostName = hostsGrid.SelectedRows[x].Cells["xenName"].Value.ToString();
                var host = hosts[hostName];
                // The backup runs before the rewrite, so iscsid.conf.bak holds the file as it was
                // before this apply.
                controllerManager.InvokeSsh(
                    host.Address,
                    host.Username,
                    host.Password,
                    "cp /etc/iscsi/iscsid.conf /etc/iscsi/iscsid.conf.bak"
                );
                applyIscsiSettings(host);
                // The cell now holds the shared CheckImage, so hostsGrid_SelectionChanged no
                // longer counts this host as misconfigured for iSCSI.
                hostsGrid.SelectedRows[x].Cells["xenIscsiSettings"].Value = CheckImage;
            }
            // Clearing the selection disables the Apply buttons through
            // hostsGrid_SelectionChanged.
            hostsGrid.ClearSelection();

            Application.UseWaitCursor = false;
        }

        /// <summary>
        /// Same flow as the iSCSI apply, for multipath.conf. The version choice happens per host
        /// inside applyMultipathSettings.
        /// </summary>
        private void applyMultipathSettingsButton_Click(object sender, EventArgs e) {
            string message = string.Format(Resources.Multipath_Warning_Dialog,
                (hostsGrid.SelectedRows.Count == 1 ? "" : "s"));
            DialogResult result = MessageBox.Show(message, Resources.Warning, MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning);
            if (result != DialogResult.OK) {
                return;
            }

            Application.UseWaitCursor = true;

            for (int x = 0; x < hostsGrid.SelectedRows.Count; x++) {
                String hostName = hostsGrid.SelectedRows[x].Cells["xenName"].Value.ToString();
                var host = hosts[hostName];
                // Backed up to multipath.conf.bak before applyMultipathSettings rewrites the file.
                controllerManager.InvokeSsh(
                    host.Address,
                    host.Username,
                    host.Password,
                    "cp /etc/multipath.conf /etc/multipath.conf.bak"
                );
                applyMultipathSettings(host);
                hostsGrid.SelectedRows[x].Cells["xenMultipathSettings"].Value = CheckImage;
            }
            hostsGrid.ClearSelection();

            Application.UseWaitCursor = false;
        }

        private void hostsGrid_CellDoubleClick(
                object sender, DataGridViewCellEventArgs e) {
            // A double-click anywhere, including on a header cell, opens the credentials window
            // for the current selection.
            editCredentials();
        }

        private void storageRepositoriesGrid_SelectionChanged(object sender, EventArgs e) {
            // Every selection change reloads the details. FillData's flag keeps its own Rows.Clear
            // and Rows.Add from doing so.
            loadStorageRepositoryDetails();
        }

        /// <summary>
        /// The 6.2 tab buttons reuse the same handlers. Which multipath text is written depends on
        /// each host's version, not on the tab.
        /// </summary>
        private void btnMultipathApply62_Click(
                object sender, EventArgs e) {
            // The sender is passed on unchanged, and the shared handlers do not read it.
            this.applyMultipathSettingsButton_Click(sender, e);
        }

        private void btniSCSIApply62_Click(
                object sender, EventArgs e) {
            this.applyIscsiValues_Click(sender, e);
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Detached first, so manager events raised after disposal do not Invoke on a
                // disposed form.
                controllerManager.AddEvent -= refreshEvent;
                controllerManager.RemoveEvent -= refreshEvent;
            }
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Column and control names set here are used as string keys in the code ("id",
        /// "ControllerAddress", "ControllerAuthenticated", "srUuid", "srSessionUrl", "xenName",
        /// "xenAuthenticated", "xenMultipathSettings", "xenIscsiSettings"). Renaming any of them
        /// breaks those lookups.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StorageControllers));
            this.bannerPanel = new System.Windows.Forms.Panel();
            this.banner = new System.Windows.Forms.Label();
            this.mainControl = new System.Windows.Forms.TabControl();
            this.storageControllersTab = new System.Windows.Forms.TabPage();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.passThroughControllersTab = new System.Windows.Forms.TabPage();
            this.passThroughControllersGrid = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.passThroughControllerStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.storageRepositoriesTab = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.hostsList = new System.Windows.Forms.ListView();
            this.hostName = new System.Windows.Forms.ColumnHeader();
            this.storageRepositoriesGrid = new System.Windows.Forms.DataGridView();
            this.srUuid = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.srName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.srSessionUrl = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.srControllerLabel = new System.Windows.Forms.Label();
            this.srSizeLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.srTypeLabel = new System.Windows.Forms.Label();
            this.srStatusLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lunCapacityPercentage = new System.Windows.Forms.Label();
            this.lunCapacityLabel = new System.Windows.Forms.Label();
            this.aggregateCapacityPercentage = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.volumeCapacityPercentage = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.srCapacityPercentage = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.fractionalReserveLabel = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.maxAutoGrowLabel = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.autoGrowLabel = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.snapshotReserveLabel = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.aggregateLabel = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.spaceGuaranteeLabel = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.volumeTypeLabel = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.volumeStatusLabel = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.volumeNameLabel = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lunGroup = new System.Windows.Forms.GroupBox();
            this.lunTypeLabel = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.lunSpaceReservationLabel = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.lunMaxResizeLabel = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.lunSerialNumberLabel = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.lunPathLabel = new System.Windows.Forms.Label();
            this.label27 = new System.Windows.Forms.Label();
            this.lunNameLabel = new System.Windows.Forms.Label();
            this.label29 = new System.Windows.Forms.Label();
            this.controllersGrid = new System.Windows.Forms.DataGridView();
            this.id = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ControllerName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ControllerAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ControllerType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Version = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ControllerUser = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ControllerAuthenticated = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.addButton = new System.Windows.Forms.ToolStripButton();
            this.editButton = new System.Windows.Forms.ToolStripButton();
            this.deleteButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.refreshButton = new System.Windows.Forms.ToolStripButton();
            this.hostsTab = new System.Windows.Forms.TabPage();
            this.hostsPanel = new System.Windows.Forms.Panel();
            this.hostsGrid = new System.Windows.Forms.DataGridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.hostEditButton = new System.Windows.Forms.ToolStripButton();
            this.hostsRefreshButton = new System.Windows.Forms.ToolStripButton();
            this.hostsTabControl = new System.Windows.Forms.TabControl();
            this.recommendedValuesTab = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.applyMultipathSettingsButton = new System.Windows.Forms.Button();
            this.multipathTextBox = new System.Windows.Forms.RichTextBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.iscsiTextBox = new System.Windows.Forms.RichTextBox();
            this.applyIscsiSettingsButton = new System.Windows.Forms.Button();
            this.multipathWarningTextBox = new System.Windows.Forms.RichTextBox();
            this.tabSettings62 = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnMultipathApply62 = new System.Windows.Forms.Button();
            this.txtMultipath62 = new System.Windows.Forms.RichTextBox();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.txtiSCSI62 = new System.Windows.Forms.RichTextBox();
            this.btniSCSIApply62 = new System.Windows.Forms.Button();
            this.txtMultipathWarning62 = new System.Windows.Forms.RichTextBox();
            this.xenUuid = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.xenName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.xenIP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.xenAuthenticatedImage = new System.Windows.Forms.DataGridViewImageColumn();
            this.xenAuthenticated = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.xenCpus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.xenMemory = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.xenVersion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.xenMultipathSettings = new System.Windows.Forms.DataGridViewImageColumn();
            this.xenIscsiSettings = new System.Windows.Forms.DataGridViewImageColumn();
            this.xenMixedMode = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.bannerPanel.SuspendLayout();
            this.mainControl.SuspendLayout();
            this.storageControllersTab.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.passThroughControllersTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.passThroughControllersGrid)).BeginInit();
            this.storageRepositoriesTab.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.storageRepositoriesGrid)).BeginInit();
            this.groupBox5.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.lunGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.controllersGrid)).BeginInit();
            this.toolStrip.SuspendLayout();
            this.hostsTab.SuspendLayout();
            this.hostsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hostsGrid)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.hostsTabControl.SuspendLayout();
            this.recommendedValuesTab.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.tabSettings62.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.SuspendLayout();
            // 
            // bannerPanel
            // 
            this.bannerPanel.BackColor = System.Drawing.Color.White;
            this.bannerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.bannerPanel.Controls.Add(this.banner);
            this.bannerPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.bannerPanel.Location = new System.Drawing.Point(0, 0);
            this.bannerPanel.Name = "bannerPanel";
            this.bannerPanel.Size = new System.Drawing.Size(66, 682);
            this.bannerPanel.TabIndex = 0;
            // 
            // banner
            // 
            this.banner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.banner.Location = new System.Drawing.Point(-3, 440);
            this.banner.Name = "banner";
            this.banner.Size = new System.Drawing.Size(70, 240);
            this.banner.TabIndex = 0;
            // 
            // mainControl
            // 
            this.mainControl.Controls.Add(this.storageControllersTab);
            this.mainControl.Controls.Add(this.hostsTab);
            this.mainControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainControl.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.mainControl.Location = new System.Drawing.Point(66, 0);
            this.mainControl.Multiline = true;
            this.mainControl.Name = "mainControl";
            this.mainControl.SelectedIndex = 0;
            this.mainControl.Size = new System.Drawing.Size(858, 682);
            this.mainControl.TabIndex = 1;
            this.mainControl.SelectedIndexChanged += new System.EventHandler(this.mainControl_SelectedIndexChanged);
            // 
            // storageControllersTab
            // 
            this.storageControllersTab.Controls.Add(this.mainPanel);
            this.storageControllersTab.Location = new System.Drawing.Point(4, 25);
            this.storageControllersTab.Name = "storageControllersTab";
            this.storageControllersTab.Padding = new System.Windows.Forms.Padding(3);
            this.storageControllersTab.Size = new System.Drawing.Size(850, 653);
            this.storageControllersTab.TabIndex = 0;
            this.storageControllersTab.Text = "Storage Controllers";
            this.storageControllersTab.UseVisualStyleBackColor = true;
            // 
            // mainPanel
            // 
            this.mainPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.mainPanel.Controls.Add(this.progressBar1);
            this.mainPanel.Controls.Add(this.tableLayoutPanel1);
            this.mainPanel.Controls.Add(this.toolStrip);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(3, 3);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(844, 647);
            this.mainPanel.TabIndex = 2;
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(118, 1);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(724, 23);
            this.progressBar1.TabIndex = 4;
            this.progressBar1.Visible = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tabControl, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.controllersGrid, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 25);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 55F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 45F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(842, 620);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.passThroughControllersTab);
            this.tabControl.Controls.Add(this.storageRepositoriesTab);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.tabControl.Location = new System.Drawing.Point(3, 344);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(836, 273);
            this.tabControl.TabIndex = 6;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // passThroughControllersTab
            // 
            this.passThroughControllersTab.Controls.Add(this.passThroughControllersGrid);
            this.passThroughControllersTab.Location = new System.Drawing.Point(4, 25);
            this.passThroughControllersTab.Name = "passThroughControllersTab";
            this.passThroughControllersTab.Padding = new System.Windows.Forms.Padding(3);
            this.passThroughControllersTab.Size = new System.Drawing.Size(828, 244);
            this.passThroughControllersTab.TabIndex = 1;
            this.passThroughControllersTab.Text = "Pass-Through Controllers";
            this.passThroughControllersTab.UseVisualStyleBackColor = true;
            // 
            // passThroughControllersGrid
            // 
            this.passThroughControllersGrid.AllowUserToAddRows = false;
            this.passThroughControllersGrid.AllowUserToDeleteRows = false;
            this.passThroughControllersGrid.AllowUserToResizeRows = false;
            this.passThroughControllersGrid.BackgroundColor = System.Drawing.Color.White;
            this.passThroughControllersGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.passThroughControllersGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.passThroughControllersGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn3,
            this.passThroughControllerStatus});
            this.passThroughControllersGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.passThroughControllersGrid.Location = new System.Drawing.Point(3, 3);
            this.passThroughControllersGrid.MultiSelect = false;
            this.passThroughControllersGrid.Name = "passThroughControllersGrid";
            this.passThroughControllersGrid.ReadOnly = true;
            this.passThroughControllersGrid.RowHeadersVisible = false;
            this.passThroughControllersGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.passThroughControllersGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.passThroughControllersGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.passThroughControllersGrid.Size = new System.Drawing.Size(822, 238);
            this.passThroughControllersGrid.TabIndex = 6;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "Name";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 140;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.HeaderText = "Type";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            this.dataGridViewTextBoxColumn3.Width = 140;
            // 
            // passThroughControllerStatus
            // 
            this.passThroughControllerStatus.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.passThroughControllerStatus.HeaderText = "Status";
            this.passThroughControllerStatus.Name = "passThroughControllerStatus";
            this.passThroughControllerStatus.ReadOnly = true;
            // 
            // storageRepositoriesTab
            // 
            this.storageRepositoriesTab.Controls.Add(this.tableLayoutPanel2);
            this.storageRepositoriesTab.Location = new System.Drawing.Point(4, 25);
            this.storageRepositoriesTab.Name = "storageRepositoriesTab";
            this.storageRepositoriesTab.Padding = new System.Windows.Forms.Padding(3);
            this.storageRepositoriesTab.Size = new System.Drawing.Size(828, 244);
            this.storageRepositoriesTab.TabIndex = 4;
            this.storageRepositoriesTab.Text = "Storage Repositories";
            this.storageRepositoriesTab.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 4;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 27F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 28F));
            this.tableLayoutPanel2.Controls.Add(this.groupBox3, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.storageRepositoriesGrid, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.groupBox5, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.groupBox1, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.groupBox4, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.lunGroup, 3, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(822, 238);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.hostsList);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox3.Location = new System.Drawing.Point(3, 122);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(199, 113);
            this.groupBox3.TabIndex = 12;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Hosts";
            // 
            // hostsList
            // 
            this.hostsList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.hostsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.hostName});
            this.hostsList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hostsList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.hostsList.Location = new System.Drawing.Point(3, 17);
            this.hostsList.Name = "hostsList";
            this.hostsList.Size = new System.Drawing.Size(193, 93);
            this.hostsList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.hostsList.TabIndex = 0;
            this.hostsList.TabStop = false;
            this.hostsList.UseCompatibleStateImageBehavior = false;
            this.hostsList.View = System.Windows.Forms.View.Details;
            // 
            // hostName
            // 
            this.hostName.Width = 193;
            // 
            // storageRepositoriesGrid
            // 
            this.storageRepositoriesGrid.AllowUserToAddRows = false;
            this.storageRepositoriesGrid.AllowUserToDeleteRows = false;
            this.storageRepositoriesGrid.AllowUserToResizeRows = false;
            this.storageRepositoriesGrid.BackgroundColor = System.Drawing.Color.White;
            this.storageRepositoriesGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.storageRepositoriesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.storageRepositoriesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.srUuid,
            this.srName,
            this.srSessionUrl});
            this.storageRepositoriesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.storageRepositoriesGrid.Location = new System.Drawing.Point(3, 3);
            this.storageRepositoriesGrid.MultiSelect = false;
            this.storageRepositoriesGrid.Name = "storageRepositoriesGrid";
            this.storageRepositoriesGrid.ReadOnly = true;
            this.storageRepositoriesGrid.RowHeadersVisible = false;
            this.storageRepositoriesGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.storageRepositoriesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.storageRepositoriesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.storageRepositoriesGrid.Size = new System.Drawing.Size(199, 113);
            this.storageRepositoriesGrid.TabIndex = 9;
            this.storageRepositoriesGrid.SelectionChanged += new System.EventHandler(this.storageRepositoriesGrid_SelectionChanged);
            // 
            // srUuid
            // 
            this.srUuid.HeaderText = "UUID";
            this.srUuid.Name = "srUuid";
            this.srUuid.ReadOnly = true;
            this.srUuid.Visible = false;
            // 
            // srName
            // 
            this.srName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.srName.HeaderText = "Name";
            this.srName.Name = "srName";
            this.srName.ReadOnly = true;
            // 
            // srSessionUrl
            // 
            this.srSessionUrl.HeaderText = "Session";
            this.srSessionUrl.Name = "srSessionUrl";
            this.srSessionUrl.ReadOnly = true;
            this.srSessionUrl.Visible = false;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.label1);
            this.groupBox5.Controls.Add(this.srControllerLabel);
            this.groupBox5.Controls.Add(this.srSizeLabel);
            this.groupBox5.Controls.Add(this.label2);
            this.groupBox5.Controls.Add(this.label6);
            this.groupBox5.Controls.Add(this.srTypeLabel);
            this.groupBox5.Controls.Add(this.srStatusLabel);
            this.groupBox5.Controls.Add(this.label3);
            this.groupBox5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox5.Location = new System.Drawing.Point(208, 3);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(158, 113);
            this.groupBox5.TabIndex = 16;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Details";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(23, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 18);
            this.label1.TabIndex = 12;
            this.label1.Text = "Ctrl:";
            // 
            // srControllerLabel
            // 
            this.srControllerLabel.AutoSize = true;
            this.srControllerLabel.Location = new System.Drawing.Point(55, 20);
            this.srControllerLabel.Name = "srControllerLabel";
            this.srControllerLabel.Size = new System.Drawing.Size(0, 18);
            this.srControllerLabel.TabIndex = 13;
            // 
            // srSizeLabel
            // 
            this.srSizeLabel.AutoSize = true;
            this.srSizeLabel.Location = new System.Drawing.Point(55, 89);
            this.srSizeLabel.Name = "srSizeLabel";
            this.srSizeLabel.Size = new System.Drawing.Size(0, 18);
            this.srSizeLabel.TabIndex = 11;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 89);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(33, 18);
            this.label2.TabIndex = 10;
            this.label2.Text = "Size:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(16, 43);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(39, 18);
            this.label6.TabIndex = 8;
            this.label6.Text = "Type:";
            // 
            // srTypeLabel
            // 
            this.srTypeLabel.AutoSize = true;
            this.srTypeLabel.Location = new System.Drawing.Point(55, 43);
            this.srTypeLabel.Name = "srTypeLabel";
            this.srTypeLabel.Size = new System.Drawing.Size(0, 18);
            this.srTypeLabel.TabIndex = 9;
            // 
            // srStatusLabel
            // 
            this.srStatusLabel.AutoSize = true;
            this.srStatusLabel.Location = new System.Drawing.Point(55, 66);
            this.srStatusLabel.Name = "srStatusLabel";
            this.srStatusLabel.Size = new System.Drawing.Size(0, 18);
            this.srStatusLabel.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 66);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(46, 18);
            this.label3.TabIndex = 2;
            this.label3.Text = "Status:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lunCapacityPercentage);
            this.groupBox1.Controls.Add(this.lunCapacityLabel);
            this.groupBox1.Controls.Add(this.aggregateCapacityPercentage);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.volumeCapacityPercentage);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.srCapacityPercentage);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(208, 122);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(158, 113);
            this.groupBox1.TabIndex = 17;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Usage";
            // 
            // lunCapacityPercentage
            // 
            this.lunCapacityPercentage.AutoSize = true;
            this.lunCapacityPercentage.Location = new System.Drawing.Point(55, 89);
            this.lunCapacityPercentage.Name = "lunCapacityPercentage";
            this.lunCapacityPercentage.Size = new System.Drawing.Size(0, 18);
            this.lunCapacityPercentage.TabIndex = 7;
            // 
            // lunCapacityLabel
            // 
            this.lunCapacityLabel.AutoSize = true;
            this.lunCapacityLabel.Location = new System.Drawing.Point(22, 89);
            this.lunCapacityLabel.Name = "lunCapacityLabel";
            this.lunCapacityLabel.Size = new System.Drawing.Size(34, 18);
            this.lunCapacityLabel.TabIndex = 6;
            this.lunCapacityLabel.Text = "LUN:";
            // 
            // aggregateCapacityPercentage
            // 
            this.aggregateCapacityPercentage.AutoSize = true;
            this.aggregateCapacityPercentage.Location = new System.Drawing.Point(56, 67);
            this.aggregateCapacityPercentage.Name = "aggregateCapacityPercentage";
            this.aggregateCapacityPercentage.Size = new System.Drawing.Size(0, 18);
            this.aggregateCapacityPercentage.TabIndex = 5;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(16, 67);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(40, 18);
            this.label10.TabIndex = 4;
            this.label10.Text = "Aggr.:";
            // 
            // volumeCapacityPercentage
            // 
            this.volumeCapacityPercentage.AutoSize = true;
            this.volumeCapacityPercentage.Location = new System.Drawing.Point(55, 46);
            this.volumeCapacityPercentage.Name = "volumeCapacityPercentage";
            this.volumeCapacityPercentage.Size = new System.Drawing.Size(0, 18);
            this.volumeCapacityPercentage.TabIndex = 3;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(3, 46);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(52, 18);
            this.label8.TabIndex = 2;
            this.label8.Text = "Volume:";
            // 
            // srCapacityPercentage
            // 
            this.srCapacityPercentage.AutoSize = true;
            this.srCapacityPercentage.Location = new System.Drawing.Point(55, 25);
            this.srCapacityPercentage.Name = "srCapacityPercentage";
            this.srCapacityPercentage.Size = new System.Drawing.Size(0, 18);
            this.srCapacityPercentage.TabIndex = 1;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(30, 25);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(25, 18);
            this.label5.TabIndex = 0;
            this.label5.Text = "SR:";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.fractionalReserveLabel);
            this.groupBox4.Controls.Add(this.label15);
            this.groupBox4.Controls.Add(this.maxAutoGrowLabel);
            this.groupBox4.Controls.Add(this.label19);
            this.groupBox4.Controls.Add(this.autoGrowLabel);
            this.groupBox4.Controls.Add(this.label21);
            this.groupBox4.Controls.Add(this.snapshotReserveLabel);
            this.groupBox4.Controls.Add(this.label23);
            this.groupBox4.Controls.Add(this.aggregateLabel);
            this.groupBox4.Controls.Add(this.label13);
            this.groupBox4.Controls.Add(this.spaceGuaranteeLabel);
            this.groupBox4.Controls.Add(this.label11);
            this.groupBox4.Controls.Add(this.volumeTypeLabel);
            this.groupBox4.Controls.Add(this.label9);
            this.groupBox4.Controls.Add(this.volumeStatusLabel);
            this.groupBox4.Controls.Add(this.label7);
            this.groupBox4.Controls.Add(this.volumeNameLabel);
            this.groupBox4.Controls.Add(this.label4);
            this.groupBox4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox4.Location = new System.Drawing.Point(372, 3);
            this.groupBox4.Name = "groupBox4";
            this.tableLayoutPanel2.SetRowSpan(this.groupBox4, 2);
            this.groupBox4.Size = new System.Drawing.Size(215, 232);
            this.groupBox4.TabIndex = 18;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Volume";
            // 
            // fractionalReserveLabel
            // 
            this.fractionalReserveLabel.AutoSize = true;
            this.fractionalReserveLabel.Location = new System.Drawing.Point(83, 192);
            this.fractionalReserveLabel.Name = "fractionalReserveLabel";
            this.fractionalReserveLabel.Size = new System.Drawing.Size(0, 18);
            this.fractionalReserveLabel.TabIndex = 29;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(20, 192);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(63, 18);
            this.label15.TabIndex = 28;
            this.label15.Text = "Frac. Res:";
            this.label15.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // maxAutoGrowLabel
            // 
            this.maxAutoGrowLabel.AutoSize = true;
            this.maxAutoGrowLabel.Location = new System.Drawing.Point(83, 170);
            this.maxAutoGrowLabel.Name = "maxAutoGrowLabel";
            this.maxAutoGrowLabel.Size = new System.Drawing.Size(0, 18);
            this.maxAutoGrowLabel.TabIndex = 25;
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(12, 170);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(71, 18);
            this.label19.TabIndex = 24;
            this.label19.Text = "Max. Grow:";
            this.label19.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // autoGrowLabel
            // 
            this.autoGrowLabel.AutoSize = true;
            this.autoGrowLabel.Location = new System.Drawing.Point(83, 149);
            this.autoGrowLabel.Name = "autoGrowLabel";
            this.autoGrowLabel.Size = new System.Drawing.Size(0, 18);
            this.autoGrowLabel.TabIndex = 23;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(18, 149);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(65, 18);
            this.label21.TabIndex = 22;
            this.label21.Text = "Autogrow:";
            this.label21.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // snapshotReserveLabel
            // 
            this.snapshotReserveLabel.AutoSize = true;
            this.snapshotReserveLabel.Location = new System.Drawing.Point(83, 128);
            this.snapshotReserveLabel.Name = "snapshotReserveLabel";
            this.snapshotReserveLabel.Size = new System.Drawing.Size(0, 18);
            this.snapshotReserveLabel.TabIndex = 21;
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(18, 128);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(65, 18);
            this.label23.TabIndex = 20;
            this.label23.Text = "Snap. Res:";
            this.label23.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // aggregateLabel
            // 
            this.aggregateLabel.AutoSize = true;
            this.aggregateLabel.Location = new System.Drawing.Point(83, 106);
            this.aggregateLabel.Name = "aggregateLabel";
            this.aggregateLabel.Size = new System.Drawing.Size(0, 18);
            this.aggregateLabel.TabIndex = 19;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(16, 106);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(67, 18);
            this.label13.TabIndex = 18;
            this.label13.Text = "Aggregate:";
            this.label13.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // spaceGuaranteeLabel
            // 
            this.spaceGuaranteeLabel.AutoSize = true;
            this.spaceGuaranteeLabel.Location = new System.Drawing.Point(83, 85);
            this.spaceGuaranteeLabel.Name = "spaceGuaranteeLabel";
            this.spaceGuaranteeLabel.Size = new System.Drawing.Size(0, 18);
            this.spaceGuaranteeLabel.TabIndex = 17;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(13, 85);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(70, 18);
            this.label11.TabIndex = 16;
            this.label11.Text = "Guarantee:";
            this.label11.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // volumeTypeLabel
            // 
            this.volumeTypeLabel.AutoSize = true;
            this.volumeTypeLabel.Location = new System.Drawing.Point(83, 64);
            this.volumeTypeLabel.Name = "volumeTypeLabel";
            this.volumeTypeLabel.Size = new System.Drawing.Size(0, 18);
            this.volumeTypeLabel.TabIndex = 15;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(44, 64);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(39, 18);
            this.label9.TabIndex = 14;
            this.label9.Text = "Type:";
            this.label9.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // volumeStatusLabel
            // 
            this.volumeStatusLabel.AutoSize = true;
            this.volumeStatusLabel.Location = new System.Drawing.Point(83, 43);
            this.volumeStatusLabel.Name = "volumeStatusLabel";
            this.volumeStatusLabel.Size = new System.Drawing.Size(0, 18);
            this.volumeStatusLabel.TabIndex = 13;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(37, 43);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(46, 18);
            this.label7.TabIndex = 12;
            this.label7.Text = "Status:";
            this.label7.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // volumeNameLabel
            // 
            this.volumeNameLabel.AutoSize = true;
            this.volumeNameLabel.Location = new System.Drawing.Point(83, 22);
            this.volumeNameLabel.Name = "volumeNameLabel";
            this.volumeNameLabel.Size = new System.Drawing.Size(0, 18);
            this.volumeNameLabel.TabIndex = 11;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(41, 22);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(42, 18);
            this.label4.TabIndex = 10;
            this.label4.Text = "Name:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lunGroup
            // 
            this.lunGroup.Controls.Add(this.lunTypeLabel);
            this.lunGroup.Controls.Add(this.label16);
            this.lunGroup.Controls.Add(this.lunSpaceReservationLabel);
            this.lunGroup.Controls.Add(this.label18);
            this.lunGroup.Controls.Add(this.lunMaxResizeLabel);
            this.lunGroup.Controls.Add(this.label22);
            this.lunGroup.Controls.Add(this.lunSerialNumberLabel);
            this.lunGroup.Controls.Add(this.label25);
            this.lunGroup.Controls.Add(this.lunPathLabel);
            this.lunGroup.Controls.Add(this.label27);
            this.lunGroup.Controls.Add(this.lunNameLabel);
            this.lunGroup.Controls.Add(this.label29);
            this.lunGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lunGroup.Location = new System.Drawing.Point(593, 3);
            this.lunGroup.Name = "lunGroup";
            this.tableLayoutPanel2.SetRowSpan(this.lunGroup, 2);
            this.lunGroup.Size = new System.Drawing.Size(226, 232);
            this.lunGroup.TabIndex = 31;
            this.lunGroup.TabStop = false;
            this.lunGroup.Text = "LUN";
            // 
            // lunTypeLabel
            // 
            this.lunTypeLabel.AutoSize = true;
            this.lunTypeLabel.Location = new System.Drawing.Point(83, 128);
            this.lunTypeLabel.Name = "lunTypeLabel";
            this.lunTypeLabel.Size = new System.Drawing.Size(0, 18);
            this.lunTypeLabel.TabIndex = 21;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(18, 128);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(65, 18);
            this.label16.TabIndex = 20;
            this.label16.Text = "LUN Type:";
            this.label16.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lunSpaceReservationLabel
            // 
            this.lunSpaceReservationLabel.AutoSize = true;
            this.lunSpaceReservationLabel.Location = new System.Drawing.Point(83, 106);
            this.lunSpaceReservationLabel.Name = "lunSpaceReservationLabel";
            this.lunSpaceReservationLabel.Size = new System.Drawing.Size(0, 18);
            this.lunSpaceReservationLabel.TabIndex = 19;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(16, 106);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(68, 18);
            this.label18.TabIndex = 18;
            this.label18.Text = "Space Res:";
            this.label18.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lunMaxResizeLabel
            // 
            this.lunMaxResizeLabel.AutoSize = true;
            this.lunMaxResizeLabel.Location = new System.Drawing.Point(83, 85);
            this.lunMaxResizeLabel.Name = "lunMaxResizeLabel";
            this.lunMaxResizeLabel.Size = new System.Drawing.Size(0, 18);
            this.lunMaxResizeLabel.TabIndex = 17;
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(11, 85);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(72, 18);
            this.label22.TabIndex = 16;
            this.label22.Text = "Max Resize:";
            this.label22.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lunSerialNumberLabel
            // 
            this.lunSerialNumberLabel.AutoSize = true;
            this.lunSerialNumberLabel.Location = new System.Drawing.Point(83, 64);
            this.lunSerialNumberLabel.Name = "lunSerialNumberLabel";
            this.lunSerialNumberLabel.Size = new System.Drawing.Size(0, 18);
            this.lunSerialNumberLabel.TabIndex = 15;
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Location = new System.Drawing.Point(41, 64);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(42, 18);
            this.label25.TabIndex = 14;
            this.label25.Text = "Serial:";
            this.label25.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lunPathLabel
            // 
            this.lunPathLabel.AutoSize = true;
            this.lunPathLabel.Location = new System.Drawing.Point(83, 43);
            this.lunPathLabel.Name = "lunPathLabel";
            this.lunPathLabel.Size = new System.Drawing.Size(0, 18);
            this.lunPathLabel.TabIndex = 13;
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Location = new System.Drawing.Point(46, 43);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(37, 18);
            this.label27.TabIndex = 12;
            this.label27.Text = "Path:";
            this.label27.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lunNameLabel
            // 
            this.lunNameLabel.AutoSize = true;
            this.lunNameLabel.Location = new System.Drawing.Point(83, 22);
            this.lunNameLabel.Name = "lunNameLabel";
            this.lunNameLabel.Size = new System.Drawing.Size(0, 18);
            this.lunNameLabel.TabIndex = 11;
            // 
            // label29
            // 
            this.label29.AutoSize = true;
            this.label29.Location = new System.Drawing.Point(41, 22);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(42, 18);
            this.label29.TabIndex = 10;
            this.label29.Text = "Name:";
            this.label29.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // controllersGrid
            // 
            this.controllersGrid.AllowUserToAddRows = false;
            this.controllersGrid.AllowUserToDeleteRows = false;
            this.controllersGrid.AllowUserToResizeRows = false;
            this.controllersGrid.BackgroundColor = System.Drawing.Color.White;
            this.controllersGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.controllersGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.controllersGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.controllersGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.id,
            this.ControllerName,
            this.ControllerAddress,
            this.ControllerType,
            this.Version,
            this.ControllerUser,
            this.ControllerAuthenticated});
            this.controllersGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controllersGrid.Location = new System.Drawing.Point(3, 3);
            this.controllersGrid.Name = "controllersGrid";
            this.controllersGrid.ReadOnly = true;
            this.controllersGrid.RowHeadersVisible = false;
            this.controllersGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.controllersGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.controllersGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.controllersGrid.Size = new System.Drawing.Size(836, 335);
            this.controllersGrid.TabIndex = 5;
            this.controllersGrid.SelectionChanged += new System.EventHandler(this.controllersGrid_SelectionChanged);
            // 
            // id
            // 
            this.id.HeaderText = "ID";
            this.id.Name = "id";
            this.id.ReadOnly = true;
            this.id.Visible = false;
            // 
            // ControllerName
            // 
            this.ControllerName.HeaderText = "Name";
            this.ControllerName.Name = "ControllerName";
            this.ControllerName.ReadOnly = true;
            this.ControllerName.Width = 130;
            // 
            // ControllerAddress
            // 
            this.ControllerAddress.HeaderText = "IP Address";
            this.ControllerAddress.Name = "ControllerAddress";
            this.ControllerAddress.ReadOnly = true;
            this.ControllerAddress.Width = 130;
            // 
            // ControllerType
            // 
            this.ControllerType.HeaderText = "Type";
            this.ControllerType.Name = "ControllerType";
            this.ControllerType.ReadOnly = true;
            this.ControllerType.Width = 130;
            // 
            // Version
            // 
            this.Version.HeaderText = "Version";
            this.Version.Name = "Version";
            this.Version.ReadOnly = true;
            this.Version.Width = 130;
            // 
            // ControllerUser
            // 
            this.ControllerUser.HeaderText = "User";
            this.ControllerUser.Name = "ControllerUser";
            this.ControllerUser.ReadOnly = true;
            this.ControllerUser.Width = 130;
            // 
            // ControllerAuthenticated
            // 
            this.ControllerAuthenticated.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ControllerAuthenticated.HeaderText = "Authenticated";
            this.ControllerAuthenticated.Name = "ControllerAuthenticated";
            this.ControllerAuthenticated.ReadOnly = true;
            this.ControllerAuthenticated.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ControllerAuthenticated.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // toolStrip
            // 
            this.toolStrip.GripMargin = new System.Windows.Forms.Padding(4);
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addButton,
            this.editButton,
            this.deleteButton,
            this.toolStripSeparator1,
            this.refreshButton});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(842, 25);
            this.toolStrip.TabIndex = 2;
            this.toolStrip.Text = "toolStrip1";
            // 
            // addButton
            // 
            this.addButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(23, 22);
            this.addButton.Text = "Add";
            this.addButton.ToolTipText = "Add a Controller";
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // editButton
            // 
            this.editButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.editButton.Enabled = false;
            this.editButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.editButton.Name = "editButton";
            this.editButton.Size = new System.Drawing.Size(23, 22);
            this.editButton.Text = "Edit";
            this.editButton.ToolTipText = "Edit Controller Settings";
            this.editButton.Click += new System.EventHandler(this.editButton_Click);
            // 
            // deleteButton
            // 
            this.deleteButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.deleteButton.Enabled = false;
            this.deleteButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(23, 22);
            this.deleteButton.Text = "Delete";
            this.deleteButton.ToolTipText = "Delete Controllers";
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // refreshButton
            // 
            this.refreshButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.refreshButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(23, 22);
            this.refreshButton.Text = "Refresh";
            this.refreshButton.ToolTipText = "Refresh List";
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // hostsTab
            // 
            this.hostsTab.Controls.Add(this.hostsPanel);
            this.hostsTab.Location = new System.Drawing.Point(4, 25);
            this.hostsTab.Name = "hostsTab";
            this.hostsTab.Padding = new System.Windows.Forms.Padding(3);
            this.hostsTab.Size = new System.Drawing.Size(850, 653);
            this.hostsTab.TabIndex = 1;
            this.hostsTab.Text = "XenServer Hosts";
            this.hostsTab.UseVisualStyleBackColor = true;
            // 
            // hostsPanel
            // 
            this.hostsPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.hostsPanel.Controls.Add(this.hostsGrid);
            this.hostsPanel.Controls.Add(this.toolStrip1);
            this.hostsPanel.Controls.Add(this.hostsTabControl);
            this.hostsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hostsPanel.Location = new System.Drawing.Point(3, 3);
            this.hostsPanel.Name = "hostsPanel";
            this.hostsPanel.Size = new System.Drawing.Size(844, 647);
            this.hostsPanel.TabIndex = 0;
            // 
            // hostsGrid
            // 
            this.hostsGrid.AllowUserToAddRows = false;
            this.hostsGrid.AllowUserToDeleteRows = false;
            this.hostsGrid.AllowUserToResizeRows = false;
            this.hostsGrid.BackgroundColor = System.Drawing.Color.White;
            this.hostsGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.hostsGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.hostsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.hostsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.xenUuid,
            this.xenName,
            this.xenIP,
            this.xenAuthenticatedImage,
            this.xenAuthenticated,
            this.xenCpus,
            this.xenMemory,
            this.xenVersion,
            this.xenMultipathSettings,
            this.xenIscsiSettings,
            this.xenMixedMode});
            this.hostsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hostsGrid.Location = new System.Drawing.Point(0, 25);
            this.hostsGrid.Name = "hostsGrid";
            this.hostsGrid.ReadOnly = true;
            this.hostsGrid.RowHeadersVisible = false;
            this.hostsGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.hostsGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.hostsGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.hostsGrid.Size = new System.Drawing.Size(842, 385);
            this.hostsGrid.TabIndex = 4;
            this.hostsGrid.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.hostsGrid_CellDoubleClick);
            this.hostsGrid.SelectionChanged += new System.EventHandler(this.hostsGrid_SelectionChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripMargin = new System.Windows.Forms.Padding(4);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.hostEditButton,
            this.hostsRefreshButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(842, 25);
            this.toolStrip1.TabIndex = 11;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // hostEditButton
            // 
            this.hostEditButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.hostEditButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.hostEditButton.Name = "hostEditButton";
            this.hostEditButton.Size = new System.Drawing.Size(23, 22);
            this.hostEditButton.Text = "Edit";
            this.hostEditButton.ToolTipText = "Edit Host Credentials";
            this.hostEditButton.Click += new System.EventHandler(this.hostEditButton_Click);
            // 
            // hostsRefreshButton
            // 
            this.hostsRefreshButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.hostsRefreshButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.hostsRefreshButton.Name = "hostsRefreshButton";
            this.hostsRefreshButton.Size = new System.Drawing.Size(23, 22);
            this.hostsRefreshButton.Text = "Refresh";
            this.hostsRefreshButton.ToolTipText = "Refresh List";
            this.hostsRefreshButton.Click += new System.EventHandler(this.hostsRefreshButton_Click);
            // 
            // hostsTabControl
            // 
            this.hostsTabControl.Controls.Add(this.recommendedValuesTab);
            this.hostsTabControl.Controls.Add(this.tabSettings62);
            this.hostsTabControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hostsTabControl.Font = new System.Drawing.Font("Trebuchet MS", 8.5F);
            this.hostsTabControl.Location = new System.Drawing.Point(0, 410);
            this.hostsTabControl.Name = "hostsTabControl";
            this.hostsTabControl.SelectedIndex = 0;
            this.hostsTabControl.Size = new System.Drawing.Size(842, 235);
            this.hostsTabControl.TabIndex = 8;
            // 
            // recommendedValuesTab
            // 
            this.recommendedValuesTab.Controls.Add(this.tableLayoutPanel3);
            this.recommendedValuesTab.Location = new System.Drawing.Point(4, 25);
            this.recommendedValuesTab.Name = "recommendedValuesTab";
            this.recommendedValuesTab.Padding = new System.Windows.Forms.Padding(3);
            this.recommendedValuesTab.Size = new System.Drawing.Size(834, 206);
            this.recommendedValuesTab.TabIndex = 5;
            this.recommendedValuesTab.Text = "{0} Recommended Settings XenServer 6.0/6.1";
            this.recommendedValuesTab.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel3.Controls.Add(this.groupBox6, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.groupBox7, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.multipathWarningTextBox, 0, 1);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(828, 200);
            this.tableLayoutPanel3.TabIndex = 0;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.applyMultipathSettingsButton);
            this.groupBox6.Controls.Add(this.multipathTextBox);
            this.groupBox6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox6.Location = new System.Drawing.Point(3, 3);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(408, 154);
            this.groupBox6.TabIndex = 1011;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Multipath";
            // 
            // applyMultipathSettingsButton
            // 
            this.applyMultipathSettingsButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.applyMultipathSettingsButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.applyMultipathSettingsButton.Location = new System.Drawing.Point(330, 128);
            this.applyMultipathSettingsButton.Name = "applyMultipathSettingsButton";
            this.applyMultipathSettingsButton.Size = new System.Drawing.Size(72, 24);
            this.applyMultipathSettingsButton.TabIndex = 1010;
            this.applyMultipathSettingsButton.Text = "Apply";
            this.applyMultipathSettingsButton.UseVisualStyleBackColor = true;
            this.applyMultipathSettingsButton.Click += new System.EventHandler(this.applyMultipathSettingsButton_Click);
            // 
            // multipathTextBox
            // 
            this.multipathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.multipathTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.multipathTextBox.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.multipathTextBox.Location = new System.Drawing.Point(6, 20);
            this.multipathTextBox.Name = "multipathTextBox";
            this.multipathTextBox.ReadOnly = true;
            this.multipathTextBox.Size = new System.Drawing.Size(396, 106);
            this.multipathTextBox.TabIndex = 0;
            this.multipathTextBox.Text = "";
            this.multipathTextBox.WordWrap = false;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.iscsiTextBox);
            this.groupBox7.Controls.Add(this.applyIscsiSettingsButton);
            this.groupBox7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox7.Location = new System.Drawing.Point(417, 3);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(408, 154);
            this.groupBox7.TabIndex = 1012;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "iSCSI";
            // 
            // iscsiTextBox
            // 
            this.iscsiTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.iscsiTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.iscsiTextBox.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.iscsiTextBox.Location = new System.Drawing.Point(6, 20);
            this.iscsiTextBox.Name = "iscsiTextBox";
            this.iscsiTextBox.ReadOnly = true;
            this.iscsiTextBox.Size = new System.Drawing.Size(402, 106);
            this.iscsiTextBox.TabIndex = 1;
            this.iscsiTextBox.Text = "";
            this.iscsiTextBox.WordWrap = false;
            // 
            // applyIscsiSettingsButton
            // 
            this.applyIscsiSettingsButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.applyIscsiSettingsButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.applyIscsiSettingsButton.Location = new System.Drawing.Point(330, 128);
            this.applyIscsiSettingsButton.Name = "applyIscsiSettingsButton";
            this.applyIscsiSettingsButton.Size = new System.Drawing.Size(72, 24);
            this.applyIscsiSettingsButton.TabIndex = 1009;
            this.applyIscsiSettingsButton.Text = "Apply";
            this.applyIscsiSettingsButton.UseVisualStyleBackColor = true;
            this.applyIscsiSettingsButton.Click += new System.EventHandler(this.applyIscsiValues_Click);
            // 
            // multipathWarningTextBox
            // 
            this.multipathWarningTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tableLayoutPanel3.SetColumnSpan(this.multipathWarningTextBox, 2);
            this.multipathWarningTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.multipathWarningTextBox.Location = new System.Drawing.Point(3, 163);
            this.multipathWarningTextBox.Name = "multipathWarningTextBox";
            this.multipathWarningTextBox.ReadOnly = true;
            this.multipathWarningTextBox.Size = new System.Drawing.Size(822, 34);
            this.multipathWarningTextBox.TabIndex = 1013;
            this.multipathWarningTextBox.Text = "";
            // 
            // tabSettings62
            // 
            this.tabSettings62.Controls.Add(this.tableLayoutPanel4);
            this.tabSettings62.Location = new System.Drawing.Point(4, 25);
            this.tabSettings62.Name = "tabSettings62";
            this.tabSettings62.Padding = new System.Windows.Forms.Padding(3);
            this.tabSettings62.Size = new System.Drawing.Size(834, 206);
            this.tabSettings62.TabIndex = 6;
            this.tabSettings62.Text = "{0} Recommended Settings XenServer 6.2";
            this.tabSettings62.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 2;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel4.Controls.Add(this.groupBox2, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.groupBox8, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.txtMultipathWarning62, 0, 1);
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 2;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(828, 200);
            this.tableLayoutPanel4.TabIndex = 1;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnMultipathApply62);
            this.groupBox2.Controls.Add(this.txtMultipath62);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(3, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(408, 154);
            this.groupBox2.TabIndex = 1011;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Multipath";
            // 
            // btnMultipathApply62
            // 
            this.btnMultipathApply62.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnMultipathApply62.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnMultipathApply62.Location = new System.Drawing.Point(330, 128);
            this.btnMultipathApply62.Name = "btnMultipathApply62";
            this.btnMultipathApply62.Size = new System.Drawing.Size(72, 24);
            this.btnMultipathApply62.TabIndex = 1010;
            this.btnMultipathApply62.Text = "Apply";
            this.btnMultipathApply62.UseVisualStyleBackColor = true;
            this.btnMultipathApply62.Click += new System.EventHandler(this.btnMultipathApply62_Click);
            // 
            // txtMultipath62
            // 
            this.txtMultipath62.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtMultipath62.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtMultipath62.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtMultipath62.Location = new System.Drawing.Point(6, 20);
            this.txtMultipath62.Name = "txtMultipath62";
            this.txtMultipath62.ReadOnly = true;
            this.txtMultipath62.Size = new System.Drawing.Size(396, 106);
            this.txtMultipath62.TabIndex = 0;
            this.txtMultipath62.Text = "";
            this.txtMultipath62.WordWrap = false;
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.txtiSCSI62);
            this.groupBox8.Controls.Add(this.btniSCSIApply62);
            this.groupBox8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox8.Location = new System.Drawing.Point(417, 3);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(408, 154);
            this.groupBox8.TabIndex = 1012;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "iSCSI";
            // 
            // txtiSCSI62
            // 
            this.txtiSCSI62.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtiSCSI62.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtiSCSI62.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtiSCSI62.Location = new System.Drawing.Point(6, 20);
            this.txtiSCSI62.Name = "txtiSCSI62";
            this.txtiSCSI62.ReadOnly = true;
            this.txtiSCSI62.Size = new System.Drawing.Size(402, 106);
            this.txtiSCSI62.TabIndex = 1;
            this.txtiSCSI62.Text = "";
            this.txtiSCSI62.WordWrap = false;
            // 
            // btniSCSIApply62
            // 
            this.btniSCSIApply62.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btniSCSIApply62.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btniSCSIApply62.Location = new System.Drawing.Point(330, 128);
            this.btniSCSIApply62.Name = "btniSCSIApply62";
            this.btniSCSIApply62.Size = new System.Drawing.Size(72, 24);
            this.btniSCSIApply62.TabIndex = 1009;
            this.btniSCSIApply62.Text = "Apply";
            this.btniSCSIApply62.UseVisualStyleBackColor = true;
            this.btniSCSIApply62.Click += new System.EventHandler(this.btniSCSIApply62_Click);
            // 
            // txtMultipathWarning62
            // 
            this.txtMultipathWarning62.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tableLayoutPanel4.SetColumnSpan(this.txtMultipathWarning62, 2);
            this.txtMultipathWarning62.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtMultipathWarning62.Location = new System.Drawing.Point(3, 163);
            this.txtMultipathWarning62.Name = "txtMultipathWarning62";
            this.txtMultipathWarning62.ReadOnly = true;
            this.txtMultipathWarning62.Size = new System.Drawing.Size(822, 34);
            this.txtMultipathWarning62.TabIndex = 1013;
            this.txtMultipathWarning62.Text = "";
            // 
            // xenUuid
            // 
            this.xenUuid.HeaderText = "UUID";
            this.xenUuid.Name = "xenUuid";
            this.xenUuid.ReadOnly = true;
            this.xenUuid.Visible = false;
            // 
            // xenName
            // 
            this.xenName.HeaderText = "Name";
            this.xenName.Name = "xenName";
            this.xenName.ReadOnly = true;
            this.xenName.Width = 120;
            // 
            // xenIP
            // 
            this.xenIP.HeaderText = "IP Address";
            this.xenIP.Name = "xenIP";
            this.xenIP.ReadOnly = true;
            this.xenIP.Width = 120;
            // 
            // xenAuthenticatedImage
            // 
            this.xenAuthenticatedImage.HeaderText = "Authenticated";
            this.xenAuthenticatedImage.Name = "xenAuthenticatedImage";
            this.xenAuthenticatedImage.ReadOnly = true;
            this.xenAuthenticatedImage.Width = 120;
            // 
            // xenAuthenticated
            // 
            this.xenAuthenticated.HeaderText = "Authenticated";
            this.xenAuthenticated.Name = "xenAuthenticated";
            this.xenAuthenticated.ReadOnly = true;
            this.xenAuthenticated.Visible = false;
            // 
            // xenCpus
            // 
            this.xenCpus.HeaderText = "CPUs";
            this.xenCpus.Name = "xenCpus";
            this.xenCpus.ReadOnly = true;
            this.xenCpus.Width = 50;
            // 
            // xenMemory
            // 
            this.xenMemory.HeaderText = "Memory [GB]";
            this.xenMemory.Name = "xenMemory";
            this.xenMemory.ReadOnly = true;
            this.xenMemory.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.xenMemory.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // xenVersion
            // 
            this.xenVersion.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.xenVersion.HeaderText = "Version";
            this.xenVersion.Name = "xenVersion";
            this.xenVersion.ReadOnly = true;
            // 
            // xenMultipathSettings
            // 
            this.xenMultipathSettings.HeaderText = "Multipath Settings";
            this.xenMultipathSettings.Name = "xenMultipathSettings";
            this.xenMultipathSettings.ReadOnly = true;
            this.xenMultipathSettings.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.xenMultipathSettings.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.xenMultipathSettings.Width = 132;
            // 
            // xenIscsiSettings
            // 
            this.xenIscsiSettings.HeaderText = "iSCSI Settings";
            this.xenIscsiSettings.Name = "xenIscsiSettings";
            this.xenIscsiSettings.ReadOnly = true;
            // 
            // xenMixedMode
            // 
            this.xenMixedMode.HeaderText = "Mixed mode";
            this.xenMixedMode.Name = "xenMixedMode";
            this.xenMixedMode.ReadOnly = true;
            this.xenMixedMode.Visible = false;
            // 
            // StorageControllers
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(924, 682);
            this.Controls.Add(this.mainControl);
            this.Controls.Add(this.bannerPanel);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(940, 720);
            this.Name = "StorageControllers";
            this.Text = "Storage Controllers";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.StorageControllers_FormClosing);
            this.bannerPanel.ResumeLayout(false);
            this.mainControl.ResumeLayout(false);
            this.storageControllersTab.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.mainPanel.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tabControl.ResumeLayout(false);
            this.passThroughControllersTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.passThroughControllersGrid)).EndInit();
            this.storageRepositoriesTab.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.storageRepositoriesGrid)).EndInit();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.lunGroup.ResumeLayout(false);
            this.lunGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.controllersGrid)).EndInit();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.hostsTab.ResumeLayout(false);
            this.hostsPanel.ResumeLayout(false);
            this.hostsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hostsGrid)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.hostsTabControl.ResumeLayout(false);
            this.recommendedValuesTab.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.groupBox7.ResumeLayout(false);
            this.tabSettings62.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox8.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Stays null because InitializeComponent creates no components that use it. Dispose checks
        /// for null before disposing it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel bannerPanel;
        private System.Windows.Forms.Label banner;
        private System.Windows.Forms.TabControl mainControl;
        private System.Windows.Forms.TabPage storageControllersTab;
        private System.Windows.Forms.Panel mainPanel;
        /// <summary>
        /// Its Visible flag is the form's discovery-running state, read by the closing, toolbar and
        /// add-event handlers.
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton addButton;
        private System.Windows.Forms.ToolStripButton editButton;
        private System.Windows.Forms.ToolStripButton deleteButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton refreshButton;
        private System.Windows.Forms.TabPage hostsTab;
        private System.Windows.Forms.Panel hostsPanel;
        private System.Windows.Forms.TabControl hostsTabControl;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton hostEditButton;
        private System.Windows.Forms.ToolStripButton hostsRefreshButton;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage passThroughControllersTab;
        private System.Windows.Forms.DataGridView passThroughControllersGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn passThroughControllerStatus;
        private System.Windows.Forms.DataGridView controllersGrid;
        /// <summary>
        /// Hidden column holding the controller id, which is empty for placeholder rows.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn id;
        private System.Windows.Forms.DataGridViewTextBoxColumn ControllerName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ControllerAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn ControllerType;
        private System.Windows.Forms.DataGridViewTextBoxColumn Version;
        private System.Windows.Forms.DataGridViewTextBoxColumn ControllerUser;
        /// <summary>
        /// Holds a bool rather than text. edit and delete parse it back with bool.Parse.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn ControllerAuthenticated;
        private System.Windows.Forms.TabPage storageRepositoriesTab;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.DataGridView storageRepositoriesGrid;
        /// <summary>
        /// Hidden, like srSessionUrl. loadStorageRepositoryDetails needs both to find the SR and
        /// the session it was seen through.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn srUuid;
        private System.Windows.Forms.DataGridViewTextBoxColumn srName;
        private System.Windows.Forms.DataGridViewTextBoxColumn srSessionUrl;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ListView hostsList;
        private System.Windows.Forms.ColumnHeader hostName;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label srControllerLabel;
        private System.Windows.Forms.Label srSizeLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label srTypeLabel;
        private System.Windows.Forms.Label srStatusLabel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label lunCapacityPercentage;
        private System.Windows.Forms.Label lunCapacityLabel;
        private System.Windows.Forms.Label aggregateCapacityPercentage;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label volumeCapacityPercentage;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label srCapacityPercentage;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Label fractionalReserveLabel;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label maxAutoGrowLabel;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label autoGrowLabel;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label snapshotReserveLabel;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label aggregateLabel;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label spaceGuaranteeLabel;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label volumeTypeLabel;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label volumeStatusLabel;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label volumeNameLabel;
        private System.Windows.Forms.Label label4;
        /// <summary>
        /// Disabled by loadLunDetails when the repository has no LUN.
        /// </summary>
        private System.Windows.Forms.GroupBox lunGroup;
        private System.Windows.Forms.Label lunTypeLabel;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label lunSpaceReservationLabel;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label lunMaxResizeLabel;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label lunSerialNumberLabel;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label lunPathLabel;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label lunNameLabel;
        private System.Windows.Forms.Label label29;
        /// <summary>
        /// Its eleven columns are filled by position in loadHostInformation, so adding or moving a
        /// column shifts every value after it.
        /// </summary>
        private System.Windows.Forms.DataGridView hostsGrid;
        private System.Windows.Forms.TabPage recommendedValuesTab;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Button applyMultipathSettingsButton;
        private System.Windows.Forms.RichTextBox multipathTextBox;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.RichTextBox iscsiTextBox;
        private System.Windows.Forms.Button applyIscsiSettingsButton;
        private System.Windows.Forms.RichTextBox multipathWarningTextBox;
        private System.Windows.Forms.TabPage tabSettings62;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btnMultipathApply62;
        private System.Windows.Forms.RichTextBox txtMultipath62;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.RichTextBox txtiSCSI62;
        private System.Windows.Forms.Button btniSCSIApply62;
        private System.Windows.Forms.RichTextBox txtMultipathWarning62;
        private System.Windows.Forms.DataGridViewTextBoxColumn xenUuid;
        private System.Windows.Forms.DataGridViewTextBoxColumn xenName;
        private System.Windows.Forms.DataGridViewTextBoxColumn xenIP;
        private System.Windows.Forms.DataGridViewImageColumn xenAuthenticatedImage;
        /// <summary>
        /// Hidden text column next to the visible image column. Only this one is read back to
        /// decide whether Apply can be enabled.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn xenAuthenticated;
        private System.Windows.Forms.DataGridViewTextBoxColumn xenCpus;
        private System.Windows.Forms.DataGridViewTextBoxColumn xenMemory;
        private System.Windows.Forms.DataGridViewTextBoxColumn xenVersion;
        /// <summary>
        /// Holds CheckImage or CrossImage, set by loadHostInformation and by the multipath apply
        /// handler.
        /// </summary>
        private System.Windows.Forms.DataGridViewImageColumn xenMultipathSettings;
        private System.Windows.Forms.DataGridViewImageColumn xenIscsiSettings;
        private System.Windows.Forms.DataGridViewTextBoxColumn xenMixedMode;
    }
}
