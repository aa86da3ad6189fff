/*
 * Builds a four-step wizard for creating a storage repository: target controller, repository type,
 * repository details and finish. All four steps are built over one
 * CreateStorageRepositoryWizardModel, which is handed to the WizardWindow with the panel list. The
 * panels are added in page order, and show() opens the window modally.
 */
using System.Collections.Generic;
using VSC.Wizard.Common;
using XenAPI;

namespace VSC.Wizard.Provision
{
    class CreateStorageRepositoryWizard
    {
        private readonly WizardWindow wizard;
        protected List<WizardPanel> panels = new List<WizardPanel>();
        private CreateStorageRepositoryWizardModel model = new CreateStorageRepositoryWizardModel();

        public CreateStorageRepositoryWizard(Session session, string uuid)
        {
            // The target panel is given CreateStorageRepository as its action, so its Next check
            // requires create-storage rights rather than clone rights.
            TargetControllerPanel target = new TargetControllerPanel(session, Program.Control.CreateStorageRepository);
            StorageRepositoryTypePanel storageType = new StorageRepositoryTypePanel(session, uuid);
            StorageRepositoryDetailsPanel storageDetails = new StorageRepositoryDetailsPanel(session);
            CreateStorageRepositoryFinishPanel finishCreate = new CreateStorageRepositoryFinishPanel(session);
            panels.Add(target);
            panels.Add(storageType);
            panels.Add(storageDetails);
            panels.Add(finishCreate);
            wizard = new WizardWindow(model, panels);
            wizard.Text = VSC.Properties.Resources.Create_Storage_Repository_Wizard;            
            wizard.getWizardIcon().Image = IBMResources.Storage;
        }

        public void show()
        {
            wizard.ShowDialog();
        }
    }
}
