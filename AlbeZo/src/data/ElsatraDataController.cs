using System;
using System.Collections.Generic;

namespace AlbeZo.data
{
	#region Abstract ControllerObject
	/// <summary>
	/// 
	/// ElsatraController models the distributed NetApp filer,
	/// encompassing the physical controllers, vservers, and flexVols
	/// see http://uk.netapp.com/us/media/na-63.pdf for a useful diagram of the vserver/flexvol model 
	/// 
	/// The ElsatraController class encapsulates, or represents the 'model' of an ONTAP device 
	/// in terms of all the objects defined within
	/// 
	/// It includes common state information shared by all device types
	/// 
	/// A quick terminology refresher - there are three main categories of device
	/// 
	/// 1. The physical filer (pre-ontap 8) or (the 7mode cluster controller - i.e. the admin node)
	/// 2. A vfiler (old style) or a dataserver (7mode cluster node) . Note that sysop and cli interactions
	///    must be performed against a "vserver" referred to as
	///    the "owner" or "containing" vsever in this model, since the control plane only understands the owner vserver context. 
	///    these vservers are attached to the physical filer, using a vservers.cfg file
	/// 3. A vserver in a cluster context - this is just like 2, except 
	///    Commands against a cluster vserver are automatically performed in the cluster management (admin) vserver context
	///    equivalent of vfiler0 using transparent authority delegation. 
	///    
	/// </summary>
	[Serializable]
	public abstract class ElsatraDataController : ElsatraController
	{
		/// <summary>
		/// aggregates that are handled by this data vserver
		/// </summary>
		public IDictionary<string, ElsatraAggregate> Aggregates
		{
			get
			{
				// The property setter can replace the whole dictionary, and the replacement may be
				// null. Code reading Aggregates, Volumes or Luns must allow for that.
				return (aggregates);
			}

			set
			{
				aggregates = value;
			}
		}
		/// <summary>
		/// Each dictionary defaults to empty so a freshly built controller answers lookups without
		/// a null check.
		/// </summary>
		private IDictionary<string, ElsatraAggregate> aggregates = new Dictionary<string, ElsatraAggregate>();
		/// <summary>
		/// volumes that are handled by this data vserver
		/// </summary>
		public IDictionary<string, ElsatraVolume> Volumes
		{
			get
			{
				return (volumes);
			}

			set
			{
				volumes = value;
			}
		}
		private IDictionary<string, ElsatraVolume> volumes = new Dictionary<string, ElsatraVolume>();

		/// <summary>
		/// luns that are handled by this data vserver
		/// </summary>
		public IDictionary<string, ElsatraLun> Luns
		{
			get
			{
				return (luns);
			}

			set
			{
				luns = value;
			}
		}
		private IDictionary<string, ElsatraLun> luns = new Dictionary<string, ElsatraLun>();

		/// <summary>
		/// These protocol flags default to false until something sets them.
		/// </summary>
		public bool IsNfsEnabled { get; set; }
		public bool IsIscsiEnabled { get; set; }
		public bool IsFcpEnabled { get; set; }


		/// <summary>
        /// Constructs a ElsatraDataController object with the specified parameters
        /// </summary>
        /// <param name="connectionInfo">ElsatraConnectionInfo for connecting to the NetApp cluster</param>
        /// <param name="name">the name of the NetApp controller device we are connecting to</param>
        /// <param name="version">the version of the ONTAP OS on the vserver</param>
        public ElsatraDataController(ElsatraConnectionInfo connectionInfo, string name, string version) : base(connectionInfo, name, version)
		{
		}

		/// <summary>
		/// The two argument constructor leaves Version null. For a data vserver, the Version getter
		/// then falls back to its admin vserver.
		/// </summary>
		public ElsatraDataController(ElsatraConnectionInfo connectionInfo, string name) : base(connectionInfo, name)
		{
		}

		/// <summary>
		/// Each concrete controller decides whether it can move files. The data vserver answers
		/// true only when it is linked to an admin vserver.
		/// </summary>
		public abstract bool supportsFileMove();
	}
	#endregion
}
