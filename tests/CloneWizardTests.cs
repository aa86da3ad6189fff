using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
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
            // The VM starts with more vCPUs than the smaller host has (4): the clones get 4.
            lab.Edit("pool.json", pool =>
            {
                JToken vm = pool["VMs"].Values<JProperty>().Single(v => (string)v.Value["name_label"] == "labvm").Value;
                vm["VCPUs_max"] = vm["VCPUs_at_startup"] = 16;
            });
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
            Assert.DoesNotContain(captions, c => c != "Cloning");
            Assert.Equal(new[] { "labnfs", "labnfs" }, new[] { "labvm_clone1", "labvm_clone2" }.Select(lab.CloneSr));
            Assert.Equal(6, SR.get_VDIs(lab.Session, SR.get_by_uuid(lab.Session, GuiLab.LabNfsUuid)).Count);
            Assert.Equal(4, VM.get_VCPUs_at_startup(lab.Session, VM.get_by_name_label(lab.Session, "labvm_clone1").Single()));
        }

        [Fact]
        public void AStartedCloneIsMadeOntoANewRepositoryAddedInTheWizard()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            List<string> captions = RunWizard(lab, OntoANewRepository("clonesr", window =>
            {
                Click(window, "Next >");
                GuiLab.Find<CheckBox>(window, "powerOnCheckBox").Checked = true;
                Click(window, "Next >");
                Click(window, "Next >");
            }));

            Assert.Equal(new[] { VSC.Properties.Resources.Add_New_Storage_Repository }, captions.Where(c => c != "Cloning"));
            Assert.Equal("clonesr", lab.CloneSr("labvm_clone"));
            Assert.Equal(vm_power_state.Running, VM.get_power_state(lab.Session, VM.get_by_name_label(lab.Session, "labvm_clone").Single()));
            Assert.Contains("clonesr", GuiLab.Manager.GetControllers().OfType<AlbeZo.data.ElsatraPhysicalFiler>().Single().Volumes.Keys);
        }

        [Fact]
        public void ClonesAreMadeOntoANewRepositoryOnAnotherControllersVserver()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            lab.Cluster1();
            List<string> captions = RunWizard(lab, OntoANewRepository("svmsr", window =>
            {
                ComboBox controllers = GuiLab.Find<ComboBox>(window, "controllerComboBox");
                controllers.SelectedItem = controllers.Items.Cast<AlbeZo.data.ElsatraController>().Single(c => c.Name == "cluster1");
                Click(window, "Next >");
                Type(window, "numberOfClonesTextBox", "2");
                Type(window, "baseNameTextBox", "svmclone");
                Click(window, "Next >");
                Click(window, "Next >");
            }));

            Assert.Equal(new[] { VSC.Properties.Resources.Add_New_Storage_Repository }, captions.Where(c => c != "Cloning"));
            Assert.Equal(new[] { "svmsr", "svmsr" }, new[] { "svmclone1", "svmclone2" }.Select(lab.CloneSr));
            // No temporary VM is left.
            Assert.Equal(new[] { "labvm", "svmclone1", "svmclone2" }, VM.get_all(lab.Session).Select(vm => VM.get_name_label(lab.Session, vm)).OrderBy(n => n));
        }

        [Fact]
        public void ARunningVmIsRefusedWithError1101()
        {
            GuiLab lab = new GuiLab();
            lab.Filer7();
            lab.StartVm();

            Assert.Equal(new[] { "Error 1101" }, GuiLab.Start("Clone", "vm", GuiLab.LabVmUuid));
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
                    nextAllowed.Add(GuiLab.Button(window, "Next >").Enabled);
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

        /// <summary>
        /// Wizard steps that clone onto a new repository of that name: on the new repository's window, the name and
        /// Finish; on the clone wizard, the given steps up to the Storage Repository page, then Add..., the new
        /// repository picked, Next and Finish.
        /// </summary>
        private static Action<WizardWindow> OntoANewRepository(string name, Action<WizardWindow> toRepositoryPage)
        {
            return window =>
            {
                if (window.Text == VSC.Properties.Resources.Add_New_Storage_Repository)
                {
                    Type(window, "storageRepositoryNameTextBox", name);
                    Click(window, "Finish");
                    return;
                }
                toRepositoryPage(window);
                GuiLab.Find<Button>(window, "addButton").PerformClick();
                DataGridView grid = Grid(window);
                grid.CurrentCell = grid.Rows[grid.Rows.Count - 1].Cells[0];
                Click(window, "Next >");
                Click(window, "Finish");
            };
        }

        private static DataGridView Grid(Control window)
        {
            return GuiLab.Find<DataGridView>(window, "storageRepositoriesGrid");
        }

        private static void Type(Control window, string name, string text)
        {
            GuiLab.Find<TextBox>(window, name).Text = text;
        }

        private static void Click(Control window, string text)
        {
            GuiLab.Button(window, text).PerformClick();
        }
    }
}
