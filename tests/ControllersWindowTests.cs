/*
 * Drives the StorageControllers form and its dialogs as a user would. Private controls and fields
 * are reached by reflection through Get, buttons are pressed with PerformClick, and text boxes are
 * filled directly. GuiLab.Answering intercepts each window the tested action opens and returns
 * their captions. Dialog queues a dialog's steps onto that dialog's own message loop with
 * BeginInvoke, so any message box the steps open is intercepted too, while other windows are
 * closed or given a DialogResult. Once the form is closed, Saved builds a fresh OfftapFactory to
 * check what a later start would load, separately from what the in-memory manager holds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlbeZo;
using AlbeZo.data;
using Chronophasia;
using Quatero.Cmdlets;
using VSC.Properties;
using VSC.View;
using VSC.Wizard;
using VSC.Wizard.Controller;
using XenAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Controllers command's window (View.StorageControllers) driven as a user drives it: its buttons, the
    /// controller wizard's panels and the host credentials dialog, on a temp lab and HOME. Needs a display.
    /// </summary>
    public class ControllersWindowTests
    {
        /// <summary>
        /// NonPublic is included because designer controls and form state are private fields. Only
        /// instance fields are searched.
        /// </summary>
        private const BindingFlags Members = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        private static T Get<T>(object o, string name)
        {
            // The search walks up the base types, because GetField does not return private fields
            // declared on a base class. The "panels" field of a wizard is found this way.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, Members);
                if (field != null)
                {
                    return (T)field.GetValue(o);
                }
            }
            // If no type in the chain has the field, the exception names the runtime type, not the
            // type where the search stopped.
            throw new MissingFieldException(o.GetType().Name, name);
        }

        private static void Press(object o, string button)
        {
            // Toolbar buttons are ToolStripButtons and dialog buttons are Buttons. Any other
            // control fails the cast to Button.
            object control = Get<object>(o, button);
            if (control is ToolStripButton)
            {
                ((ToolStripButton)control).PerformClick();
            }
            else
            {
                ((Button)control).PerformClick();
            }
        }

        private static void Type(object o, string box, string text)
        {
            Get<TextBox>(o, box).Text = text;
        }

        /// <summary>The window as the Controllers command opens it, on the start command's session.</summary>
        private static StorageControllers Open(GuiLab lab)
        {
            // The form gets a dictionary with a single entry, the lab session keyed by its URL.
            StorageControllers form = new StorageControllers(new Dictionary<string, Session> { { lab.Session.Url, lab.Session } });
            // Show is non-modal, so the test keeps control and presses the form's buttons itself.
            form.Show();
            return form;
        }

        private static DataGridView Grid(StorageControllers form, string name)
        {
            return Get<DataGridView>(form, name);
        }

        private static List<string> Column(DataGridView grid, string column)
        {
            // Convert.ToString turns a null cell into "" and a bool into "True" or "False", which
            // is why the authentication columns are compared as strings.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToList();
        }

        private static void Select(DataGridView grid, string column, params string[] values)
        {
            // The selection is cleared first, then every row whose cell matches one of the values
            // is selected. Several values select several rows, and no match leaves nothing
            // selected.
            grid.ClearSelection();
            foreach (DataGridViewRow row in grid.Rows.Cast<DataGridViewRow>().Where(r => values.Contains(Convert.ToString(r.Cells[column].Value))))
            {
                row.Selected = true;
            }
        }

        private static WizardPanel Panel(WizardWindow wizard, int index)
        {
            // The wizard's panels are used by position: 0 holds the connection details, 1 the
            // roles, 2 the usable resources.
            return Get<List<WizardPanel>>(wizard, "panels")[index];
        }

        private static void Details(WizardWindow wizard, string address, string user, string password)
        {
            // Each call fills the first panel's address and login, and leaves the protocol and
            // port as they are.
            Type(Panel(wizard, 0), "hostAddressTextBox", address);
            Type(Panel(wizard, 0), "usernameTextBox", user);
            Type(Panel(wizard, 0), "passwordTextBox", password);
        }

        /// <summary>
        /// Runs open (which shows a dialog) and, once the dialog of type T is up, its steps from its own message loop
        /// (then closes it if it is still open); message boxes get reply (closed when None). Returns the captions of the
        /// windows that opened.
        /// </summary>
        private static List<string> Dialog<T>(Action open, Action<T> steps, DialogResult reply = DialogResult.None) where T : Form
        {
            // Windows other than T get the reply, or are closed when the reply is None.
            return GuiLab.Answering(open, w =>
            {
                if (w is T)
                {
                    // The steps are queued onto the dialog's message loop rather than run here, so
                    // a modal box they open is also seen by Answering.
                    w.BeginInvoke((MethodInvoker)(() =>
                    {
                        steps((T)w);
                        // The dialog is closed only if the steps left it open, for example when
                        // they never reached Finish or Cancel.
                        if (w.Visible)
                        {
                            w.Close();
                        }
                    }));
                }
                else if (reply == DialogResult.None)
                {
                    w.Close();
                }
                else
                {
                    // Setting DialogResult on a modal form closes it with that result.
                    w.DialogResult = reply;
                }
            });
        }

        private static List<string> Answer(Action work, DialogResult reply)
        {
            // Every window that opens gets the same reply, which suits single confirmation or
            // warning boxes.
            return GuiLab.Answering(work, w => w.DialogResult = reply);
        }

        /// <summary>The controllers a second start of the program reads from its HOME.</summary>
        private static ICollection<ElsatraController> Saved()
        {
            // A new factory with new preferences reads the controllers back from HOME, instead of
            // reusing the manager the form changed.
            return new OfftapFactory(new OfftapPreferences(), null).ControllerManager.GetControllers();
        }

        [Fact]
        public void SevenModeControllerIsAddedWithItsUsableResourcesAndListedAtTheNextStart()
        {
            GuiLab lab = new GuiLab();
            StorageControllers form = Open(lab);

            List<string> captions = Dialog<WizardWindow>(() => Press(form, "addButton"), w =>
            {
                Details(w, "127.0.0.21", "root", "filerpass");
                Press(w, "nextButton");
                Press(w, "nextButton");
                Press(w, "finishButton");
            });

            // Only the wizard may open; an error box would add its caption here.
            Assert.Equal(new[] { Resources.New_Controller_Wizard }, captions);
            Assert.Equal(new[] { "filer7" }, Column(Grid(form, "controllersGrid"), "ControllerName"));
            Select(Grid(form, "controllersGrid"), "ControllerName", "filer7");
            // The vFiler is listed under the 7-mode filer once the filer is selected.
            Assert.Equal("vfiler1", Grid(form, "passThroughControllersGrid").Rows[0].Cells[0].Value);
            form.Close();

            ElsatraPhysicalFiler saved = Saved().OfType<ElsatraPhysicalFiler>().Single();
            // Only the resources checked in the wizard by default are saved as usable. Here that
            // is two interfaces, two aggregates and two volumes.
            Assert.Equal(new[] { "127.0.0.21", "127.0.0.23" }, saved.UsableInterfaces.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "aggr0", "aggr1" }, saved.UsableAggregates.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "labnfs", "lunvol" }, saved.UsableVolumes.Keys.OrderBy(k => k));
            // The program's manager is replaced with one read from disk, so the next window shows
            // what a restart would show.
            VSC.Program.CONTROLLER_MANAGER = new OfftapFactory(new OfftapPreferences(), null).ControllerManager;
            StorageControllers next = Open(lab);
            Assert.Equal(new[] { "filer7" }, Column(Grid(next, "controllersGrid"), "ControllerName"));
            // The saved login is used again at the next start, so the controller shows as
            // authenticated.
            Assert.Equal(new[] { "True" }, Column(Grid(next, "controllersGrid"), "ControllerAuthenticated"));
            next.Close();
        }

        [Fact]
        public void ClusterIsAddedWithItsVserver()
        {
            GuiLab lab = new GuiLab();
            StorageControllers form = Open(lab);
            RolesPanel roles = null;

            Dialog<WizardWindow>(() => Press(form, "addButton"), w =>
            {
                Details(w, "127.0.0.31", "admin", "clusterpass");
                Press(w, "nextButton");
                // The roles panel is kept while the wizard is open, so that its capability flags
                // can be read after the wizard closes.
                roles = (RolesPanel)Panel(w, 1);
                Press(w, "finishButton");
            });

            Assert.True(Get<bool>(roles, "canCreateClones") && Get<bool>(roles, "canDestroyStorage"));
            Assert.Equal(new[] { Resources.cluster }, Column(Grid(form, "controllersGrid"), "ControllerType"));
            Select(Grid(form, "controllersGrid"), "ControllerName", "cluster1");
            Assert.Equal("svm1", Grid(form, "passThroughControllersGrid").Rows[0].Cells[0].Value);
            form.Close();
            // The cluster is saved with its single data vserver.
            Assert.Equal(new[] { "svm1" }, Saved().OfType<ElsatraAdminVServer>().Single().DataVServers.Keys);
        }

        [Fact]
        public void VserverIsAddedAloneWithoutItsPrivileges()
        {
            GuiLab lab = new GuiLab();
            StorageControllers form = Open(lab);
            string missing = null;

            Dialog<WizardWindow>(() => Press(form, "addButton"), w =>
            {
                Details(w, "127.0.0.32", "vsadmin", "svmpass");
                Press(w, "nextButton");
                // A vserver login cannot read its privileges, so the missing-privileges box shows
                // the fixed message in place of a list.
                missing = Get<TextBox>(Panel(w, 1), "missingZapis").Text;
                Press(w, "finishButton");
            });

            Assert.Equal(Resources.CannotDeterminePrivileges, missing);
            Assert.Equal(new[] { "svm1" }, Column(Grid(form, "controllersGrid"), "ControllerName"));
            Assert.Equal(new[] { Resources.vserver }, Column(Grid(form, "controllersGrid"), "ControllerType"));
            form.Close();
            // Only the vserver itself is saved, with no cluster admin above it.
            Assert.IsType<ElsatraDataVServer>(Saved().Single());
        }

        /// <summary>
        /// Each row gives an address and login that cannot be added, along with the error code in
        /// the message box caption and a part of its text.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.21", "root", "wrongpass", "1127", "Incorrect credentials for 127.0.0.21.")]
        [InlineData("127.0.0.99", "root", "filerpass", "1127", "Unable to connect to the remote server 127.0.0.99")]
        [InlineData("127.0.0.33", "admin", "clusterpass", "1124", "node management interface")]
        public void ControllerThatCannotBeAddedIsRefusedWithTheReason(string address, string user, string password, string code, string reason)
        {
            GuiLab lab = new GuiLab();
            StorageControllers form = Open(lab);
            string shown = null;

            List<string> captions = GuiLab.Answering(() => Press(form, "addButton"), w =>
            {
                if (w is WizardWindow)
                {
                    w.BeginInvoke((MethodInvoker)(() =>
                    {
                        Details((WizardWindow)w, address, user, password);
                        // Next tries the connection and raises the error box. Cancel then closes
                        // the wizard without adding anything.
                        Press(w, "nextButton");
                        Press(w, "cancelButton");
                    }));
                }
                else
                {
                    // The message text is read from the box's private msgbox_text field before the
                    // box is closed.
                    shown = Get<string>(w, "msgbox_text");
                    w.Close();
                }
            });

            // Exactly two windows open: the wizard, then the error box.
            Assert.Equal(new[] { Resources.New_Controller_Wizard, "Error " + code }, captions);
            Assert.Contains(reason, shown);
            Assert.Empty(Grid(form, "controllersGrid").Rows);
            form.Close();
            // A refused controller leaves no connection info in the manager and nothing on disk.
            Assert.Empty(GuiLab.Manager.GetConnectionInfos());
            Assert.Empty(Saved());
        }

        [Theory]
        [InlineData("discoveryRadioButton", "startAddressTextBox", "126.0.0.1", "endAddressTextBox", "128.0.0.1", "admin", "clusterpass", "cluster1", "127.0.0.21")]
        [InlineData("maskRadioButton", "maskStartAddressTextBox", "127.0.0.0", "maskTextBox", "255.255.255.0", "root", "filerpass", "filer7", "127.0.0.31")]
        public void DiscoveryAddsTheControllersItsLoginOpensAndReportsTheOthers(string mode, string firstBox, string first,
            string secondBox, string second, string user, string password, string added, string refused)
        {
            GuiLab lab = new GuiLab();
            StorageControllers form = Open(lab);
            ProgressBar progress = Get<ProgressBar>(form, "progressBar1");
            bool shown = false;
            // Whether the bar was ever shown is recorded when it happens, because it is hidden
            // again once discovery ends.
            progress.VisibleChanged += delegate { shown |= progress.Visible; };

            List<string> captions = Dialog<WizardWindow>(() =>
            {
                Press(form, "addButton");
                // Discovery runs after the wizard returns, so the test pumps messages until the
                // progress bar is hidden before going on.
                Assert.True(GuiLab.Pump(() => !progress.Visible));
            }, w =>
            {
                WizardPanel details = Panel(w, 0);
                Get<RadioButton>(details, mode).Checked = true;
                Type(details, firstBox, first);
                Type(details, secondBox, second);
                Type(details, "usernameTextBox", user);
                Type(details, "passwordTextBox", password);
                Press(w, "finishButton");
            });

            // One credentials error box is shown, for the controller the login does not open.
            Assert.Equal(new[] { Resources.New_Controller_Wizard, "Incorrect credentials for " + refused + "." }, captions);
            Assert.True(shown);
            // A Maximum of 2 shows that two controllers were found in the range.
            Assert.Equal(2, progress.Maximum);
            Assert.True(Get<ToolStripButton>(form, "addButton").Enabled);
            DataGridView grid = Grid(form, "controllersGrid");
            Assert.Equal(new[] { refused, added }.OrderBy(n => n), Column(grid, "ControllerName").OrderBy(n => n));
            // The refused controller is still listed, but as not authenticated.
            Assert.Equal("False", Column(grid, "ControllerAuthenticated")[Column(grid, "ControllerName").IndexOf(refused)]);
            form.Close();
            // Only the controller the login opened is saved, among filers and cluster admins.
            Assert.Equal(added, Saved().Single(c => c is ElsatraPhysicalFiler || c is ElsatraAdminVServer).Name);
        }

        [Fact]
        public void EditedConnectionIsSavedWithTheUsableResourcesKept()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            StorageControllers form = Open(lab);
            Select(Grid(form, "controllersGrid"), "ControllerName", "filer7");

            List<string> captions = Dialog<WizardWindow>(() => Press(form, "editButton"), w =>
            {
                Type(Panel(w, 0), "usernameTextBox", "vscuser");
                Type(Panel(w, 0), "passwordTextBox", "vscpass");
                // Protocol index 0, saved below as IsConnectSSL true, is combined with port 8443.
                Get<ComboBox>(Panel(w, 0), "protocolComboBox").SelectedIndex = 0;
                Type(Panel(w, 0), "portTextBox", "8443");
                Press(w, "nextButton");
                Press(w, "nextButton");
                Press(w, "finishButton");
            });

            Assert.Equal(new[] { Resources.Edit_Controller_Wizard }, captions);
            Assert.Equal(new[] { "vscuser" }, Column(Grid(form, "controllersGrid"), "ControllerUser"));
            form.Close();
            ElsatraPhysicalFiler saved = Saved().OfType<ElsatraPhysicalFiler>().Single();
            Assert.Equal("vscuser", saved.ConnectionInfo.ConnectUserName);
            Assert.Equal(8443, saved.ConnectionInfo.ConnectPort);
            Assert.True(saved.ConnectionInfo.IsConnectSSL);
            // Editing the login keeps the usable interfaces and aggregates chosen before.
            Assert.Equal(2, saved.UsableInterfaces.Count);
            Assert.Equal(2, saved.UsableAggregates.Count);

            // An aggregate left out at the next edit is no longer usable on the vFiler either.
            form = Open(lab);
            Select(Grid(form, "controllersGrid"), "ControllerName", "filer7");
            Dialog<WizardWindow>(() => Press(form, "editButton"), w =>
            {
                Press(w, "nextButton");
                Press(w, "nextButton");
                // Only aggr1 stays selected in the usable aggregates grid on the third panel.
                Select(Get<DataGridView>(Panel(w, 2), "usableAggregatesGrid"), "AggregateName", "aggr1");
                Press(w, "finishButton");
            });
            form.Close();
            // The narrower choice reaches the vFiler's saved usable aggregates too.
            Assert.Equal(new[] { "aggr1" }, Saved().OfType<ElsatraVFiler>().Single().UsableAggregates.Keys);
        }

        [Fact]
        public void DeletedControllerIsGoneWithItsVfiler()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            StorageControllers form = Open(lab);
            Select(Grid(form, "controllersGrid"), "ControllerName", "filer7");

            // The delete asks for confirmation, and the Yes reply is what lets it go ahead.
            Assert.Equal(new[] { Resources.Confirm }, Answer(() => Press(form, "deleteButton"), DialogResult.Yes));

            Assert.Empty(Grid(form, "controllersGrid").Rows);
            form.Close();
            Assert.Empty(GuiLab.Manager.GetControllers());
            // The vFiler goes with the filer, so neither the manager nor the saved file has any
            // controller left.
            Assert.Empty(Saved());
        }

        [Fact]
        public void RefreshReadsTheControllerAgain()
        {
            GuiLab lab = new GuiLab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            // The volume is made after the lab's controller is saved, so only a new read of the
            // filer can find it.
            GuiLab.NewVolume(filer, "newvol");
            StorageControllers form = Open(lab);
            Select(Grid(form, "controllersGrid"), "ControllerName", "filer7");

            // The refresh warns first, and the Yes reply lets it read the controller again and
            // save the result.
            Assert.Equal(new[] { Resources.Warning }, Answer(() => Press(form, "refreshButton"), DialogResult.Yes));

            Assert.Contains("newvol", ((ElsatraPhysicalFiler)GuiLab.Manager.GetController(filer.Id)).Volumes.Keys);
            form.Close();
            Assert.Contains("newvol", Saved().OfType<ElsatraPhysicalFiler>().Single().Volumes.Keys);
        }

        [Theory]
        [InlineData("127.0.0.21", "api-clone-start", "api-system-get-version")]
        [InlineData("127.0.0.31", "volume clone", "network interface")]
        public void UserWithoutTheCapabilitiesIsToldWhatIsMissing(string address, string lacking, string granted)
        {
            GuiLab lab = new GuiLab();
            StorageControllers form = Open(lab);
            RolesPanel roles = null;
            string missing = null, required = null;

            Dialog<WizardWindow>(() => Press(form, "addButton"), w =>
            {
                Details(w, address, "vscuser", "vscpass");
                Press(w, "nextButton");
                roles = (RolesPanel)Panel(w, 1);
                missing = Get<TextBox>(roles, "missingZapis").Text;
                required = Get<TextBox>(roles, "zapis").Text;
                // The wizard is cancelled once the roles have been read, so this user's controller
                // is never saved.
                Press(w, "cancelButton");
            });

            // None of the four capabilities may be granted to this user.
            Assert.False(Get<bool>(roles, "canCreateClones") || Get<bool>(roles, "canCreateStorage")
                || Get<bool>(roles, "canModifyStorage") || Get<bool>(roles, "canDestroyStorage"));
            // The create clones row shows the cross image, the same object the panel holds.
            Assert.Equal(Get<Image>(roles, "crossImage"), Get<Label>(roles, "createClonesImage").Image);
            // The missing list is split into trimmed lines, so that single capability names can be
            // matched exactly.
            string[] lines = missing.Split('\n').Select(l => l.Trim()).ToArray();
            Assert.Contains(lacking, lines);
            Assert.DoesNotContain(granted, lines);
            // Only what Create Clones itself requires, not what the other capabilities lack.
            Assert.Empty(lines.Except(required.Split('\n').Select(l => l.Trim())));
            form.Close();
        }

        [Fact]
        public void StorageRepositoriesOfTheControllerAreShownByProtocolWithTheirSizes()
        {
            GuiLab lab = new GuiLab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            GuiLab.RunClean(lab.NewSr(filer, "iscsi1", "lunvol", SrProtocols.ISCSI, 1L << 30));
            StorageControllers form = Open(lab);
            Select(Grid(form, "controllersGrid"), "ControllerName", "filer7");

            // The second tab lists the selected controller's SRs.
            Get<TabControl>(form, "tabControl").SelectedIndex = 1;
            DataGridView grid = Grid(form, "storageRepositoriesGrid");
            // The grid may not be filled right after the tab changes, so the test pumps messages
            // until both SRs are listed.
            Assert.True(GuiLab.Pump(() => grid.Rows.Count == 2));

            Dictionary<string, string[]> details = new Dictionary<string, string[]>();
            foreach (string name in new[] { "labnfs", "iscsi1" })
            {
                Select(grid, "srName", name);
                // Selecting each SR in turn fills the detail labels, and their texts are read
                // right after that selection.
                details[name] = new[] { "srTypeLabel", "srSizeLabel", "volumeNameLabel", "lunPathLabel", "lunMaxResizeLabel" }.Select(l => Get<Label>(form, l).Text).ToArray();
            }
            // An NFS SR has no LUN, so its LUN path and maximum resize labels are empty.
            Assert.Equal(new[] { Resources.nfs, "10.00 " + Resources.GB, "labnfs", "", "" }, details["labnfs"]);
            Assert.Equal(Resources.iscsi, details["iscsi1"][0]);
            Assert.Equal("1.00 " + Resources.GB, details["iscsi1"][1]);
            Assert.Equal("lunvol", details["iscsi1"][2]);
            Assert.StartsWith("/vol/lunvol/", details["iscsi1"][3]);
            // The iSCSI LUN's maximum resize is reported as 10.00 GB, separately from its 1.00 GB
            // size.
            Assert.Equal("10.00 " + Resources.GB, details["iscsi1"][4]);
            form.Close();
        }

        /// <summary>Opens the hosts tab, selects the hosts and runs steps in the host credentials dialog.</summary>
        private static List<string> HostCredentials(StorageControllers form, Action<HostCredentialsWindow> steps)
        {
            // The hosts page is the second tab of the main control, and both hosts are selected so
            // that one dialog sets them together.
            Get<TabControl>(form, "mainControl").SelectedIndex = 1;
            Select(Grid(form, "hostsGrid"), "xenName", "xenhost1", "xenhost2");
            return Dialog(() => Press(form, "hostEditButton"), steps);
        }

        /// <summary>hosts.dat, which 001 keeps in the program's folder beside 002's controllers.dat (under another vendor folder).</summary>
        private static string HostsFile()
        {
            // The hosts file's folder comes from the controllers file's folder, with one folder
            // name in the path swapped for another.
            return Path.Combine(Path.GetDirectoryName(new OfftapPreferences().PersistorFileName).Replace("Northwind", "IBM"), "hosts.dat");
        }

        [Fact]
        public void HostLoginIsCheckedAndSaved()
        {
            GuiLab lab = new GuiLab();
            StorageControllers form = Open(lab);

            List<string> captions = HostCredentials(form, w =>
            {
                Type(w, "hostUsername", "root");
                Type(w, "hostPasswordTextBox", "xenpass");
                // The login is tested before it is saved, which produces the Success box in the
                // captions.
                Press(w, "testButton");
                Press(w, "saveButton");
            });

            Assert.Equal(new[] { "XenServer Credentials", Resources.Success }, captions);
            // The form must be enabled again once the dialog closes.
            Assert.True(form.Enabled);
            DataGridView hosts = Grid(form, "hostsGrid");
            Assert.Equal(new[] { "True", "True" }, Column(hosts, "xenAuthenticated"));
            Assert.Equal(new[] { "127.0.0.11", "127.0.0.12" }, Column(hosts, "xenIP"));
            // Host details come from the hosts once logged in: 8 and 4 CPUs, 64.00 and 32.00 of
            // memory.
            Assert.Equal(new[] { "8", "4" }, Column(hosts, "xenCpus"));
            Assert.Equal(new[] { "64.00", "32.00" }, Column(hosts, "xenMemory"));
            Assert.Equal(new[] { "8.2.1", "8.2.1" }, Column(hosts, "xenVersion"));
            Image cross = Get<Image>(form, "CrossImage");
            // Neither host has the recommended iSCSI settings yet, so both show the cross image.
            Assert.All(hosts.Rows.Cast<DataGridViewRow>(), r => Assert.Same(cross, r.Cells["xenIscsiSettings"].Value));
            form.Close();
            Assert.True(File.Exists(HostsFile()));
            // The cached host logins are dropped, so that GetXenHosts has to read them back from
            // the saved file.
            GuiLab.ForgetHosts();
            Assert.True(HostUtil.GetXenHosts(lab.Session).Values.All(h => h.Username == "root" && h.Password == "xenpass"));
        }

        [Fact]
        public void WrongHostLoginIsReportedAndNotSavedUnlessConfirmed()
        {
            GuiLab lab = new GuiLab();
            StorageControllers form = Open(lab);

            List<string> captions = HostCredentials(form, w =>
            {
                Type(w, "hostUsername", "root");
                Type(w, "hostPasswordTextBox", "wrongpass");
                // Test reports the invalid login, Save warns, and Cancel leaves without saving.
                Press(w, "testButton");
                Press(w, "saveButton");
                Press(w, "cancelButton");
            });

            Assert.Equal(new[] { "XenServer Credentials", Resources.Invalid_Credentials, Resources.Warning }, captions);
            Assert.Equal(new[] { "False", "False" }, Column(Grid(form, "hostsGrid"), "xenAuthenticated"));
            // No hosts file is written unless the save is confirmed.
            Assert.False(File.Exists(HostsFile()));
            form.Close();
        }

        [Fact]
        public void RecommendedHostSettingsAreWrittenWithACopyKept()
        {
            GuiLab lab = new GuiLab();
            // The logins are saved first, because applying the settings reaches the hosts with
            // them.
            lab.SaveHostLogins();
            string etc = Path.Combine(lab.Folder, "hosts", "xenhost1", "etc");
            // The original files are read before anything changes, so the .bak copies can be
            // compared with them.
            string iscsi = File.ReadAllText(Path.Combine(etc, "iscsi", "iscsid.conf"));
            string multipath = File.ReadAllText(Path.Combine(etc, "multipath.conf"));
            string noDevices = Path.Combine(lab.Folder, "hosts", "xenhost2", "etc", "multipath.conf");
            // xenhost2's multipath.conf is replaced with one that has no devices section.
            File.WriteAllText(noDevices, "defaults {\n\tuser_friendly_names no\n}\n");
            StorageControllers form = Open(lab);
            Get<TabControl>(form, "mainControl").SelectedIndex = 1;
            DataGridView hosts = Grid(form, "hostsGrid");

            // xenhost1 is selected before each apply, and only that host is changed by these two
            // presses.
            Select(hosts, "xenName", "xenhost1");
            Assert.Equal(new[] { Resources.Warning }, Answer(() => Press(form, "applyIscsiSettingsButton"), DialogResult.OK));
            Select(hosts, "xenName", "xenhost1");
            Assert.Equal(new[] { Resources.Warning }, Answer(() => Press(form, "applyMultipathSettingsButton"), DialogResult.OK));

            // Each backup must hold exactly the file as it was before the change.
            Assert.Equal(iscsi, File.ReadAllText(Path.Combine(etc, "iscsi", "iscsid.conf.bak")));
            Assert.Equal(multipath, File.ReadAllText(Path.Combine(etc, "multipath.conf.bak")));
            Assert.Contains("node.startup = automatic", File.ReadAllText(Path.Combine(etc, "iscsi", "iscsid.conf")));
            // The settings columns only change after the hosts are read again.
            Press(form, "hostsRefreshButton");
            Image check = Get<Image>(form, "CheckImage");
            Image cross = Get<Image>(form, "CrossImage");
            Dictionary<string, DataGridViewRow> rows = hosts.Rows.Cast<DataGridViewRow>().ToDictionary(r => (string)r.Cells["xenName"].Value);
            Assert.Same(check, rows["xenhost1"].Cells["xenMultipathSettings"].Value);
            Assert.Same(check, rows["xenhost1"].Cells["xenIscsiSettings"].Value);
            // xenhost2 still shows the cross image, since its multipath file was not changed yet.
            Assert.Same(cross, rows["xenhost2"].Cells["xenMultipathSettings"].Value);

            // A file without a devices section gets one around the vendor's device block.
            Select(hosts, "xenName", "xenhost2");
            Assert.Equal(new[] { Resources.Warning }, Answer(() => Press(form, "applyMultipathSettingsButton"), DialogResult.OK));
            // The pattern requires a devices block that opens straight into the vendor's device
            // block.
            Assert.Matches("devices \\{\\s*device \\{\\s*vendor \"GALDALOR\"", File.ReadAllText(noDevices));
            form.Close();
        }
    }
}
