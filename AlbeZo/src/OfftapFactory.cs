/*
 * Builds and wires the controller-handling objects from one set of preferences. The constructor
 * makes a ControllerUtil from the preferences, takes the given persistor or builds one, then
 * passes the util to a connectivity checker and passes the util, persistor and checker to a
 * ControllerManager, which callers reach through the ControllerManager property.
 */
using log4net;

namespace AlbeZo
{
    public class OfftapFactory
    {
        private readonly ControllerManager controllerManager;
        private readonly ControllerConnectivityChecker connectivityChecker;
        private readonly ControllerUtil controllerUtil;
        private static ILog logger = AlbeZoLogManager.GetLogger(typeof(OfftapFactory));

        public OfftapFactory(OfftapPreferences preferences, ControllerPersistor persistor = null)
        {
            logger.Debug("Creating OfftapFactory objects");
            controllerUtil = ControllerUtil.CreateControllerUtil(preferences);
            // A persistor passed by the caller wins; only when it is null do the preferences
            // choose between a file-backed and a do-nothing persistor.
            persistor = persistor ?? this.buildControllerPersistor(preferences);
            connectivityChecker = new ControllerConnectivityChecker(controllerUtil);
            // Must come after the checker is built, because the manager is given that checker.
            controllerManager = new ControllerManager(controllerUtil, persistor, connectivityChecker);
        }


        public ControllerManager ControllerManager
        {
            get { return controllerManager; }
        }

        private ControllerConnectivityChecker ControllerConnectivityChecker
        {
            get { return connectivityChecker; }
        }

        private ControllerPersistor buildControllerPersistor(OfftapPreferences preferences)
        {
            // Any persistor type other than exactly "file", including null, falls through to the
            // do-nothing persistor.
            if (preferences.IsFilePersisted())
            {
                logger.Debug("Creating a controller persistor using " + preferences.PersistorFileName);
                return new ControllerPersistor(preferences.PersistorFileName);
            }
            else
            {
                return new NoControllerPersistor();
            }
        }
    }
}
