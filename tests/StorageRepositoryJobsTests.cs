/*
 * Drives the resize, dedupe and destroy panels, each inside a WizardWindow over a GuiLab. Each
 * outcome is then checked both on the pool, through SR and VM lookups on the session, and in the
 * lab's volume data. NewSr adds further SRs through the lab's create command and records each SR's
 * controller; the panels are then built on that SR's uuid. Finish calls the panel's finish
 * directly and presses Yes or OK on every window shown, returning their captions so a test can
 * assert exactly which prompts appeared. Tests that change a setting put it back in finally,
 * because Settings.Default is shared across the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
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
        /// <summary>
        /// A double, so that byte counts divided by it give fractional GB like those the labels
        /// show.
        /// </summary>
        private const double GiB = 1L << 30;

        /// <summary>The panel in its wizard window (rendered and validated, as the wizard's constructor does).</summary>
        private static T Open<T>(T panel, WizardModel model) where T : WizardPanel
        {
            // The window is built only for what its constructor does to the panel; FinishEnabled
            // later reaches the window again through panel.ParentWindow.
            new WizardWindow(model, new List<WizardPanel> { panel });
            return panel;
        }

        private static ResizePanel Resize(GuiLab lab, string uuid, string name)
        {
            ResizePanel panel = new ResizePanel(lab.Session, uuid);
            // The SR name is set before Open, so the panel renders with it; the Dedupe and Destroy
            // builders keep the same order.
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

        private static string Text(Control panel, string name)
        {
            return GuiLab.Find<Control>(panel, name).Text;
        }

        /// <summary>Ticks a check box as a user does (it must be enabled).</summary>
        private static void Tick(Control panel, string name)
        {
            CheckBox box = GuiLab.Find<CheckBox>(panel, name);
            Assert.True(box.Enabled, name);
            // The box is toggled rather than set, so two calls bring back the starting state, as
            // the scan test relies on.
            box.Checked = !box.Checked;
        }

        private static bool FinishEnabled(WizardPanel panel)
        {
            // The Finish button's enabled state reflects the panel's validation, so the tests read
            // it in place of calling validation themselves.
            return GuiLab.Button(panel.ParentWindow, "Finish").Enabled;
        }

        /// <summary>Finish as the wizard window runs it, answering Yes; returns the captions of the windows shown.</summary>
        private static List<string> Finish(WizardPanel panel)
        {
            // finish must report success. Each window it shows is answered with its first Yes or
            // OK button, so a confirmation and a result message are both dismissed and listed.
            return GuiLab.Answering(() => Assert.True(panel.finish()),
                f => GuiLab.All(f).OfType<Button>().First(b => b.Text == "Yes" || b.Text == "OK").PerformClick());
        }

        /// <summary>
        /// A 2 GB SR made as the create wizard makes it, and remembered for its controller as the wizard does; returns
        /// the SR's uuid.
        /// </summary>
        private static string NewSr(GuiLab lab, ElsatraDataController controller, string name, string container,
            SrProtocols protocol, bool wrapper = false)
        {
            // The SR is 2 GiB in bytes; using disposes the PowerShell instance once it has run.
            using (PowerShell ps = lab.NewSr(controller, name, container, protocol, 2 * GiB, wrapper))
            {
                GuiLab.RunClean(ps);
            }
            // Single requires the name label to be unique in the pool.
            string uuid = SR.get_uuid(lab.Session, SR.get_by_name_label(lab.Session, name).Single());
            // Records the SR's controller, which is what adds the uuid to srcontrollers.dat that
            // the iSCSI destroy test reads.
            SRControllerFinder.PersistSRController(uuid, lab.Session, controller, null);
            return uuid;
        }

        [Fact]
        public void ResizeGrowsTheNfsRepositoryAfterASnapshot()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            // With this setting on, the resize must take a snapshot first; finally switches it off
            // even when Finish fails.
            Settings.Default.snapshot_before_resize = true;
            try
            {
                ResizePanel panel = Resize(lab, GuiLab.LabNfsUuid, "labnfs");
                Assert.Equal("10.00 GB", Text(panel, "storageRepositoryCurrentSizeLabel"));
                // The number is read in GB, the unit the size box starts with.
                GuiLab.Find<TextBox>(panel, "storageRepositoryNewSizeTextBox").Text = "12";
                Assert.True(FinishEnabled(panel));

                Assert.Empty(Finish(panel));
            }
            finally
            {
                Settings.Default.snapshot_before_resize = false;
            }

            // 12 GiB, that is 12884901888 bytes, must show on both the SR record and the volume.
            Assert.Equal(12 * (1L << 30), SR.get_record(lab.Session, SR.get_by_uuid(lab.Session, GuiLab.LabNfsUuid)).physical_size);
            Assert.Equal(12 * (1L << 30), (long)lab.Volume("filer7", "labnfs")["size"]);
            // Exactly one snapshot must exist, with its name starting with that prefix.
            Assert.StartsWith("ibm_vscx", (string)lab.Volume("filer7", "labnfs")["snapshots"].Single()["name"]);
        }

        [Fact]
        public void ResizeTakesNoSizeBelowTheUsedOrAboveTheAggregatesRoom()
        {
            GuiLab lab = new GuiLab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            ResizePanel panel = Resize(lab, GuiLab.LabNfsUuid, "labnfs");
            TextBox newSize = GuiLab.Find<TextBox>(panel, "storageRepositoryNewSizeTextBox");

            // The minimum is the used space with headroom plus 100 MB; the maximum the volume and 95% of the
            // aggregate's free space.
            Assert.Equal("0.10 GB", Text(panel, "storageRepositoryMinSizeLabel"));
            ElsatraVolume volume = filer.Volumes["labnfs"];
            // The room is the volume's size plus 95% of its aggregate's free space, in GiB. The
            // label truncates to two places, so 10.567 shows as 10.56 and is not rounded up.
            double room = (volume.TotalSize + filer.Aggregates[volume.ContainingAggregateName].AvailableSize * 0.95) / GiB;
            Assert.Equal((Math.Truncate(room * 100) / 100).ToString("F2") + " GB", Text(panel, "storageRepositoryMaxSizeLabel"));
            newSize.Text = "0.05";
            Assert.False(FinishEnabled(panel));
            Assert.Equal("The new size must be at least the minimum size.", GuiLab.Error(panel, "sizeComboBox"));
            // One hundredth above the shown maximum is refused.
            newSize.Text = (Math.Truncate(room * 100) / 100 + 0.01).ToString();
            Assert.False(FinishEnabled(panel));
            newSize.Text = "twelve";
            Assert.False(FinishEnabled(panel));

            // Index 0 switches the unit to MB: 10 GiB shows as 10240 MB, and 12288 MB, which is 12
            // GiB, is accepted.
            GuiLab.Find<ComboBox>(panel, "sizeComboBox").SelectedIndex = 0;
            Assert.Equal("10240 MB", Text(panel, "storageRepositoryCurrentSizeLabel"));
            newSize.Text = "12288";
            Assert.True(FinishEnabled(panel));
            GuiLab.Find<ComboBox>(panel, "sizeComboBox").SelectedIndex = 2;
            // With index 2 selected, 1000 of that unit is refused.
            newSize.Text = "1000";
            Assert.False(FinishEnabled(panel));

            // With 1 GB used and a 20% snapshot reserve, the volume must hold 1.1 GB in its 80%:
            // 1.375 GB, plus 100 MB.
            lab.Edit("storage.json", storage =>
                storage["controllers"].Single(c => (string)c["name"] == "filer7")["volumes"].Single(v => (string)v["name"] == "labnfs")["snapReserve"] = 20);
            // Stretching the data file to 1 GiB gives the volume 1 GB used once UpdateVolume
            // refreshes it.
            using (FileStream data = File.Create(Path.Combine(lab.Folder, "volumes", "filer7", "labnfs", "data")))
            {
                data.SetLength(1L << 30);
            }
            GuiLab.Manager.UpdateVolume(filer.Id, "labnfs");
            // A new panel is built because the old one read its sizes when it was made. 1.375 GB
            // plus 100 MB (about 0.098 GB) is 1.4727, truncated to 1.47.
            Assert.Equal("1.47 GB", Text(Resize(lab, GuiLab.LabNfsUuid, "labnfs"), "storageRepositoryMinSizeLabel"));
        }

        [Fact]
        public void ResizeOfAThinRepositoryOnTheVserverIsBoundedByTheVolumeMaximums()
        {
            GuiLab lab = new GuiLab();
            ElsatraDataVServer svm = lab.Cluster1().DataVServers["svm1"];
            string uuid = NewSr(lab, svm, "thinnfs", "aggr1", SrProtocols.NFS);

            ResizePanel panel = Resize(lab, uuid, "thinnfs");

            // On the vserver the maximum comes from VolumeMaximums for svm1 and aggr1 and is
            // truncated to two places the same way.
            double maximum = VolumeMaximums.GetMaxDenseVolSize(svm, svm.Aggregates["aggr1"]) / GiB;
            Assert.Equal((Math.Truncate(maximum * 100) / 100).ToString("F2") + " GB", Text(panel, "storageRepositoryMaxSizeLabel"));
            GuiLab.Find<TextBox>(panel, "storageRepositoryNewSizeTextBox").Text = "3";
            Assert.Empty(Finish(panel));
            // 3 GiB must reach both the SR record and the cluster volume.
            Assert.Equal(3 * (1L << 30), SR.get_record(lab.Session, SR.get_by_uuid(lab.Session, uuid)).physical_size);
            Assert.Equal(3 * (1L << 30), (long)lab.Volume("cluster1", "thinnfs")["size"]);
        }

        [Fact]
        public void ResizeOfABlockRepositoryIsRefusedAtStart()
        {
            GuiLab lab = new GuiLab();
            string uuid = NewSr(lab, lab.Filer7(), "iscsi1", "lunvol", SrProtocols.ISCSI);

            // Start refuses the block SR before any panel opens; the only window is the error box.
            Assert.Equal(new[] { "Error 1144" }, GuiLab.Start("ResizeStorageRepository", "sr", uuid));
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
            // The panel starts from the volume name, dedupe disabled, and status IDLE.
            Assert.Equal(new[] { "labnfs", "Disabled", "IDLE" }, new[] { "volumeLabel", "dedupeStateLabel", "dedupeStatusLabel" }.Select(x => Text(panel, x)));
            Tick(panel, "enableDedupeCheckBox");
            Assert.Empty(Finish(panel));
            Assert.Equal("enabled", (string)lab.Volume("filer7", "labnfs")["sis"]["state"]);

            // The scan box ticked and unticked again leaves a plain start, which leaves out the data written before.
            panel = Dedupe(lab, GuiLab.LabNfsUuid, "labnfs");
            Assert.Equal("Enabled", Text(panel, "dedupeStateLabel"));
            Tick(panel, "startDedupeCheckBox");
            Tick(panel, "scanCheckBox");
            Tick(panel, "scanCheckBox");
            Assert.Empty(Finish(panel));
            // Saved stays at 0 after the plain start, since the copy was written before dedupe was
            // on.
            Assert.Equal(0, (long)lab.Volume("filer7", "labnfs")["sis"]["saved"]);

            panel = Dedupe(lab, GuiLab.LabNfsUuid, "labnfs");
            Tick(panel, "startDedupeCheckBox");
            Tick(panel, "scanCheckBox");
            // With the scan box left ticked, the run also covers the earlier data, so the next
            // panel finds 4096 bytes saved.
            Assert.Empty(Finish(panel));

            panel = Dedupe(lab, GuiLab.LabNfsUuid, "labnfs");
            Assert.Equal(4096, (long)lab.Volume("filer7", "labnfs")["sis"]["saved"]);
            Assert.Equal("33%", Text(panel, "percentSavedLabel"));
            // The date is compared in the local short date format, as the label shows it.
            Assert.Contains(DateTime.Now.ToShortDateString(), Text(panel, "lastDedupeEndLabel"));
        }

        [Fact]
        public void DedupeOfAnIscsiRepositoryStartsStopsAndDisables()
        {
            GuiLab lab = new GuiLab();
            // The wrapper SR in aggr1 opens with dedupe already Enabled, so only start needs
            // ticking.
            string uuid = NewSr(lab, lab.Filer7(), "iscsi2", "aggr1", SrProtocols.ISCSI, true);

            DeduplicationPanel panel = Dedupe(lab, uuid, "iscsi2");
            Assert.Equal("Enabled", Text(panel, "dedupeStateLabel"));
            Tick(panel, "startDedupeCheckBox");
            Assert.Empty(Finish(panel));
            // A non-zero lastEnd shows the run finished.
            Assert.NotEqual(0, (long)lab.Volume("filer7", "iscsi2")["sis"]["lastEnd"]);

            // A run in progress is stopped.
            lab.SetSisRunning("filer7", "iscsi2");
            // The panel reports the running state, and ticking start then makes finish stop the
            // run, leaving the status idle.
            panel = Dedupe(lab, uuid, "iscsi2");
            Assert.Equal("ACTIVE", Text(panel, "dedupeStatusLabel"));
            Tick(panel, "startDedupeCheckBox");
            Assert.Empty(Finish(panel));
            Assert.Equal("idle", (string)lab.Volume("filer7", "iscsi2")["sis"]["status"]);

            panel = Dedupe(lab, uuid, "iscsi2");
            // Unticking enable turns dedupe off on the volume.
            Tick(panel, "enableDedupeCheckBox");
            Assert.Empty(Finish(panel));
            Assert.Equal("disabled", (string)lab.Volume("filer7", "iscsi2")["sis"]["state"]);
        }

        [Fact]
        public void DedupeOnTheClusterWithoutTheSisLicenceShowsError1143()
        {
            GuiLab lab = new GuiLab();
            ElsatraAdminVServer cluster = lab.Cluster1();
            string uuid = NewSr(lab, cluster.DataVServers["svm1"], "cmnfs2", "aggr1", SrProtocols.NFS);
            // The cluster does hold the nfs licence, so the NFS SR itself is valid and the error
            // has to come from dedupe.
            Assert.Contains("nfs", cluster.Licenses);

            DeduplicationPanel panel = null;
            // The error box appears while the panel is being built, so building happens inside
            // Answering, and the panel is handed out through the captured variable.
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
            // The grid must hold just the one VM on the SR, showing its name and power state.
            DataGridViewRow row = GuiLab.Find<DataGridView>(panel, "virtualMachinesGrid").Rows.Cast<DataGridViewRow>().Single();
            Assert.Equal(new object[] { "labvm", "Halted" }, new[] { row.Cells[0].Value, row.Cells[1].Value });

            // Destroy asks once, with a Warning, before it removes anything.
            Assert.Equal(new[] { "Warning" }, Finish(panel));

            // Looking up the deleted SR and VM throws Failure.
            Assert.Throws<Failure>(() => SR.get_by_uuid(lab.Session, GuiLab.LabNfsUuid));
            Assert.Throws<Failure>(() => VM.get_by_uuid(lab.Session, GuiLab.LabVmUuid));
            Assert.Null(lab.Volume("filer7", "labnfs"));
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
            // The LUN path is read while the SR still exists, because afterwards the lookup has
            // nothing to go on.
            string lun = SRControllerFinder.GetLunPath(GuiLab.Manager, filer, lab.Session, inVolume, out cached);

            // only_offline must leave the LUN offline and the lunvol volume in place; finally
            // switches the setting off again.
            Settings.Default.only_offline = true;
            try
            {
                Assert.Equal(new[] { "Warning" }, Finish(Destroy(lab, inVolume, "iscsi1")));
            }
            finally
            {
                Settings.Default.only_offline = false;
            }
            // destroy_volume_if_last_lun must also remove the iscsi2 wrapper volume, whose only
            // LUN it was.
            Settings.Default.destroy_volume_if_last_lun = true;
            try
            {
                Assert.Equal(new[] { "Warning" }, Finish(Destroy(lab, inWrapper, "iscsi2")));
            }
            finally
            {
                Settings.Default.destroy_volume_if_last_lun = false;
            }

            Assert.DoesNotContain(SR.get_all(lab.Session), sr => SR.get_type(lab.Session, sr) == "lvmoiscsi");
            // The LUNs are refreshed before Online is read, so the check sees the state after the
            // destroy.
            GuiLab.Manager.UpdateLuns(filer);
            Assert.False(filer.Luns[lun].Online);
            Assert.Null(lab.Volume("filer7", "iscsi2"));
            Assert.NotNull(lab.Volume("filer7", "lunvol"));
            // Both destroyed SRs must be gone from the controller map.
            Assert.DoesNotContain(inVolume, File.ReadAllText(map));
            Assert.DoesNotContain(inWrapper, File.ReadAllText(map));
        }

        /// <summary>The LUN map the hosts' SSH stand-in keeps in a host's folder.</summary>
        private static JObject LunMap(GuiLab lab, string host)
        {
            // Each host keeps its LUN map as JSON, keyed by SCSIid with the serial as the value.
            return JObject.Parse(File.ReadAllText(Path.Combine(lab.Folder, "hosts", host, "var/lib/vsc/lunmap.json")));
        }

        [Fact]
        public void HostsLunMapHoldsTheIscsiRepositorysSerialUntilItIsDestroyed()
        {
            GuiLab lab = new GuiLab();
            // Host logins are saved before the SSH process starts, and finally kills the process
            // if it is still running.
            lab.SaveHostLogins();
            ElsatraPhysicalFiler filer = lab.Filer7();
            Process ssh = lab.StartHostSsh();
            try
            {
                string uuid = NewSr(lab, filer, "iscsi3", "lunvol", SrProtocols.ISCSI);
                string sr = SR.get_by_uuid(lab.Session, uuid).opaque_ref;
                Dictionary<string, string> config = PBD.get_device_config(lab.Session, SR.get_PBDs(lab.Session, sr)[0]);
                // Creating the SR writes the SCSIid-to-serial entry on both hosts.
                Assert.Equal(config["serial"], (string)LunMap(lab, "xenhost1")[config["SCSIid"]]);
                Assert.Equal(config["serial"], (string)LunMap(lab, "xenhost2")[config["SCSIid"]]);

                // The PBDs hold only the SCSIid, no serial; the program starts anew.
                lab.Edit("pool.json", pool =>
                {
                    // Only this SR's PBDs lose their serial. After ForgetHosts the destroy must
                    // still remove the LUN with that serial and clear both maps, as asserted
                    // below.
                    foreach (JToken pbd in pool["PBDs"].Children<JProperty>().Select(p => p.Value).Where(p => (string)p["SR"] == sr))
                    {
                        ((JObject)pbd["device_config"]).Remove("serial");
                    }
                });
                GuiLab.ForgetHosts();

                DestroyPanel panel = null;
                // No window appears while the panel is built, even without a serial in the PBDs.
                Assert.Empty(GuiLab.Answering(() => panel = Destroy(lab, uuid, "iscsi3")));
                Assert.Equal(new[] { "Warning" }, Finish(panel));
                GuiLab.Manager.UpdateLuns(filer);
                Assert.DoesNotContain(filer.Luns.Values, l => l.SerialNumber == config["serial"]);
                Assert.Empty(LunMap(lab, "xenhost1"));
                Assert.Empty(LunMap(lab, "xenhost2"));
            }
            finally
            {
                // The process is killed only while it still runs, and WaitForExit makes sure it
                // has gone before the next test.
                if (!ssh.HasExited)
                {
                    ssh.Kill();
                }
                ssh.WaitForExit();
            }
        }
    }
}
