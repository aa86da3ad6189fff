using System;
using System.Management.Automation;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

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
	public abstract class ElsatraController : ElsatraObject
	{
		/// <summary>
		/// connectionInfo provided by the caller when the model was constructed
		/// </summary>
		public ElsatraConnectionInfo ConnectionInfo { get; set; }

		/// <summary>
		/// vserver ID as established during the construction of the model for pre 8.0 controllers, this is the vfiler ID
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// the version of the ONTAP OS on the controller
		/// </summary>
		public virtual string Version { get; set; }

		/// <summary>
		/// Is this controller authenticated
		/// </summary>
		public bool Authenticated { get; set; }

		/// <summary>
		/// interfaces that are handled by this controller
		/// </summary>
		public IDictionary<string, ElsatraInterface> Interfaces
		{
			get
			{
				return (interfaces);
			}

			set
			{
				interfaces = value;
			}
		}
		private IDictionary<string, ElsatraInterface> interfaces = new Dictionary<string, ElsatraInterface>();
		/// <summary>
		/// Constructs a ElsatraController object with the specified parameters
		/// </summary>
		/// <param name="connectionInfo">ElsatraConnectionInfo for connecting to the NetApp cluster</param>
		/// <param name="name">the name of the NetApp controller device we are connecting to</param>
		/// <param name="version">the version of the ONTAP OS on the vserver</param>
		public ElsatraController(ElsatraConnectionInfo connectionInfo, string name, string version) : this(connectionInfo, name)
		{
			Version = version;
		}

		public ElsatraController(ElsatraConnectionInfo connectionInfo, string name) : base(name)
		{
			ConnectionInfo = connectionInfo;
			Authenticated = false;
		}

		/**
		 * return a version string like 8.1 (stripping the release code and the bulid number
		 */ 
		public string GetMajorMinorVersion()
		{
			// Relies on the three part string built below, so both indexes always exist. For a
			// Version of "8.1.2P3" this gives "8.1", and a null Version gives "0.0".
			string[] versionParts = (GetMajorMinorMaintenanceVersion()).Split('.');

			return (String.Format("{0}.{1}",versionParts[0], versionParts[1]));
		}

		public string GetMajorMinorMaintenanceVersion()
		{
			// A null Version becomes an empty array, so every part below falls back to 0 and
			// nothing throws.
			string[] versionComponents = ((Version != null) ? Version.Split('.') : new string[0]);

			int major = 0;
			int minor = 0;
			int maintenance = 0;
			if (versionComponents.Length > 0)
			{
				// Keeps only the trailing digits of the first part, so a prefix such as "NetApp
				// Release 8" still yields 8. If there are no trailing digits the text is left as
				// is, TryParse fails and major stays 0.
				string versionComponent = System.Text.RegularExpressions.Regex.Replace(versionComponents[0], @".*?(\d+)$", @"$1" );
				if (int.TryParse(versionComponent, out major))
				{
					// nothing further to do if successful
				}
			}
			if (versionComponents.Length > 1)
			{
				// Keeps only the leading digits, so "1RC2" yields 1. A part that starts with no
				// digit fails to parse and the value stays 0.
				string versionComponent = System.Text.RegularExpressions.Regex.Replace(versionComponents[1], @"(\d+).*", @"$1");
				if (int.TryParse(versionComponent, out minor))
				{
					// nothing further to do if successful
				}
			}
			if (versionComponents.Length > 2)
			{
				// Same leading digit rule as the minor part, so "2P3" gives 2, for example
				// "8.1.2P3" becomes "8.1.2".
				string versionComponent = System.Text.RegularExpressions.Regex.Replace(versionComponents[2], @"(\d+).*", @"$1");
				if (int.TryParse(versionComponent, out maintenance))
				{
					// nothing further to do if successful
				}
			}
	
			// Always three numeric parts, so callers can split on '.' and index up to 2 with no
			// bounds check.
			return (String.Format("{0}.{1}.{2}", major, minor, maintenance));
		}

		public override string ToString()
		{
			StringBuilder b = new StringBuilder();

			b.Append("ElsatraController[");
			b.Append("name=").Append(Name);
			b.Append(", ");
			b.Append("id=").Append(Id);
			b.Append("]");

			return (b.ToString());
		}

		public override bool Equals(object obj)
		{
			// Equality is by value through operator ==, not by reference, and must stay consistent
			// with GetHashCode, which hashes the same three fields.
			return ((obj is ElsatraController) && this == (ElsatraController)obj);
		}

		public override int GetHashCode()
		{
			// Hashes Id, Name and Version, the same fields operator == compares, so equal
			// controllers hash equally. For a data vserver, Version may come from its admin
			// vserver, so the hash can change when that link is set.
			int hash = 17;

			if (Id != null)
			{
				hash = (hash * 23) + Id.GetHashCode();
			}

			if (Name != null)
			{
				hash = (hash * 23) + Name.GetHashCode();
			}

			if (Version != null)
			{
				hash = (hash * 23) + Version.GetHashCode();
			}

			return (hash);
		}

		public static bool operator ==(ElsatraController x, ElsatraController y)
		{
			// The reference check comes first so that two nulls compare equal before the null test
			// below.
			if (Object.ReferenceEquals(x, y))
			{
				return (true);
			}

			// The casts to object avoid calling this operator again, which would recurse.
			if (((object)x == null) || ((object)y == null))
			{
				return (false);
			}

			return (x.Id == y.Id && x.Name == y.Name && x.Version == y.Version);
		}

		public static bool operator !=(ElsatraController x, ElsatraController y)
		{
			return (! (x == y));
		}

		#region util functions for classifying controller types

		// flag as used to suppress PMD warning about unused functions (which is not accurate)
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used in CLI mode")]
		public bool isDirectConnectController()
		{
			// A vfiler or data vserver with no parent is reached directly by its own connection.
			// With a parent it counts as pass through instead, so exactly one of these two checks
			// holds for those types.
			return (
				(this is ElsatraAdminVServer) ||
				(this is ElsatraPhysicalFiler) ||
				(this is ElsatraVFiler && ((ElsatraVFiler)this).PhysicalFiler == null) ||
				(this is ElsatraDataVServer && ((ElsatraDataVServer)this).AdminVServer == null)
				);
		}

		public bool isDirectConnectVServer()
		{
			return(this is ElsatraDataVServer && ((ElsatraDataVServer)this).AdminVServer == null);
		}

		// flag as used to suppress PMD warning about unused functions (which is not accurate)
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used in CLI mode")]
		public bool isPassThroughController()
		{
			return (
				(this is ElsatraVFiler && ((ElsatraVFiler)this).PhysicalFiler != null) ||
				(this is ElsatraDataVServer && ((ElsatraDataVServer)this).AdminVServer != null)
				);
		}

		// flag as used to suppress PMD warning about unused functions (which is not accurate)
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used in CLI mode")]
		public bool isClusterModeController()
		{
			return (this is ElsatraAdminVServer || this is ElsatraDataVServer);
		}

		/// <summary>
		/// the ONTAPI major version reported by the powershell connection object (0 if unavailable)
		/// </summary>
		// flag as used to suppress PMD warning about unused functions (which is not accurate)
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used in CLI mode")]
		public int OntapiMajorVersion
		{
			get
			{
				// Returns 0 rather than throwing when there is no PowerShell connection object, or
				// when the object has no such property.
				if (ConnectionInfo == null || ConnectionInfo.PSObject == null) return 0;
				object theObj = ConnectionInfo.PSObject;
				// Read by reflection so this assembly needs no compile time reference to the type
				// of the connection object.
				PropertyInfo prop = theObj.GetType().GetProperty("OntapiMajorVersion");
				if (prop == null) { return 0;  }
				// Convert.ToInt32 turns a null property value into 0, but throws if the value
				// cannot be converted.
				int result = Convert.ToInt32(prop.GetValue(theObj, null));
				return result;
			}
		}

		/// <summary>
		/// the ONTAPI minor version reported by the powershell connection object (0 if unavailable)
		/// </summary>
		// flag as used to suppress PMD warning about unused functions (which is not accurate)
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used in CLI mode")]
		public int OntapiMinorVersion
		{
			get
			{
				// Same fallbacks as OntapiMajorVersion: 0 when the object or the property is
				// absent.
				if (ConnectionInfo == null || ConnectionInfo.PSObject == null) return 0;
				object theObj = ConnectionInfo.PSObject;
				PropertyInfo prop = theObj.GetType().GetProperty("OntapiMinorVersion");
				if (prop == null) { return 0; }
				int result = Convert.ToInt32(prop.GetValue(theObj, null));
				return result;
			}
		}
		#endregion
		/// <summary>
		/// Ownership needs both the interface address and the volume behind the mount path to
		/// belong to this controller.
		/// </summary>
		public abstract bool Owns(string ip, string mountPath);
		public abstract ElsatraVolume GetVolume(string mountPath);
	}
	#endregion
}
