// Stands in for the hypervisor SDK: the link of an SR to a host and its calls, worked on the pool in the lab.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace XenAPI
{
    public class PBD
    {
        [JsonProperty]
        internal string uuid { get; set; }

        [JsonProperty]
        internal XenRef<SR> SR { get; set; }

        [JsonProperty]
        internal XenRef<Host> host { get; set; }

        [JsonProperty]
        internal Dictionary<string, string> device_config { get; set; }

        [JsonProperty]
        internal bool currently_attached { get; set; }

        public static XenRef<SR> get_SR(Session session, string pbd)
        {
            return Field(session, pbd, p => p.SR);
        }

        public static Dictionary<string, string> get_device_config(Session session, string pbd)
        {
            return Field(session, pbd, p => p.device_config);
        }

        public static string get_uuid(Session session, string pbd)
        {
            return Field(session, pbd, p => p.uuid);
        }

        public static bool get_currently_attached(Session session, string pbd)
        {
            return Field(session, pbd, p => p.currently_attached);
        }

        /// <summary>Unplugging an unplugged PBD does nothing.</summary>
        public static void unplug(Session session, string pbd)
        {
            // Only clears currently_attached here; the hypervisor's unplug also detaches the SR's
            // storage from the host.
            Lab.Change(session, lab => { Lab.Get(lab.PBDs, pbd).currently_attached = false; });
        }

        private static T Field<T>(Session session, string pbd, Func<PBD, T> field)
        {
            return Lab.Read(session, lab => field(Lab.Get(lab.PBDs, pbd)));
        }
    }
}
