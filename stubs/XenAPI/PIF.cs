// Stands in for the hypervisor SDK: a host's physical interface and its calls, worked on the pool in the lab.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace XenAPI
{
    public class PIF
    {
        [JsonProperty]
        internal string IP { get; set; }

        [JsonProperty]
        internal string netmask { get; set; }

        public static List<XenRef<PIF>> get_all(Session session)
        {
            return Lab.Read(session, lab => Lab.Refs(lab.PIFs));
        }

        public static string get_IP(Session session, string pif)
        {
            return Lab.Read(session, lab => Lab.Get(lab.PIFs, pif).IP);
        }

        public static string get_netmask(Session session, string pif)
        {
            return Lab.Read(session, lab => Lab.Get(lab.PIFs, pif).netmask);
        }
    }
}
