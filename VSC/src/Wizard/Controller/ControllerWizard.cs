/*
 * Builds a three-page wizard window for adding or editing a controller and turns its finish and
 * cancel callbacks into events for the caller. The constructor fills a ControllerWizardModel,
 * switching to edit mode when connection info is given, and hooks the window callbacks. show sets
 * the title by mode and opens the window modally. Which finish event fires is read from the model
 * as the panels leave it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VSC.Wizard.Common;
using Chronophasia.data;
using Quatero.Cmdlets;
using AlbeZo.data;
using log4net;
using VSC.Properties;
using AlbeZo;

namespace VSC.Wizard.Controller
{
    class ControllerWizard
    {
        /// <summary>
        /// Each event is raised from the window callbacks only when it has a subscriber; one with
        /// no subscriber is skipped.
        /// </summary>
        public event EventHandler AddOneController;
        public event EventHandler DiscoverControllers;
        public event EventHandler EditController;
        public event EventHandler Cancel;

        private WizardWindow wizard;
        private ControllerWizardModel model;
        private List<WizardPanel> panels = new List<WizardPanel>();

        /// <summary>
        /// Null id and connection info give a model for a new controller, with edit mode off.
        /// </summary>
        public ControllerWizard()
            : this(null, null)
        {
        }
        private static ILog log = LogManager.GetLogger(typeof(ControllerWizard));
        /// <summary>
        /// Constructs a controller wizard.  The edit mode is enabled if connection info is given.
        /// </summary>
        public ControllerWizard(String controllerId, ElsatraConnectionInfo connectionInfo)
        {
            model = new ControllerWizardModel();
            model.ConnectionInfo = connectionInfo;
            model.EditMode = connectionInfo != null;
            model.ControllerId = controllerId;

            panels.Add(new ControllerDetailsPanel());
            panels.Add(new RolesPanel());
            panels.Add(new UsablesPanel());

            wizard = new WizardWindow(model, panels);
            wizard.getWizardIcon().Image = IBMResources.Controller;

            // Single discovery is checked first, so it raises AddOneController even in edit mode;
            // edit mode comes next, and anything else raises DiscoverControllers.
            wizard.OnFinish += delegate(object o, EventArgs e)
            {
                if (model.Discovery == ControllerWizardModel.DiscoveryType.Single)
                {
                    if (AddOneController != null)
                    {
                        AddOneController(o, e);
                    }
                } else if (model.EditMode)
                {
                    if (EditController != null)
                    {
                        EditController(o, e);
                    }
                } else if (DiscoverControllers != null)
                {
                    DiscoverControllers(o, e);
                }
            };


            wizard.OnCancel += delegate(object o, EventArgs e)
            {
                if (Cancel != null)
                {
                    Cancel(o, e);
                }
            };
        }

        public void show()
        {
            if (model.EditMode)
            {
                wizard.Text = VSC.Properties.Resources.Edit_Controller_Wizard;
            } else {
                wizard.Text = VSC.Properties.Resources.New_Controller_Wizard;
            }
            // ShowDialog blocks the caller until the window closes.
            wizard.ShowDialog();
        }
    }
}
