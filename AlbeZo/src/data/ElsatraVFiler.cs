using System;
using System.Linq;
using System.Text;

namespace AlbeZo.data
{
    /// <summary>
    /// Represents a VFiler object. A VFiler is hosted on a physical filer.
    /// </summary>
    [Serializable]
    public class ElsatraVFiler : ElsatraFiler
    {
        public enum StatusType
        {
            UNKNOWN,
            RUNNING,
            STOPPED
        };

        public ElsatraFiler PhysicalFiler { get; set; }
        public String EtcVolumeName { get; set; }
        /// <summary>
        /// Status reads UNKNOWN, the first member, until it is set.
        /// </summary>
        public StatusType Status { get; set; }

        public ElsatraVFiler(ElsatraConnectionInfo connectionInfo, String name, String version) :
            base(connectionInfo, name, version)
        {
        }

        /// <summary>
        /// Is file move supported on this filer?
        /// </summary>
        /// <returns>Is file move supported on this filer?</returns>
        public override bool supportsFileMove()
        {
            // File move depends on the hosting filer being known. A VFiler whose PhysicalFiler is
            // unset reports false.
            return PhysicalFiler != null;
        }

        public override String ToString()
        {
            StringBuilder b = new StringBuilder();

            b.Append("ElsatraVFiler[");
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
    }
}
