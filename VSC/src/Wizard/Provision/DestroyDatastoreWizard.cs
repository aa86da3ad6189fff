/*
 * Builds a one-page wizard window for destroying a storage repository and shows it modally. The
 * constructor creates the destroy panel for the given session and uuid, passes it the display
 * name, and wraps it in the window with an empty model; show then runs the dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;


using XenAPI;

namespace VSC.Wizard.Provision
{
	class DestroyDatastoreWizardModel : WizardModel
	{
		public DestroyDatastoreWizardModel()
		{
			
		}
	}
	
	class DestroyDatastoreWizard
	{
		private WizardWindow wizard;
		private List<WizardPanel> panels = new List<WizardPanel>();
		
		public DestroyDatastoreWizard(Session session, String storageRepository, String uuid)
		{
            // The panel resolves the repository reference from uuid here, before the window
            // exists.
            DestroyPanel destroyDatastorePanel = new DestroyPanel(session, uuid);
            destroyDatastorePanel.setStorageRepository(storageRepository);

			panels.Add(destroyDatastorePanel);
			
			//Create and associate the wizard model
			DestroyDatastoreWizardModel model = new DestroyDatastoreWizardModel();
			wizard = new WizardWindow(model, panels);
			wizard.Text = VSC.Properties.Resources.Destroy_Wizard_Title;
            wizard.getWizardIcon().Image = Common.IBMImages.IBMResources.DestroyStorage;
		}
		
		public void show()
		{
			wizard.ShowDialog();
		}
	}
}
