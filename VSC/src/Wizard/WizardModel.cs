/*
 * Base for wizard models, giving each one a name-to-value property bag.
 */
using System;
using System.Collections.Generic;

namespace VSC.Wizard
{
    public abstract class WizardModel
    {

        private Dictionary<String, Object> properties;

        public WizardModel()
        {
            this.properties = new Dictionary<string, object>();
        }

        public Dictionary<String, Object> getProperties()
        {
            // Returns the live dictionary, so changes made by any caller are seen by all.
            return this.properties;
        }
    }
}
