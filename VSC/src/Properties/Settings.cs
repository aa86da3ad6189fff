using System.Configuration;

namespace VSC.Properties
{
    internal sealed partial class Settings
    {
        public Settings()
        {
            // Mono's settings provider writes an empty value for each setting not set in this run, and a later
            // start reads such strings as empty (on/off options, network lists); set again, every value is written.
            SettingsSaving += delegate
            {
                foreach (SettingsPropertyValue value in PropertyValues)
                {
                    value.PropertyValue = value.PropertyValue;
                }
            };
        }
    }
}
