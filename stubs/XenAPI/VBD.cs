// Stands in for the hypervisor SDK: the virtual block device record and its calls, worked on the pool in the lab.
using System;
using Newtonsoft.Json;

namespace XenAPI
{
    public class VBD
    {
        public string userdevice { get; set; }
        public string device { get; set; }
        /// <summary>Null for an empty CD drive.</summary>
        public XenRef<VDI> VDI { get; set; }
        public XenRef<VM> VM { get; set; }
        public vbd_type type { get; set; }
        public vbd_mode mode { get; set; }
        public bool bootable { get; set; }

        [JsonProperty]
        internal string uuid { get; set; }

        public static vbd_type get_type(Session session, string vbd)
        {
            return Field(session, vbd, b => b.type);
        }

        public static XenRef<VDI> get_VDI(Session session, string vbd)
        {
            return Field(session, vbd, b => b.VDI);
        }

        public static XenRef<VM> get_VM(Session session, string vbd)
        {
            return Field(session, vbd, b => b.VM);
        }

        public static VBD get_record(Session session, string vbd)
        {
            return Field(session, vbd, b => b);
        }

        public static string get_userdevice(Session session, string vbd)
        {
            return Field(session, vbd, b => b.userdevice);
        }

        public static string get_device(Session session, string vbd)
        {
            return Field(session, vbd, b => b.device);
        }

        public static vbd_mode get_mode(Session session, string vbd)
        {
            return Field(session, vbd, b => b.mode);
        }

        public static bool get_bootable(Session session, string vbd)
        {
            return Field(session, vbd, b => b.bootable);
        }

        public static string get_uuid(Session session, string vbd)
        {
            return Field(session, vbd, b => b.uuid);
        }

        /// <summary>Makes a new VBD from the record's fields; the record's own uuid is not used.</summary>
        public static XenRef<VBD> create(Session session, VBD record)
        {
            // A userdevice that another VBD of the same VM already uses is accepted here, whereas
            // the real pool refuses it with DEVICE_ALREADY_EXISTS.
            return Lab.Change(session, lab =>
            {
                Lab.Get(lab.VMs, record.VM);
                if (record.VDI != null)
                {
                    Lab.Get(lab.VDIs, record.VDI);
                }
                VBD vbd = Lab.Copy(record);
                vbd.uuid = Guid.NewGuid().ToString();
                string vbdRef = Lab.NewRef();
                lab.VBDs[vbdRef] = vbd;
                return new XenRef<VBD>(vbdRef);
            });
        }

        public static void destroy(Session session, string vbd)
        {
            Lab.Change(session, lab =>
            {
                Lab.Get(lab.VBDs, vbd);
                lab.VBDs.Remove(vbd);
            });
        }

        private static T Field<T>(Session session, string vbd, Func<VBD, T> field)
        {
            return Lab.Read(session, lab => field(Lab.Get(lab.VBDs, vbd)));
        }
    }
}
