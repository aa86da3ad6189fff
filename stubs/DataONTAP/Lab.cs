// Stands in for the storage vendor's PowerShell toolkit: the lab folder and its simulated controllers, kept in storage.json there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Newtonsoft.Json;

// The hypervisor stand-in keeps its pool through LabFiles and reads NFS volumes and mapped LUNs from this store.
[assembly: InternalsVisibleTo("XenAPI")]

namespace DataONTAP.Lab
{
    /// <summary>
    /// The lab folder and its state files (the pool's pool.json, the controllers' storage.json): a
    /// call loads the file it needs under the one lock of the lab, works on it and, when it changes
    /// something, saves it back.
    /// </summary>
    internal static class LabFiles
    {
        private static readonly object Lock = new object();

        /// <summary>$VSC_LAB, or the folder lab beside the stand-ins.</summary>
        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("VSC_LAB");
                return String.IsNullOrEmpty(folder)
                    ? Path.Combine(Path.GetDirectoryName(typeof(LabFiles).Assembly.Location), "lab")
                    : folder;
            }
        }

        /// <summary>A hypervisor host's folder, holding its etc/ and sys/.</summary>
        internal static string HostFolder(string hostName)
        {
            return Path.Combine(Folder, "hosts", hostName);
        }

        internal static T Run<TState, T>(string name, JsonSerializerSettings settings, Func<TState, T> work, bool save)
        {
            lock (Lock)
            {
                string file = Path.Combine(Folder, name);
                TState state = JsonConvert.DeserializeObject<TState>(File.ReadAllText(file), settings);
                T result = work(state);
                if (save)
                {
                    File.WriteAllText(file, JsonConvert.SerializeObject(state, settings));
                }
                return result;
            }
        }
    }

    /// <summary>
    /// $VSC_LAB/storage.json: the controllers. A volume's files live in
    /// $VSC_LAB/volumes/&lt;controller&gt;/&lt;volume&gt;/.
    /// </summary>
    internal class StorageLab
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore
        };

        public List<LabController> controllers = new List<LabController>();

        internal static T Read<T>(Func<StorageLab, T> work)
        {
            return LabFiles.Run("storage.json", Settings, work, false);
        }

        internal static T Change<T>(Func<StorageLab, T> work)
        {
            return LabFiles.Run("storage.json", Settings, work, true);
        }

        /// <summary>The controller that answers on an address: its management address or one of its interfaces.</summary>
        internal LabController ByAddress(string address)
        {
            return controllers.FirstOrDefault(c => c.address == address)
                ?? controllers.FirstOrDefault(c => c.interfaces.Any(i => i.address == address));
        }
    }

    internal class LabController
    {
        public string name;
        public string kind;
        public string address;
        public string systemId;
        public string model;
        public string serial;
        public string uuid;
        public string version;
        public int ontapiMajor;
        public int ontapiMinor;
        public string cfState;
        public string iscsiNodeName;
        public bool ndmp;
        public Dictionary<string, bool> licenses = new Dictionary<string, bool>();
        public List<LabUser> users = new List<LabUser>();
        public List<LabRole> roles = new List<LabRole>();
        public List<LabNode> nodes = new List<LabNode>();
        public List<LabAggregate> aggregates = new List<LabAggregate>();
        public List<LabInterface> interfaces = new List<LabInterface>();
        public List<LabVfiler> vfilers = new List<LabVfiler>();
        public List<LabVserver> vservers = new List<LabVserver>();
        public List<LabVolume> volumes = new List<LabVolume>();
        public List<LabLun> luns = new List<LabLun>();
        public List<LabIgroup> igroups = new List<LabIgroup>();
        public List<LabExport> exports = new List<LabExport>();
        public List<LabExportRule> exportRules = new List<LabExportRule>();
        public List<LabUnixName> unixUsers = new List<LabUnixName>();
        public List<LabUnixName> unixGroups = new List<LabUnixName>();
        public List<LabIscsiAccess> iscsiAccess = new List<LabIscsiAccess>();
        public List<LabClone> clones = new List<LabClone>();
        public List<string> ems = new List<string>();

        internal bool IsCluster
        {
            get { return kind == "cluster"; }
        }

        internal bool Licensed(string service)
        {
            bool on;
            return licenses.TryGetValue(service, out on) && on;
        }

        /// <summary>The vfiler or vserver that owns an address, or null for the controller itself.</summary>
        internal string OwnerOf(string address)
        {
            LabInterface lif = interfaces.FirstOrDefault(i => i.address == address);
            if (lif == null || lif.owner == "vfiler0")
            {
                return null;
            }
            return !IsCluster || vservers.Any(v => v.name == lif.owner && v.type == "data") ? lif.owner : null;
        }

        internal LabVserver Vserver(string name)
        {
            return vservers.FirstOrDefault(v => v.name == name);
        }

        /// <summary>The admin vserver's name: the cluster's own name in its vserver list.</summary>
        internal string AdminVserver
        {
            get { return vservers.Where(v => v.type == "admin").Select(v => v.name).FirstOrDefault(); }
        }

        internal string VolumeFolder(LabVolume volume)
        {
            return Path.Combine(LabFiles.Folder, "volumes", name, volume.name);
        }

        /// <summary>What a volume holds: its files (less what dedupe saved) and its space-reserved LUNs.</summary>
        internal long Used(LabVolume volume)
        {
            string folder = VolumeFolder(volume);
            long files = Directory.Exists(folder)
                ? new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0;
            long luns = this.luns.Where(l => l.Volume == volume.name && l.reserved).Sum(l => l.size);
            return Math.Max(0, files - volume.sis.saved) + luns;
        }

        internal long AggregateUsed(LabAggregate aggregate)
        {
            return volumes.Where(v => v.aggregate == aggregate.name)
                .Sum(v => v.spaceReserve == "volume" ? v.size : Used(v));
        }
    }

    internal class LabUser
    {
        public string name;
        public string password;
        public string vserver;
        public string role;
        public List<string> capabilities = new List<string>();
    }

    internal class LabRole
    {
        public string name;
        public string vserver;
        public Dictionary<string, string> commands = new Dictionary<string, string>();
    }

    internal class LabNode
    {
        public string name;
        public string serial;
        public string model;
        public bool ndmp;
    }

    internal class LabAggregate
    {
        public string name;
        public string uuid;
        public string node;
        public long size;
        public string state = "online";
        public string blockType = "64_bit";
    }

    /// <summary>An address of the controller; owner is the vfiler or vserver that answers on it.</summary>
    internal class LabInterface
    {
        public string name;
        public string address;
        public string netmask;
        public string owner;
        public string role;
        public string node;
        public string status = "up";
        public List<string> protocols = new List<string>();
    }

    internal class LabVfiler
    {
        public string name;
        public string uuid;
        public string status = "running";
        public string etcVolume;
    }

    /// <summary>A vserver of a cluster: type admin (the cluster itself), node or data.</summary>
    internal class LabVserver
    {
        public string name;
        public string uuid;
        public string type;
        public string rootVolume;
        public string state = "running";
        public string snapshotPolicy;
        public string iscsiNodeName;
        public List<string> aggregates = new List<string>();
        public List<string> protocols = new List<string>();
    }

    internal class LabVolume
    {
        public string name;
        public string uuid;
        public string owner;
        public string aggregate;
        public long size;
        public string state = "online";
        public string spaceReserve = "volume";
        public int snapReserve;
        public string securityStyle = "unix";
        public string junction;
        public string exportPolicy;
        public bool vserverRoot;
        public string cloneParent;
        public Dictionary<string, string> options = new Dictionary<string, string>();
        public LabAutosize autosize = new LabAutosize();
        public LabSis sis = new LabSis();
        public List<LabSnapshot> snapshots = new List<LabSnapshot>();

        internal long SnapReserveSize
        {
            get { return size * snapReserve / 100; }
        }

        internal long DataSize
        {
            get { return size - SnapReserveSize; }
        }
    }

    internal class LabAutosize
    {
        public bool enabled;
        public long increment;
        public long maximum;
    }

    /// <summary>Dedupe of a volume: state enabled/disabled, status idle/active, bytes saved by the last run.</summary>
    internal class LabSis
    {
        public string state = "disabled";
        public string status = "idle";
        public long saved;
        public long lastBegin;
        public long lastEnd;
        public List<string> unlogged = new List<string>();
    }

    /// <summary>A snapshot: the volume's files and their sizes when it was taken.</summary>
    internal class LabSnapshot
    {
        public string name;
        public Dictionary<string, long> files = new Dictionary<string, long>();
    }

    internal class LabLun
    {
        public string path;
        public string serial;
        public long size;
        public long maxSize;
        public string ostype;
        public bool online = true;
        public bool reserved = true;
        public string comment;
        public List<string> maps = new List<string>();

        internal string Volume
        {
            get { return path.Split('/')[2]; }
        }
    }

    internal class LabIgroup
    {
        public string name;
        public string owner;
        public string protocol;
        public string ostype;
        public bool alua;
        public List<string> initiators = new List<string>();
    }

    internal class LabExport
    {
        public string path;
        public string actualPath;
        public string owner;
        public List<string> readWrite = new List<string>();
        public List<string> root = new List<string>();
    }

    internal class LabExportRule
    {
        public string policy;
        public string vserver;
        public long index;
        public string clientMatch;
        public string anonymousUserId = "65534";
        public bool allowSetUid;
        public bool allowDev;
        public List<string> protocols = new List<string>();
        public List<string> ro = new List<string>();
        public List<string> rw = new List<string>();
        public List<string> superUser = new List<string>();
    }

    internal class LabUnixName
    {
        public string vserver;
        public string name;
        public long id;
        public long groupId;
    }

    internal class LabIscsiAccess
    {
        public string owner;
        public string initiator;
        public List<string> interfaces = new List<string>();
    }

    /// <summary>A file clone operation (it completes when started), kept until cleared.</summary>
    internal class LabClone
    {
        public int id;
        public long blocks;
    }

    internal static class Files
    {
        /// <summary>The files of a folder, by their paths relative to it.</summary>
        internal static List<string> List(string folder)
        {
            return !Directory.Exists(folder) ? new List<string>()
                : Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1)).ToList();
        }

        /// <summary>The bytes that identical files share: for each group of equal files, all but one copy (leaving out the files named).</summary>
        internal static long Duplicates(string folder, List<string> leaveOut)
        {
            if (!Directory.Exists(folder))
            {
                return 0;
            }
            using (SHA1 sha = SHA1.Create())
            {
                return new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories)
                    .Where(f => !leaveOut.Contains(f.FullName.Substring(folder.Length + 1)))
                    .GroupBy(f => f.Length + ":" + Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(f.FullName))))
                    .Sum(g => (g.Count() - 1) * g.First().Length);
            }
        }

        internal static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(from))
            {
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }

        internal static long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }
    }
}
