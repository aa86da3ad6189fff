// Stands in for the hypervisor SDK: the pool record and its calls, worked on the pool in the lab.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace XenAPI
{
    public class Pool
    {
        public string name_label { get; set; }

        /// <summary>
        /// Internal here, unlike the SDK's public fields, so callers read master only through
        /// get_master.
        /// </summary>
        [JsonProperty]
        internal string uuid { get; set; }

        [JsonProperty]
        internal XenRef<Host> master { get; set; }

        public static List<XenRef<Pool>> get_all(Session session)
        {
            return Lab.Read(session, lab => Lab.Refs(lab.pools));
        }

        public static XenRef<Host> get_master(Session session, string pool)
        {
            return Lab.Read(session, lab => Lab.Get(lab.pools, pool).master);
        }

        public static XenRef<Pool> get_by_uuid(Session session, string uuid)
        {
            return Lab.Read(session, lab => Lab.ByUuid(lab.pools, uuid, p => p.uuid));
        }

        public static Pool get_record(Session session, string pool)
        {
            return Lab.Read(session, lab => Lab.Get(lab.pools, pool));
        }
    }
}
