using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AlbeZo.data
{
    /// <summary>
    /// Immplementation of the ElsatraObject abstract class as applied to Vservers
    /// </summary>
    [Serializable]
    public class ElsatraAdminVServer : ElsatraController
    {
        /// <summary>
        /// aggregates that are handled by this vserver
        /// </summary>
        public IDictionary<string, ElsatraAggregate> Aggregates { get; private set; }

        /// <summary>
        /// node vservers (cluster nodes in 7-mode terms) that are handled by this vserver
        /// </summary>
        public IDictionary<string, ElsatraNodeVServer> NodeVServers { get; private set; }

        /// <summary>
        /// data vservers are handled by this admin vserver
        /// </summary>
        public IDictionary<string, ElsatraDataVServer> DataVServers { get; private set; }

		/// <summary>
		/// the licenses available for use by the filer / admin controller
		/// </summary>
		public HashSet<string> Licenses { get; set; }

        /// <summary>
        /// Constructs a ElsatraAdminVServer object with the specified parameters
        /// </summary>
        /// <param name="connectionInfo">ElsatraConnectionInfo for connecting to the NetApp cluster</param>
        /// <param name="name">the name of the admin vserver</param>
        /// <param name="version">the version of the ONTAP OS on the filer</param>
        public ElsatraAdminVServer(ElsatraConnectionInfo connectionInfo, string name, string version) : base(connectionInfo, name, version)
        {
			// Each collection is created here so callers can add to it straight away. Aggregates,
			// NodeVServers and DataVServers have private setters, so they can never be replaced
			// from outside.
			Aggregates = new Dictionary<string, ElsatraAggregate>();
			NodeVServers = new Dictionary<string, ElsatraNodeVServer>();
			DataVServers = new Dictionary<string, ElsatraDataVServer>();
			Licenses = new HashSet<string>();
        }

		public bool IsLicensed(string service)
		{
			if (service == null)
			{
				// A null service is a caller error, not an unlicensed service.
				throw new ArgumentNullException();
			}

			// The lookup is exact and case sensitive, unlike ElsatraFiler.IsLicensed, which
			// lowercases the name first. Entries must be stored in the same case as the service
			// names asked for.
			return (Licenses.Contains(service));
		}

        public override string ToString()
        {
            StringBuilder b = new StringBuilder();

            b.Append("ElsatraAdminVServer[");
            b.Append("name=").Append(Name);
            b.Append(", ");
            b.Append("id=").Append(Id);
            b.Append(", ");
            b.Append("version=").Append(Version);
            b.Append("]");

            return (b.ToString());
        }

		/// <summary>
		/// Determines if this admin vserver owns the ip/interface and mountpath/volume
		/// </summary>
		/// <exception cref="System.NotImplementedException"></exception>
        public override bool Owns(string ip, string mountPath)
        {
            // Always throws, so callers must never reach Owns or GetVolume through an admin
            // vserver.
            throw new System.NotImplementedException();
        }

		public override ElsatraVolume GetVolume(string mountPath)
        {
            throw new System.NotImplementedException();
        }
    }
}
