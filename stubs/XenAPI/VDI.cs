// Stands in for the hypervisor SDK: the virtual disk record and its calls, worked on the pool in the lab.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace XenAPI
{
    public class VDI
    {
        public string name_label { get; set; }

        [JsonProperty]
        internal string uuid { get; set; }

        [JsonProperty]
        internal string name_description { get; set; }

        [JsonProperty]
        internal XenRef<SR> SR { get; set; }

        /// <summary>On an NFS SR the disk's file is &lt;SR uuid&gt;/&lt;location&gt;.vhd in the volume.</summary>
        [JsonProperty]
        internal string location { get; set; }

        [JsonProperty]
        internal Dictionary<string, string> sm_config { get; set; }

        [JsonProperty]
        internal long physical_utilisation { get; set; }

        public static List<XenRef<VBD>> get_VBDs(Session session, string vdi)
        {
            return Lab.Read(session, lab =>
            {
                Lab.Get(lab.VDIs, vdi);
                return Lab.Refs(lab.VBDs, b => b.VDI != null && b.VDI.opaque_ref == vdi);
            });
        }

        public static Dictionary<string, string> get_sm_config(Session session, string vdi)
        {
            return Field(session, vdi, v => v.sm_config);
        }

        public static XenRef<SR> get_SR(Session session, string vdi)
        {
            return Field(session, vdi, v => v.SR);
        }

        public static string get_location(Session session, string vdi)
        {
            return Field(session, vdi, v => v.location);
        }

        public static string get_name_label(Session session, string vdi)
        {
            return Field(session, vdi, v => v.name_label);
        }

        public static long get_physical_utilisation(Session session, string vdi)
        {
            return Field(session, vdi, v => v.physical_utilisation);
        }

        public static XenRef<VDI> get_by_uuid(Session session, string uuid)
        {
            return Lab.Read(session, lab => Lab.ByUuid(lab.VDIs, uuid, v => v.uuid));
        }

        public static VDI get_record(Session session, string vdi)
        {
            return Field(session, vdi, v => v);
        }

        public static void set_name_label(Session session, string vdi, string label)
        {
            Lab.Change(session, lab => { Lab.Get(lab.VDIs, vdi).name_label = label; });
        }

        public static void set_name_description(Session session, string vdi, string description)
        {
            Lab.Change(session, lab => { Lab.Get(lab.VDIs, vdi).name_description = description; });
        }

        public static void destroy(Session session, string vdi)
        {
            Lab.Change(session, lab =>
            {
                Lab.Get(lab.VDIs, vdi);
                SrBackend.DeleteDisk(lab, vdi);
            });
        }

        private static T Field<T>(Session session, string vdi, Func<VDI, T> field)
        {
            return Lab.Read(session, lab => field(Lab.Get(lab.VDIs, vdi)));
        }
    }
}
