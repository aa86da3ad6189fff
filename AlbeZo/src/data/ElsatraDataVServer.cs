using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AlbeZo.data
{
    [Serializable]
    public class ElsatraDataVServer : ElsatraDataController
    {
		/// <summary>
		/// cluster management (admin) vserver - available via CLI / APIs
		/// </summary>
		public ElsatraAdminVServer AdminVServer { get; set; }

		/// <summary>
		/// Version of ONTAP - because the version of a data-server is dependent on the cluster it is attached to
		/// we need to find the version from the admin server 
		/// </summary>
		public override string Version
		{
			// Only a getter is overridden here. The setter is the base one, so an assigned Version
			// always wins over the admin vserver's.
			get
			{
				if (base.Version != null)
				{
					return (base.Version);
				}
				else
				{
					if (AdminVServer != null)
					{
						return (AdminVServer.Version);
					}
					else
					{
						// With no version of its own and no admin vserver, Version is null, and
						// GetMajorMinorMaintenanceVersion then yields "0.0.0".
						return(null);
					}
				}
			}
		}

		/// <summary>
		/// root volume name for this data vserver
		/// </summary>
		public string RootVolumeName { get; set; }

		/// <summary>
		/// root volume aggregate name for this data vserver
		/// </summary>
		public string RootVolumeAggregateName { get; set; }

		/// <summary>
		/// the snapshot policy name that applies to this data vserver
		/// </summary>
		public string SnapshotPolicy { get; set; }

		/// <summary>
		/// the list of protocols this vserver is allowed to use
		/// </summary>
		public HashSet<string> AllowedProtocols { get; set; }

		public enum States
		{
			STARTING,
			RUNNING,
			STOPPING,
			STOPPED
		}

		public States State { get; set; }


		/// <summary>
        /// Constructs a ElsatraDataVServer object with the specified parameters
        /// </summary>
        /// <param name="connectionInfo">ElsatraConnectionInfo for connecting to the NetApp cluster</param>
        /// <param name="name">the name of the NetApp controller device we are connecting to</param>
        /// <param name="version">the version of the ONTAP OS on the vserver</param>
        public ElsatraDataVServer(ElsatraConnectionInfo connectionInfo, string name, string version) : base(connectionInfo, name, version)
        {
			// AllowedProtocols starts empty in both constructors, never null.
			AllowedProtocols = new HashSet<string>();
        }

        /// <summary>
        /// Constructs a ElsatraDataVServer object with the specified parameters
        /// 
        /// we could use flags to control the LUN, NAS options , but the needs
        /// for now are not so great that we need it - we have fine grain control
        /// making the calls from the data server, so we know the capabilities
        /// overall
        /// (deprecated) use one of the setup/control connectivity methods to add LUN and NAS access
        /// 
        /// </summary>
        /// <param name="connectionInfo">ElsatraConnectionInfo for connecting to the NetApp cluster</param>
        /// <param name="name">the name of the NetApp controller device we are connecting to</param>
        /// <param name="rootVolumeName">the root volume name for the vserver</param>
        /// <param name="rootVolumeAggregateName">the root aggregate for the vserver</param>
        /// <param name="state">the accessibility state of the vserver (RUNNING, STOPPED etc)</param>
        public ElsatraDataVServer(ElsatraConnectionInfo connectionInfo, string name, string id, string rootVolumeName, string rootVolumeAggregateName, string snapshotPolicy, States state) : base(connectionInfo, name)
        {
            Id = id;
            RootVolumeName = rootVolumeName;
            RootVolumeAggregateName = rootVolumeAggregateName;
            SnapshotPolicy = snapshotPolicy;
            State = state;

			AllowedProtocols = new HashSet<string>();
        }

        /// <summary>
        /// determine if this vserver supports moving files
        /// 
        /// This will only be true if it has an admin vserver, since the data server cannot move files on its own
        /// </summary>
        public override bool supportsFileMove()
		{
			return(AdminVServer != null);
		}

        public override string ToString()
        {
            StringBuilder b = new StringBuilder();

            b.Append("ElsatraDataVServer[");
            b.Append("name=").Append(Name);
            b.Append(", ");
            b.Append("id=").Append(Id);
            b.Append(", ");
			b.Append("supportsFileMove=").Append(supportsFileMove());
            b.Append(", ");
            b.Append("version=").Append(Version);
            b.Append("]");

            return (b.ToString());
        }

		/// <summary>
		/// Determines if this data vserver owns the ip/interface and mountpath/volume
		/// </summary>
		public override bool Owns(string ip, string mountPath)
		{
			// A null address or mount path counts as not owned, rather than throwing.
			if (mountPath == null || ip == null) { return(false); }
            ElsatraVolume vol = GetVolume(mountPath);
            // The key is the interface address, so Interfaces must be keyed by address for this
            // check to work.
            return (Interfaces.ContainsKey(ip) && vol != null);
		}

		/// <summary>
		/// Translates a mount path into the volume referred to by the path, bearing
		/// in mind that the volume may be named in a qtree path
		/// </summary>
		/// <param name="mountPath">The mounth path for which we need to retrieve the volume</param>
        public override ElsatraVolume GetVolume(string mountPath)
        {
            // The match is exact string equality on JunctionPath, so "/data" and "/data/" differ.
            // Qtree paths below a junction are not matched.
            IEnumerable<KeyValuePair<string, ElsatraVolume>> volumes = Volumes.Where(x => x.Value.JunctionPath == mountPath);
            if (volumes.Count() > 0)
            {
                // If several volumes share a junction path, this takes the first in dictionary
                // order, which is not guaranteed.
                return (volumes.First().Value);
            }
            return (null);
        }
    }
}
