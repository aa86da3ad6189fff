/*
 * Drives the storage repository wizard through its window as a user would, on a new lab per test,
 * then checks what reached the XenAPI pool, the controller manager's objects, the lab's
 * storage.json and srcontrollers.dat. The nested Wizard class pulls the wizard's window out by
 * reflection, shows it, and offers helpers for the target, protocol and details steps and for
 * clicking buttons. Each click runs through GuiLab.Answering, so a message box it raises is closed
 * and its caption returned. A step that should pass is asserted to return no caption; a refusal is
 * asserted by its "Error NNNN" caption. Each test adds its controllers before it builds the
 * Wizard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Windows.Forms;
using AlbeZo.data;
using Newtonsoft.Json.Linq;
using VSC.Properties;
using VSC.Wizard;
using VSC.Wizard.Provision;
using XenAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The CreateStorageRepository command: the wizard the program builds (target controller, repository
    /// type, details, summary), shown and filled through its fields and buttons as a user fills it, on a
    /// temp lab and HOME. It needs a display (DISPLAY, e.g. Xvfb).
    /// </summary>
    public class CreateStorageRepositoryTests
    {
        /// <summary>The wizard window of CreateStorageRepositoryWizard, shown (not modal) so that its buttons work.</summary>
        private sealed class Wizard : IDisposable
        {
            /// <summary>
            /// Read from the private instance field "wizard"; if that field is absent, GetField
            /// returns null and the constructor throws before any test step runs.
            /// </summary>
            public readonly WizardWindow Window;

            public Wizard(GuiLab lab)
            {
                CreateStorageRepositoryWizard wizard = new CreateStorageRepositoryWizard(lab.Session, GuiLab.PoolUuid);
                Window = (WizardWindow)typeof(CreateStorageRepositoryWizard).GetField("wizard", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wizard);
                // Show, not ShowDialog, so the constructor returns and the test can set controls
                // and click buttons on the same thread while the window stays open.
                Window.Show();
            }

            public void Dispose()
            {
                // Reached from each test's using block, so the shown window is disposed even when
                // an assertion inside fails.
                Window.Dispose();
            }

            /// <summary>A control of the current panel (or of the window) by its name.</summary>
            public T Field<T>(string name) where T : Control
            {
                // Find searches nested controls and uses Single, so a missing or repeated name
                // throws rather than returning null.
                return GuiLab.Find<T>(Window, name);
            }

            /// <summary>Clicks a button of the window; returns the captions of the windows it opened (closed).</summary>
            public List<string> Click(string text)
            {
                Button button = GuiLab.Button(Window, text);
                // Answering closes every window that opens during the click and records its
                // caption in order; an empty list means the step raised no message box.
                return GuiLab.Answering(() => button.PerformClick());
            }

            public bool Enabled(string text)
            {
                return GuiLab.Button(Window, text).Enabled;
            }

            /// <summary>The message the current panel's error (or warning) provider shows beside the control, or "".</summary>
            public string Error(string name, string provider = "errorProvider")
            {
                // Expects exactly one WizardPanel in the window's control tree, the panel
                // currently shown; zero or several make Single throw.
                return GuiLab.Error(GuiLab.All(Window).OfType<WizardPanel>().Single(), name, provider);
            }

            /// <summary>The first step: the controller (its vserver or vfiler as the panel picks it).</summary>
            public void Target(string controller)
            {
                ComboBox controllers = Field<ComboBox>("controllerComboBox");
                // Single throws if the named controller was never added to the lab or appears
                // twice among the items.
                controllers.SelectedItem = controllers.Items.Cast<ElsatraController>().Single(c => c.Name == controller);
                // An empty caption list means the target step was accepted and the next panel is
                // now shown.
                Assert.Empty(Click("Next >"));
            }

            /// <summary>The first two steps: the controller, then the protocol.</summary>
            public void Target(string controller, string protocolButton)
            {
                Target(controller);
                // Set only after Target's Next, because the protocol radio buttons sit on the
                // panel that follows the target step.
                Field<RadioButton>(protocolButton).Checked = true;
                Assert.Empty(Click("Next >"));
            }

            /// <summary>The details step: name, size in GB and the container (aggregate or volume).</summary>
            public void Details(string name, string sizeGb, string container)
            {
                Field<TextBox>("storageRepositoryNameTextBox").Text = name;
                Field<TextBox>("storageRepositorySizeTextBox").Text = sizeGb;
                ComboBox containers = Field<ComboBox>("aggVolComboBox");
                // Items are strings that begin with the container's name and a space, so "aggr1"
                // matches "aggr1 …" but not an item for "aggr10".
                containers.SelectedItem = containers.Items.Cast<string>().Single(c => c.StartsWith(container + " "));
            }
        }

        /// <summary>Whether srcontrollers.dat holds the SR with its controller.</summary>
        private static bool Persisted(GuiLab lab, string srName, ElsatraController controller)
        {
            // Single throws when no SR, or more than one, carries that name label.
            string uuid = SR.get_uuid(lab.Session, SR.get_by_name_label(lab.Session, srName).Single());
            // Each line holds "uuid=controllerId"; the check needs one whole line to match
            // exactly.
            return File.ReadAllLines(Path.Combine(VSC.ProgramFolders.Data, "srcontrollers.dat")).Contains(uuid + "=" + controller.Id);
        }

        [Fact]
        public void NfsRepositoryIsCreatedOnTheClusterVserverWithAutogrow()
        {
            // A fresh lab per test, so edits to its JSON files and added controllers do not carry
            // into other tests.
            GuiLab lab = new GuiLab();
            // A vserver with two aggregates, which the wizard's refresh asks for by name, and no rule in its
            // default export policy.
            lab.Edit("storage.json", storage =>
            {
                JToken cluster = storage["controllers"].Single(c => (string)c["name"] == "cluster1");
                ((JArray)cluster["vservers"].Single(v => (string)v["name"] == "svm1")["aggregates"]).Add("aggr0_cluster1_01");
                ((JArray)cluster["exportRules"]).Clear();
            });
            // Kept for its Id, which is later used to fetch the manager's current object for this
            // vserver.
            ElsatraDataVServer svm = lab.Cluster1().DataVServers["svm1"];
            using (Wizard wizard = new Wizard(lab))
            {
                wizard.Target("cluster1", "nfsRadioButton");
                wizard.Details("nfscm", "2", "aggr1");
                wizard.Field<CheckBox>("autoGrowVolWrapperCheckBox").Checked = true;
                wizard.Field<TextBox>("growIncrementTextBox").Text = "1";
                wizard.Field<TextBox>("maxStorageRepositoryTextBox").Text = "4";
                // Moves from the details step to the summary with no message box, so every entered
                // value passed validation.
                Assert.Empty(wizard.Click("Next >"));

                Assert.Empty(wizard.Click("Finish"));

                XenRef<SR> sr = SR.get_by_name_label(lab.Session, "nfscm").Single();
                Assert.Equal("nfs", SR.get_type(lab.Session, sr));
                // 2L << 30 is 2147483648 bytes, the "2" typed as the size in GB.
                Assert.Equal(2L << 30, SR.get_record(lab.Session, sr).physical_size);
                Dictionary<string, string> config = PBD.get_device_config(lab.Session, SR.get_PBDs(lab.Session, sr)[0]);
                // The NFS PBD's server path must equal the junction path checked on the volume
                // below.
                Assert.Equal(new[] { "127.0.0.32", "/nfscm" }, new[] { config["server"], config["serverpath"] });
                // The manager's current object for the vserver is read again so that its volume
                // list includes what Finish created.
                svm = (ElsatraDataVServer)GuiLab.Manager.GetController(svm.Id);
                Assert.Equal("/nfscm", svm.Volumes["nfscm"].JunctionPath);
                Assert.True(svm.Volumes["nfscm"].IsAutoSizeEnabled);
                // 4L << 30 bytes is the "4" GB typed into the maximum size field.
                Assert.Equal(4L << 30, svm.Volumes["nfscm"].AutoSizeMaximum);
                Assert.True(Persisted(lab, "nfscm", svm));
                // The rule made lets every client reach the junctions but write nowhere.
                JToken rule = JObject.Parse(File.ReadAllText(Path.Combine(lab.Folder, "storage.json")))["controllers"].Single(c => (string)c["name"] == "cluster1")["exportRules"].Single();
                // Exactly one rw entry is expected, and the client match covers every IPv4
                // address.
                Assert.Equal(new[] { "0.0.0.0/0", "never" }, new[] { (string)rule["clientMatch"], (string)rule["rw"].Single() });
            }
        }

        [Fact]
        public void IscsiRepositoryIsCreatedInAnExistingVolume()
        {
            GuiLab lab = new GuiLab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            using (Wizard wizard = new Wizard(lab))
            {
                wizard.Target("filer7", "iscsiRadioButton");
                // lunvol is an existing volume, so the LUN goes inside it instead of into a new
                // volume.
                wizard.Details("iscsi7", "1", "lunvol");
                Assert.Empty(wizard.Click("Next >"));

                Assert.Empty(wizard.Click("Finish"));

                XenRef<SR> sr = SR.get_by_name_label(lab.Session, "iscsi7").Single();
                // lvmoiscsi is the XenServer SR type for LVM over iSCSI.
                Assert.Equal("lvmoiscsi", SR.get_type(lab.Session, sr));
                Assert.Equal(1L << 30, SR.get_record(lab.Session, sr).physical_size);
                // Two PBDs of the new SR must be attached, not merely created.
                Assert.Equal(2, SR.get_PBDs(lab.Session, sr).Count(pbd => PBD.get_currently_attached(lab.Session, pbd)));
                filer = (ElsatraPhysicalFiler)GuiLab.Manager.GetController(filer.Id);
                Dictionary<string, string> config = PBD.get_device_config(lab.Session, SR.get_PBDs(lab.Session, sr)[0]);
                // The LUN path is the container volume followed by the SR name, here
                // /vol/lunvol/iscsi7.
                Assert.Equal(filer.Luns["/vol/lunvol/iscsi7"].SerialNumber, config["serial"]);
                Assert.False(string.IsNullOrEmpty(config["SCSIid"]));
                // The target is the controller's iSCSI node name, as the toolkit reads it.
                using (PowerShell ps = PowerShell.Create())
                {
                    // The cmdlet runs in the program's own runspace, so it reaches the controller
                    // with the same toolkit state the wizard used.
                    ps.Runspace = VSC.Program.RUN_SPACE;
                    ps.AddCommand("Get-NaIscsiNodeName").AddParameter("Controller", filer.ConnectionInfo.PSObject);
                    Assert.Equal(ps.Invoke().Single().BaseObject, config["targetIQN"]);
                }
                Assert.True(Persisted(lab, "iscsi7", filer));
            }
        }

        [Fact]
        public void FcRepositoryIsCreatedInItsOwnVolumeWithTheHostsPortNames()
        {
            GuiLab lab = new GuiLab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            // The port names are read over SSH with the hosts' logins.
            lab.SaveHostLogins();
            using (Wizard wizard = new Wizard(lab))
            {
                wizard.Target("filer7", "fibreChannelRadioButton");
                // Checked before Details so the container list and size checks follow the wrapper
                // mode.
                wizard.Field<CheckBox>("autoGrowVolWrapperCheckBox").Checked = true;
                wizard.Details("fc7", "1", "aggr1");
                Assert.Empty(wizard.Click("Next >"));

                Assert.Empty(wizard.Click("Finish"));

                // The SR is on the new LUN (1 GB), not on another LUN the hosts see.
                XenRef<SR> sr = SR.get_by_name_label(lab.Session, "fc7").Single();
                Assert.Equal("lvmohba", SR.get_type(lab.Session, sr));
                Assert.Equal(1L << 30, SR.get_record(lab.Session, sr).physical_size);
                filer = (ElsatraPhysicalFiler)GuiLab.Manager.GetController(filer.Id);
                // With a wrapper, the new volume takes the SR's name and holds a LUN of the same
                // name.
                Assert.True(filer.Luns.ContainsKey("/vol/fc7/fc7"));
                Assert.True(filer.UsableVolumes.ContainsKey("fc7"));
                // The volume wrapper holds the LUN and the buffer the preferences give (5 GB).
                Assert.Equal((1L << 30) + (5L << 30), filer.Volumes["fc7"].TotalSize);
                Assert.True(Persisted(lab, "fc7", filer));
            }
        }
    
        [Fact]
        public void TargetRefusesAUserWithoutTheRightToCreateStorage()
        {
            GuiLab lab = new GuiLab();
            // Adds filer7 under a login other than root; nothing else is added, so the test relies
            // on that login lacking the right.
            GuiLab.Add("127.0.0.21", "vscuser", "vscpass");
            using (Wizard wizard = new Wizard(lab))
            {

                // The refusal shows as one message box captioned Error 1129 when leaving the
                // target step.
                Assert.Equal(new[] { "Error 1129" }, wizard.Click("Next >"));
                // The controller list is still found, so the wizard stayed on the target step.
                Assert.NotNull(wizard.Field<ComboBox>("controllerComboBox"));
            }
        }

        [Fact]
        public void TypeRefusesIscsiOnAFilerWhileAHostUsesMultipathing()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            lab.Cluster1();
            // Only the last host in pool.json gets multipathing turned on in its other_config.
            lab.Edit("pool.json", pool => pool["hosts"].Values<JProperty>().Last().Value["other_config"]["multipathing"] = "true");
            using (Wizard wizard = new Wizard(lab))
            {
                // Only the controller is chosen, leaving the wizard on the protocol step so the
                // iSCSI button can be inspected.
                wizard.Target("filer7");
                Assert.False(wizard.Field<RadioButton>("iscsiRadioButton").Enabled);
                Assert.Equal(Resources.ERR1137, wizard.Error("iscsiRadioButton", "warningProvider"));

                // Going back and choosing cluster1 shows the refusal depends on the filer, not on
                // the pool alone.
                Assert.Empty(wizard.Click("< Previous"));
                wizard.Target("cluster1");
                Assert.True(wizard.Field<RadioButton>("iscsiRadioButton").Enabled);
            }
        }

        [Fact]
        public void DetailsRefuseBadNamesAndSizes()
        {
            GuiLab lab = new GuiLab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            using (Wizard wizard = new Wizard(lab))
            {
                wizard.Target("filer7", "nfsRadioButton");
                wizard.Details("", "2", "aggr0");
                Assert.Equal(Resources.Validation_Invalid_SR_Name, wizard.Error("storageRepositoryNameTextBox"));
                Assert.False(wizard.Enabled("Next >"));
                // labnfs is an existing SR name in the seed pool.
                wizard.Field<TextBox>("storageRepositoryNameTextBox").Text = "labnfs";
                Assert.Equal(Resources.Validation_Duplicate_SR_Name, wizard.Error("storageRepositoryNameTextBox"));

                wizard.Field<TextBox>("storageRepositoryNameTextBox").Text = "nfs8";
                // 0.05 GB is about 51 MB, below the 100 MB minimum.
                wizard.Field<TextBox>("storageRepositorySizeTextBox").Text = "0.05";
                Assert.Equal(Resources.Validation_100_MB_Minimum, wizard.Error("sizeComboBox"));
                wizard.Field<TextBox>("storageRepositorySizeTextBox").Text = "300";
                // An oversized request is reported beside the container list, not beside the size.
                Assert.Equal(Resources.Validation_Not_Enough_Space_For_SR, wizard.Error("aggVolComboBox"));
                // Thin provisioned, the limit is the largest volume volumemaximums.xml gives filer7's model and release.
                wizard.Field<CheckBox>("thinProvisionCheckBox").Checked = true;
                wizard.Field<TextBox>("storageRepositorySizeTextBox").Text = "80000";
                // The limit appears with two decimals; 71680 GB is 70 × 1024 GB.
                Assert.Equal(string.Format(Resources.Validation_Size_Must_Be_Maximum, "71680.00", Resources.GB), wizard.Error("sizeComboBox"));
                Assert.False(wizard.Enabled("Next >"));

                // A volume of that name (no SR) is found on Next.
                wizard.Field<TextBox>("storageRepositorySizeTextBox").Text = "2";
                wizard.Field<TextBox>("storageRepositoryNameTextBox").Text = "lunvol";
                // The details pass local validation; the clash with the existing lunvol volume is
                // only found when Next is clicked.
                Assert.True(wizard.Enabled("Next >"));
                Assert.Equal(new[] { "Error 1138" }, wizard.Click("Next >"));
                Assert.NotNull(wizard.Field<TextBox>("storageRepositoryNameTextBox"));
            }

            // With no aggregate to use, auto-grow leaves the missing aggregate as the error.
            filer.UsableAggregates.Clear();
            using (Wizard wizard = new Wizard(lab))
            {
                wizard.Target("filer7", "nfsRadioButton");
                wizard.Field<CheckBox>("autoGrowVolWrapperCheckBox").Checked = true;
                Assert.Equal(Resources.Validation_No_Aggregates, wizard.Error("aggVolComboBox"));
            }
        }

        [Fact]
        public void LunDetailsRefuseALunInUseAndMoreThanTheVolumeHolds()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            // Another server's NFS SR with labnfs's export path.
            lab.Edit("pool.json", pool =>
            {
                // Copies the pool's one SR and the PBD its first entry names, then gives them
                // fresh uuids and refs, so the copy shares labnfs's export path from another
                // server address.
                JObject sr = (JObject)pool["SRs"].Values().Single().DeepClone();
                JObject pbd = (JObject)pool["PBDs"][(string)sr["PBDs"][0]].DeepClone();
                sr["uuid"] = Guid.NewGuid().ToString();
                sr["name_label"] = "othernfs";
                sr["PBDs"] = new JArray("OpaqueRef:othernfs-pbd");
                pbd["uuid"] = Guid.NewGuid().ToString();
                pbd["SR"] = "OpaqueRef:othernfs";
                pbd["device_config"]["server"] = "127.0.0.99";
                pool["SRs"]["OpaqueRef:othernfs"] = sr;
                pool["PBDs"]["OpaqueRef:othernfs-pbd"] = pbd;
            });
            using (Wizard wizard = new Wizard(lab))
            {
                wizard.Target("filer7", "iscsiRadioButton");
                // The volume behind labnfs is left out.
                Assert.Equal(new[] { "lunvol" }, wizard.Field<ComboBox>("aggVolComboBox").Items.Cast<string>().Select(c => c.Split(' ')[0]));
                wizard.Details("iscsi8", "40", "lunvol");
                // 40 GB asked for in lunvol, against a limit the panel gives as 30.00 GB.
                Assert.Equal(string.Format(Resources.Validation_Size_Must_Be_Maximum, "30.00", Resources.GB), wizard.Error("sizeComboBox"));

                // lun0 is an existing LUN in lunvol, so the name clash surfaces only on Next as
                // Error 1139.
                wizard.Details("lun0", "1", "lunvol");
                Assert.Equal(new[] { "Error 1139" }, wizard.Click("Next >"));
            }
        }

        [Fact]
        public void CmdletErrorIsShownWithItsCode()
        {
            GuiLab lab = new GuiLab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            using (Wizard wizard = new Wizard(lab))
            {
                wizard.Target("filer7", "nfsRadioButton");
                wizard.Details("nfsrace", "1", "aggr1");
                // Reaching the summary first matters: the clashing volume is created afterwards,
                // so only Finish's cmdlet can meet it.
                Assert.Empty(wizard.Click("Next >"));
                // Meanwhile the name is taken on the controller.
                GuiLab.NewVolume(filer, "nfsrace");

                // The cmdlet's failure is shown as a single message box captioned with its code.
                Assert.Equal(new[] { "Error 1004" }, wizard.Click("Finish"));

                Assert.Empty(SR.get_by_name_label(lab.Session, "nfsrace"));
                // Refreshing the filer's volumes shows the volume made outside the program is
                // still there after the failed Finish.
                GuiLab.Manager.UpdateVolumes(filer, false);
                Assert.True(filer.Volumes.ContainsKey("nfsrace"));
            }
        }
    }
}
