/*
 * Builds a one-panel modal dialog for deduplicating a storage repository. The panel is created
 * from the session and uuid and then given the display name, before the window gets a bare model,
 * title and icon.
 */
using System.Collections.Generic;
using System.Drawing;
using VSC.Properties;
using XenAPI;

namespace VSC.Wizard.Provision
{
	class DeduplicationWizard
	{
		private WizardWindow wizard;
		private List<WizardPanel> panels = new List<WizardPanel>();


		public DeduplicationWizard(Session session, string target, string uuid)
		{
			WizardPanel deduplication = new DeduplicationPanel(session, uuid);
			((DeduplicationPanel)deduplication).setStorageRepository(target);
			panels.Add(deduplication);

			WizardModel model = new DeduplicationWizardModel();

			wizard = new WizardWindow(model, panels);
			wizard.Text = Resources.Dedupe_Wizard_Title;
			wizard.getWizardIcon().Image = IBMResources.DedupeStorage;
		}


		public void show()
		{
			wizard.ShowDialog();
		}

	}
}
