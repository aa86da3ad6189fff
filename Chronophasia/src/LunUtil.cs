/*
 * Keeps a per-host map from SCSI id to LUN serial number. The map is stored as JSON in a file on
 * the host itself and read and written over SSH using the host's Username and Password. GetLunUtil
 * hands out one instance per XenHost. Each instance loads the remote file on first use and caches
 * it. Every change rewrites the whole remote file through a shell echo. A failed load leaves the
 * cache null, so the next access tries again.
 */
using System.Collections.Generic;
using Renci.SshNet;
using System;
using Chronophasia.data;
using Newtonsoft.Json;

namespace Chronophasia
{
    public class LunUtil
    {
        private const string LunMapFile = "/var/lib/vsc/lunmap.json";
        private const string LunMapPath = "/var/lib/vsc";
        private const int EXIT_SUCCESS = 0;

        /// <summary>
        /// Keyed by XenHost, whose equality is by Uuid. Separately built XenHost objects for the
        /// same host therefore share one instance and its cache, and that instance keeps using the
        /// credentials of the first XenHost it was created for.
        /// </summary>
        private static readonly Dictionary<XenHost, LunUtil> LunUtils
            = new Dictionary<XenHost, LunUtil>();

        private Dictionary<string, string> _lunMap;
        private XenHost XenHost;

        private LunUtil() { }

        public static LunUtil GetLunUtil(XenHost host)
        {
            LunUtil lunUtil;
            if (!LunUtils.TryGetValue(host, out lunUtil))
            {
                lunUtil = new LunUtil()
                {
                    XenHost = host
                };
                LunUtils[host] = lunUtil;
            }
            return lunUtil;
        }

        /// <summary>
        /// While _lunMap is null, each access retries the load. When the load fails, a fresh empty
        /// dictionary is returned, and anything written to it is lost.
        /// </summary>
        private Dictionary<string, string> LunMap
        {
            get
            {

                if (_lunMap == null)
                {
                    _lunMap = LoadLunMap(XenHost);

                }
                return _lunMap ?? new Dictionary<string, string>();
            }
        }

        public bool SaveLunInfo(string scsiId, string serial)
        {


            Dictionary<string, string> map = LunMap;
            // A null cache means the load failed. Saving now would replace the remote file with
            // only this one entry, so the update is refused.
            if (_lunMap == null)
            {
                return false;
            }
            map[scsiId] = serial;
            bool success = SaveLunMap(XenHost, map);

            return success;
        }

        /// <summary>
        /// Returns false when the id is absent, when the load failed (the empty fallback map has
        /// nothing to remove), or when the save fails.
        /// </summary>
        public bool DeleteLunInfo(string scsiId)
        {
            bool success = LunMap.Remove(scsiId);
            if (success)
            {
                success = SaveLunMap(XenHost, LunMap);
            }
            return success;
        }


        /// <summary>
        /// Returns null both for an unknown id and when the remote map could not be loaded.
        /// </summary>
        public string GetLunSerialNumber(string scsiId)
        {
            if (String.IsNullOrEmpty(scsiId))
            {
                throw new ArgumentException("scsiId can not be null or empty", "scsiId");
            }

            string serial;
            if (LunMap.TryGetValue(scsiId, out serial))
            {
                return serial;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Has three outcomes. It returns the parsed map when cat succeeds with output. It returns
        /// an empty map when cat exits non-zero (for example, no file yet) or prints nothing. It
        /// returns null when SSH fails or the text is not valid JSON.
        /// </summary>
        private static Dictionary<string, string> LoadLunMap(XenHost host)
        {
            try
            {
                string commandline = String.Format("cat {0}", LunMapFile);
                string output;
                int exitValue = SshCommand(host.Address, host.Username, host.Password, commandline, out output);
                if (exitValue == EXIT_SUCCESS && !String.IsNullOrEmpty(output))
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<Dictionary<string, string>>(output);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
                else
                {
                    return new Dictionary<string, string>();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


        private static bool SaveLunMap(XenHost host, Dictionary<string, string> map)
        {

            // Ignoring possibility of 'bad' data until we run across it.
            string json;
            try
            {
                json = JsonConvert.SerializeObject(map, Formatting.Indented);
            }
            catch (Exception)
            {
                return false;
            }
            // Makes the JSON one single-quoted shell word by turning each ' into '\'' (close
            // quote, escaped quote, reopen). For example, {"a":"it's"} becomes '{"a":"it'\''s"}'.
            json = json.Replace("'", "'\\''");
            json = String.Format("'{0}'", json);
            // mkdir -p makes the first run work when the directory does not exist yet. The
            // command's exit status is that of the echo redirection.
            string commandline = String.Format("mkdir -p {0}; echo {1} > {2}", LunMapPath, json, LunMapFile);

            int exitValue;
            try
            {
                exitValue = SshCommand(host.Address, host.Username, host.Password, commandline);
                return exitValue == EXIT_SUCCESS;
            }
            catch (Exception)
            {
                return false;
            }

        }


        /// <summary>
        /// Sends the specified SSH command and returns the exit value
        /// </summary>
        /// <param name="host">The host</param>
        /// <param name="username">The username</param>
        /// <param name="password">The password</param>
        /// <param name="command">The command</param>
        /// <returns>exit value (0 success, non-zero failure)</returns>
        private static int SshCommand(string host, string username, string password, string command)
        {
            String output;
            return SshCommand(host, username, password, command, out output);
        }

        private static int SshCommand(string host, string username, string password, string command, out string output)
        {
            string error;
            return SshCommand(host, username, password, command, out output, out error);
        }

        /// <summary>
        /// Opens a new SSH connection for every command and disconnects in finally. Connection or
        /// authentication errors propagate to LoadLunMap and SaveLunMap, which catch them. output
        /// is the command's stdout and error its stderr.
        /// </summary>
        private static int SshCommand(string host, string username, string password, string command, out string output, out string error)
        {

            using (Renci.SshNet.SshClient ssh = new Renci.SshNet.SshClient(host, username, password))
            {
                try
                {
                    ssh.Connect();
                    Renci.SshNet.SshCommand sshCommand = ssh.CreateCommand(command);
                    output = sshCommand.Execute();
                    error = sshCommand.Error;
                    return sshCommand.ExitStatus;
                }
                finally
                {
                    ssh.Disconnect();
                }
            }
        }
    }
}
