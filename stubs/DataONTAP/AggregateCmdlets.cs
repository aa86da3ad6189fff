// Stands in for the storage vendor's PowerShell toolkit: aggregates, and the helper that fills in query templates.
using System;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using DataONTAP.Lab;

namespace DataONTAP.PowerShell.SDK
{
    public class AggregateInfo
    {
        public string Name { get; set; }
        public string Uuid { get; set; }
        public string Type { get; set; }
        public string State { get; set; }
        public decimal? SizeUsed { get; set; }
        public decimal? SizeTotal { get; set; }
        public decimal? SizeAvailable { get; set; }
        public string BlockType { get; set; }
        public int? VolumeCount { get; set; }
        public object[] Volumes { get; set; }
        public string Striping { get; set; }
    }

    public class AggregateVolume
    {
        public string Name { get; set; }
    }

    [Cmdlet("Get", "NaAggr")]
    public class GetNaAggr : LabCmdlet
    {
        [Parameter]
        public string[] Names { get; set; }

        protected override void Run()
        {
            Write(Read(s => s.Ctl.aggregates.Where(a => Names == null || Names.Contains(a.name)).Select(a =>
            {
                long used = s.Ctl.AggregateUsed(a);
                object[] volumes = s.Ctl.volumes.Where(v => v.aggregate == a.name).Select(v => (object)new AggregateVolume { Name = v.name }).ToArray();
                // Type is always "aggr" and Striping always "not_striped" here, whatever the
                // aggregate; the toolkit reports the controller's own values for both.
                return new AggregateInfo
                {
                    Name = a.name,
                    Uuid = a.uuid,
                    Type = "aggr",
                    State = a.state,
                    SizeUsed = used,
                    SizeTotal = a.size,
                    SizeAvailable = a.size - used,
                    BlockType = a.blockType,
                    VolumeCount = volumes.Length,
                    Volumes = volumes,
                    Striping = "not_striped"
                };
            }).ToList()));
        }
    }

    public class AggrAttributes
    {
        public string AggregateName { get; set; }
        public string AggregateUuid { get; set; }
        public string StripingType { get; set; }
        public AggrOwnershipAttributes AggrOwnershipAttributes { get; set; }
        public AggrRaidAttributes AggrRaidAttributes { get; set; }
        public AggrFsAttributes AggrFsAttributes { get; set; }
        public AggrSpaceAttributes AggrSpaceAttributes { get; set; }
    }

    public class AggrOwnershipAttributes
    {
        public string HomeName { get; set; }
    }

    public class AggrRaidAttributes
    {
        public string State { get; set; }
    }

    public class AggrFsAttributes
    {
        public string BlockType { get; set; }
    }

    public class AggrSpaceAttributes
    {
        public decimal? SizeUsed { get; set; }
        public decimal? SizeTotal { get; set; }
        public decimal? SizeAvailable { get; set; }
    }

    /// <summary>
    /// Cluster aggregates, by one or more names; a vserver sees those assigned to it.
    /// -Template gives an empty attributes object; every attribute is returned.
    /// </summary>
    [Cmdlet("Get", "NcAggr")]
    public class GetNcAggr : LabCmdlet
    {
        [Parameter]
        public string[] Name { get; set; }

        [Parameter]
        public SwitchParameter Template { get; set; }

        /// <summary>
        /// The toolkit uses this to choose which attributes the controller returns; this stub never
        /// reads it.
        /// </summary>
        [Parameter]
        public AggrAttributes Attributes { get; set; }

        protected override void Run()
        {
            if (Template)
            {
                WriteObject(new AggrAttributes());
                return;
            }
            Write(Read(s => s.Ctl.aggregates
                .Where(a => (Name == null || Name.Contains(a.name)) && (s.Owner == null || s.Ctl.Vserver(s.Owner).aggregates.Contains(a.name)))
                .Select(a =>
                {
                    long used = s.Ctl.AggregateUsed(a);
                    return new AggrAttributes
                    {
                        AggregateName = a.name,
                        AggregateUuid = a.uuid,
                        StripingType = "not_striped",
                        AggrOwnershipAttributes = new AggrOwnershipAttributes { HomeName = a.node },
                        AggrRaidAttributes = new AggrRaidAttributes { State = a.state },
                        AggrFsAttributes = new AggrFsAttributes { BlockType = a.blockType },
                        AggrSpaceAttributes = new AggrSpaceAttributes { SizeUsed = used, SizeTotal = a.size, SizeAvailable = a.size - used }
                    };
                }).ToList()));
        }
    }

    /// <summary>Initialize-NcObjectProperty $template Name 1: creates the named nested object of a template.</summary>
    [Cmdlet("Initialize", "NcObjectProperty")]
    public class InitializeNcObjectProperty : PSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)]
        public object Object { get; set; }

        [Parameter(Mandatory = true, Position = 1)]
        public string Name { get; set; }

        [Parameter(Position = 2)]
        public int Depth { get; set; }

        protected override void ProcessRecord()
        {
            PropertyInfo property = Object.GetType().GetProperty(Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                throw new ArgumentException("No property " + Name + " on " + Object.GetType().Name);
            }
            property.SetValue(Object, property.PropertyType.IsArray
                ? Array.CreateInstance(property.PropertyType.GetElementType(), 0)
                : Activator.CreateInstance(property.PropertyType), null);
        }
    }
}
