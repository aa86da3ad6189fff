// Stands in for the storage vendor's PowerShell toolkit: what every controller cmdlet shares (the connection, the lab, errors).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Security.Cryptography;
using System.Text;
using DataONTAP.Lab;
using NetApp.Ontapi;
using NetApp.Ontapi.Filer;
using NetApp.Ontapi.Filer.C;

namespace DataONTAP.PowerShell.SDK
{
    /// <summary>
    /// A cmdlet that works on the controller a connection object names. A failed call writes an
    /// NaApiFailedException (or NaAuthException) as an error, which -ErrorAction Stop turns into a
    /// thrown RuntimeException.
    /// </summary>
    public abstract class LabCmdlet : PSCmdlet
    {
        [Parameter]
        public AbstractController Controller { get; set; }

        [Parameter]
        public int ZapiRetryCount { get; set; }

        protected override void ProcessRecord()
        {
            try
            {
                Run();
            }
            catch (Exception ex) when (ex is NaApiFailedException || ex is NaAuthException)
            {
                WriteError(new ErrorRecord(ex, "ApiException", ErrorCategory.InvalidOperation, Controller));
            }
        }

        protected abstract void Run();

        internal T Read<T>(Func<Scope, T> work)
        {
            return StorageLab.Read(lab => work(Scope.Of(lab, Controller)));
        }

        internal void Change(Action<Scope> work)
        {
            StorageLab.Change(lab =>
            {
                work(Scope.Of(lab, Controller));
                return 0;
            });
        }

        /// <summary>Works on the lab's files under its lock, changing nothing in storage.json.</summary>
        internal void Use(Action<Scope> work)
        {
            StorageLab.Read(lab =>
            {
                work(Scope.Of(lab, Controller));
                return 0;
            });
        }

        internal void Write(IEnumerable<object> results)
        {
            foreach (object result in results)
            {
                WriteObject(result);
            }
        }

        internal static NaApiFailedException Failed(string message, int errno = 13001)
        {
            return new NaApiFailedException(message, errno);
        }
    }

    /// <summary>
    /// What a connection reaches: a lab controller and, for a vfiler or data vserver, its name
    /// (Owner); with no owner the whole controller is seen (vfiler0, or the cluster's admin vserver).
    /// </summary>
    internal class Scope
    {
        public StorageLab Lab;
        public LabController Ctl;
        public string Owner;

        /// <summary>Finds the controller by the connection's address and checks its login.</summary>
        internal static Scope Of(StorageLab lab, AbstractController controller)
        {
            NaServer server = controller as NaServer;
            if (server == null)
            {
                throw new ArgumentException("A controller connection is required.");
            }
            string owner = server.Direct ? null : server is NcController ? ((NcController)server).Vserver : ((NaController)server).Vfiler;
            Scope scope = At(lab, server.Address.ToString(), server.Credentials.UserName, server.Credentials.Password, owner);
            if (scope.Ctl.IsCluster != (server is NcController))
            {
                throw LabCmdlet.Failed("No controller answers on " + server.Address, 13011);
            }
            return scope;
        }

        /// <summary>
        /// The controller on an address, seen as the vfiler or vserver that owns the address (or
        /// the owner named, through the controller), once the login is checked.
        /// </summary>
        internal static Scope At(StorageLab lab, string address, string userName, string password, string owner = null)
        {
            LabController ctl = lab.ByAddress(address);
            if (ctl == null)
            {
                throw LabCmdlet.Failed("No controller answers on " + address, 13011);
            }
            owner = String.IsNullOrEmpty(owner) ? ctl.OwnerOf(address) : owner;
            Scope scope = new Scope { Lab = lab, Ctl = ctl, Owner = owner };
            scope.Login(userName, password);
            if (owner != null && !ctl.vfilers.Any(v => v.name == owner) && !ctl.vservers.Any(v => v.name == owner))
            {
                throw LabCmdlet.Failed("Unable to find " + (ctl.IsCluster ? "Vserver " : "vfiler ") + owner, 15698);
            }
            return scope;
        }

        internal void Login(string userName, string password)
        {
            LabUser user = Ctl.users.FirstOrDefault(u => u.name == userName && u.password == password
                && (!Ctl.IsCluster || u.vserver == Ctl.AdminVserver || (Owner != null && u.vserver == Owner)));
            if (user == null && !NdmpLogin(userName, password))
            {
                throw new NaAuthException("Incorrect credentials for " + Ctl.address + ".");
            }
        }

        /// <summary>The password "ndmpd password" gives a non-root 7-mode user, also taken for NDMP.</summary>
        private bool NdmpLogin(string userName, string password)
        {
            return !Ctl.IsCluster && Ctl.users.Any(u => u.name == userName) && password == NdmpPassword(userName);
        }

        internal string NdmpPassword(string userName)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(userName + Ctl.systemId)), 0, 8).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>Fails as the controller does when the call needs a service that is not licensed.</summary>
        internal void NeedsLicence(string service)
        {
            if (!Ctl.Licensed(service))
            {
                throw LabCmdlet.Failed(service + " is not licensed", 13008);
            }
        }

        internal bool Sees(LabVolume volume)
        {
            return Owner == null || volume.owner == Owner;
        }

        internal IEnumerable<LabVolume> Volumes
        {
            get { return Ctl.volumes.Where(Sees); }
        }

        /// <summary>A volume by name or by /vol/name path.</summary>
        internal LabVolume Volume(string name)
        {
            if (name != null && name.StartsWith("/vol/"))
            {
                name = name.Substring(5).TrimEnd('/');
            }
            LabVolume volume = Volumes.FirstOrDefault(v => v.name == name);
            if (volume == null)
            {
                throw LabCmdlet.Failed("No volume named " + name + " exists", 13040);
            }
            return volume;
        }

        internal LabLun Lun(string path)
        {
            LabLun lun = Luns.FirstOrDefault(l => l.path == path);
            if (lun == null)
            {
                throw LabCmdlet.Failed("No such LUN exists: " + path, 9017);
            }
            return lun;
        }

        internal IEnumerable<LabLun> Luns
        {
            get { return Ctl.luns.Where(l => Volumes.Any(v => v.name == l.Volume)); }
        }

        internal LabIgroup Igroup(string name)
        {
            LabIgroup igroup = Ctl.igroups.FirstOrDefault(g => g.name == name && g.owner == Owner);
            if (igroup == null)
            {
                throw LabCmdlet.Failed("Initiator group " + name + " does not exist", 9006);
            }
            return igroup;
        }

        /// <summary>
        /// The lab file or folder of a controller path /vol/volume/rest (relative to a volume when
        /// one is given). The volume must be online.
        /// </summary>
        internal string LocalPath(string path, LabVolume volume = null)
        {
            string rest = path.Trim('/');
            if (volume == null)
            {
                if (!path.StartsWith("/vol/"))
                {
                    throw LabCmdlet.Failed("Invalid path " + path, 13002);
                }
                rest = path.Substring(5);
                volume = Volume(rest.Split('/')[0]);
                rest = rest.Substring(volume.name.Length).Trim('/');
            }
            if (volume.state != "online")
            {
                throw LabCmdlet.Failed("Volume " + volume.name + " is not online", 13042);
            }
            if (rest.Split('/').Contains(".."))
            {
                throw LabCmdlet.Failed("Invalid path " + path, 13002);
            }
            Directory.CreateDirectory(Ctl.VolumeFolder(volume));
            return Path.Combine(Ctl.VolumeFolder(volume), rest);
        }

        internal string VserverOrAdmin
        {
            get { return Owner ?? Ctl.AdminVserver; }
        }
    }
}
