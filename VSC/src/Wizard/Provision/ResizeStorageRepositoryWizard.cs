/*
 * Builds a one-panel modal dialog for resizing a storage repository. The resize panel is created
 * from the session and uuid and then given the name, before the window gets its bare model, title
 * and icon.
 */
using System.Collections.Generic;
using System.Drawing;
using VSC.Properties;
using XenAPI;

namespace VSC.Wizard.Provision
{
	class ResizeStorageRepositoryWizard
	{
		private WizardWindow wizard;
		private List<WizardPanel> panels = new List<WizardPanel>();


		public ResizeStorageRepositoryWizard(Session session, string name, string uuid)
		{
			WizardPanel resize = new ResizePanel(session, uuid);
			((ResizePanel)resize).setStorageRepository(name);
			panels.Add(resize);

			WizardModel model = new ResizeStorageRepositoryWizardModel();

			wizard = new WizardWindow(model, panels);
			wizard.Text = Resources.Resize_Wizard_Title;
			wizard.getWizardIcon().Image = IBMResources.ResizeStorage;
		}


		public void show()
		{
			wizard.ShowDialog();
		}

	}
}
