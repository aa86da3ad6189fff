/*
 * Shows a one-panel modal wizard for entering details of a new storage repository, then hands back
 * the model that panel filled in. The constructor builds the panel from the session and clone
 * model and wraps it in a WizardWindow sized to the panel, with the header and step list hidden.
 * run shows the dialog, and getModel reads the result after it closes.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using XenAPI;
using VSC.Wizard;
using VSC.Wizard.Provision;
using VSC.Wizard.Clone;

namespace VSC.Wizard.Clone
{
    class AddStorageRepositoryWindow
    {
        public AddStorageRepositoryWindow(Session session, CloneWizardModel cloneWizardModel)
        {
            StorageRepositoryDetailsPanel panel = new StorageRepositoryDetailsPanel(session, cloneWizardModel);

            this.panels.Add(panel);

            this.wizard = new WizardWindow(model, panels);
            this.wizard.Text = VSC.Properties.Resources.Add_New_Storage_Repository;
            this.wizard.wizardHeaderPanel.Visible = false;
            this.wizard.wizardStepsPanel.Visible = false;
            wizard.Width = panel.Width;
            wizard.Height = panel.Height;
        }

        private WizardWindow wizard;
        private List<WizardPanel> panels = new List<WizardPanel>();
        private CreateStorageRepositoryWizardModel model = new CreateStorageRepositoryWizardModel();

        public void run()
        {
            this.wizard.ShowDialog();
        }

        public CreateStorageRepositoryWizardModel getModel()
        {
            // Callers get null unless the dialog left a name in the model.
            if (model.name != null)
            {
                return model;
            }
            return null;
        }

    }
}
