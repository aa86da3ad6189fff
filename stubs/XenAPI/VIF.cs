// Stands in for the hypervisor SDK: the virtual interface record and its calls, worked on the pool in the lab.
using System;
using System.Linq;
using Newtonsoft.Json;

namespace XenAPI
{
    public class VIF
    {
        public string device { get; set; }
        public string MAC { get; set; }
        public XenRef<VM> VM { get; set; }
        public XenRef<Network> network { get; set; }

        [JsonProperty]
        internal string uuid { get; set; }

        public static VIF get_record(Session session, string vif)
        {
            return Lab.Read(session, lab => Lab.Get(lab.VIFs, vif));
        }

        /// <summary>Makes a new VIF with its own uuid; without a MAC it gets a new one.</summary>
        public static XenRef<VIF> create(Session session, VIF record)
        {
            return Lab.Change(session, lab =>
            {
                Lab.Get(lab.VMs, record.VM);
                VIF vif = Lab.Copy(record);
                vif.uuid = Guid.NewGuid().ToString();
                if (String.IsNullOrEmpty(vif.MAC))
                {
                    byte[] bytes = Guid.NewGuid().ToByteArray();
                    vif.MAC = "02:" + String.Join(":", bytes.Take(5).Select(b => b.ToString("x2")));
                }
                string vifRef = Lab.NewRef();
                lab.VIFs[vifRef] = vif;
                return new XenRef<VIF>(vifRef);
            });
        }
    }
}
