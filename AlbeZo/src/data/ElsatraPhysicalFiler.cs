using System;
using System.Collections.Generic;
using System.Text;
namespace AlbeZo.data
{
    [Serializable]
    public class ElsatraPhysicalFiler : ElsatraFiler
    {
        public enum ClusterFailoverStates
        {
            CONNECTED,
            TAKEOVER_SCHEDULED,
            TAKEOVER_STARTED,
            TAKEOVER,
            TAKEN_OVER,
            TAKEOVER_FAILED,
            GIVEBACK_STARTED,
            ERROR,
            WAITING
        };

        /// <summary>
        /// The number of VFilers hosted on this filer.
        /// </summary>
        public int VFilerCount { get; set; }

        /**
         * A map of Vfiler interfaces, Hostname to Interface object.
         */
        
        private IDictionary<String, ElsatraInterface> vfilerInterfaces =
            new Dictionary<String, ElsatraInterface>();

        /// <summary>
        /// This map and VfilerVolumes can both be replaced wholesale, including with null. VFilers
        /// has no setter, so its instance is fixed and only its contents change.
        /// </summary>
        public IDictionary<String, ElsatraInterface> VFilerInterfaces
        {
            get { return vfilerInterfaces; }
            set { vfilerInterfaces = value; }
        }

        /**
         * A map of Vfiler name to Vfiler object.
         */

        private IDictionary<String, ElsatraVFiler> vfilers = 
            new Dictionary<String, ElsatraVFiler>();

        public IDictionary<String, ElsatraVFiler> VFilers
        {
            get { return vfilers; }
        }

        /**
         * A set of volumes owned by all vfilers hosted on this filer.
         */

        private ICollection<String> vfilerVolumes = new HashSet<String>();

        /// <summary>
        /// The default is a HashSet, so adding a volume name twice keeps one entry. A replacement
        /// collection need not behave that way.
        /// </summary>
        public ICollection<String> VfilerVolumes
        {
            get { return vfilerVolumes; }
            set { vfilerVolumes = value; }
        }

        public ElsatraPhysicalFiler(ElsatraConnectionInfo connectionInfo, String name, String version) :
            base(connectionInfo, name, version)
        {
        }

        /// <summary>
        /// Is file move supported on this filer?
        /// </summary>
        /// <returns>Is file move supported on this filer?</returns>
        public override bool supportsFileMove()
        {
            // A physical filer always reports file move support, unlike a VFiler, which needs a
            // known host.
            return true;
        }
        public override String ToString()
        {
            StringBuilder b = new StringBuilder();

            b.Append("ElsatraPhysicalFiler[");
            b.Append("name=");
            b.Append(Name);
            b.Append(", ");
            b.Append("id=");
            b.Append(Id);
            b.Append(", ");
            b.Append("version=");
            b.Append(Version);
            b.Append("]");

            return b.ToString();
        }

        /// <summary>
        /// Partner name and failover state are set after construction. ClusterFailoverState reads
        /// CONNECTED, the first member, until then.
        /// </summary>
        public string PartnerName { get; set; }

        public ClusterFailoverStates ClusterFailoverState { get; set; }
    }
}
