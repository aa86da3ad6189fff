// Stands in for the hypervisor SDK: the pool's state, kept in pool.json in the lab folder.
using System;
using System.Collections.Generic;
using System.Linq;
using DataONTAP.Lab;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace XenAPI
{
    /// <summary>
    /// The pool as saved in $VSC_LAB/pool.json: the known session refs and one table per class,
    /// keyed by opaque ref. Every call loads the file (under the lab's lock, see LabFiles), works on
    /// it and, when it changes something, saves it back.
    /// </summary>
    internal class Lab
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        };

        public List<string> sessions = new List<string>();
        public Dictionary<string, Pool> pools = new Dictionary<string, Pool>();
        public Dictionary<string, Host> hosts = new Dictionary<string, Host>();
        public Dictionary<string, Host_metrics> host_metrics = new Dictionary<string, Host_metrics>();
        public Dictionary<string, Network> networks = new Dictionary<string, Network>();
        public Dictionary<string, PIF> PIFs = new Dictionary<string, PIF>();
        public Dictionary<string, SR> SRs = new Dictionary<string, SR>();
        public Dictionary<string, PBD> PBDs = new Dictionary<string, PBD>();
        public Dictionary<string, VDI> VDIs = new Dictionary<string, VDI>();
        public Dictionary<string, VM> VMs = new Dictionary<string, VM>();
        public Dictionary<string, VBD> VBDs = new Dictionary<string, VBD>();
        public Dictionary<string, VIF> VIFs = new Dictionary<string, VIF>();
        public Dictionary<string, Task> tasks = new Dictionary<string, Task>();

        internal static T Read<T>(Session session, Func<Lab, T> work)
        {
            return Run(session, work, false);
        }

        internal static T Change<T>(Session session, Func<Lab, T> work)
        {
            return Run(session, work, true);
        }

        internal static void Change(Session session, Action<Lab> work)
        {
            Run(session, lab => { work(lab); return 0; }, true);
        }

        /// <summary>A session of null is the login itself, which needs no known session ref.</summary>
        private static T Run<T>(Session session, Func<Lab, T> work, bool save)
        {
            return LabFiles.Run<Lab, T>("pool.json", Settings, lab =>
            {
                if (session != null && (session.opaque_ref == null || !lab.sessions.Contains(session.opaque_ref)))
                {
                    throw new Failure("SESSION_INVALID", session.opaque_ref ?? "");
                }
                return work(lab);
            }, save);
        }

        internal static T Get<T>(Dictionary<string, T> table, string opaqueRef)
        {
            T record;
            if (opaqueRef == null || !table.TryGetValue(opaqueRef, out record))
            {
                throw new Failure("HANDLE_INVALID", typeof(T).Name, opaqueRef ?? "");
            }
            return record;
        }

        internal static List<XenRef<T>> Refs<T>(Dictionary<string, T> table, Func<T, bool> match = null)
        {
            return table.Where(e => match == null || match(e.Value)).Select(e => new XenRef<T>(e.Key)).ToList();
        }

        internal static XenRef<T> ByUuid<T>(Dictionary<string, T> table, string uuid, Func<T, string> uuidOf)
        {
            foreach (KeyValuePair<string, T> entry in table)
            {
                if (uuidOf(entry.Value) == uuid)
                {
                    return new XenRef<T>(entry.Key);
                }
            }
            throw new Failure("UUID_INVALID", typeof(T).Name, uuid);
        }

        internal static string NewRef()
        {
            return "OpaqueRef:" + Guid.NewGuid();
        }

        /// <summary>A deep copy of a record, internal state included.</summary>
        internal static T Copy<T>(T record)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(record, Settings), Settings);
        }
    }
}
