/*
 * Checks a username and password against a host by running an echo over SSH through the shared
 * controller manager. A null username or password, or any output other than the trimmed token,
 * counts as invalid.
 */
namespace VSC.View
{
    using System;
    using Chronophasia;
    using Chronophasia.data;
    using AlbeZo;
    using log4net;

    internal class HostCredentialsUtil
    {
        private static readonly ControllerManager controllerManager = Program.CONTROLLER_MANAGER;

        public static Boolean ValidateCredentials(String address, String username, String password)
        {
            if (username == null || password == null)
            {
                return false;
            }

            String output = controllerManager.InvokeSsh(address, username, password, "echo VSCX");
            if (!String.IsNullOrEmpty(output) && output.Trim().Equals("VSCX"))
            {
                return true;
            }

            return false;
        }
    }
}
