/*
 * Builds a description of every host visible through a XenAPI session: name, address, product
 * version, CPU count, total memory, storage repositories and whether it is a pool master. It then
 * attaches any saved login credentials, and it can also list the hosts' iSCSI initiator names.
 * Credentials live in a static dictionary keyed by host name. That dictionary is filled from, and
 * written back to, an encrypted JSON file under the user's application data folder. GetXenHosts
 * calls LoadFile after building its list, so stored credentials are merged on every call.
 * UpdateHost replaces one entry and rewrites the whole file.
 */
using Chronophasia.data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using XenAPI;

namespace Chronophasia
{
    /// <summary>
    /// Saved login for one host. Json.NET stores these as the dictionary values, and because the
    /// only constructor's parameter names match the property names, deserialization can bind
    /// through it.
    /// </summary>
    [Serializable]
    class HostCredentials
    {
        public String Name { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }

        public HostCredentials(String name, String username, String password)
        {
            Name = name;
            Username = username;
            Password = password;
        }
    }

    public class HostUtil
    {
        /// <summary>
        /// Used only as a folder segment in HostsFileName.
        /// </summary>
        private static string OEM = "IBM";

        /// <summary>
        /// Process-wide credential cache keyed by host name. Entries are only added or replaced,
        /// never removed, so a host stays here once loaded or updated.
        /// </summary>
        private static readonly IDictionary<string, HostCredentials> persistedHosts
            = new Dictionary<string, HostCredentials>();

