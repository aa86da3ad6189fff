// Stands in for the storage vendor's PowerShell toolkit: vfilers, vservers, network interfaces, users and roles, EMS logging.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using DataONTAP.Lab;

namespace DataONTAP.PowerShell.SDK
{
    public class VfilerInfo
    {
        public string Name { get; set; }
        public string Uuid { get; set; }
        public object[] Vfnets { get; set; }
        public object[] Vfstores { get; set; }
    }

    public class Vfnet
    {
        public string Interface { get; set; }
        public string Ipaddress { get; set; }
        public string Netmask { get; set; }
    }

    public class Vfstore
    {
        public string Path { get; set; }
        public bool? IsEtc { get; set; }

        public override string ToString()
        {
            return Path;
        }
    }

    /// <summary>The vfilers (vfiler0 being the controller itself); through a vfiler, only that one.</summary>
    [Cmdlet("Get", "NaVfiler")]
    public class GetNaVfiler : LabCmdlet
    {
        protected override void Run()
        {
            Write(Read(s =>
            {
                List<LabVfiler> vfilers = new List<LabVfiler> { new LabVfiler { name = "vfiler0", uuid = s.Ctl.uuid } };
                vfilers.AddRange(s.Ctl.vfilers);
                return vfilers.Where(v => s.Owner == null || v.name == s.Owner).Select(v => new VfilerInfo
                {
                    Name = v.name,
                    Uuid = v.uuid,
                    Vfnets = s.Ctl.interfaces.Where(i => i.owner == v.name)
                        .Select(i => (object)new Vfnet { Interface = i.name, Ipaddress = i.address, Netmask = i.netmask }).ToArray(),
                    Vfstores = s.Ctl.volumes.Where(o => (o.owner ?? "vfiler0") == v.name)
                        .Select(o => (object)new Vfstore { Path = "/vol/" + o.name, IsEtc = o.name == v.etcVolume }).ToArray()
                }).ToList();
            }));
        }
    }

