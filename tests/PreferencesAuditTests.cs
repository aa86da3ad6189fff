/*
 * Drives the Preferences and Audit windows and the Ziplogs command against a GuiLab. The tests
 * check what the windows show, what ends up in Settings.Default, the controller's timeout, and the
 * contents of the support zip. Lab resets the settings so each preferences test starts from the
 * defaults. The window helpers Row, Cell and Button all reach controls through Find, so each uses
 * the first grid or tool strip that Find meets. The audit test sets up logging with ProgramLogging
 * before any logged command runs, and sets it up again at the end once it has let go of the log
 * file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlbeZo.data;
using Ionic.Zip;
using log4net;
using log4net.Config;
using log4net.Repository;
using Quatero.Cmdlets;
using VSC.Properties;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Preferences, Audit and Ziplogs commands: the program's windows driven as a user drives them, on a temp
    /// lab and HOME. The settings are one object per process (Settings.Default); a test that saves puts the
    /// defaults back.
    /// </summary>
    public class PreferencesAuditTests
    {
        /// <summary>A GuiLab with the program's settings at their defaults.</summary>
        private static GuiLab Lab()
        {
            GuiLab lab = new GuiLab();
            // Settings.Default is shared by every test in the process, so resetting here stops one
            // test's saved values from leaking into the next. Reset also resets the stored values,
            // so a later Reload reads the defaults too.
            Settings.Default.Reset();
            return lab;
        }

        /// <summary>The Preferences window as the Preferences command opens it.</summary>
        private static VSC.View.Preferences OpenPreferences()
        {
            VSC.View.Preferences window = new VSC.View.Preferences();
            // Show runs the form's load on first display, so the grid rows exist before the tests
            // look them up.
            window.Show();
            return window;
        }

        /// <summary>A setting's row, found by the label the window shows for it.</summary>
        private static DataGridViewRow Row(Form window, string setting)
        {
            string label = Resources.ResourceManager.GetString(setting + "_key");
            // Rows are matched on the resource named setting + "_key", which is the label the grid
            // shows, not the setting name. Single throws when no row or more than one row shows
            // that label, so a missing or duplicated setting fails here.
            return Find<DataGridView>(window).Rows.Cast<DataGridViewRow>().Single(row => label.Equals(row.Cells["PropertyName"].Value));
        }

        private static DataGridViewCell Cell(Form window, string setting)
        {
            // The window's validation sets ErrorText on this value cell, and the tests write
            // strings into it as a user typing would.
            return Row(window, setting).Cells["PropertyValue"];
        }

        private static int Timeout(ElsatraController controller)
        {
            // The cast expects the connection object to be that server type. TimeoutMsec is in
            // milliseconds, so the tests compare it with the setting in seconds times 1000.
            return ((NetApp.Ontapi.NaServer)controller.ConnectionInfo.PSObject).TimeoutMsec;
        }

        private static ToolStripItem Button(Form window, string name)
        {
            // The indexer returns null for a name it doesn't hold, so a renamed button fails with
            // a NullReferenceException at the click.
            return Find<ToolStrip>(window).Items[name];
        }

        private static T Find<T>(Control parent) where T : Control
        {
            // A direct child of type T wins over any nested one; otherwise the first child, in
            // Controls order, whose subtree holds a T supplies it. Null comes back when the tree
            // holds none.
            return parent.Controls.OfType<T>().FirstOrDefault()
                ?? parent.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(found => found != null);
        }

        private static void Answer(Form window, DialogResult result)
        {
            // On a dialog shown with ShowDialog, setting DialogResult ends the dialog with that
            // result, which answers the prompt without clicking a button.
            window.DialogResult = result;
        }

        [Fact]
        public void PreferencesAreSavedForALaterStartTheControllersTimeoutAndRestoredToDefaults()
        {
            GuiLab lab = Lab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            VSC.View.Preferences window = OpenPreferences();
            // The expected row count comes from the settings class itself, minus the two settings
            // the grid leaves out, so a setting added without a row fails the count.
            string[] shown = Settings.Default.Properties.Cast<SettingsProperty>().Select(property => property.Name)
                .Where(name => name != "upgrade_settings" && name != "max_lvm_storage_repository_size").ToArray();
            Assert.Equal(shown.Length, Find<DataGridView>(window).Rows.Count);
            // The description column must equal the resource named exactly after the setting,
            // while the label uses the "_key" resource.
            Assert.All(shown, name => Assert.Equal(Resources.ResourceManager.GetString(name), Row(window, name).Cells["PropertyDescription"].Value));

            // A True/False cell opened and left keeps its value.
            DataGridViewCell sis = Cell(window, "volume_sis_enable");
            // BeginEdit works on the current cell, so the cell must be made current first or the
            // edit opens somewhere else.
            sis.DataGridView.CurrentCell = sis;
            sis.DataGridView.BeginEdit(true);
            sis.DataGridView.EndEdit();
            Assert.Equal("True", sis.Value);

            Cell(window, "ps_ontapi_timeout").Value = "90";
            Cell(window, "nfs_mount_networks").Value = "192.168.1.0/24,10.0.0.0/8";
            Cell(window, "nosnap").Value = "off";
            // Saving pushes the new timeout to the filer already connected. An empty answer list
            // on close shows that no Save prompt appeared, so nothing was left unsaved.
            Button(window, "saveButton").PerformClick();
            Assert.Empty(GuiLab.Answering(window.Close));
            // 90 seconds becomes 90000 milliseconds.
            Assert.Equal(90000, Timeout(filer));

            // A later start reads the saved file; the settings left alone keep their defaults.
            Settings.Default.Reload();
            // Reloaded values keep their types: the timeout comes back as the int 90 and
            // volume_sis_enable as the bool true. iscsi_mount_networks and no_atime_update were
            // never edited, so they still hold "all" and "on".
            Assert.Equal(new object[] { 90, "192.168.1.0/24,10.0.0.0/8", "off", "all", "on", true },
                new[] { "ps_ontapi_timeout", "nfs_mount_networks", "nosnap", "iscsi_mount_networks", "no_atime_update", "volume_sis_enable" }
                    .Select(name => Settings.Default[name]));
            // A fresh window reads the reloaded settings and shows the int 90 as the string "90".
            window = OpenPreferences();
            Assert.Equal("90", Cell(window, "ps_ontapi_timeout").Value);

            // Restore defaults asks for confirmation first, and the Yes answer resets the cells.
            // The later close raises no Save prompt and Reload then yields 60 and "all", so the
            // restore is stored as well as shown.
            Assert.Equal(new List<string> { "Confirm" }, GuiLab.Answering(Button(window, "restoreDefaultsButton").PerformClick,
                confirm => Answer(confirm, DialogResult.Yes)));
            Assert.Equal(new[] { "60", "all", "on" }, new[] { "ps_ontapi_timeout", "nfs_mount_networks", "nosnap" }.Select(name => Cell(window, name).Value));
            Assert.Empty(GuiLab.Answering(window.Close));
            // The connected controller follows back to the 60 second default, which is 60000 ms.
            Assert.Equal(60000, Timeout(filer));
            Settings.Default.Reload();
            Assert.Equal(60, Settings.Default.ps_ontapi_timeout);
            Assert.Equal("all", Settings.Default.nfs_mount_networks);
        }

        /// <summary>
        /// Each case pairs a setting with a value its validator rejects and the name of the
        /// resource whose text must appear as that cell's ErrorText.
        /// </summary>
        [Theory]
        [InlineData("volume_snap_reserve", "101", "ERR1126")]
        [InlineData("volume_wrapper_buffer", "0", "ERR1140")]
        [InlineData("volume_wrapper_autogrow_max_multiplier", "1", "ERR1141")]
        [InlineData("ps_ontapi_timeout", "-1", "ERR1122")]
        [InlineData("restrict_nfs_mount_networks", " ", "ERR1121")]
        public void PreferencesRejectABadValueUntilItIsMended(string setting, string bad, string error)
        {
            Lab();
            VSC.View.Preferences window = OpenPreferences();
            ToolStripItem save = Button(window, "saveButton");

            // A valid edit on another cell comes first so that Save is enabled. The later checks
            // then show that the bad cell is what disables Save, not a lack of edits.
            Cell(window, "controller_discovery_timeout").Value = "7";
            Assert.True(save.Enabled);
            Cell(window, setting).Value = bad;
            Assert.Equal(Resources.ResourceManager.GetString(error), Cell(window, setting).ErrorText);
            Assert.False(save.Enabled);
            // A further valid edit elsewhere does not turn Save back on while the bad value
            // remains.
            Cell(window, "controller_discovery_timeout").Value = "8";
            Assert.False(save.Enabled);
            // Writing back the current setting, in its ToString form, clears the error and turns
            // Save back on.
            Cell(window, setting).Value = Settings.Default[setting].ToString();
            Assert.Equal("", Cell(window, setting).ErrorText);
            Assert.True(save.Enabled);

            // Answering No discards the pending edit, so Reload still gives the default discovery
            // timeout of 5 and not 8.
            Assert.Equal(new List<string> { "Save Preferences" }, GuiLab.Answering(window.Close, ask => Answer(ask, DialogResult.No)));
            Settings.Default.Reload();
            Assert.Equal(5, Settings.Default.controller_discovery_timeout);
        }

        [Fact]
        public void ClosingPreferencesWithEditsAsksAndAnInvalidEditIsNotSaved()
        {
            Lab();
            VSC.View.Preferences window = OpenPreferences();
            Cell(window, "ps_ontapi_timeout").Value = "90";
            Cell(window, "volume_snap_reserve").Value = "101";

            // Cancel keeps the window open. Yes also keeps it open, because the invalid snap
            // reserve blocks the save. Only No closes it, with nothing written, so even the valid
            // timeout of 90 is lost and 60 remains.
            Assert.Equal(new List<string> { "Save Preferences" }, GuiLab.Answering(window.Close, ask => Answer(ask, DialogResult.Cancel)));
            Assert.True(window.Visible);
            Assert.Equal(new List<string> { "Save Preferences" }, GuiLab.Answering(window.Close, ask => Answer(ask, DialogResult.Yes)));
            Assert.True(window.Visible);
            Assert.Equal(new List<string> { "Save Preferences" }, GuiLab.Answering(window.Close, ask => Answer(ask, DialogResult.No)));
            Assert.False(window.Visible);
            Settings.Default.Reload();
            Assert.Equal(60, Settings.Default.ps_ontapi_timeout);
        }

        /// <summary>
        /// The program's logging as its start configures it (VSC.log4net). The program fixes its logs folder once
        /// (ProgramFolders) and Audit finds it again from %APPDATA%, so %APPDATA% is pointed where it was fixed.
        /// </summary>
        private static void ProgramLogging()
        {
            // Three GetDirectoryName calls climb from the Logs folder to the folder this variable
            // must name, so that Audit resolves the same Logs folder again.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME",
                Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(VSC.ProgramFolders.Logs))));
            ILoggerRepository repository = LogManager.GetRepository(typeof(VSC.Program).Assembly);
            // Resetting first drops the appenders of any earlier configuration, including any hold
            // on the log file, before Configure rebuilds the repository from the file beside the
            // test binaries.
            repository.ResetConfiguration();
            XmlConfigurator.Configure(repository, new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VSC.log4net")));
        }

        /// <summary>Invoke-VscxStorageRepositoryDedupe on the seed's NFS SR as the dedupe wizard runs it.</summary>
        private static void Dedupe(GuiLab lab, ElsatraPhysicalFiler filer, DedupeActions action)
        {
            // Each run logs the INFO line that Runs counts in the audit window.
            GuiLab.RunClean(lab.Command("Invoke-VscxStorageRepositoryDedupe", filer).AddParameter("Name", "labnfs").AddParameter("DedupeAction", action));
        }

        private static int Runs(TextBox text)
        {
            // One line per logged run of the cmdlet: lines ending in the INFO level followed by
            // the cmdlet name.
            return text.Lines.Count(line => line.EndsWith("INFO  Invoke-VscxStorageRepositoryDedupe"));
        }

        /// <summary>The support zip written since start, beside the logs folder.</summary>
        private static ZipFile SupportZip(DateTime start)
        {
            // Single with a write time at or after start picks the zip made by this test; no new
            // zip, or two, fails. Callers take start one second early to allow for file times
            // coarser than the clock.
            return ZipFile.Read(Directory.GetFiles(Path.GetDirectoryName(VSC.ProgramFolders.Logs), "SupportLogs-*.zip")
                .Single(zip => File.GetLastWriteTimeUtc(zip) >= start));
        }

        [Fact]
        public void AuditShowsTheAuditLogAsItGrowsAndExportsTheSupportLogs()
        {
            GuiLab lab = new GuiLab();
            // Logging is configured before the filer is added and the first dedupe runs, so those
            // runs reach the audit log the window reads.
            ProgramLogging();
            ElsatraPhysicalFiler filer = lab.Filer7();
            Dedupe(lab, filer, DedupeActions.ENABLE);
            Form audit = new VSC.View.Audit();
            audit.Show();
            TextBox text = Find<TextBox>(audit);
            int runs = Runs(text);
            Assert.NotEqual(0, runs);
            Assert.DoesNotContain(" DEBUG ", text.Text);

            Dedupe(lab, filer, DedupeActions.START);
            // Waits up to 10000 ms until exactly one more run shows, which proves the window
            // reloads as the log grows.
            Assert.True(GuiLab.Pump(() => Runs(text) == runs + 1, 10000));
            // The reloads still under way end before the window closes.
            GuiLab.Pump(() => false, 500);

            DateTime start = DateTime.UtcNow.AddSeconds(-1);
            // Export shows one dialog, and the zip must hold the audit log under Logs/.
            Assert.Equal(new List<string> { "Export Support Logs" }, GuiLab.Answering(Button(audit, "toolExportSupportLogs").PerformClick));
            using (ZipFile zip = SupportZip(start))
            {
                Assert.Contains("Logs/Quatero_Audit.log", zip.EntryFileNames);
            }

            // While the log can't be read, a reload for a change tells so from the window's own thread and closes
            // the window. The logger lets go of the log meanwhile.
            LogManager.GetRepository(typeof(VSC.Program).Assembly).ResetConfiguration();
            // The flag starts as true, so the final check also fails if the message box callback
            // never runs.
            bool otherThread = true;
            // FileShare.None blocks every other open of the log, so the window's reload fails;
            // Append access lets the test itself change the file.
            using (FileStream held = new FileStream(Path.Combine(VSC.ProgramFolders.Logs, "Quatero_Audit.log"), FileMode.Append, FileAccess.Write, FileShare.None))
            {
                Assert.Equal(new List<string> { "" }, GuiLab.Answering(() =>
                {
                    // Writing and flushing a byte changes the file, which triggers the window's
                    // reload, and Pump waits up to 10 s for the window to dispose itself.
                    held.WriteByte((byte)'\n');
                    held.Flush();
                    Assert.True(GuiLab.Pump(() => audit.IsDisposed, 10000));
                }, box => { otherThread = box.InvokeRequired; box.Close(); }));
            }
            // The error box, whose caption is empty, must have been created on the window's own
            // thread, so InvokeRequired was false.
            Assert.False(otherThread);
            // Logging is set up again once the lock is released, so the audit log can be written
            // again.
            ProgramLogging();
        }

        [Fact]
        public void ZiplogsZipsTheLogsWithTheSystemDetailsOfThePool()
        {
            new GuiLab();
            // One second early, for the same timestamp reason as SupportZip.
            DateTime start = DateTime.UtcNow.AddSeconds(-1);
            // Start dispatches the Ziplogs command for the pool's uuid; the only window shown is
            // the export dialog.
            Assert.Equal(new List<string> { "Export Support Logs" }, GuiLab.Start("Ziplogs", "pool", GuiLab.PoolUuid));
            using (ZipFile zip = SupportZip(start))
            using (StreamReader details = new StreamReader(zip["Logs/SystemDetails.txt"].OpenReader()))
            {
                // Lines are sorted before comparing, so their order in the file doesn't matter.
                // Splitting on both '\r' and '\n' with RemoveEmptyEntries drops the blank pieces a
                // CRLF would leave.
                Assert.Equal(new[] { "Host: xenhost1 (127.0.0.11), version 8.2.1, master", "Host: xenhost2 (127.0.0.12), version 8.2.1",
                    "Pool: lab-pool (https://127.0.0.11/)" }, details.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(line => line));
            }
        }
    }
}
