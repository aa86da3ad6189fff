/*
 * Checks that a controller can be reached by asking ControllerUtil to build one from the
 * connection info.
 */
namespace AlbeZo
{
    using log4net;
    using data;

    public class ControllerConnectivityChecker
    {
        private readonly ControllerUtil controllerUtil;
        
        private readonly ILog logger = AlbeZoLogManager.GetLogger(typeof(ControllerConnectivityChecker));

        public ControllerConnectivityChecker(ControllerUtil controllerUtil)
        {
            this.controllerUtil = controllerUtil;
        }

        public ElsatraController verifyConnectivity(ElsatraConnectionInfo connectionInfo)
        {
            this.logger.Debug("Verifying controller connectivity: " + connectionInfo);

            // Whatever GetController returns, including null, is passed back unchanged;
            // AddConnection treats null as nothing to add.
            return this.controllerUtil.GetController(connectionInfo);
        }
    }
}
