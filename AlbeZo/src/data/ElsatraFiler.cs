using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using log4net;

namespace AlbeZo.data
{
	/// <summary>
	/// 
	/// ElsatraFiler models the distributed NetApp filer, encompassing the physical controllers, supported vfilers, and flexVols
	/// see http://uk.netapp.com/us/media/na-63.pdf for a useful diagram of the vserver/flexvol model 
	/// 
	/// </summary>
	[Serializable]
	public abstract class ElsatraFiler : ElsatraDataController
	{
		private static ILog logger = AlbeZoLogManager.GetLogger(typeof(ElsatraFiler));

		/// <summary>
		/// system identifier as established during the construction of the model
		/// 
		/// this will be a combination of the technology, software and network interconnect technology <Cluster><Model><Serial>
		/// where the serial is the node/partner serial inter concatenated 
		/// 
		/// for a physical filer, this will be the filer serial number
		/// </summary>
		public String SystemId { get; set; }

		public string VstorageStatus { get; set; }
		public string Model { get; set; }

        /// <summary>
        /// the licenses available for use by the filer / admin controller
        /// </summary>
        public HashSet<string> Licenses { get; set; }

		/// <summary>
		/// aggregates that are usable by this filer using the direct IP connection
		/// </summary>
		public IDictionary<string, ElsatraAggregate> UsableAggregates { get; private set; }

		/// <summary>
		/// interfaces that are usable by this filer using the direct IP connection
		/// </summary>
		public IDictionary<string, ElsatraInterface> UsableInterfaces { get; private set; }

		/// <summary>
		/// volumes that are usable by this filer using the direct IP connection
		/// </summary>
		public IDictionary<string, ElsatraVolume> UsableVolumes { get; set; }

        /// <summary>
        /// exported volumes (and qtrees?!) mapped to the actual export file-system paths
        /// </summary>
        public IDictionary<string, string> Exports { get; private set; }

		/// <summary>
		/// Constructs a ElsatraFiler object with the specified parameters
		/// </summary>
		/// <param name="connectionInfo">the connection information to connect to the NetApp cluster</param>
		/// <param name="name">the name of the physical NetApp filer</param>
		/// <param name="version">the version of the ONTAP OS on the filer</param>
        public ElsatraFiler(ElsatraConnectionInfo connectionInfo, string name, string version) : base(connectionInfo, name, version)
		{
            Licenses = new HashSet<string>();
            UsableAggregates = new Dictionary<string, ElsatraAggregate>();
            UsableInterfaces = new Dictionary<string, ElsatraInterface>();
            UsableVolumes = new Dictionary<string, ElsatraVolume>();

            Exports = new Dictionary<string, string>();
		}

        // flag as used to suppress PMD warning about unused functions (which is not accurate)
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used in CLI mode")]
        public bool IsLicensed(string service)
        {
            if (service == null)
            {
                // A null service is a caller error, not an unlicensed service.
                throw new ArgumentNullException();
            }

            // The service name is lowercased, so Licenses must hold lowercase entries or every
            // check returns false.
            return (Licenses.Contains(service.ToLower()));
        }

        /// <summary>
        /// Determines if the filer is the owner of the volume referred by its name
        /// </summary>
        public bool Owns(String volumeName)
        {
            if (volumeName == null)
            {
                return (false);
            }

            // This overload matches on the volume name key, not on a mount path.
            return (Volumes.ContainsKey(volumeName));
        }

		/// <summary>
		/// Determines if this filer owns the ip/interface and mountpath/volume
		/// </summary>
		public override bool Owns(string ip, string mountPath)
        {
			if (mountPath == null || ip == null) { return(false); }
			ElsatraVolume vol = GetVolume(mountPath);
			return (Interfaces.ContainsKey(ip) && vol != null);
        }

        /// <summary>
        /// Get the actual path from an exported path name (if there's a match)
        /// </summary>
        public string getActualPath(string exportPath)
        {
            // Exports maps an exported name to its real path. An unmapped path passes through
            // unchanged, so GetVolume can still parse a literal "/vol/..." path.
            if (Exports.ContainsKey(exportPath))
            {
                return (Exports[exportPath]);
            }
            return (exportPath);
        }

		/// <summary>
		/// Translates a mount path into the volume referred to by the path, bearing
		/// in mind that the volume may be named in a qtree path
		/// </summary>
        /// <param name="mountPath">The mounth path for which we need to retrieve the volume</param>
        public override ElsatraVolume GetVolume(string mountPath)
        {
            logger.Debug("GetVolume (start)");

            string exportPath = getActualPath(mountPath);

            // Only paths under "/vol/" are understood. Anything else returns null.
            Regex volumeMountPathPattern = new Regex(@"^/vol/(.*)$");

            Match volumePathMatch = volumeMountPathPattern.Match(exportPath);
            
            logger.Debug("Mount path: " + mountPath);
            logger.Debug("Volume path: " + exportPath);

            if (volumePathMatch.Success) {
            
                string volumeName = volumePathMatch.Groups[1].Value;
                // Drops one trailing slash, so "/vol/data/" gives "data".
                if (volumeName.EndsWith("/")) {
                    volumeName = volumeName.Substring(0, volumeName.LastIndexOf("/"));
                }

                logger.Debug("Found volume name to be " + volumeName);

                // Any remaining slash means a path below the volume, such as "/vol/data/q1", which
                // is treated as a qtree and gives null.
                if (volumeName.Contains("/")) {
                    logger.Debug("Found presumed qtree: " + volumeName);
                    return (null); // should not try to move qtree related mounts - it gets complicated, and we don't bulk move qtrees yet
                }

                // The lookup is by volume name, so Volumes must be keyed by name here.
                // ElsatraDataVServer instead matches on junction path.
                if (Volumes.ContainsKey(volumeName)) {
                    logger.Debug("Volume found, returning it");
                    return (Volumes[volumeName]);
                }

                logger.Debug("No volume found, returning null");
                return (null);
            
            }

            return (null);
		}

        public override string ToString()
        {
            StringBuilder b = new StringBuilder();

            b.Append("ElsatraFiler[");
            b.Append("name=").Append(Name);
            b.Append(", ");
            b.Append("systemId=").Append(SystemId);
            b.Append(", ");
            b.Append("version=").Append(Version);
            b.Append("]");

            return (b.ToString());
        }

        public override bool Equals(object obj)
        {
            return ((obj is ElsatraFiler) && this == (ElsatraFiler)obj);
        }

        public override int GetHashCode()
        {
            int hash = 17;

            // This folds in the base hash of Id, Name and Version, matching operator ==, which
            // also compares SystemId.
            hash = (hash * 23) + base.GetHashCode();
            if (SystemId != null)
            {
                hash = (hash * 23) + SystemId.GetHashCode();
            }

            return (hash);
        }

        public static bool operator ==(ElsatraFiler x, ElsatraFiler y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return (true);
            }

            if (((object)x == null) || ((object)y == null))
            {
                return (false);
            }

            // The casts make the call go to the ElsatraController operator, not this one, so this
            // overload does not recurse.
            return ((ElsatraController)x == (ElsatraController)y && x.SystemId == y.SystemId);
        }

        public static bool operator !=(ElsatraFiler x, ElsatraFiler y)
        {
            return (!(x == y));
		}
	}
}
