// Stands in for the storage vendor's PowerShell toolkit: LUNs, their maps, initiator groups and iSCSI.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using DataONTAP.Lab;

namespace DataONTAP.PowerShell.SDK
{
    public class LunInfo
    {
        public string Path { get; set; }
        public string MultiprotocolType { get; set; }
        public string SerialNumber { get; set; }
        public bool? IsSpaceReservationEnabled { get; set; }
        public decimal? SizeUsed { get; set; }
        public decimal? TotalSize { get; set; }
        public decimal? Size { get; set; }
        public bool? Online { get; set; }
    }

    /// <summary>The LUNs in the volumes the connection sees, or one by path (a missing path is an error).</summary>
    public abstract class GetLun : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        protected override void Run()
        {
            Write(Read(s => (Path == null ? s.Luns : new[] { s.Lun(Path) }).Select(l => new LunInfo
            {
                Path = l.path,
                MultiprotocolType = l.ostype,
                SerialNumber = l.serial,
                IsSpaceReservationEnabled = l.reserved,
                SizeUsed = l.reserved ? l.size : 0,
                TotalSize = l.size,
                Size = l.size,
                Online = l.online
            }).ToList()));
        }
    }

    [Cmdlet("Get", "NaLun")]
    public class GetNaLun : GetLun
    {
    }

    [Cmdlet("Get", "NcLun")]
    public class GetNcLun : GetLun
    {
    }

    /// <summary>
    /// Only the maximum resize size is carried here. The controller's LUN geometry also reports the
    /// size, bytes per sector, sectors per track, tracks per cylinder and cylinders.
    /// </summary>
    public class LunGeometry
    {
        public long? MaxResizeSize { get; set; }
    }

    /// <summary>A LUN grows to at most ten times the size it was created with.</summary>
    public abstract class GetLunGeometry : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        protected override void Run()
        {
            WriteObject(new LunGeometry { MaxResizeSize = Read(s => s.Lun(Path).maxSize) });
        }
    }

    [Cmdlet("Get", "NaLunGeometry")]
    public class GetNaLunGeometry : GetLunGeometry
    {
    }

    [Cmdlet("Get", "NcLunGeometry")]
    public class GetNcLunGeometry : GetLunGeometry
    {
    }

    /// <summary>A new LUN at /vol/volume/name, space-reserved unless -Unreserved; a reserved one must fit in the volume.</summary>
    public abstract class NewLun : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public string Size { get; set; }

        [Parameter]
        [Alias("OsType")]
        public string Type { get; set; }

        [Parameter]
        public SwitchParameter Unreserved { get; set; }

        protected override void Run()
        {
            long size = NaControllerCmdletUtils.ParseDataSize(Size);
            Change(s =>
            {
                string[] parts = Path.Split('/');
                if (parts.Length != 4 || parts[1] != "vol")
                {
                    throw Failed("Invalid LUN path " + Path, 9010);
                }
                LabVolume volume = s.Volume(parts[2]);
                if (s.Ctl.luns.Any(l => l.path == Path))
                {
                    throw Failed("LUN " + Path + " already exists", 9012);
                }
                if (!Unreserved && size > volume.DataSize - s.Ctl.Used(volume))
                {
                    throw Failed("Not enough space in volume " + volume.name + " for LUN " + Path, 9013);
                }
                s.Ctl.luns.Add(new LabLun { path = Path, serial = Serial(), size = size, maxSize = size * 10, ostype = Type, reserved = !Unreserved });
            });
        }

        private static string Serial()
        {
            const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            Random random = new Random(Guid.NewGuid().GetHashCode());
            return new string(Enumerable.Range(0, 12).Select(i => letters[random.Next(letters.Length)]).ToArray());
        }
    }

    [Cmdlet("New", "NaLun")]
    public class NewNaLun : NewLun
    {
    }

    [Cmdlet("New", "NcLun")]
    public class NewNcLun : NewLun
    {
    }

    public abstract class SetLunComment : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public string Comment { get; set; }

        protected override void Run()
        {
            Change(s => s.Lun(Path).comment = Comment);
        }
    }

    [Cmdlet("Set", "NaLunComment")]
    public class SetNaLunComment : SetLunComment
    {
    }

    [Cmdlet("Set", "NcLunComment")]
    public class SetNcLunComment : SetLunComment
    {
    }

    public abstract class SetLun : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public SwitchParameter Offline { get; set; }

        protected override void Run()
        {
            // Only -Offline has an effect in this stub, and without it the call changes nothing.
            // The toolkit's Set-NaLun and Set-NcLun can also bring a LUN back online with -Online.
            if (Offline)
            {
                Change(s => s.Lun(Path).online = false);
            }
        }
    }

    [Cmdlet("Set", "NaLun")]
    public class SetNaLun : SetLun
    {
    }

    [Cmdlet("Set", "NcLun")]
    public class SetNcLun : SetLun
    {
    }

    /// <summary>Destroys a LUN: it must be offline unless -Force is given.</summary>
    public abstract class RemoveLun : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public SwitchParameter Force { get; set; }

        /// <summary>
        /// Run never calls ShouldProcess, so in this stub -WhatIf and -Confirm are accepted but the
        /// LUN is removed all the same. A cmdlet that declares SupportsShouldProcess in PowerShell
        /// asks or skips before it acts.
        /// </summary>
        protected override void Run()
        {
            Change(s =>
            {
                LabLun lun = s.Lun(Path);
                if (lun.online && !Force)
                {
                    throw Failed("LUN " + Path + " is online", 9019);
                }
                s.Ctl.luns.Remove(lun);
            });
        }
    }

    [Cmdlet("Remove", "NaLun", SupportsShouldProcess = true)]
    public class RemoveNaLun : RemoveLun
    {
    }

    [Cmdlet("Remove", "NcLun", SupportsShouldProcess = true)]
    public class RemoveNcLun : RemoveLun
    {
    }

    public abstract class SetLunSize : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public string NewSize { get; set; }

        protected override void Run()
        {
            long size = NaControllerCmdletUtils.ParseDataSize(NewSize);
            Change(s =>
            {
                LabLun lun = s.Lun(Path);
                LabVolume volume = s.Volume(lun.Volume);
                if (size > lun.maxSize)
                {
                    throw Failed("New size exceeds the LUN's maximum " + lun.maxSize, 9041);
                }
                if (lun.reserved && size - lun.size > volume.DataSize - s.Ctl.Used(volume))
                {
                    throw Failed("Not enough space in volume " + volume.name, 9013);
                }
                lun.size = size;
            });
        }
    }

    [Cmdlet("Set", "NaLunSize")]
    public class SetNaLunSize : SetLunSize
    {
    }

    [Cmdlet("Set", "NcLunSize")]
    public class SetNcLunSize : SetLunSize
    {
    }

    public abstract class AddLunMap : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public string InitiatorGroup { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                LabLun lun = s.Lun(Path);
                s.Igroup(InitiatorGroup);
                if (lun.maps.Contains(InitiatorGroup))
                {
                    throw Failed("LUN " + Path + " is already mapped to " + InitiatorGroup, 9023);
                }
                lun.maps.Add(InitiatorGroup);
            });
        }
    }

    [Cmdlet("Add", "NaLunMap")]
    public class AddNaLunMap : AddLunMap
    {
    }

    [Cmdlet("Add", "NcLunMap")]
    public class AddNcLunMap : AddLunMap
    {
    }

    public class IgroupInfo
    {
        public string Name { get; set; }
        public string Protocol { get; set; }
        public string Type { get; set; }
        public bool? ALUA { get; set; }
        public object[] Initiators { get; set; }
    }

    public class Initiator
    {
        public string InitiatorName { get; set; }
    }

    public abstract class GetIgroup : LabCmdlet
    {
        protected override void Run()
        {
            Write(Read(s => s.Ctl.igroups.Where(g => g.owner == s.Owner).Select(g => new IgroupInfo
            {
                Name = g.name,
                Protocol = g.protocol,
                Type = g.ostype,
                ALUA = g.alua,
                Initiators = g.initiators.Select(i => (object)new Initiator { InitiatorName = i }).ToArray()
            }).ToList()));
        }
    }

    [Cmdlet("Get", "NaIgroup")]
    public class GetNaIgroup : GetIgroup
    {
    }

    [Cmdlet("Get", "NcIgroup")]
    public class GetNcIgroup : GetIgroup
    {
    }

    public abstract class NewIgroup : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public string Protocol { get; set; }

        [Parameter]
        public string Type { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                if (s.Ctl.igroups.Any(g => g.name == Name && g.owner == s.Owner))
                {
                    throw Failed("Initiator group " + Name + " already exists", 9004);
                }
                s.Ctl.igroups.Add(new LabIgroup { name = Name, owner = s.Owner, protocol = Protocol.ToLowerInvariant(), ostype = Type });
            });
        }
    }

    [Cmdlet("New", "NaIgroup")]
    public class NewNaIgroup : NewIgroup
    {
    }

    [Cmdlet("New", "NcIgroup")]
    public class NewNcIgroup : NewIgroup
    {
    }

    /// <summary>Sets an option of an initiator group; the one there is, alua.</summary>
    public abstract class SetIgroup : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public string Key { get; set; }

        [Parameter]
        public bool Value { get; set; }

        protected override void Run()
        {
            if (Key != "alua")
            {
                throw Failed("Invalid initiator group option " + Key, 9000);
            }
            Change(s => s.Igroup(Name).alua = Value);
        }
    }

    [Cmdlet("Set", "NaIgroup")]
    public class SetNaIgroup : SetIgroup
    {
    }

    [Cmdlet("Set", "NcIgroup")]
    public class SetNcIgroup : SetIgroup
    {
    }

    public abstract class AddIgroupInitiator : LabCmdlet
    {
        [Parameter]
        [Alias("Igroup")]
        public string Name { get; set; }

        [Parameter]
        public string Initiator { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                LabIgroup igroup = s.Igroup(Name);
                if (igroup.initiators.Contains(Initiator, StringComparer.OrdinalIgnoreCase))
                {
                    throw Failed("Initiator " + Initiator + " is already in " + Name, 9007);
                }
                igroup.initiators.Add(Initiator);
            });
        }
    }

    [Cmdlet("Add", "NaIgroupInitiator")]
    public class AddNaIgroupInitiator : AddIgroupInitiator
    {
    }

    [Cmdlet("Add", "NcIgroupInitiator")]
    public class AddNcIgroupInitiator : AddIgroupInitiator
    {
    }

    /// <summary>The iSCSI target name: the controller's, or the vserver's on a cluster.</summary>
    [Cmdlet("Get", "NaIscsiNodeName")]
    public class GetNaIscsiNodeName : LabCmdlet
    {
        protected override void Run()
        {
            WriteObject(Read(s => s.Ctl.iscsiNodeName));
        }
    }

    public class IscsiNodeName
    {
        public string Name { get; set; }
    }

    [Cmdlet("Get", "NcIscsiNodeName")]
    public class GetNcIscsiNodeName : LabCmdlet
    {
        protected override void Run()
        {
            string name = Read(s => s.Owner == null ? null : s.Ctl.Vserver(s.Owner).iscsiNodeName);
            if (name == null)
            {
                throw Failed("iSCSI is not configured on this Vserver", 13130);
            }
            WriteObject(new IscsiNodeName { Name = name });
        }
    }

    /// <summary>
    /// The iSCSI sessions on the target. No host of the lab logs in to a target (the hypervisor
    /// stand-in attaches iSCSI SRs without sessions), so once the connection is checked there are none.
    /// </summary>
    public abstract class GetIscsiSession : LabCmdlet
    {
        protected override void Run()
        {
            Read(s => 0);
        }
    }

    [Cmdlet("Get", "NaIscsiSession")]
    public class GetNaIscsiSession : GetIscsiSession
    {
    }

    [Cmdlet("Get", "NcIscsiSession")]
    public class GetNcIscsiSession : GetIscsiSession
    {
    }

    /// <summary>Limits the interfaces an initiator may reach the vserver on.</summary>
    [Cmdlet("Add", "NcIscsiInterfaceAccess")]
    public class AddNcIscsiInterfaceAccess : LabCmdlet
    {
        [Parameter]
        public string Initiator { get; set; }

        [Parameter]
        public string Interface { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                if (!s.Ctl.interfaces.Any(i => i.name == Interface && i.owner == s.Owner))
                {
                    throw Failed("No interface " + Interface + " on this Vserver", 13130);
                }
                IscsiAccess.Add(s, Initiator, new[] { Interface });
            });
        }
    }

    internal static class IscsiAccess
    {
        internal static void Add(Scope s, string initiator, IEnumerable<string> interfaces)
        {
            LabIscsiAccess access = s.Ctl.iscsiAccess.FirstOrDefault(a => a.owner == s.Owner && a.initiator == initiator);
            if (access == null)
            {
                access = new LabIscsiAccess { owner = s.Owner, initiator = initiator };
                s.Ctl.iscsiAccess.Add(access);
            }
            access.interfaces = access.interfaces.Union(interfaces).ToList();
        }
    }
}
