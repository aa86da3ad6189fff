// Stands in for the storage vendor's PowerShell toolkit: volumes (listing, creating, options, sizes, offline and removal) and snapshots.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using DataONTAP.Lab;

namespace DataONTAP.PowerShell.SDK
{
    public class VolumeInfo
    {
        public string Name { get; set; }
        public string Uuid { get; set; }
        public string Type { get; set; }
        public string State { get; set; }
        public bool? SpaceReserveEnabled { get; set; }
        public string SpaceReserve { get; set; }
        public int? SnapshotPercentReserved { get; set; }
        public decimal? SnapshotBlocksReserved { get; set; }
        public decimal? SizeUsed { get; set; }
        public decimal? SizeTotal { get; set; }
        public decimal? SizeAvailable { get; set; }
        public string ContainingAggregate { get; set; }
        public VolumeAutosize Autosize { get; set; }
        public object[] CloneParent { get; set; }
        public object[] CloneChildren { get; set; }
        public VolumeSis Sis { get; set; }
    }

    public class VolumeAutosize
    {
        public AutosizeInfo AutosizeInfo { get; set; }
    }

    public class AutosizeInfo
    {
        public decimal? IncrementSize { get; set; }
        public decimal? MaximumSize { get; set; }
        public bool? IsEnabled { get; set; }
    }

    public class CloneParentInfo
    {
        public string ParentVolumeName { get; set; }
    }

    public class VolumeSis
    {
        public SisInfo SisInfo { get; set; }
    }

    public class SisInfo
    {
        public string State { get; set; }
        public string Status { get; set; }
        public decimal? SizeSaved { get; set; }
        public int? PercentageSaved { get; set; }
        public string LastOperationBegin { get; set; }
        public string LastOperationEnd { get; set; }
    }

    [Cmdlet("Get", "NaVol")]
    public class GetNaVol : LabCmdlet
    {
        [Parameter]
        public string[] Names { get; set; }

        protected override void Run()
        {
            Write(Read(s =>
            {
                IEnumerable<LabVolume> volumes = Names == null ? s.Volumes : Names.Select(s.Volume);
                return volumes.Select(v => Describe(s.Ctl, v)).ToList();
            }));
        }

        private static VolumeInfo Describe(LabController ctl, LabVolume v)
        {
            long used = ctl.Used(v);
            long saved = v.sis.saved;
            return new VolumeInfo
            {
                Name = v.name,
                Uuid = v.uuid,
                Type = "flex",
                State = v.state,
                SpaceReserveEnabled = true,
                SpaceReserve = v.spaceReserve,
                SnapshotPercentReserved = v.snapReserve,
                SnapshotBlocksReserved = v.SnapReserveSize / 1024,
                SizeUsed = used,
                SizeTotal = v.DataSize,
                SizeAvailable = Math.Max(0, v.DataSize - used),
                ContainingAggregate = v.aggregate,
                Autosize = new VolumeAutosize { AutosizeInfo = new AutosizeInfo { IncrementSize = v.autosize.increment, MaximumSize = v.autosize.maximum, IsEnabled = v.autosize.enabled } },
                CloneParent = v.cloneParent == null ? null : new object[] { new CloneParentInfo { ParentVolumeName = v.cloneParent } },
                CloneChildren = ctl.volumes.Where(c => c.cloneParent == v.name).Select(c => (object)c.name).ToArray(),
                Sis = v.sis.state == "disabled" && v.sis.lastEnd == 0 ? null : new VolumeSis
                {
                    SisInfo = new SisInfo
                    {
                        State = v.sis.state,
                        Status = v.sis.status,
                        SizeSaved = saved,
                        PercentageSaved = used + saved == 0 ? 0 : (int)(saved * 100 / (used + saved)),
                        LastOperationBegin = ZapiDate(v.sis.lastBegin),
                        LastOperationEnd = ZapiDate(v.sis.lastEnd)
                    }
                }
            };
        }

        /// <summary>A time as the controller prints it, e.g. "Tue Mar  5 14:02:11 UTC 2013".</summary>
        private static string ZapiDate(long unixSeconds)
        {
            DateTime time = DateTimeOffset.FromUnixTimeSeconds(unixSeconds).UtcDateTime;
            return time.ToString("ddd MMM ", CultureInfo.InvariantCulture) + time.Day.ToString(CultureInfo.InvariantCulture).PadLeft(2)
                + time.ToString(" HH:mm:ss 'UTC' yyyy", CultureInfo.InvariantCulture);
        }
    }

