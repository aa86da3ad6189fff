/*
 * Holds one iSCSI connection's local and remote address and port and its interface name, set only
 * through the internal constructor. Value equality covers all five fields, and Equals, GetHashCode
 * and the == and != operators are kept consistent with one another.
 */
using System;
using System.Linq;
using System.Text;

namespace AlbeZo.data
{
    public class ElsatraIscsiConnection: ElsatraObject
    {
        public string LocalIpAddress { get; private set; }
        public int LocalIpPort { get; private set; }
        public string RemoteIpAddress { get; private set; }
        public int RemoteIpPort { get; private set; }
        public string InterfaceName { get; private set; }

        internal ElsatraIscsiConnection(string localIpAddress, int localIpPort, string remoteIpAddress, int remoteIpPort, string interfaceName)
        {
            LocalIpAddress = localIpAddress;
            LocalIpPort = localIpPort;
            RemoteIpAddress = remoteIpAddress;
            RemoteIpPort = remoteIpPort;
            InterfaceName = interfaceName;
        }

        /// <summary>
        /// Appending a null string adds nothing, so a missing address prints as "LocalIpAddress=,
        /// ".
        /// </summary>
        public override String ToString()
        {
            StringBuilder b = new StringBuilder();

            b.Append("ElsatraIscsiConnection[");
            b.Append("LocalIpAddress=");
            b.Append(LocalIpAddress);
            b.Append(", ");
            b.Append("LocalIpPort=");
            b.Append(LocalIpPort);
            b.Append(", ");
            b.Append("RemoteIpAddress=");
            b.Append(RemoteIpAddress);
            b.Append(", ");
            b.Append("RemoteIpPort=");
            b.Append(RemoteIpPort);
            b.Append(", ");
            b.Append("InterfaceName=");
            b.Append(InterfaceName);
            b.Append("]");

            return b.ToString();
        }

        /// <summary>
        /// Equal only to another ElsatraIscsiConnection whose five fields all match; strings compare
        /// ordinally and two nulls match.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The cast makes == resolve to this class's operator instead of reference equality.
            return obj is ElsatraIscsiConnection && this == (ElsatraIscsiConnection)obj;
        }

        public override int GetHashCode()
        {
            // Uses the 17/23 multiply-add pattern over the same five fields that == compares, so
            // equal objects hash alike. A null string is skipped rather than mixed in. Overflow
            // wraps in the default unchecked context.
            int hash = 17;
            if (LocalIpAddress != null)
                hash = hash * 23 + LocalIpAddress.GetHashCode();
            hash = hash * 23 + LocalIpPort.GetHashCode();
            if (RemoteIpAddress != null)
                hash = hash * 23 + RemoteIpAddress.GetHashCode();
            hash = hash * 23 + RemoteIpPort.GetHashCode();
            if (InterfaceName != null)
                hash = hash * 23 + InterfaceName.GetHashCode();
            return hash;
        }

        public static bool operator ==(ElsatraIscsiConnection x, ElsatraIscsiConnection y)
        {
            // Covers both the same instance and two nulls.
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }

            // Casting to object stops this operator from calling itself.
            if (((object)x == null) || ((object)y == null))
            {
                return false;
            }

            // One differing field makes the result false; for example, identical addresses with
            // ports 3260 and 3261.
            return x.LocalIpAddress == y.LocalIpAddress && 
                x.LocalIpPort == y.LocalIpPort &&
                x.RemoteIpAddress == y.RemoteIpAddress &&
                x.RemoteIpPort == y.RemoteIpPort &&
                x.InterfaceName == y.InterfaceName;
        }

        public static bool operator !=(ElsatraIscsiConnection x, ElsatraIscsiConnection y)
        {
            return !(x == y);
        }
    }
}
