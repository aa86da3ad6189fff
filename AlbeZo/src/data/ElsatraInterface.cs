using System;
using System.Management.Automation;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;

namespace AlbeZo.data
{
	/// <summary>
	/// 
	/// Models a NetApp network interface or vif.
	/// 
	/// </summary>
    [Serializable]
    public class ElsatraInterface : ElsatraObject
    {
        /// <summary>
        /// Used only to decide whether the address is IPv4. The \b anchors let it find a dotted
        /// quad inside a longer string, so the check is a search, not a full match.
        /// </summary>
        private static readonly Regex regexIPv4 = new Regex(@"\b(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");

        /// <summary>
        /// IP address of the interface
        /// </summary>
		public String IpAddress { get; private set; }
        /// <summary>
        /// Netmask of the interface
        /// </summary>
		public String Netmask { get; private set; }
        /// <summary>
        /// Network of the interface
        /// </summary>
		public String Network { get; private set; }
		/// <summary>
		/// Protocols the interface uses
		/// </summary>
		public HashSet<string> Protocols
		{
			get
			{
				return (protocols);
			}

			set
			{
				protocols = value;
			}
		}
		private HashSet<string> protocols = new HashSet<string>();
		/// <summary>
		/// Role of the interface
		/// </summary>
		public String Role { get; set; }
		/// <summary>
		/// Is the interface up?
		/// </summary>
		public bool IsUp { get; set; }
		/// <summary>
		/// Is the interface at its home port?
		/// </summary>
		public bool IsHome { get; set; }
		/// <summary>
		/// Current port
		/// </summary>
		public string CurrentNodeName { get; set; }
		/// <summary>
		/// Home node
		/// </summary>
		public string HomeNodeName { get; set; }

		/// <summary>
		/// Constructs a ElsatraInterface object with the specified parameters
		/// </summary>
		/// <param name="name">the name of the physical NetApp interface</param>
		public ElsatraInterface(string name) : base(name)
		{
		}

		/// <summary>
		/// Constructs a ElsatraInterface object with the specified parameters
		/// </summary>
		/// <param name="name">the name of the physical NetApp interface</param>
		/// <param name="ipAddress">the IP address assigned to the interface</param>
		/// <param name="netmask">the netmask assigned to the interface</param>
		public ElsatraInterface(string name, string ipAddress, string netmask) : base(name)
		{
			IpAddress = ipAddress;
			Netmask = netmask;
			Network = CalculateNetwork(ipAddress, netmask);
		}

		private static String CalculateNetwork(String ipAddress, String netmask)
		{
			// A null ipAddress makes Regex.Match throw ArgumentNullException, so the three
			// argument constructor needs an address.
			Match ipv4Match = regexIPv4.Match(ipAddress);
			if (ipv4Match.Success)
			{
				// IPAddress.Parse throws on text it cannot parse, for example when the regex only
				// matched part of ipAddress.
				Byte[] ipParts = System.Net.IPAddress.Parse(ipAddress).GetAddressBytes();
				// The netmask must also be dotted IPv4. An IPv6 mask gives 16 bytes, and only the
				// first 4 are used.
				Byte[] netMaskParts = System.Net.IPAddress.Parse(netmask).GetAddressBytes();
				Int32[] calculatedParts = new Int32[4];
				for (int i = 0; i < 4; ++i)
				{
					// in IPv6 these parts do not translate into simple calculation like for IPv4
					calculatedParts[i] = ipParts[i] & netMaskParts[i];
				}

				return (String.Format("{0}.{1}.{2}.{3}", calculatedParts[0], calculatedParts[1], calculatedParts[2], calculatedParts[3]));
			}
			else
			{	// IPv6 will go here
				// A non IPv4 address makes the three argument constructor throw, so no
				// ElsatraInterface can be built for it.
				throw new NotImplementedException("IPv6 not yet supported");
			}
		}

		/// <summary>
		/// Alias for the interface name
		/// </summary>
		public string InterfaceName
		{
			get
			{
				return(Name);
			}
		}

        public override string ToString()
        {
            StringBuilder b = new StringBuilder();

			b.Append("ElsatraInterface[");
            b.Append("name=").Append(Name);
            b.Append(", ");
            b.Append("ipAddress=").Append(IpAddress);
            b.Append(", ");
            b.Append("netmask=").Append(Netmask);
            b.Append(", ");
            b.Append("network=").Append(Network);
			b.Append(", ");
			b.Append("interfaceName=").Append(InterfaceName);
			b.Append("]");

            return (b.ToString());
        }

        public override bool Equals(object obj)
        {
            return ((obj is ElsatraInterface) && this == (ElsatraInterface)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same fields operator == compares. InterfaceName is Name again, so that
            // value is mixed in twice.
            const int GrowthFactor = 23;
            const int Offset = 17;

            int hash = Offset;

            if (Name != null)
            {
                hash = (hash * GrowthFactor) + Name.GetHashCode();
            }

            if (IpAddress != null)
            {
                hash = (hash * GrowthFactor) + IpAddress.GetHashCode();
            }

            if (Netmask != null)
            {
                hash = (hash * GrowthFactor) + Netmask.GetHashCode();
            }

            if (Network != null)
            {
                hash = (hash * GrowthFactor) + Network.GetHashCode();
            }

			if (InterfaceName != null)
			{
				hash = (hash * GrowthFactor) + InterfaceName.GetHashCode();
			}

            return (hash);
        }

        public static Boolean operator ==(ElsatraInterface x, ElsatraInterface y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return (true);
            }

            if (((object)x == null) || ((object)y == null))
            {
                return (false);
            }

            return (x.Name == y.Name && x.IpAddress == y.IpAddress && x.Netmask == y.Netmask && x.Network == y.Network && x.InterfaceName == y.InterfaceName);
        }

        public static Boolean operator !=(ElsatraInterface x, ElsatraInterface y)
        {
            return (! (x == y));
        }
    }
}