    [Cmdlet("Get", "NaVfilerStatus")]
    public class GetNaVfilerStatus : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        protected override void Run()
        {
            LabVfiler vfiler = Read(s => s.Ctl.vfilers.FirstOrDefault(v => v.name == Name));
            if (vfiler == null)
            {
                throw Failed("vfiler " + Name + " does not exist", 13001);
            }
            WriteObject(vfiler.status);
        }
    }

    /// <summary>Moves a volume of vfiler0 into a vfiler.</summary>
    [Cmdlet("Set", "NaVfilerStorage")]
    public class SetNaVfilerStorage : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public string AddStorage { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                LabVolume volume = s.Volume(AddStorage);
                if (!s.Ctl.vfilers.Any(v => v.name == Name) || volume.owner != null)
                {
                    throw Failed("Cannot add " + AddStorage + " to vfiler " + Name, 13001);
                }
                volume.owner = Name;
            });
        }
    }

    public class VserverInfo
    {
        public string VserverName { get; set; }
        public string VserverType { get; set; }
        public string Uuid { get; set; }
        public string RootVolume { get; set; }
        public string RootVolumeAggregate { get; set; }
        public string SnapshotPolicy { get; set; }
        public string State { get; set; }
        public string[] AllowedProtocols { get; set; }
        public object[] VserverAggrInfoList { get; set; }
    }

    public class VserverAggrInfo
    {
        public string AggrName { get; set; }
        public long AggrAvailsize { get; set; }
    }

    /// <summary>The cluster's vservers (admin, node and data); through a vserver, only that one.</summary>
    [Cmdlet("Get", "NcVserver")]
    public class GetNcVserver : LabCmdlet
    {
        [Parameter]
        public SwitchParameter Template { get; set; }

        /// <summary>
        /// The stub accepts -Attributes but never reads it, so every field of each VserverInfo is
        /// always filled; the toolkit's Get-NcVserver uses it to choose which attributes the
        /// cluster returns.
        /// </summary>
        [Parameter]
        public VserverInfo Attributes { get; set; }

        protected override void Run()
        {
            if (Template)
            {
                WriteObject(new VserverInfo());
                return;
            }
            Write(Read(s => s.Ctl.vservers.Where(v => s.Owner == null || v.name == s.Owner).Select(v => new VserverInfo
            {
                VserverName = v.name,
                VserverType = v.type,
                Uuid = v.uuid,
                RootVolume = v.rootVolume,
                RootVolumeAggregate = s.Ctl.volumes.Where(o => o.name == v.rootVolume).Select(o => o.aggregate).FirstOrDefault(),
                SnapshotPolicy = v.snapshotPolicy,
                State = v.state,
                AllowedProtocols = v.protocols.ToArray(),
                VserverAggrInfoList = s.Ctl.aggregates.Where(a => v.aggregates.Contains(a.name))
                    .Select(a => (object)new VserverAggrInfo { AggrName = a.name, AggrAvailsize = a.size - s.Ctl.AggregateUsed(a) }).ToArray()
            }).ToList()));
        }
    }

    public class NetInterfaceInfo
    {
        public string InterfaceName { get; set; }
        public V4PrimaryAddress V4PrimaryAddress { get; set; }
        public object V6PrimaryAddress { get; set; }
        public object[] Aliases { get; set; }
    }

    public class V4PrimaryAddress
    {
        public V4AddressNetmask AddressInfo { get; set; }
    }

    public class V4AddressNetmask
    {
        public V4Address Address { get; set; }
        public V4Netmask NetmaskOrPrefix { get; set; }
    }

    public class V4Address
    {
        public string Address { get; set; }
    }

    public class V4Netmask
    {
        public string Netmask { get; set; }
    }

    /// <summary>The 7-mode ports of the controller (or vfiler): the first address of a port is its primary, the rest aliases.</summary>
    [Cmdlet("Get", "NaNetInterface")]
    public class GetNaNetInterface : LabCmdlet
    {
        protected override void Run()
        {
            Write(Read(s => s.Ctl.interfaces.Where(i => i.owner == (s.Owner ?? "vfiler0")).GroupBy(i => i.name).Select(port => new NetInterfaceInfo
            {
                InterfaceName = port.Key,
                V4PrimaryAddress = new V4PrimaryAddress { AddressInfo = Address(port.First()) },
                Aliases = port.Skip(1).Select(a => (object)Address(a)).ToArray()
            }).ToList()));
        }

        private static V4AddressNetmask Address(LabInterface lif)
        {
            return new V4AddressNetmask { Address = new V4Address { Address = lif.address }, NetmaskOrPrefix = new V4Netmask { Netmask = lif.netmask } };
        }
    }

    public class NcNetInterface
    {
        public string InterfaceName { get; set; }
        public string Vserver { get; set; }
        public string Address { get; set; }
        public string Netmask { get; set; }
        public string Role { get; set; }
        public string CurrentNode { get; set; }
        public string HomeNode { get; set; }
        public string OperationalStatus { get; set; }
        public bool? IsHome { get; set; }
        public string[] DataProtocols { get; set; }
    }

    /// <summary>
    /// The cluster's logical interfaces (a vserver's, through a vserver). -Template gives an empty
    /// interface; -Query returns those matching the fields set in it.
    /// </summary>
    [Cmdlet("Get", "NcNetInterface")]
    public class GetNcNetInterface : LabCmdlet
    {
        [Parameter]
        public SwitchParameter Template { get; set; }

        [Parameter]
        public NcNetInterface Query { get; set; }

        protected override void Run()
        {
            if (Template)
            {
                WriteObject(new NcNetInterface());
                return;
            }
            // CurrentNode is always copied from the one stored node and IsHome is always true, so
            // an interface never shows as migrated here, unlike a real cluster, where an interface
            // can run on a node other than its home node.
            Write(Read(s => s.Ctl.interfaces.Where(i => s.Owner == null || i.owner == s.Owner).Select(i => new NcNetInterface
            {
                InterfaceName = i.name,
                Vserver = i.owner,
                Address = i.address,
                Netmask = i.netmask,
                Role = i.role,
                CurrentNode = i.node,
                HomeNode = i.node,
                OperationalStatus = i.status,
                IsHome = true,
                DataProtocols = i.protocols.ToArray()
            }).Where(Matches).ToList()));
        }

        private bool Matches(NcNetInterface lif)
        {
            return Query == null || typeof(NcNetInterface).GetProperties().All(p => p.GetValue(Query, null) == null
                || (p.PropertyType != typeof(string[]) && p.GetValue(Query, null).Equals(p.GetValue(lif, null))));
        }
    }

    public class Capability
    {
        public string Name { get; set; }
    }

    public class UserInfo
    {
        public object[] AllowedCapabilities { get; set; }
    }

    [Cmdlet("Get", "NaUser")]
    public class GetNaUser : LabCmdlet
    {
        [Parameter]
        public string User { get; set; }

        [Parameter]
        public SwitchParameter GetCapabilities { get; set; }

        protected override void Run()
        {
            LabUser user = Read(s => s.Ctl.users.FirstOrDefault(u => u.name == User));
            if (user == null)
            {
                throw Failed("User " + User + " does not exist", 13114);
            }
            WriteObject(new UserInfo
            {
                AllowedCapabilities = GetCapabilities ? user.capabilities.Select(c => (object)new Capability { Name = c }).ToArray() : null
            });
        }
    }

    public class NcUserInfo
    {
        public string RoleName { get; set; }
    }

    /// <summary>The ontapi logins of a user name (in one vserver when given).</summary>
    [Cmdlet("Get", "NcUser")]
    public class GetNcUser : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public string Application { get; set; }

        [Parameter]
        public string Vserver { get; set; }

        protected override void Run()
        {
            Write(Read(s => s.Ctl.users
                .Where(u => u.name == Name && (Vserver == null || u.vserver == Vserver) && (Application == null || Application == "ontapi"))
                .Select(u => new NcUserInfo { RoleName = u.role }).ToList()));
        }
    }

    public class RoleEntry
    {
        public string CommandDirectoryName { get; set; }
        public string AccessLevel { get; set; }
    }

    [Cmdlet("Get", "NcRole")]
    public class GetNcRole : LabCmdlet
    {
        [Parameter]
        public string Role { get; set; }

        [Parameter]
        public string Vserver { get; set; }

        protected override void Run()
        {
            Write(Read(s => s.Ctl.roles.Where(r => r.name == Role && (Vserver == null || r.vserver == Vserver))
                .SelectMany(r => r.commands.Select(c => new RoleEntry { CommandDirectoryName = c.Key, AccessLevel = c.Value })).ToList()));
        }
    }

    /// <summary>An event in the controller's EMS log (the last 100 are kept).</summary>
    public abstract class InvokeEmsAutosupportLog : LabCmdlet
    {
        [Parameter]
        public int EventId { get; set; }

        [Parameter]
        public string ComputerName { get; set; }

        [Parameter]
        public string EventDescription { get; set; }

        [Parameter]
        public string AppVersion { get; set; }

        [Parameter]
        public int LogLevel { get; set; }

        [Parameter]
        public string EventSource { get; set; }

        [Parameter]
        public string Category { get; set; }

        [Parameter]
        public string Node { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                s.Ctl.ems.Add(String.Format("{0:u} {1} {2} {3} [{4}] level {5} {6}{7}: {8}", DateTime.UtcNow, ComputerName, EventSource, AppVersion,
                    Category, LogLevel, EventId, Node == null ? "" : " on " + Node, EventDescription));
                s.Ctl.ems.RemoveRange(0, Math.Max(0, s.Ctl.ems.Count - 100));
            });
        }
    }

    [Cmdlet("Invoke", "NaEmsAutosupportLog")]
    public class InvokeNaEmsAutosupportLog : InvokeEmsAutosupportLog
    {
    }

    [Cmdlet("Invoke", "NcEmsAutosupportLog")]
    public class InvokeNcEmsAutosupportLog : InvokeEmsAutosupportLog
    {
    }
}
