/*
 * Exposes the persistence choices held in the user-scoped application settings. The file-name
 * getter turns the stored name into a full path under the roaming application data folder, and
 * IsFilePersisted reads the type setting to decide whether controllers are kept in a file.
 */
using System;
using AlbeZo.Properties;
using System.IO;

namespace AlbeZo
{
    public class OfftapPreferences
    {
        private enum Persistor
        {
            file,
            none
        }

        public OfftapPreferences()
        {
        }
        
        public string PersistorFileName
        {
            get
            {
                string fileName = Settings.Default.persistorFileName;
                // A null or empty setting falls back to controllers.dat, which is also the
                // setting's default value.
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "controllers.dat";
                }

                string appDataFolder = @System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                string directory = Path.Combine(appDataFolder, @"Northwind\Virtual Storage Console for Citrix XenServer\Data");

                // The setter stores the bare name, but the getter always returns a combined path;
                // for example, a stored "x.dat" reads back as <ApplicationData>\<fixed
                // subfolder>\Data\x.dat. A rooted stored value replaces the whole path, because
                // Path.Combine keeps the second argument when it is rooted.
                return Path.Combine(directory, fileName);
            }

            set
            {
                Settings.Default.persistorFileName = value;
            }
        }
        
        public string PersistorType
        {
            get
            {
                return Settings.Default.persistorType;
            }

            set
            {
                Settings.Default.persistorType = value;
            }
        }

        public bool IsFilePersisted()
        {
            // string.Equals here is ordinal and case-sensitive, so "File" or a null setting gives
            // false.
            return Persistor.file.ToString().Equals(PersistorType);
        }
    }
}
