// Stands in for the hypervisor SDK: the storage repository record and its calls, worked on the pool in the lab.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace XenAPI
{
    public class SR
    {
        public string uuid { get; set; }
        public string name_label { get; set; }
        public string type { get; set; }
        public long physical_size { get; set; }
        public long physical_utilisation { get; set; }
        public List<XenRef<PBD>> PBDs { get; set; }
        public bool shared { get; set; }

        [JsonProperty]
        internal string name_description { get; set; }

        public static List<XenRef<SR>> get_all(Session session)
        {
            return Lab.Read(session, lab => Lab.Refs(lab.SRs));
        }

        public static string get_name_label(Session session, string sr)
        {
            return Field(session, sr, s => s.name_label);
        }

        public static string get_uuid(Session session, string sr)
        {
            return Field(session, sr, s => s.uuid);
        }

        public static string get_type(Session session, string sr)
        {
            return Field(session, sr, s => s.type);
        }

        public static List<XenRef<PBD>> get_PBDs(Session session, string sr)
        {
            return Field(session, sr, s => s.PBDs);
        }

        public static List<XenRef<VDI>> get_VDIs(Session session, string sr)
        {
            return Lab.Read(session, lab =>
            {
                Lab.Get(lab.SRs, sr);
                return Lab.Refs(lab.VDIs, v => v.SR.opaque_ref == sr);
            });
        }

        public static XenRef<SR> get_by_uuid(Session session, string uuid)
        {
            return Lab.Read(session, lab => Lab.ByUuid(lab.SRs, uuid, s => s.uuid));
        }

        public static List<XenRef<SR>> get_by_name_label(Session session, string label)
        {
            return Lab.Read(session, lab => Lab.Refs(lab.SRs, s => s.name_label == label));
        }

        public static SR get_record(Session session, string sr)
        {
            return Field(session, sr, s => s);
        }

        /// <summary>
        /// Never returns: every probe, of any type and even with a SCSIid in device_config, fails
        /// with SR_BACKEND_FAILURE_107 carrying the XML of the host's LUNs; sm_config is ignored,
        /// unlike the SDK's probe.
        /// </summary>
        public static string probe(Session session, string host, Dictionary<string, string> device_config,
            string type, Dictionary<string, string> sm_config)
        {
            return Lab.Read(session, lab =>
            {
                Lab.Get(lab.hosts, host);
                return SrBackend.Probe(lab, host, device_config, type);
            });
        }

        /// <summary>Makes the SR with a plugged PBD on every host of the pool, then scans it.</summary>
        public static XenRef<SR> create(Session session, string host, Dictionary<string, string> device_config,
            long physical_size, string name_label, string name_description, string type, string content_type,
            bool shared, Dictionary<string, string> sm_config)
        {
            // Unlike the SDK, a PBD goes on every host whether or not shared is set, content_type
            // and sm_config are ignored, and Scan may replace physical_size with the size of the
            // volume or LUN.
            return Lab.Change(session, lab =>
            {
                string srRef = Lab.NewRef();
                SR sr = new SR
                {
                    uuid = Guid.NewGuid().ToString(),
                    name_label = name_label,
                    name_description = name_description,
                    type = type,
                    shared = shared,
                    physical_size = physical_size,
                    PBDs = new List<XenRef<PBD>>()
                };
                lab.SRs[srRef] = sr;
                foreach (string hostRef in lab.hosts.Keys)
                {
                    string pbdRef = Lab.NewRef();
                    lab.PBDs[pbdRef] = new PBD
                    {
                        uuid = Guid.NewGuid().ToString(),
                        SR = new XenRef<SR>(srRef),
                        host = new XenRef<Host>(hostRef),
                        device_config = new Dictionary<string, string>(device_config),
                        currently_attached = true
                    };
                    sr.PBDs.Add(new XenRef<PBD>(pbdRef));
                }
                SrBackend.Scan(lab, srRef);
                return new XenRef<SR>(srRef);
            });
        }

        public static void scan(Session session, string sr)
        {
            Lab.Change(session, lab =>
            {
                Lab.Get(lab.SRs, sr);
                SrBackend.Scan(lab, sr);
            });
        }

        public static void destroy(Session session, string sr)
        {
            Lab.Change(session, lab =>
            {
                Lab.Get(lab.SRs, sr);
                SrBackend.Remove(lab, sr, true);
            });
        }

        public static void forget(Session session, string sr)
        {
            Lab.Change(session, lab =>
            {
                Lab.Get(lab.SRs, sr);
                SrBackend.Remove(lab, sr, false);
            });
        }

        private static T Field<T>(Session session, string sr, Func<SR, T> field)
        {
            return Lab.Read(session, lab => field(Lab.Get(lab.SRs, sr)));
        }
    }
}
