/*
 * Holds one host network interface and works out its IPv4 network address once, in the
 * constructor, by ANDing each address byte with the matching netmask byte. StorageRepositoryIpHash
 * compares this Network string to pair host and controller interfaces on the same subnet. The
 * optional home node name is only stored and printed by ToString.
 */
using System.Text.RegularExpressions;
using System.Net;
using AlbeZo.data;

namespace Quatero.Cmdlets.data
{
    internal class Interface
    {
        private static readonly Regex regexIPv4 = new Regex(@"\b(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");

        public string IpAddress { get; private set; }
        public string Netmask { get; private set; }
        public string Network { get; private set; }
        public string HomeNodeName { get; private set; }

        internal Interface(string ipAddress, string netmask)
        {
            this.IpAddress = ipAddress;
            this.Netmask = netmask;
            this.Network = CalculateNetwork(ipAddress, netmask);
        }

        internal Interface(string ipAddress, string netmask, string homeNodeName) : this(ipAddress, netmask)
        {
            this.HomeNodeName = homeNodeName;
        }

        private string CalculateNetwork(string ipAddress, string netmask)
        {
            Match matchIPv4 = regexIPv4.Match(ipAddress);
            if (matchIPv4.Success)
            {
                byte[] ipAddressBytes = IPAddress.Parse(ipAddress).GetAddressBytes();
                byte[] netmaskBytes = IPAddress.Parse(netmask).GetAddressBytes();
                int[] networkBytes = new int[4];
                for (int i = 0; i < 4; i++) 
                {
                    networkBytes[i] = ipAddressBytes[i] & netmaskBytes[i];
                }
                return string.Format("{0}.{1}.{2}.{3}", networkBytes[0], networkBytes[1], networkBytes[2], networkBytes[3]);
            }
            else
            {
                throw new System.NotImplementedException("IPv6 not yet supported");
            }
        }

        public override string ToString()
        {
            return string.Format("Interface({0},{1},{2})", IpAddress, Netmask, HomeNodeName);
        }
    }
}
