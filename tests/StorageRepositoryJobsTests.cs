using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Windows.Forms;
using AlbeZo;
using AlbeZo.data;
using Newtonsoft.Json.Linq;
using Quatero.Cmdlets;
using VSC;
using VSC.Properties;
using VSC.Wizard;
using VSC.Wizard.Provision;
using XenAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ResizeStorageRepository, DedupeStorageRepository and DestroyStorageRepository jobs through their
    /// panels, each in a wizard window built as its wizard builds it, on a temp lab with filer7 or cluster1
    /// added. Needs a display (DISPLAY, e.g. Xvfb).
    /// </summary>
    public class StorageRepositoryJobsTests
    {
        private const double GiB = 1L << 30;

        /// <summary>The panel in its wizard window (rendered and validated, as the wizard's constructor does).</summary>
        private static T Open<T>(T panel, WizardModel model) where T : WizardPanel
        {
            new WizardWindow(model, new List<WizardPanel> { panel });
            return panel;
        }

        private static ResizePanel Resize(GuiLab lab, string uuid, string name)
        {
            ResizePanel panel = new ResizePanel(lab.Session, uuid);
            panel.setStorageRepository(name);
            return Open(panel, new ResizeStorageRepositoryWizardModel());
        }

        private static DeduplicationPanel Dedupe(GuiLab lab, string uuid, string name)
        {
            DeduplicationPanel panel = new DeduplicationPanel(lab.Session, uuid);
            panel.setStorageRepository(name);
            return Open(panel, new DeduplicationWizardModel());
        }

        private static DestroyPanel Destroy(GuiLab lab, string uuid, string name)
        {
            DestroyPanel panel = new DestroyPanel(lab.Session, uuid);
            panel.setStorageRepository(name);
            return Open(panel, new DestroyDatastoreWizardModel());
        }

        private static T Find<T>(Control control, string name) where T : Control
        {
            return (T)control.Controls.Find(name, true).Single();
        }

        private static string Text(Control panel, string name)
        {
            return Find<Control>(panel, name).Text;
        }

        /// <summary>Ticks a check box as a user does (it must be enabled).</summary>
        private static void Tick(Control panel, string name)
        {
            CheckBox box = Find<CheckBox>(panel, name);
            Assert.True(box.Enabled, name);
            box.Checked = !box.Checked;
        }

        private static bool FinishEnabled(WizardPanel panel)
        {
            return All(panel.ParentWindow).OfType<Button>().Single(b => b.Text == "Finish").Enabled;
        }

        private static IEnumerable<Control> All(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        /// <summary>Finish as the wizard window runs it, answering Yes; returns the captions of the windows shown.</summary>
        private static List<string> Finish(WizardPanel panel)
        {
            return GuiLab.Answering(() => Assert.True(panel.finish()),
                f => All(f).OfType<Button>().First(b => b.Text == "Yes" || b.Text == "OK").PerformClick());
        }

        /// <summary>
        /// New-VscxStorageRepository through the program's runspace as the create wizard runs it (2 GB, thin), and
        /// the SR remembered for its controller as the wizard does; returns the SR's uuid.
        /// </summary>
        private static string NewSr(GuiLab lab, ElsatraDataController controller, string name, string container,
            SrProtocols protocol, bool wrapper = false)
        {
            using (PowerShell ps = PowerShell.Create())
            {
                ps.Runspace = Program.RUN_SPACE;
                ps.AddCommand("New-VscxStorageRepository");
                ps.AddParameter("Name", name);
                ps.AddParameter(protocol == SrProtocols.NFS ? "Aggregate" : "Container", container);
                if (protocol != SrProtocols.NFS)
                {
                    ps.AddParameter("Protocol", protocol);
                }
                Hashtable volumeOptions = VSC.View.Preferences.getVolumePreferences();
                volumeOptions["fractional_reserve"] = "0";
                ps.AddParameter("Preferences", VSC.View.Preferences.getUserPreferences());
                ps.AddParameter("VolumeOptions", volumeOptions);
                ps.AddParameter("Size", 2 * GiB);
                ps.AddParameter("Reserve", "none");
                if (wrapper)
                {
                    ps.AddParameter("CreateVolumeWrapper");
                }
                ps.AddParameter("Controller", controller.ConnectionInfo.PSObject);
                ps.AddParameter("XenSession", lab.Session);
                ps.Invoke();
                Assert.Empty(ps.Streams.Error);
            }
            string uuid = SR.get_uuid(lab.Session, SR.get_by_name_label(lab.Session, name).Single());
            SRControllerFinder.PersistSRController(uuid, lab.Session, controller, null);
            return uuid;
        }

        private static JObject Volume(GuiLab lab, string controller, string volume)
        {
            JObject storage = JObject.Parse(File.ReadAllText(Path.Combine(lab.Folder, "storage.json")));
            return (JObject)storage["controllers"].Single(c => (string)c["name"] == controller)["volumes"]
                .SingleOrDefault(v => (string)v["name"] == volume);
        }

        [Fact]
        public void ResizeGrowsTheNfsRepositoryAfterASnapshot()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            Settings.Default.snapshot_before_resize = true;
            try
            {
                ResizePanel panel = Resize(lab, GuiLab.LabNfsUuid, "labnfs");
                Assert.Equal("10.00 GB", Text(panel, "storageRepositoryCurrentSizeLabel"));
                Find<TextBox>(panel, "storageRepositoryNewSizeTextBox").Text = "12";
                Assert.True(FinishEnabled(panel));

                Assert.Empty(Finish(panel));
            }
            finally
            {
                Settings.Default.snapshot_before_resize = false;
            }

            Assert.Equal(12 * (1L << 30), SR.get_record(lab.Session, SR.get_by_uuid(lab.Session, GuiLab.LabNfsUuid)).physical_size);
            Assert.Equal(12 * (1L << 30), (long)Volume(lab, "filer7", "labnfs")["size"]);
            Assert.StartsWith("ibm_vscx", (string)Volume(lab, "filer7", "labnfs")["snapshots"].Single()["name"]);
        }

        [Fact]
        public void ResizeTakesNoSizeBelowTheUsedOrAboveTheAggregatesRoom()
        {
            GuiLab lab = new GuiLab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            ResizePanel panel = Resize(lab, GuiLab.LabNfsUuid, "labnfs");
            TextBox newSize = Find<TextBox>(panel, "storageRepositoryNewSizeTextBox");

            // The minimum is the used space with headroom plus 100 MB; the maximum the volume and 95% of the
            // aggregate's free space.
            Assert.Equal("0.10 GB", Text(panel, "storageRepositoryMinSizeLabel"));
            ElsatraVolume volume = filer.Volumes["labnfs"];
            double room = (volume.TotalSize + filer.Aggregates[volume.ContainingAggregateName].AvailableSize * 0.95) / GiB;
            Assert.Equal((Math.Truncate(room * 100) / 100).ToString("F2") + " GB", Text(panel, "storageRepositoryMaxSizeLabel"));
            newSize.Text = "0.05";
            Assert.False(FinishEnabled(panel));
            newSize.Text = (Math.Truncate(room * 100) / 100 + 0.01).ToString();
            Assert.False(FinishEnabled(panel));
            newSize.Text = "twelve";
            Assert.False(FinishEnabled(panel));

            Find<ComboBox>(panel, "sizeComboBox").SelectedIndex = 0;
            Assert.Equal("10240 MB", Text(panel, "storageRepositoryCurrentSizeLabel"));
            newSize.Text = "12288";
            Assert.True(FinishEnabled(panel));
            Find<ComboBox>(panel, "sizeComboBox").SelectedIndex = 2;
            newSize.Text = "1000";
            Assert.False(FinishEnabled(panel));
        }

        [Fact]
        public void ResizeOfAThinRepositoryIsBoundedByTheVolumeMaximums()
        {
            GuiLab lab = new GuiLab();
            ElsatraDataVServer svm = lab.Cluster1().DataVServers["svm1"];
            string uuid = NewSr(lab, svm, "thinnfs", "aggr1", SrProtocols.NFS);

            ResizePanel panel = Resize(lab, uuid, "thinnfs");

            double maximum = VolumeMaximums.GetMaxDenseVolSize(svm, svm.Aggregates["aggr1"]) / GiB;
            Assert.Equal((Math.Truncate(maximum * 100) / 100).ToString("F2") + " GB", Text(panel, "storageRepositoryMaxSizeLabel"));
        }

        [Fact]
        public void ResizeOfABlockRepositoryIsRefusedAtStart()
        {
            GuiLab lab = new GuiLab();
            string uuid = NewSr(lab, lab.Filer7(), "iscsi1", "lunvol", SrProtocols.ISCSI);

            List<string> captions = GuiLab.Answering(() => typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new[] { "ResizeStorageRepository", "https://127.0.0.11/", GuiLab.SessionRef, "sr", uuid } }));

            Assert.Equal(new[] { "Error 1144" }, captions);
        }

        [Fact]
        public void DedupeOfTheNfsRepositoryIsEnabledAndScanned()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            // The guest wrote the same data twice before dedupe was turned on.
            File.Copy(Path.Combine(lab.Folder, "volumes/filer7/labnfs", GuiLab.LabNfsUuid, "e28f5879-1546-4896-8400-6efab2356d3d.vhd"),
                Path.Combine(lab.Folder, "volumes/filer7/labnfs/copy.img"));

            DeduplicationPanel panel = Dedupe(lab, GuiLab.LabNfsUuid, "labnfs");
            Assert.Equal(new[] { "labnfs", "Disabled", "IDLE" }, new[] { "volumeLabel", "dedupeStateLabel", "dedupeStatusLabel" }.Select(x => Text(panel, x)));
            Tick(panel, "enableDedupeCheckBox");
            Assert.Empty(Finish(panel));
            Assert.Equal("enabled", (string)Volume(lab, "filer7", "labnfs")["sis"]["state"]);

            panel = Dedupe(lab, GuiLab.LabNfsUuid, "labnfs");
            Assert.Equal("Enabled", Text(panel, "dedupeStateLabel"));
            Tick(panel, "startDedupeCheckBox");
            Tick(panel, "scanCheckBox");
            Assert.Empty(Finish(panel));

            panel = Dedupe(lab, GuiLab.LabNfsUuid, "labnfs");
            Assert.Equal(4096, (long)Volume(lab, "filer7", "labnfs")["sis"]["saved"]);
            Assert.Equal("33%", Text(panel, "percentSavedLabel"));
            Assert.Contains(DateTime.Now.ToShortDateString(), Text(panel, "lastDedupeEndLabel"));
        }

        [Fact]
        public void DedupeOfAnIscsiRepositoryStartsStopsAndDisables()
        {
            GuiLab lab = new GuiLab();
            string uuid = NewSr(lab, lab.Filer7(), "iscsi2", "aggr1", SrProtocols.ISCSI, true);

            DeduplicationPanel panel = Dedupe(lab, uuid, "iscsi2");
            Assert.Equal("Enabled", Text(panel, "dedupeStateLabel"));
            Tick(panel, "startDedupeCheckBox");
            Assert.Empty(Finish(panel));
            Assert.NotEqual(0, (long)Volume(lab, "filer7", "iscsi2")["sis"]["lastEnd"]);

            // A run in progress (runs in the lab end at once) is stopped.
            string file = Path.Combine(lab.Folder, "storage.json");
            JObject storage = JObject.Parse(File.ReadAllText(file));
            storage["controllers"].Single(c => (string)c["name"] == "filer7")["volumes"].Single(v => (string)v["name"] == "iscsi2")["sis"]["status"] = "active";
            File.WriteAllText(file, storage.ToString());
            panel = Dedupe(lab, uuid, "iscsi2");
            Assert.Equal("ACTIVE", Text(panel, "dedupeStatusLabel"));
            Tick(panel, "startDedupeCheckBox");
            Assert.Empty(Finish(panel));
            Assert.Equal("idle", (string)Volume(lab, "filer7", "iscsi2")["sis"]["status"]);

            panel = Dedupe(lab, uuid, "iscsi2");
            Tick(panel, "enableDedupeCheckBox");
            Assert.Empty(Finish(panel));
            Assert.Equal("disabled", (string)Volume(lab, "filer7", "iscsi2")["sis"]["state"]);
        }

        [Fact]
        public void DedupeOnTheClusterWithoutTheSisLicenceShowsError1143()
        {
            GuiLab lab = new GuiLab();
            ElsatraAdminVServer cluster = lab.Cluster1();
            string uuid = NewSr(lab, cluster.DataVServers["svm1"], "cmnfs2", "aggr1", SrProtocols.NFS);
            Assert.Contains("nfs", cluster.Licenses);

            DeduplicationPanel panel = null;
            List<string> captions = GuiLab.Answering(() => panel = Dedupe(lab, uuid, "cmnfs2"));

            Assert.Equal(new[] { "Error 1143" }, captions);
            Assert.False(FinishEnabled(panel));
        }

        [Fact]
        public void DestroyRemovesTheNfsRepositoryItsVmAndItsVolume()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            DestroyPanel panel = Destroy(lab, GuiLab.LabNfsUuid, "labnfs");
            DataGridViewRow row = Find<DataGridView>(panel, "virtualMachinesGrid").Rows.Cast<DataGridViewRow>().Single();
            Assert.Equal(new object[] { "labvm", "Halted" }, new[] { row.Cells[0].Value, row.Cells[1].Value });

            Assert.Equal(new[] { "Warning" }, Finish(panel));

            Assert.Throws<Failure>(() => SR.get_by_uuid(lab.Session, GuiLab.LabNfsUuid));
            Assert.Throws<Failure>(() => VM.get_by_uuid(lab.Session, GuiLab.LabVmUuid));
            Assert.Null(Volume(lab, "filer7", "labnfs"));
        }

        [Fact]
        public void DestroyOfIscsiRepositoriesOfflinesOrDestroysAsThePreferencesSay()
        {
            GuiLab lab = new GuiLab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            string inVolume = NewSr(lab, filer, "iscsi1", "lunvol", SrProtocols.ISCSI);
            string inWrapper = NewSr(lab, filer, "iscsi2", "aggr1", SrProtocols.ISCSI, true);
            string map = Path.Combine(ProgramFolders.Data, "srcontrollers.dat");
            bool cached;
            string lun = SRControllerFinder.GetLunPath(GuiLab.Manager, filer, lab.Session, inVolume, out cached);

            Settings.Default.only_offline = true;
            try
            {
                Assert.Equal(new[] { "Warning" }, Finish(Destroy(lab, inVolume, "iscsi1")));
            }
            finally
            {
                Settings.Default.only_offline = false;
            }
            Settings.Default.destroy_volume_if_last_lun = true;
            try
            {
                Assert.Equal(new[] { "Warning" }, Finish(Destroy(lab, inWrapper, "iscsi2")));
            }
            finally
            {
                Settings.Default.destroy_volume_if_last_lun = false;
            }

            Assert.Empty(SR.get_all(lab.Session).Where(sr => SR.get_type(lab.Session, sr) == "lvmoiscsi"));
            GuiLab.Manager.UpdateLuns(filer);
            Assert.False(filer.Luns[lun].Online);
            Assert.Null(Volume(lab, "filer7", "iscsi2"));
            Assert.DoesNotContain(inVolume, File.ReadAllText(map));
            Assert.DoesNotContain(inWrapper, File.ReadAllText(map));
        }
    }
}
