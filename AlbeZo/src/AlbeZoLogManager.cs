using System;
using System.IO;
using log4net;
using log4net.Config;

namespace AlbeZo
{
    class AlbeZoLogManager
    {
        private static FileInfo configFile;

        /// <summary>
        /// Configures log4net from AlbeZo.log4net in the application base directory. This
        /// happens once per AppDomain, and only if nothing configured the repository first.
        /// </summary>
        static AlbeZoLogManager()
        {
            if (!LogManager.GetRepository().Configured)
            {
                configFile = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + @"\AlbeZo.log4net");
                Reconfigure();
            }
        }

        public AlbeZoLogManager()
        {
        }

        public static void Reconfigure()
        {
            XmlConfigurator.Configure(configFile);
        }

        public static ILog GetLogger(Type type)
        {
            return LogManager.GetLogger(type);
        }
    }
}
