// Stands in for the hypervisor SDK: the network record and its calls, worked on the pool in the lab.
using Newtonsoft.Json;

namespace XenAPI
{
    public class Network
    {
        public string name_label { get; set; }

        [JsonProperty]
        internal string uuid { get; set; }

        public static XenRef<Network> get_by_uuid(Session session, string uuid)
        {
            return Lab.Read(session, lab => Lab.ByUuid(lab.networks, uuid, n => n.uuid));
        }

        public static Network get_record(Session session, string network)
        {
            return Lab.Read(session, lab => Lab.Get(lab.networks, network));
        }
    }
}
