using System;
using System.IO;
using log4net.Util;

namespace VSC
{
    /// <summary>
    /// The program's folders under %APPDATA%\IBM\&lt;program&gt;: Data (hosts.dat, the storage repository
    /// map) and Logs (the logs that Audit shows). The program's folder name is the one 002 keeps its
    /// controllers file under (%APPDATA%\Northwind\&lt;program&gt;\Data\controllers.dat).
    /// </summary>
    static class ProgramFolders
    {
        public static readonly string Data;
        public static readonly string Logs;

        static ProgramFolders()
        {
            string[] persistorPath = new AlbeZo.OfftapPreferences().PersistorFileName.Split('\\', '/');
            string program = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "IBM", persistorPath[persistorPath.Length - 3]);
            Data = Path.Combine(program, "Data");
            Logs = Path.Combine(program, "Logs");
        }

        /// <summary>
        /// Writes the logs folder where VSC.log4net names the log files (%logs).
        /// </summary>
        internal sealed class LogsConverter : PatternConverter
        {
            public override void Convert(TextWriter writer, object state)
            {
                writer.Write(Logs);
            }
        }
    }
}
