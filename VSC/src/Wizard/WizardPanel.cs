using System;
using System.Windows.Forms;
using System.Management.Automation;
using VSC.Wizard.Common;

namespace VSC.Wizard
{
    /// <summary>
    /// WizardPanel is the super class for all Panel classes used in the Wizards
    /// </summary>
	public partial class WizardPanel : UserControl
	{
        /// <summary>
        /// Flag to track if the panel has been rendered or not
        /// </summary>
		public bool Rendered = false;

        /// <summary>
        /// A WizardModel object
        /// </summary>
		public WizardModel model;

        /// <summary>
        /// Get the title for the WizardPanel
        /// </summary>
        public String PanelTitle { get; set; }

        /// <summary>
        /// Get the header for the WizardPanel
        /// </summary>
        public String PanelHeader { get; set; }

        /// <summary>
        /// Set the parent WizardWindow of the WizardPanel
        /// </summary>
		public WizardWindow ParentWindow { get; set; }

        /// <summary>
        /// Default constructor, initializes the components
        /// </summary>
		public WizardPanel()
		{
			// Creates the error and warning providers bound to this panel. Subclasses rely on them
			// through the base constructor.
			InitializeComponent();
		}


        /// <summary>
        /// Set the parent WizardWindow of the WizardPanel and set the model to it's model
        /// </summary>
        /// <param name="Parent"></param>
		public void setParent(WizardWindow Parent)
		{
			this.ParentWindow = Parent;
			// ParentWindow is assigned before the virtual setModel, so an override can already use
			// the parent window when it receives the model.
			setModel(Parent.model);
		}

        /// <summary>
        /// Sets the WizardModel of the WizardPanel
        /// </summary>
        /// <param name="model"></param>
		public virtual void setModel(WizardModel model)
		{
			this.model = model;
		}

        /// <summary>
        /// Force check if the WizardPanel has valid information and enables or disables the appropriate buttons
        /// on the WizardWindow
        /// </summary>
        public virtual void validate()
        {
            // ParentWindow is dereferenced without a check, so setParent must have been called
            // before validate.
            if (this.isValid())
            {
                this.ParentWindow.enableNext();
            }
            else
            {
                ParentWindow.disableNext();
            }
        }

        /// <summary>
        /// Save state of the WizardPanel
        /// </summary>
        public virtual void saveState()
        {

        }

        /// <summary>
        /// Marks the WizardPanel as rendered
        /// </summary>
		public virtual void render()
		{
			// Rendered becomes true only here. An override that skips base.render() leaves it
			// false.
			this.Rendered = true;
		}

        /// <summary>
        /// Validates whether the WizardPanel has the necessary information for the transaction to complete
        /// </summary>
        /// <returns>true if valid, false otherwise</returns>
		public virtual bool isValid()
		{
			// The defaults here and below all return true, so a panel with no checks of its own
			// never blocks navigation or finishing.
			return true;
		}


        /// <summary>
        /// Whether moving on to the next panel is allowed
        /// </summary>
        /// <returns>true if the next transaction is allowed</returns>
		public virtual bool isNextAllowed()
		{
			return true;
		}

        /// <summary>
        /// Whether the WizardPanel is enabled
        /// </summary>
        /// <returns>true if enabled, false if not</returns>
		public virtual bool isEnabled()
		{
			return true;
		}

        /// <summary>
        /// Method stub for canceling the setting specified by the WizardPanel
        /// </summary>
		public virtual void cancel()
		{

		}

        /// <summary>
        /// Finish the WizardPanel settings and complete the transactions specified by the WizardModel
        /// </summary>
        /// <returns>true if finished, false otherwise</returns>
		public virtual bool finish()
		{
			return true;
		}

        public virtual void previous()
        {

        }

        // shared method to get the user-meaningful errors from a powershell result
        internal string GetUserErrorMessage(WizardPowerShellInvoker.WizardPowerShellResult result)
        {
            // Each error adds a line starting with "\n", so a non-empty result begins with a
            // newline. No errors yields an empty string.
            string errorMessage = "";

            foreach (WizardPowerShellInvoker.WizardPowerShellError error in result.Errors)
            {
                Exception exception = error.Exception;
                // A RuntimeException is checked directly first, then one wrapped as
                // InnerException. Any other exception contributes its own message.
                if (exception is RuntimeException)
                {
                    // this will be thrown if the command is wrong
                    RuntimeException runtimeException = (RuntimeException)exception;
                    // The message comes from the ErrorRecord's exception rather than from the
                    // wrapping RuntimeException.
                    Exception innerException = runtimeException.ErrorRecord.Exception;
                    errorMessage += "\n" + innerException.Message; // powershell error
                }
                else if (exception.InnerException is RuntimeException)
                {
                    // this will be thrown if the vserver target is wrong
                    RuntimeException runtimeException = (RuntimeException)exception.InnerException;
                    Exception innerException = runtimeException.ErrorRecord.Exception;
                    errorMessage += "\n" + innerException.Message; // powershell error
                }
                else
                    errorMessage += "\n" + exception.Message;
            }

            return errorMessage;
        }
	}
}
