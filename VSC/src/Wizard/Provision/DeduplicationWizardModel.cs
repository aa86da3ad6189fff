/*
 * Model for the deduplication dialog; adds nothing to WizardModel.
 */
namespace VSC.Wizard.Provision
{
	class DeduplicationWizardModel : WizardModel
	{

		public DeduplicationWizardModel()
		{
		}

	}
}
