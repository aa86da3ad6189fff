/*
 * Base wizard model for picking a storage controller, with an optional pass-through controller,
 * size display units, usable interfaces and hosts.
 */
using System;
using System.Collections.Generic;
using AlbeZo.data;
using Chronophasia.data;
using AlbeZo;

namespace VSC.Wizard.Common
{
    public class TargetControllerWizardModel : WizardModel
    {
        public ElsatraController controller { get; set; }
        public Size sizeDisplayType { get; set; }
        public ElsatraController passThroughController { get; set; }
        public String[] usableInterfaces { get; set; }
        public ICollection<XenHost> hosts { get; set; }

        public TargetControllerWizardModel()
        {
            this.sizeDisplayType = Size.GIGABYTE;
        }

        /// <summary>
        /// The pass-through controller wins when it is set; otherwise the target controller is
        /// returned, which may itself be null.
        /// </summary>
        public ElsatraController GetController()
        {
            if (passThroughController != null)
            {
                return passThroughController;
            }
            else
            {
                return controller;
            }
        }
    }
}
