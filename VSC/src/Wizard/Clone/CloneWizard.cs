using System.Collections.Generic;
using VSC.Properties;
using VSC.Wizard.Provision;
using XenAPI;

namespace VSC.Wizard.Clone
{
    /// <summary>
    /// The clone wizard for a halted virtual machine: the target controller, the number and names of
    /// the clones, their CPUs and memory, their storage repository, then the summary that runs the
    /// clone. The model starts with the virtual machine and one clone named after it.
    /// </summary>
    class CloneWizard
    {
        private WizardWindow wizard;
        private List<WizardPanel> panels = new List<WizardPanel>();
        private CloneWizardModel model = new CloneWizardModel();

        public CloneWizard(Session session, string vmName, string vmUuid)
        {
            model.session = session;
            model.vm = VM.get_by_uuid(session, vmUuid);
            model.cloneNames = new List<string> { vmName + "_clone" };

            panels.Add(new TargetControllerPanel(session, Program.Control.Clone));
            panels.Add(new CloneDetailsPanel());
            panels.Add(new SystemSettingsPanel(session));
            panels.Add(new StorageRepositoryPanel(session));
            panels.Add(new CloneWizardFinishPanel(session));

            wizard = new WizardWindow(model, panels);
            wizard.Text = Resources.Clone_Virtual_Machine_Wizard;
            wizard.getWizardIcon().Image = IBMResources.Storage;
        }

        /// <summary>
        /// Modal; returns once the wizard window closes.
        /// </summary>
        public void show()
        {
            wizard.ShowDialog();
        }
    }
}
