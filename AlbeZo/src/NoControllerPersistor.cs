/*
 * Controller persistor whose load, save and delete overrides have empty bodies, so these calls
 * read and write no file.
 */
using log4net;

namespace AlbeZo
{
    class NoControllerPersistor : ControllerPersistor
    {
        internal override void LoadFile()
        {
        }

        internal override void SaveFile()
        {
        }

        internal override void DeleteFile()
        {
        }
    }
}
