// Stands in for the storage vendor's PowerShell toolkit: NFS exports, export policy rules and UNIX name mapping.
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using DataONTAP.Lab;

namespace DataONTAP.PowerShell.SDK
{
    public class NfsExport
    {
        public string Pathname { get; set; }
        public string ActualPathname { get; set; }
    }

    [Cmdlet("Get", "NaNfsExport")]
    public class GetNaNfsExport : LabCmdlet
    {
        protected override void Run()
        {
            Write(Read(s => s.Ctl.exports.Where(e => e.owner == s.Owner).Select(e => new NfsExport { Pathname = e.path, ActualPathname = e.actualPath }).ToList()));
        }
    }

    /// <summary>Exports a volume (/vol/name, or /name) read-write with root access to the hosts given.</summary>
    public abstract class AddExport : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public string[] ReadWrite { get; set; }

        [Parameter]
        public string[] Root { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                LabVolume volume = s.Volume(Path.StartsWith("/vol/") ? Path : Path.TrimStart('/'));
                s.Ctl.exports.RemoveAll(e => e.path == Path && e.owner == s.Owner);
                s.Ctl.exports.Add(new LabExport
                {
                    path = Path,
                    actualPath = "/vol/" + volume.name,
                    owner = s.Owner,
                    readWrite = (ReadWrite ?? new string[0]).ToList(),
                    root = (Root ?? new string[0]).ToList()
                });
            });
        }
    }

    [Cmdlet("Set", "NaNfsExport")]
    public class SetNaNfsExport : AddExport
    {
        /// <summary>
        /// Persistent, NoSuid and SecurityFlavors are accepted but never read here, so the stored
        /// export keeps only its read-write and root hosts; the toolkit passes them on to the rule
        /// it sets.
        /// </summary>
        [Parameter]
        public SwitchParameter Persistent { get; set; }

        [Parameter]
        public SwitchParameter NoSuid { get; set; }

        [Parameter]
        public string[] SecurityFlavors { get; set; }
    }

    [Cmdlet("Add", "NcNfsExport")]
    public class AddNcNfsExport : AddExport
    {
    }

    /// <summary>Reloads the exports; in the lab they take effect when set, so only the connection is checked.</summary>
    [Cmdlet("Update", "NaNfsExport")]
    public class UpdateNaNfsExport : LabCmdlet
    {
        protected override void Run()
        {
            Read(s => 0);
        }
    }

    public class ExportRule
    {
        public string PolicyName { get; set; }
        public string ClientMatch { get; set; }
        public long? RuleIndex { get; set; }
        public string AnonymousUserId { get; set; }
        public string[] RoRule { get; set; }
    }

    [Cmdlet("Get", "NcExportRule")]
    public class GetNcExportRule : LabCmdlet
    {
        protected override void Run()
        {
            Write(Read(s => s.Ctl.exportRules.Where(r => s.Owner == null || r.vserver == s.Owner).Select(r => new ExportRule
            {
                PolicyName = r.policy,
                ClientMatch = r.clientMatch,
                RuleIndex = r.index,
                AnonymousUserId = r.anonymousUserId,
                RoRule = r.ro.ToArray()
            }).ToList()));
        }
    }

    [Cmdlet("New", "NcExportRule")]
    public class NewNcExportRule : LabCmdlet
    {
        [Parameter]
        public string Policy { get; set; }

        [Parameter]
        public string[] Protocol { get; set; }

        [Parameter]
        public string ClientMatch { get; set; }

        [Parameter]
        public string[] ReadOnlySecurityFlavor { get; set; }

        [Parameter]
        public string[] ReadWriteSecurityFlavor { get; set; }

        [Parameter]
        public string[] SuperUserSecurityFlavor { get; set; }

        [Parameter]
        public SwitchParameter EnableSetUid { get; set; }

        [Parameter]
        public SwitchParameter EnableDev { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                if (s.Owner == null)
                {
                    throw Failed("Export rules belong to a Vserver", 13005);
                }
                List<LabExportRule> rules = s.Ctl.exportRules.Where(r => r.vserver == s.Owner && r.policy == Policy).ToList();
                s.Ctl.exportRules.Add(new LabExportRule
                {
                    policy = Policy,
                    vserver = s.Owner,
                    index = rules.Count == 0 ? 1 : rules.Max(r => r.index) + 1,
                    clientMatch = ClientMatch,
                    protocols = Protocol.ToList(),
                    ro = ReadOnlySecurityFlavor.ToList(),
                    rw = ReadWriteSecurityFlavor.ToList(),
                    superUser = SuperUserSecurityFlavor.ToList(),
                    allowSetUid = EnableSetUid,
                    allowDev = EnableDev
                });
            });
        }
    }

    /// <summary>Deletes an export policy of the vserver that no volume uses; "default" stays.</summary>
    [Cmdlet("Remove", "NcExportPolicy", SupportsShouldProcess = true)]
    public class RemoveNcExportPolicy : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                if (Name == "default" || !s.Ctl.exportRules.Any(r => r.vserver == s.Owner && r.policy == Name))
                {
                    throw Failed("Cannot delete export policy " + Name, 13001);
                }
                if (s.Volumes.Any(v => v.exportPolicy == Name))
                {
                    throw Failed("Export policy " + Name + " is in use", 13001);
                }
                s.Ctl.exportRules.RemoveAll(r => r.vserver == s.Owner && r.policy == Name);
            });
        }
    }

    public class UnixGroup
    {
        public string GroupName { get; set; }
        public long? GroupId { get; set; }
    }

    public class UnixUser
    {
        public string UserName { get; set; }
        public long? UserId { get; set; }
        public long? GroupId { get; set; }
    }

    [Cmdlet("Get", "NcNameMappingUnixGroup")]
    public class GetNcNameMappingUnixGroup : LabCmdlet
    {
        protected override void Run()
        {
            Write(Read(s => s.Ctl.unixGroups.Where(g => g.vserver == s.VserverOrAdmin).Select(g => new UnixGroup { GroupName = g.name, GroupId = g.id }).ToList()));
        }
    }

    [Cmdlet("Get", "NcNameMappingUnixUser")]
    public class GetNcNameMappingUnixUser : LabCmdlet
    {
        protected override void Run()
        {
            Write(Read(s => s.Ctl.unixUsers.Where(u => u.vserver == s.VserverOrAdmin).Select(u => new UnixUser { UserName = u.name, UserId = u.id, GroupId = u.groupId }).ToList()));
        }
    }

    /// <summary>A UNIX group or user of the vserver; the name must be new.</summary>
    public abstract class NewUnixName : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public long GroupId { get; set; }

        internal abstract List<LabUnixName> Names(LabController ctl);

        protected abstract long Id { get; }

        protected override void Run()
        {
            Change(s =>
            {
                List<LabUnixName> names = Names(s.Ctl);
                if (names.Any(n => n.vserver == s.VserverOrAdmin && n.name == Name))
                {
                    throw Failed(Name + " already exists", 13130);
                }
                names.Add(new LabUnixName { vserver = s.VserverOrAdmin, name = Name, id = Id, groupId = GroupId });
            });
        }
    }

    [Cmdlet("New", "NcNameMappingUnixGroup")]
    public class NewNcNameMappingUnixGroup : NewUnixName
    {
        internal override List<LabUnixName> Names(LabController ctl)
        {
            return ctl.unixGroups;
        }

        protected override long Id
        {
            get { return GroupId; }
        }
    }

    [Cmdlet("New", "NcNameMappingUnixUser")]
    public class NewNcNameMappingUnixUser : NewUnixName
    {
        [Parameter]
        public long UserId { get; set; }

        internal override List<LabUnixName> Names(LabController ctl)
        {
            return ctl.unixUsers;
        }

        protected override long Id
        {
            get { return UserId; }
        }
    }
}
