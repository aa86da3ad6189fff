// Stands in for the hypervisor SDK: the storage side of SRs, the one place where the pool meets the storage lab.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace XenAPI
{
    /// <summary>
    /// What an SR's storage says: its size and disks (scan), the LUNs a host sees (probe), and disk
    /// copies and removals. On the pool alone these work from the pool's own records; the storage
    /// lab (NFS volumes' files, LUNs mapped to the hosts' initiators) is read from here.
    /// </summary>
    internal static class SrBackend
    {
        /// <summary>After SR.create and on SR.scan: the SR's used space is the sum of its disks.</summary>
        internal static void Scan(Lab lab, string srRef)
        {
            lab.SRs[srRef].physical_utilisation = lab.VDIs.Values
                .Where(v => v.SR.opaque_ref == srRef).Sum(v => v.physical_utilisation);
        }

        /// <summary>
        /// A block probe without SCSIid fails with SR_BACKEND_FAILURE_107 and XML of the LUNs the
        /// host sees (here: those of the block SRs plugged on it). iSCSI lists serial before SCSIid,
        /// FC lists SCSIid before serial.
        /// </summary>
        internal static string Probe(Lab lab, string hostRef, Dictionary<string, string> deviceConfig, string type)
        {
            bool iscsi = type == "lvmoiscsi";
            StringBuilder xml = new StringBuilder(iscsi ? "<iscsi-target>" : "<Devlist>");
            foreach (PBD pbd in lab.PBDs.Values.Where(p => p.host.opaque_ref == hostRef && p.currently_attached
                && lab.SRs[p.SR.opaque_ref].type == type && p.device_config.ContainsKey("SCSIid")))
            {
                string serial;
                pbd.device_config.TryGetValue("serial", out serial);
                xml.AppendFormat(iscsi ? "<LUN><serial>{0}</serial><SCSIid>{1}</SCSIid></LUN>"
                    : "<BlockDevice><SCSIid>{1}</SCSIid><serial>{0}</serial></BlockDevice>",
                    serial, pbd.device_config["SCSIid"]);
            }
            xml.Append(iscsi ? "</iscsi-target>" : "</Devlist>");
            throw new Failure("SR_BACKEND_FAILURE_107", "", "The SCSIid parameter is missing or incorrect", xml.ToString());
        }

        /// <summary>A copy of the disk on the SR, with a new uuid that is also its location.</summary>
        internal static XenRef<VDI> CopyDisk(Lab lab, string vdiRef, string srRef)
        {
            VDI copy = Lab.Copy(lab.VDIs[vdiRef]);
            copy.uuid = Guid.NewGuid().ToString();
            copy.location = copy.uuid;
            copy.SR = new XenRef<SR>(srRef);
            string copyRef = Lab.NewRef();
            lab.VDIs[copyRef] = copy;
            Scan(lab, srRef);
            return new XenRef<VDI>(copyRef);
        }

        internal static void DeleteDisk(Lab lab, string vdiRef)
        {
            string srRef = lab.VDIs[vdiRef].SR.opaque_ref;
            lab.VDIs.Remove(vdiRef);
            Scan(lab, srRef);
        }

        /// <summary>
        /// SR.destroy (destroy true) and SR.forget: the SR leaves the pool with its PBDs, its disks
        /// and the VBDs on those disks.
        /// </summary>
        internal static void Remove(Lab lab, string srRef, bool destroy)
        {
            foreach (XenRef<VDI> vdi in Lab.Refs(lab.VDIs, v => v.SR.opaque_ref == srRef))
            {
                foreach (XenRef<VBD> vbd in Lab.Refs(lab.VBDs, b => b.VDI != null && b.VDI.opaque_ref == vdi.opaque_ref))
                {
                    lab.VBDs.Remove(vbd);
                }
                lab.VDIs.Remove(vdi);
            }
            foreach (XenRef<PBD> pbd in Lab.Refs(lab.PBDs, p => p.SR.opaque_ref == srRef))
            {
                lab.PBDs.Remove(pbd);
            }
            lab.SRs.Remove(srRef);
        }
    }
}