        /// <summary>
        /// Rebuilt on each read as ApplicationData, then OEM, then a fixed product folder and Data,
        /// ending in hosts.dat.
        /// </summary>
        private static String HostsFileName
        {
            get
            {
                string hostsFileName = "hosts.dat";
                var vscPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), OEM, "Virtual Storage Console for Citrix XenServer", "Data");
                return Path.Combine(vscPath, hostsFileName);
            }
        }

        /// <summary>
        /// Results are keyed by name label, so when two hosts share a label the later one in
        /// Host.get_all order replaces the earlier.
        /// </summary>
        public static IDictionary<string, XenHost> GetXenHosts(Session session)
        {
            IDictionary<string, XenHost> xenHosts = new Dictionary<string, XenHost>();
            List<XenRef<Host>> hosts = Host.get_all(session);
            List<XenRef<Pool>> pools = Pool.get_all(session);
            List<XenRef<Host>> masterHosts = new List<XenRef<Host>>();
            // Masters are gathered before the host loop so that isMaster below is a plain list
            // membership test.
            foreach (XenRef<Pool> pool in pools)
            {
                XenRef<Host> poolMaster = Pool.get_master(session, pool);
                masterHosts.Add(poolMaster);
            }
            foreach (XenRef<Host> hostRef in hosts)
            {
                string name = Host.get_name_label(session, hostRef);
                string address = Host.get_address(session, hostRef);
                string uuid = Host.get_uuid(session, hostRef);

                Dictionary<string, string> configVersionDict = Host.get_software_version(session, hostRef);
                // Stays "unknown" when the software version map is null or lacks product_version.
                string version = "unknown";
                if (configVersionDict != null)
                {
                    if (configVersionDict.ContainsKey("product_version"))
                    {
                        version = configVersionDict["product_version"];
                    }
                }


                Dictionary<string, string> config = Host.get_cpu_info(session, hostRef);


                // Only a FormatException falls back to 1; a missing cpu_count key or any other
                // failure propagates to the caller.
                int cpuCount = 1;
                try
                {
                    cpuCount = Convert.ToInt32(config["cpu_count"]);
                }
                catch (FormatException)
                {
                    // Ignore. Use the default set above.
                }


                XenRef<Host_metrics> metricsRef = Host.get_metrics(session, hostRef);
                // Total memory comes from the host's metrics object, not from the host record
                // itself.
                long memoryInKB = Host_metrics.get_memory_total(session, metricsRef);



                List<StorageRepository> storageRepositories = new List<StorageRepository>();

                List<XenRef<PBD>> pbds = Host.get_PBDs(session, hostRef);
                bool isMaster = masterHosts.Contains(hostRef);

                foreach (XenRef<PBD> pbdRef in pbds)
                {
                    XenRef<SR> srRef = PBD.get_SR(session, pbdRef);
                    string srName = SR.get_name_label(session, srRef);
                    string srUuid = SR.get_uuid(session, srRef);
                    string type = SR.get_type(session, srRef);
                    String mountIp = null;
                    String mountPath = null;
                    // Only NFS repositories get mount details, and only when the PBD config has
                    // serverpath. The server key is then read unguarded, so its absence would
                    // throw.
                    if ("nfs" == type)
                    {
                        Dictionary<string, string> deviceConfig = PBD.get_device_config(session, pbdRef);
                        if (deviceConfig.ContainsKey("serverpath"))
                        {
                            mountIp = deviceConfig["server"];
                            mountPath = deviceConfig["serverpath"];
                        }
                    }

                    storageRepositories.Add(new StorageRepository(srRef, srName, srUuid, type, mountIp, mountPath));
                }

                xenHosts[name] = new XenHost(hostRef, name, address, uuid, isMaster, version, cpuCount, memoryInKB, storageRepositories);
            }

            // The load result is ignored. On failure, persistedHosts keeps whatever it already
            // held and the merge below still runs.
            LoadFile();

            // Credentials are matched by name label, the same key HostCredentials.Name was saved
            // under.
            foreach (String key in xenHosts.Keys)
            {
                if (persistedHosts.ContainsKey(key))
                {
                    xenHosts[key].Username = persistedHosts[key].Username;
                    xenHosts[key].Password = persistedHosts[key].Password;
                }
            }

            return xenHosts;
        }

        /// <summary>
        /// Lowercasing lets initiator names that differ only in case collapse to one set entry.
        /// Hosts without an iscsi_iqn entry contribute nothing.
        /// </summary>
        public static HashSet<string> GetHostIscsiInitiators(Session session)
        {
            HashSet<string> iqns = new HashSet<string>();
            List<XenRef<Host>> hosts = Host.get_all(session);
            foreach (XenRef<Host> hostRef in hosts)
            {
                Dictionary<string, string> otherConfig = Host.get_other_config(session, hostRef);
                string iqn = "";
                if (otherConfig.TryGetValue("iscsi_iqn", out iqn))
                {
                    iqns.Add(iqn.ToLower());
                }

            }
            return iqns;
        }

        /// <summary>
        /// Returns true when the file is absent or loads successfully, and false on any open,
        /// decrypt or JSON error. Loaded entries are merged into persistedHosts rather than
        /// replacing it.
        /// </summary>
        private static bool LoadFile()
        {
            IDictionary<String, HostCredentials> loadedHosts = null;
            lock (HostsFileName)
            {
                if (!File.Exists(HostsFileName))
                {
                    return true;
                }
                try
                {
                    using (FileStream fs = new FileStream(HostsFileName, FileMode.Open, FileAccess.Read))
                    {
                        var rfk = Rijndael.Create();
                        // Key and IV come from one PBKDF2 stream, read in order: first KeySize/8
                        // bytes as the key, then BlockSize/8 bytes as the IV. With Rijndael's
                        // defaults of 256 and 128 bits, that is 32 and then 16 bytes. SaveFile
                        // repeats the exact same sequence, which is what makes its output readable
                        // here.
                        var k = new Rfc2898DeriveBytes("Chronophasia.HostUtil", Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
                        rfk.Key = k.GetBytes(rfk.KeySize / 8);
                        rfk.IV = k.GetBytes(rfk.BlockSize / 8);
                        rfk.Padding = PaddingMode.PKCS7;

                        CryptoStream cryptoStream = new CryptoStream(fs, rfk.CreateDecryptor(), CryptoStreamMode.Read);

                        StreamReader reader = new StreamReader(cryptoStream, Encoding.UTF8);
                        loadedHosts = JsonConvert.DeserializeObject<Dictionary<String, HostCredentials>>(reader.ReadToEnd());
                        cryptoStream.Close();
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            // loadedHosts is null when the decrypted text is empty or the JSON literal null.
            if (loadedHosts != null)
            {
                lock (persistedHosts)
                {
                    foreach (HostCredentials cred in loadedHosts.Values)
                    {
                        // Re-keyed by each entry's own Name rather than by the key stored in the
                        // file.
                        persistedHosts[cred.Name] = cred;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Serializes all of persistedHosts to JSON and encrypts it. FileMode.Create truncates any
        /// existing file, so the file always holds the full set. Returns false if the directory
        /// cannot be created or the write fails.
        /// </summary>
        private static bool SaveFile()
        {
            String path = Path.GetDirectoryName(HostsFileName);
            lock (HostsFileName)
            {
                if (!String.IsNullOrEmpty(path) && !Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                try
                {
                    using (FileStream fs = new FileStream(HostsFileName, FileMode.Create, FileAccess.Write))
                    {
                        var rfk = Rijndael.Create();
                        var k = new Rfc2898DeriveBytes("Chronophasia.HostUtil", Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
                        rfk.Key = k.GetBytes(rfk.KeySize / 8);
                        rfk.IV = k.GetBytes(rfk.BlockSize / 8);
                        rfk.Padding = PaddingMode.PKCS7;

                        CryptoStream cryptoStream = new CryptoStream(fs, rfk.CreateEncryptor(), CryptoStreamMode.Write);

                        StreamWriter writer = new StreamWriter(cryptoStream, Encoding.UTF8);
                        lock (persistedHosts)
                        {
                            writer.Write(JsonConvert.SerializeObject(persistedHosts));
                        }
                        writer.Flush();
                        // Closing the CryptoStream writes the final padded block. The using
                        // statement disposes only the FileStream, so without this line the last
                        // block would never reach the file.
                        cryptoStream.Close();
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Stores whatever Username and Password the host carries, null included. The SaveFile
        /// result is discarded.
        /// </summary>
        public static void UpdateHost(XenHost host)
        {
            persistedHosts[host.Name] = new HostCredentials(host.Name, host.Username, host.Password);
            SaveFile();
        }

    }
}