    public class VolumeOptionInfo
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    [Cmdlet("Get", "NaVolOption")]
    public class GetNaVolOption : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        protected override void Run()
        {
            Write(Read(s => s.Volume(Name).options.Select(o => new VolumeOptionInfo { Name = o.Key, Value = o.Value }).ToList()));
        }
    }

    public class VolumeAttributes
    {
        public VolumeIdAttributes VolumeIdAttributes { get; set; }
        public VolumeStateAttributes VolumeStateAttributes { get; set; }
        public VolumeSpaceAttributes VolumeSpaceAttributes { get; set; }
        public VolumeSisAttributes VolumeSisAttributes { get; set; }
        public VolumeAutosizeAttributes VolumeAutosizeAttributes { get; set; }
        public VolumeMirrorAttributes VolumeMirrorAttributes { get; set; }
        public VolumeExportAttributes VolumeExportAttributes { get; set; }
        public VolumeCloneAttributes VolumeCloneAttributes { get; set; }
    }

    public class VolumeIdAttributes
    {
        public string Name { get; set; }
        public string Uuid { get; set; }
        public string ContainingAggregateName { get; set; }
        public string JunctionPath { get; set; }
    }

    public class VolumeStateAttributes
    {
        public string State { get; set; }
        public bool? IsInconsistent { get; set; }
        public bool? IsVserverRoot { get; set; }
    }

    public class VolumeSpaceAttributes
    {
        public int? PercentageSnapshotReserve { get; set; }
        public int? PercentageSizeUsed { get; set; }
        public decimal? SnapshotReserveSize { get; set; }
        public decimal? SizeTotal { get; set; }
        public decimal? SizeUsed { get; set; }
        public decimal? SizeAvailable { get; set; }
        public string SpaceGuarantee { get; set; }
        public bool? IsSpaceGuaranteeEnabled { get; set; }
        public int? PercentageFractionalReserve { get; set; }
    }

    public class VolumeSisAttributes
    {
        public int? PercentageDeduplicationSpaceSaved { get; set; }
        public decimal? DeduplicationSpaceSaved { get; set; }
    }

    public class VolumeAutosizeAttributes
    {
        public decimal? IncrementSize { get; set; }
        public decimal? MaximumSize { get; set; }
        public bool? IsEnabled { get; set; }
    }

    public class VolumeMirrorAttributes
    {
        public bool? IsDataProtectionMirror { get; set; }
        public bool? IsLoadSharingMirror { get; set; }
    }

    public class VolumeExportAttributes
    {
        public string Policy { get; set; }
    }

    public class VolumeCloneAttributes
    {
        public int? CloneChildCount { get; set; }
        public VolumeCloneParentAttributes VolumeCloneParentAttributes { get; set; }
    }

    public class VolumeCloneParentAttributes
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Cluster volumes. -Template gives an empty attributes object; -Attributes (the filled-in
    /// template) is taken, and every attribute is returned.
    /// </summary>
    [Cmdlet("Get", "NcVol")]
    public class GetNcVol : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public SwitchParameter Template { get; set; }

        [Parameter]
        public VolumeAttributes Attributes { get; set; }

        protected override void Run()
        {
            if (Template)
            {
                WriteObject(new VolumeAttributes());
                return;
            }
            Write(Read(s => s.Volumes.Where(v => Name == null || v.name == Name).Select(v => Describe(s.Ctl, v)).ToList()));
        }

        private static VolumeAttributes Describe(LabController ctl, LabVolume v)
        {
            long used = ctl.Used(v);
            long saved = v.sis.saved;
            string fractional;
            v.options.TryGetValue("fractional_reserve", out fractional);
            return new VolumeAttributes
            {
                VolumeIdAttributes = new VolumeIdAttributes { Name = v.name, Uuid = v.uuid, ContainingAggregateName = v.aggregate, JunctionPath = v.junction },
                VolumeStateAttributes = new VolumeStateAttributes { State = v.state, IsInconsistent = false, IsVserverRoot = v.vserverRoot },
                VolumeSpaceAttributes = new VolumeSpaceAttributes
                {
                    PercentageSnapshotReserve = v.snapReserve,
                    PercentageSizeUsed = (int)(used * 100 / Math.Max(1, v.DataSize)),
                    SnapshotReserveSize = v.SnapReserveSize,
                    SizeTotal = v.DataSize,
                    SizeUsed = used,
                    SizeAvailable = Math.Max(0, v.DataSize - used),
                    SpaceGuarantee = v.spaceReserve,
                    IsSpaceGuaranteeEnabled = true,
                    PercentageFractionalReserve = fractional == null ? 0 : int.Parse(fractional, CultureInfo.InvariantCulture)
                },
                VolumeSisAttributes = new VolumeSisAttributes
                {
                    DeduplicationSpaceSaved = saved,
                    PercentageDeduplicationSpaceSaved = used + saved == 0 ? 0 : (int)(saved * 100 / (used + saved))
                },
                VolumeAutosizeAttributes = new VolumeAutosizeAttributes { IncrementSize = v.autosize.increment, MaximumSize = v.autosize.maximum, IsEnabled = v.autosize.enabled },
                VolumeMirrorAttributes = new VolumeMirrorAttributes { IsDataProtectionMirror = false, IsLoadSharingMirror = false },
                VolumeExportAttributes = new VolumeExportAttributes { Policy = v.exportPolicy },
                VolumeCloneAttributes = new VolumeCloneAttributes
                {
                    CloneChildCount = ctl.volumes.Count(c => c.cloneParent == v.name),
                    VolumeCloneParentAttributes = v.cloneParent == null ? null : new VolumeCloneParentAttributes { Name = v.cloneParent }
                }
            };
        }
    }

    /// <summary>
    /// A new flexible volume in an aggregate of the controller (of the vserver, on a cluster), with
    /// its folder in the lab. A space-reserved volume must fit in the aggregate.
    /// </summary>
    public abstract class NewVol : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public string Aggregate { get; set; }

        [Parameter]
        public string Size { get; set; }

        [Parameter]
        public string SpaceReserve { get; set; }

        [Parameter]
        public string SecurityStyle { get; set; }

        [Parameter]
        public string JunctionPath { get; set; }

        [Parameter]
        public string SnapshotPolicy { get; set; }

        protected override void Run()
        {
            long size = NaControllerCmdletUtils.ParseDataSize(Size);
            string reserve = SpaceReserve ?? "volume";
            Change(s =>
            {
                if (s.Ctl.volumes.Any(v => v.name == Name))
                {
                    throw Failed("Volume " + Name + " already exists", 17);
                }
                if (s.Ctl.IsCluster && s.Owner == null)
                {
                    throw Failed("A volume must be created on a Vserver", 13005);
                }
                LabAggregate aggregate = Volumes.FindAggregate(s, Aggregate);
                Volumes.Fit(s.Ctl, aggregate, reserve == "volume" ? size : 0);
                LabVolume volume = new LabVolume
                {
                    name = Name,
                    uuid = Guid.NewGuid().ToString(),
                    owner = s.Owner,
                    aggregate = aggregate.name,
                    size = size,
                    spaceReserve = reserve,
                    snapReserve = s.Ctl.IsCluster ? 5 : 20,
                    securityStyle = SecurityStyle ?? "unix",
                    junction = JunctionPath,
                    exportPolicy = s.Ctl.IsCluster ? "default" : null,
                    options = new Dictionary<string, string> { { "nosnap", "off" }, { "no_atime_update", "off" }, { "minra", "off" }, { "fractional_reserve", reserve == "volume" ? "100" : "0" } }
                };
                s.Ctl.volumes.Add(volume);
                Directory.CreateDirectory(s.Ctl.VolumeFolder(volume));
            });
        }
    }

    [Cmdlet("New", "NaVol")]
    public class NewNaVol : NewVol
    {
    }

    [Cmdlet("New", "NcVol")]
    public class NewNcVol : NewVol
    {
    }

    [Cmdlet("Set", "NaQtree")]
    public class SetNaQtree : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public string SecurityStyle { get; set; }

        protected override void Run()
        {
            Change(s => s.Volume(Path).securityStyle = SecurityStyle);
        }
    }

    public abstract class SetVolOption : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public string Key { get; set; }

        [Parameter]
        public string Value { get; set; }

        protected override void Run()
        {
            Change(s => s.Volume(Name).options[Key] = Value);
        }
    }

    [Cmdlet("Set", "NaVolOption")]
    public class SetNaVolOption : SetVolOption
    {
    }

    [Cmdlet("Set", "NcVolOption")]
    public class SetNcVolOption : SetVolOption
    {
    }

    public abstract class SetVolAutosize : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public SwitchParameter Enabled { get; set; }

        [Parameter]
        public string IncrementSize { get; set; }

        [Parameter]
        public string MaximumSize { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                LabAutosize autosize = s.Volume(Name).autosize;
                autosize.enabled = Enabled;
                autosize.increment = IncrementSize == null ? autosize.increment : NaControllerCmdletUtils.ParseDataSize(IncrementSize);
                autosize.maximum = MaximumSize == null ? autosize.maximum : NaControllerCmdletUtils.ParseDataSize(MaximumSize);
            });
        }
    }

    [Cmdlet("Set", "NaVolAutosize")]
    public class SetNaVolAutosize : SetVolAutosize
    {
    }

    [Cmdlet("Set", "NcVolAutosize")]
    public class SetNcVolAutosize : SetVolAutosize
    {
    }

    /// <summary>A new size, or +/- a size; growth of a space-reserved volume must fit in its aggregate.</summary>
    public abstract class SetVolSize : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public string NewSize { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                LabVolume volume = s.Volume(Name);
                string size = NewSize.Trim();
                long target = size.StartsWith("+") ? volume.size + NaControllerCmdletUtils.ParseDataSize(size.Substring(1))
                    : size.StartsWith("-") ? volume.size - NaControllerCmdletUtils.ParseDataSize(size.Substring(1))
                    : NaControllerCmdletUtils.ParseDataSize(size);
                if (target < s.Ctl.Used(volume))
                {
                    throw Failed("The new size is smaller than the data in volume " + volume.name, 13001);
                }
                if (volume.spaceReserve == "volume" && target > volume.size)
                {
                    Volumes.Fit(s.Ctl, s.Ctl.aggregates.First(a => a.name == volume.aggregate), target - volume.size);
                }
                volume.size = target;
            });
        }
    }

    [Cmdlet("Set", "NaVolSize")]
    public class SetNaVolSize : SetVolSize
    {
    }

    [Cmdlet("Set", "NcVolSize")]
    public class SetNcVolSize : SetVolSize
    {
    }

    public abstract class SetVol : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public SwitchParameter Offline { get; set; }

        protected override void Run()
        {
            if (Offline)
            {
                Change(s => s.Volume(Name).state = "offline");
            }
        }
    }

    [Cmdlet("Set", "NaVol")]
    public class SetNaVol : SetVol
    {
    }

    [Cmdlet("Set", "NcVol")]
    public class SetNcVol : SetVol
    {
    }

    [Cmdlet("Dismount", "NcVol")]
    public class DismountNcVol : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        protected override void Run()
        {
            Change(s => s.Volume(Name).junction = null);
        }
    }

    /// <summary>Destroys an offline volume without clones: its folder, LUNs and exports go with it.</summary>
    public abstract class RemoveVol : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                LabVolume volume = s.Volume(Name);
                if (volume.state != "offline")
                {
                    throw Failed("Volume " + volume.name + " is not offline", 13019);
                }
                if (s.Ctl.volumes.Any(v => v.cloneParent == volume.name))
                {
                    throw Failed("Volume " + volume.name + " has clones", 13001);
                }
                s.Ctl.volumes.Remove(volume);
                s.Ctl.luns.RemoveAll(l => l.Volume == volume.name);
                s.Ctl.exports.RemoveAll(e => e.path == "/vol/" + volume.name);
                string folder = s.Ctl.VolumeFolder(volume);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            });
        }
    }

    [Cmdlet("Remove", "NaVol", SupportsShouldProcess = true)]
    public class RemoveNaVol : RemoveVol
    {
    }

    [Cmdlet("Remove", "NcVol", SupportsShouldProcess = true)]
    public class RemoveNcVol : RemoveVol
    {
    }

    public class SnapmirrorStatus
    {
        public bool? IsSource { get; set; }
        public bool? IsDestination { get; set; }
    }

    /// <summary>The lab has no SnapMirror relationships: a volume is neither a source nor a destination.</summary>
    [Cmdlet("Test", "NaSnapmirrorVolume")]
    public class TestNaSnapmirrorVolume : LabCmdlet
    {
        [Parameter]
        public string Volume { get; set; }

        protected override void Run()
        {
            Read(s => s.Volume(Volume));
            WriteObject(new SnapmirrorStatus { IsSource = false, IsDestination = false });
        }
    }

    /// <summary>A snapshot records the volume's files and sizes at that moment.</summary>
    public abstract class NewSnapshot : LabCmdlet
    {
        [Parameter]
        [Alias("TargetName")]
        public string Volume { get; set; }

        [Parameter]
        [Alias("SnapName")]
        public string Snapshot { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                LabVolume volume = s.Volume(Volume);
                if (volume.snapshots.Any(n => n.name == Snapshot))
                {
                    throw Failed("Snapshot " + Snapshot + " already exists", 13023);
                }
                string folder = s.LocalPath("/", volume);
                volume.snapshots.Add(new LabSnapshot
                {
                    name = Snapshot,
                    files = new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories)
                        .ToDictionary(f => f.FullName.Substring(folder.Length).TrimStart(System.IO.Path.DirectorySeparatorChar), f => f.Length)
                });
            });
        }
    }

    [Cmdlet("New", "NaSnapshot")]
    public class NewNaSnapshot : NewSnapshot
    {
    }

    [Cmdlet("New", "NcSnapshot")]
    public class NewNcSnapshot : NewSnapshot
    {
    }

    public abstract class SetSnapshotReserve : LabCmdlet
    {
        [Parameter]
        [Alias("TargetName")]
        public string Volume { get; set; }

        [Parameter]
        public int Percentage { get; set; }

        protected override void Run()
        {
            if (Percentage < 0 || Percentage > 100)
            {
                throw Failed("Invalid snapshot reserve " + Percentage, 13115);
            }
            Change(s => s.Volume(Volume).snapReserve = Percentage);
        }
    }

    [Cmdlet("Set", "NaSnapshotReserve")]
    public class SetNaSnapshotReserve : SetSnapshotReserve
    {
    }

    [Cmdlet("Set", "NcSnapshotReserve")]
    public class SetNcSnapshotReserve : SetSnapshotReserve
    {
    }

    /// <summary>
    /// A flexible clone of a volume from one of its snapshots: a new volume in the same aggregate
    /// that starts with the snapshot's files (those still held by the parent).
    /// </summary>
    public abstract class NewVolClone : LabCmdlet
    {
        [Parameter]
        public string ParentVolume { get; set; }

        [Parameter]
        public string ParentSnapshot { get; set; }

        [Parameter]
        public string CloneVolume { get; set; }

        [Parameter]
        public string SpaceReserve { get; set; }

        [Parameter]
        public string JunctionPath { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                s.NeedsLicence("flex_clone");
                LabVolume parent = s.Volume(ParentVolume);
                LabSnapshot snapshot = parent.snapshots.FirstOrDefault(n => n.name == ParentSnapshot);
                if (snapshot == null)
                {
                    throw Failed("No snapshot " + ParentSnapshot + " in volume " + parent.name, 13023);
                }
                if (s.Ctl.volumes.Any(v => v.name == CloneVolume))
                {
                    throw Failed("Volume " + CloneVolume + " already exists", 17);
                }
                string reserve = SpaceReserve ?? "volume";
                Volumes.Fit(s.Ctl, s.Ctl.aggregates.First(a => a.name == parent.aggregate), reserve == "volume" ? parent.size : 0);
                LabVolume clone = new LabVolume
                {
                    name = CloneVolume,
                    uuid = Guid.NewGuid().ToString(),
                    owner = s.Ctl.IsCluster ? parent.owner : s.Owner,
                    aggregate = parent.aggregate,
                    size = parent.size,
                    spaceReserve = reserve,
                    snapReserve = parent.snapReserve,
                    securityStyle = parent.securityStyle,
                    junction = JunctionPath,
                    exportPolicy = parent.exportPolicy,
                    cloneParent = parent.name,
                    options = new Dictionary<string, string>(parent.options)
                };
                s.Ctl.volumes.Add(clone);
                string from = s.Ctl.VolumeFolder(parent);
                string to = s.Ctl.VolumeFolder(clone);
                Directory.CreateDirectory(to);
                foreach (KeyValuePair<string, long> file in snapshot.files)
                {
                    string source = System.IO.Path.Combine(from, file.Key);
                    if (File.Exists(source))
                    {
                        string target = System.IO.Path.Combine(to, file.Key);
                        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                        File.Copy(source, target);
                    }
                }
            });
        }
    }

    [Cmdlet("New", "NaVolClone")]
    public class NewNaVolClone : NewVolClone
    {
    }

    [Cmdlet("New", "NcVolClone")]
    public class NewNcVolClone : NewVolClone
    {
    }

    internal static class Volumes
    {
        /// <summary>An aggregate of the controller, or of the vserver's list on a cluster.</summary>
        internal static LabAggregate FindAggregate(Scope s, string name)
        {
            LabAggregate aggregate = s.Ctl.aggregates.FirstOrDefault(a => a.name == name);
            LabVserver vserver = s.Owner == null ? null : s.Ctl.Vserver(s.Owner);
            if (aggregate == null || (vserver != null && !vserver.aggregates.Contains(name)))
            {
                throw LabCmdlet.Failed("Aggregate " + name + " does not exist", 13040);
            }
            return aggregate;
        }

        internal static void Fit(LabController ctl, LabAggregate aggregate, long bytes)
        {
            if (bytes > aggregate.size - ctl.AggregateUsed(aggregate))
            {
                throw LabCmdlet.Failed("Insufficient space in aggregate " + aggregate.name, 13062);
            }
        }
    }
}
