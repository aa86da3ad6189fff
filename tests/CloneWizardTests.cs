using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VSC.Wizard;
using VSC.Wizard.Clone;
using VSC.Wizard.Progress;
using XenAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Clone command: the clone wizard started as the program starts it, on the seed's halted VM with
    /// filer7 added, clicked through as a user does. It needs a display (DISPLAY, e.g. Xvfb).
    /// </summary>
    public class CloneWizardTests
    {
        [Fact]
        public void ClonesAreMadeOntoTheExistingNfsRepository()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            List<string> offered = null;
            List<string> captions = RunWizard(lab, window =>
            {
                Click(window, "Next >");
                Type(window, "numberOfClonesTextBox", "2");
                Click(window, "Next >");
                Click(window, "Next >");
                offered = Grid(window).Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToList();
                Click(window, "Next >");
                Click(window, "Finish");
            });

            Assert.Equal(new[] { "labnfs" }, offered);
            Assert.Empty(captions.Where(c => c != "Cloning"));
            Assert.Equal(new[] { "labnfs", "labnfs" }, new[] { "labvm_clone1", "labvm_clone2" }.Select(name => DisksSr(lab, name)));
        }

        [Fact]
        public void AStartedCloneIsMadeOntoANewRepositoryAddedInTheWizard()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            List<string> captions = RunWizard(lab, window =>
            {
                if (window.Text == VSC.Properties.Resources.Add_New_Storage_Repository)
                {
                    Type(window, "storageRepositoryNameTextBox", "clonesr");
                    Click(window, "Finish");
                    return;
                }
                Click(window, "Next >");
                Find<CheckBox>(window, "powerOnCheckBox").Checked = true;
                Click(window, "Next >");
                Click(window, "Next >");
                Find<Button>(window, "addButton").PerformClick();
                DataGridView grid = Grid(window);
                grid.CurrentCell = grid.Rows[grid.Rows.Count - 1].Cells[0];
                Click(window, "Next >");
                Click(window, "Finish");
            });

            Assert.Equal(new[] { VSC.Properties.Resources.Add_New_Storage_Repository }, captions.Where(c => c != "Cloning"));
            Assert.Equal("clonesr", DisksSr(lab, "labvm_clone"));
            Assert.Equal(vm_power_state.Running, VM.get_power_state(lab.Session, VM.get_by_name_label(lab.Session, "labvm_clone").Single()));
            Assert.Contains("clonesr", GuiLab.Manager.GetControllers().OfType<AlbeZo.data.ElsatraPhysicalFiler>().Single().Volumes.Keys);
        }

        [Fact]
        public void ARunningVmIsRefusedWithError1101()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            XenRef<VM> vm = VM.get_by_uuid(lab.Session, GuiLab.LabVmUuid);
            Task.get_status(lab.Session, VM.async_start(lab.Session, vm, false, true));

            Assert.Equal(new[] { "Error 1101" }, GuiLab.Answering(() => typeof(VSC.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new[] { "Clone", "https://127.0.0.11/", GuiLab.SessionRef, "vm", GuiLab.LabVmUuid } })));
            Assert.Single(VM.get_all(lab.Session));
        }

        [Fact]
        public void DetailsPanelRefusesAnEmptyBaseNameOrACountOutOfRange()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            List<bool> nextAllowed = new List<bool>();
            RunWizard(lab, window =>
            {
                Click(window, "Next >");
                foreach (string[] entry in new[] { new[] { "1000", "base" }, new[] { "0", "base" }, new[] { "1001", "base" }, new[] { "2", " " } })
                {
                    Type(window, "numberOfClonesTextBox", entry[0]);
                    Type(window, "baseNameTextBox", entry[1]);
                    nextAllowed.Add(Button(window, "Next >").Enabled);
                }
                Click(window, "Cancel");
            });

            Assert.Equal(new[] { true, false, false, false }, nextAllowed);
            Assert.Single(VM.get_all(lab.Session));
        }

        /// <summary>
        /// Shows the clone wizard as the program does and runs steps on each wizard window once it shows (the
        /// clone wizard, the new repository's window); closes other windows but the progress window ("Cloning",
        /// seen only when the job outlasts a tick). Returns the captions of the windows that opened besides the
        /// clone wizard.
        /// </summary>
        private static List<string> RunWizard(GuiLab lab, Action<WizardWindow> steps)
        {
            Exception failure = null;
            List<string> captions = GuiLab.Answering(() => new CloneWizard(lab.Session, "labvm", GuiLab.LabVmUuid).show(), window =>
            {
                if (window is WizardWindow)
                {
                    // Run from the window's message loop, so that the windows the steps open are answered too.
                    window.BeginInvoke(new MethodInvoker(() =>
                    {
                        bool closing = false;
                        window.FormClosing += delegate { closing = true; };
                        try
                        {
                            steps((WizardWindow)window);
                            if (!closing)
                            {
                                throw new Exception(window.Text + " stayed open");
                            }
                        }
                        catch (Exception e)
                        {
                            failure = failure ?? e;
                            window.Close();
                        }
                    }));
                }
                else if (!(window is ProgressWindow))
                {
                    window.Close();
                }
            });
            if (failure != null)
            {
                throw new Exception("A wizard step failed", failure);
            }
            return captions.Skip(1).ToList();
        }

        /// <summary>The name of the one SR that holds the clone's two disks.</summary>
        private static string DisksSr(GuiLab lab, string clone)
        {
            XenRef<VM> vm = VM.get_by_name_label(lab.Session, clone).Single();
            List<XenRef<VDI>> disks = VM.get_VBDs(lab.Session, vm).Where(b => VBD.get_type(lab.Session, b) == vbd_type.Disk)
                .Select(b => VBD.get_VDI(lab.Session, b)).ToList();
            Assert.Equal(2, disks.Count);
            return SR.get_name_label(lab.Session, disks.Select(d => VDI.get_SR(lab.Session, d).opaque_ref).Distinct().Single());
        }

        private static T Find<T>(Control window, string name) where T : Control
        {
            return (T)window.Controls.Find(name, true).Single();
        }

        private static DataGridView Grid(Control window)
        {
            return Find<DataGridView>(window, "storageRepositoriesGrid");
        }

        private static void Type(Control window, string name, string text)
        {
            Find<TextBox>(window, name).Text = text;
        }

        private static Button Button(Control control, string text)
        {
            return control.Controls.OfType<Button>().FirstOrDefault(b => b.Text == text)
                ?? control.Controls.Cast<Control>().Select(c => Button(c, text)).FirstOrDefault(b => b != null);
        }

        private static void Click(Control window, string text)
        {
            Button(window, text).PerformClick();
        }
    }
}
