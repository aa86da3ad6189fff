// Stands in for the hypervisor SDK: the host and host metrics records and their calls, worked on the pool in the lab.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace XenAPI
{
    public class Host
    {
        public string name_label { get; set; }

        /// <summary>
        /// Unlike the SDK, whose record fields are public, uuid, address and the fields below are
        /// internal, so callers reach them only through the get_ calls; JsonProperty keeps them in
        /// pool.json.
        /// </summary>
        [JsonProperty]
        internal string uuid { get; set; }

        [JsonProperty]
        internal string address { get; set; }

        /// <summary>The login of the host (root account), for the pool login and SSH.</summary>
        [JsonProperty]
        internal string username { get; set; }

        /// <summary>
        /// Lab-only, with username: login_with_password compares both with the master's; the SDK
        /// host record has no such fields.
        /// </summary>
        [JsonProperty]
        internal string password { get; set; }

        [JsonProperty]
        internal Dictionary<string, string> software_version { get; set; }

        [JsonProperty]
        internal Dictionary<string, string> cpu_info { get; set; }

        [JsonProperty]
        internal Dictionary<string, string> other_config { get; set; }

        [JsonProperty]
        internal XenRef<Host_metrics> metrics { get; set; }

        public static List<XenRef<Host>> get_all(Session session)
        {
            return Lab.Read(session, lab => Lab.Refs(lab.hosts));
        }

        public static string get_name_label(Session session, string host)
        {
            return Field(session, host, h => h.name_label);
        }

        public static string get_address(Session session, string host)
        {
            return Field(session, host, h => h.address);
        }

        public static string get_uuid(Session session, string host)
        {
            return Field(session, host, h => h.uuid);
        }

        public static Dictionary<string, string> get_software_version(Session session, string host)
        {
            return Field(session, host, h => h.software_version);
        }

        public static Dictionary<string, string> get_cpu_info(Session session, string host)
        {
            return Field(session, host, h => h.cpu_info);
        }

        public static Dictionary<string, string> get_other_config(Session session, string host)
        {
            return Field(session, host, h => h.other_config);
        }

        public static XenRef<Host_metrics> get_metrics(Session session, string host)
        {
            return Field(session, host, h => h.metrics);
        }

        public static List<XenRef<PBD>> get_PBDs(Session session, string host)
        {
            return Lab.Read(session, lab =>
            {
                Lab.Get(lab.hosts, host);
                return Lab.Refs(lab.PBDs, p => p.host.opaque_ref == host);
            });
        }

        public static XenRef<Host> get_by_uuid(Session session, string uuid)
        {
            return Lab.Read(session, lab => Lab.ByUuid(lab.hosts, uuid, h => h.uuid));
        }

        public static Host get_record(Session session, string host)
        {
            return Field(session, host, h => h);
        }

        private static T Field<T>(Session session, string host, Func<Host, T> field)
        {
            return Lab.Read(session, lab => field(Lab.Get(lab.hosts, host)));
        }
    }

    public class Host_metrics
    {
        /// <summary>In bytes.</summary>
        [JsonProperty]
        internal long memory_total { get; set; }

        public static long get_memory_total(Session session, string host_metrics)
        {
            return Lab.Read(session, lab => Lab.Get(lab.host_metrics, host_metrics).memory_total);
        }
    }
}
