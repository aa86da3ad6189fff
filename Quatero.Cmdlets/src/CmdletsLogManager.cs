using System;
using System.IO;
using log4net;
using log4net.Config;

namespace Quatero.Cmdlets
{
    /// <summary>
    /// A utility class for logging.  Used to reconfigure a logger on a per-cmdlet basis.
    /// </summary>
    internal class CmdletsLogManager {
        /// <summary>
        /// The log4net configuration is loaded only once per process and only if nothing else has
        /// configured the repository; the file is looked up in the current working directory, not
        /// beside the assembly.
        /// </summary>
        static CmdletsLogManager() {
            if (!LogManager.GetRepository ().Configured) {
                configFile = new FileInfo (Environment.CurrentDirectory + "\\QuateroCmdlets.log4net");
                Reconfigure ();
            }
        }

        /// <summary>
        /// Reloads the same file, so a cmdlet can pick up edits to the configuration without
        /// restarting the shell.
        /// </summary>
        public static void Reconfigure() {
            XmlConfigurator.Configure(configFile);
        }

        public static ILog GetLogger(Type type) {
            return LogManager.GetLogger(type);
        }

        private static FileInfo configFile;
    }
}
