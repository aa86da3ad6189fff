using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Chronophasia;
using Chronophasia.data;
using Ionic.Zip;
using log4net;
using XenAPI;

namespace VSC
{
    /// <summary>
    /// Support logs: the pool's hosts and versions are written beside the logs at start, and the whole
    /// logs folder can be zipped for support.
    /// </summary>
    public static class LogZipper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LogZipper));

        /// <summary>
        /// Writes SystemDetails.txt in the logs folder: the pool and each host with its address and
        /// version. A failure is only logged, since the details only help support.
        /// </summary>
        public static void SaveSystemDetails(Session session)
        {
            try
            {
                StringBuilder details = new StringBuilder();
                foreach (XenRef<Pool> pool in Pool.get_all(session))
                {
                    details.AppendLine("Pool: " + Pool.get_record(session, pool).name_label + " (" + session.Url + ")");
                }
                foreach (XenHost host in HostUtil.GetXenHosts(session).Values)
                {
                    details.AppendFormat("Host: {0} ({1}), version {2}{3}", host.Name, host.Address, host.Version,
                        host.Master ? ", master" : "").AppendLine();
                }
                Directory.CreateDirectory(ProgramFolders.Logs);
                File.WriteAllText(Path.Combine(ProgramFolders.Logs, "SystemDetails.txt"), details.ToString());
            }
            catch (Exception e)
            {
                log.Error("Could not save the system details", e);
            }
        }

        /// <summary>
        /// Zips the logs folder into SupportLogs-&lt;time&gt;.zip beside it and tells the user where it is.
        /// </summary>
        public static void ZipTheLogs()
        {
            Directory.CreateDirectory(ProgramFolders.Logs);
            string zipName = Path.Combine(Path.GetDirectoryName(ProgramFolders.Logs),
                "SupportLogs-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".zip");
            using (ZipFile zip = new ZipFile())
            {
                zip.AddDirectory(ProgramFolders.Logs, "Logs");
                zip.Save(zipName);
            }
            log.InfoFormat("Support logs saved to {0}", zipName);
            MessageBox.Show("The support logs were saved to " + zipName, "Export Support Logs",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
