// Stands in for the hypervisor SDK: the storage side of SRs, the one place where the pool meets the storage lab.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DataONTAP.Lab;

namespace XenAPI
{
    /// <summary>
    /// What an SR's storage says: its size and disks (scan), the LUNs a host sees (probe), and disk
    /// copies and removals. An NFS SR lives on the volume its server and serverpath export, its
    /// disks being the files &lt;SR uuid&gt;/&lt;location&gt;.vhd there; a block SR lives on a LUN of
    /// the storage lab, found by its SCSIid among those mapped to the hosts' initiators.
    /// </summary>
    internal static class SrBackend
    {
        /// <summary>
        /// After SR.create and on SR.scan. An NFS SR takes its size and used space from the volume
        /// and has one disk per .vhd file in its folder there (new files become disks, disks whose
        /// file is gone are dropped); a block SR takes its size from its LUN, its used space being
        /// the sum of its disks. An SR whose storage cannot be found fails as the hypervisor does.
        /// </summary>
        internal static void Scan(Lab lab, string srRef)
        {
            SR sr = lab.SRs[srRef];
            Dictionary<string, string> config = DeviceConfig(lab, srRef);
            if (sr.type == "nfs")
            {
                Storage.Volume volume = Storage.Nfs(Value(config, "server"), Value(config, "serverpath"));
                if (volume == null)
                {
                    throw new Failure("SR_BACKEND_FAILURE_73", "", "NFS mount error: There was an error while attempting to mount the NFS share "
                        + Value(config, "server") + ":" + Value(config, "serverpath"));
                }
                sr.physical_size = volume.Size;
                sr.physical_utilisation = volume.Used;
                string folder = Path.Combine(volume.Folder, sr.uuid);
                Directory.CreateDirectory(folder);
                Dictionary<string, long> files = new DirectoryInfo(folder).GetFiles("*.vhd").ToDictionary(f => Path.GetFileNameWithoutExtension(f.Name), f => f.Length);
                foreach (XenRef<VDI> gone in Lab.Refs(lab.VDIs, v => v.SR.opaque_ref == srRef && !files.ContainsKey(v.location)))
                {
                    Forget(lab, gone);
                }
                foreach (KeyValuePair<string, long> file in files)
                {
                    VDI vdi = lab.VDIs.Values.FirstOrDefault(v => v.SR.opaque_ref == srRef && v.location == file.Key);
                    if (vdi == null)
                    {
                        vdi = new VDI { uuid = file.Key, location = file.Key, name_label = "", name_description = "", SR = new XenRef<SR>(srRef), sm_config = new Dictionary<string, string>() };
                        lab.VDIs[Lab.NewRef()] = vdi;
                    }
                    vdi.physical_utilisation = file.Value;
                }
                return;
            }
            if (sr.type == "lvmoiscsi" || sr.type == "lvmohba")
            {
                Storage.Lun lun = VisibleLuns(lab, config, sr.type).FirstOrDefault(l => l.ScsiId == Value(config, "SCSIid"));
                if (lun == null)
                {
                    throw new Failure("SR_BACKEND_FAILURE_107", "", "The SCSIid parameter is missing or incorrect");
                }
                sr.physical_size = lun.Size;
            }
            sr.physical_utilisation = lab.VDIs.Values.Where(v => v.SR.opaque_ref == srRef).Sum(v => v.physical_utilisation);
        }

        /// <summary>
        /// A block probe without SCSIid fails with SR_BACKEND_FAILURE_107 and XML of the LUNs the host
        /// sees: those mapped to igroups holding its IQN (on the target's controller) or its FC port
        /// names. iSCSI lists serial before SCSIid, FC lists SCSIid before serial; one element a line,
        /// as the hypervisor prints it.
        /// </summary>
        internal static string Probe(Lab lab, string hostRef, Dictionary<string, string> deviceConfig, string type)
        {
            bool iscsi = type == "lvmoiscsi";
            StringBuilder xml = new StringBuilder(iscsi ? "<iscsi-target>" : "<Devlist>");
            foreach (Storage.Lun lun in HostLuns(lab, hostRef, deviceConfig, type))
            {
                xml.AppendFormat(iscsi ? "\n\t<LUN>\n\t\t<serial>{0}</serial>\n\t\t<size>{1}</size>\n\t\t<SCSIid>{2}</SCSIid>\n\t</LUN>"
                    : "\n\t<BlockDevice>\n\t\t<SCSIid>{2}</SCSIid>\n\t\t<serial>{0}</serial>\n\t\t<size>{1}</size>\n\t</BlockDevice>",
                    lun.Serial, lun.Size, lun.ScsiId);
            }
            xml.Append(iscsi ? "\n</iscsi-target>" : "\n</Devlist>");
            throw new Failure("SR_BACKEND_FAILURE_107", "", "The SCSIid parameter is missing or incorrect", xml.ToString());
        }

        /// <summary>A copy of the disk on the SR, with a new uuid that is also its location (and its file, on NFS).</summary>
        internal static XenRef<VDI> CopyDisk(Lab lab, string vdiRef, string srRef)
        {
            VDI source = lab.VDIs[vdiRef];
            VDI copy = Lab.Copy(source);
            copy.uuid = Guid.NewGuid().ToString();
            copy.location = copy.uuid;
            copy.SR = new XenRef<SR>(srRef);
            string from = DiskFile(lab, source);
            string to = DiskFile(lab, copy);
            if (from != null && to != null && File.Exists(from))
            {
                File.Copy(from, to);
            }
            string copyRef = Lab.NewRef();
            lab.VDIs[copyRef] = copy;
            Scan(lab, srRef);
            return new XenRef<VDI>(copyRef);
        }

        /// <summary>VDI.destroy: the disk leaves the pool with its file and its VBDs; the SR's other disks stay as they are.</summary>
        internal static void DeleteDisk(Lab lab, string vdiRef)
        {
            string file = DiskFile(lab, lab.VDIs[vdiRef]);
            if (file != null && File.Exists(file))
            {
                File.Delete(file);
            }
            Forget(lab, vdiRef);
        }

        /// <summary>
        /// SR.destroy (destroy true) and SR.forget: the SR leaves the pool with its PBDs, its disks
        /// and the VBDs on those disks; destroying an NFS SR also removes its folder on the volume.
        /// </summary>
        internal static void Remove(Lab lab, string srRef, bool destroy)
        {
            string folder = destroy ? SrFolder(lab, srRef) : null;
            if (folder != null && Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            foreach (XenRef<VDI> vdi in Lab.Refs(lab.VDIs, v => v.SR.opaque_ref == srRef))
            {
                Forget(lab, vdi);
            }
            foreach (XenRef<PBD> pbd in Lab.Refs(lab.PBDs, p => p.SR.opaque_ref == srRef))
            {
                lab.PBDs.Remove(pbd);
            }
            lab.SRs.Remove(srRef);
        }

        /// <summary>A disk leaves the pool with the VBDs on it.</summary>
        private static void Forget(Lab lab, string vdiRef)
        {
            foreach (XenRef<VBD> vbd in Lab.Refs(lab.VBDs, b => b.VDI != null && b.VDI.opaque_ref == vdiRef))
            {
                lab.VBDs.Remove(vbd);
            }
            lab.VDIs.Remove(vdiRef);
        }

        private static Dictionary<string, string> DeviceConfig(Lab lab, string srRef)
        {
            PBD pbd = lab.PBDs.Values.FirstOrDefault(p => p.SR.opaque_ref == srRef);
            return pbd == null || pbd.device_config == null ? new Dictionary<string, string>() : pbd.device_config;
        }

        private static string Value(Dictionary<string, string> config, string key)
        {
            string value;
            return config != null && config.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>An NFS SR's folder on its volume, or null for another SR or a volume not found.</summary>
        private static string SrFolder(Lab lab, string srRef)
        {
            SR sr = lab.SRs[srRef];
            Dictionary<string, string> config = DeviceConfig(lab, srRef);
            Storage.Volume volume = sr.type == "nfs" ? Storage.Nfs(Value(config, "server"), Value(config, "serverpath")) : null;
            return volume == null ? null : Path.Combine(volume.Folder, sr.uuid);
        }

        private static string DiskFile(Lab lab, VDI vdi)
        {
            string folder = lab.SRs.ContainsKey(vdi.SR.opaque_ref) ? SrFolder(lab, vdi.SR.opaque_ref) : null;
            return folder == null ? null : Path.Combine(folder, vdi.location + ".vhd");
        }

        /// <summary>The LUNs a host sees: by its IQN through the iSCSI target, or by its FC port names.</summary>
        private static List<Storage.Lun> HostLuns(Lab lab, string hostRef, Dictionary<string, string> config, string type)
        {
            Host host = lab.hosts[hostRef];
            if (type == "lvmoiscsi")
            {
                string iqn = host.other_config == null ? null : Value(host.other_config, "iscsi_iqn");
                return Storage.Luns(Value(config, "target") ?? "", new[] { iqn });
            }
            string fcHosts = Path.Combine(LabFiles.HostFolder(host.name_label), "sys", "class", "fc_host");
            IEnumerable<string> ports = Directory.Exists(fcHosts)
                ? Directory.GetDirectories(fcHosts).Select(d => Path.Combine(d, "port_name")).Where(File.Exists).Select(f => File.ReadAllText(f).Trim().Replace("0x", ""))
                : Enumerable.Empty<string>();
            return Storage.Luns(null, ports);
        }

        private static IEnumerable<Storage.Lun> VisibleLuns(Lab lab, Dictionary<string, string> config, string type)
        {
            return lab.hosts.Keys.SelectMany(h => HostLuns(lab, h, config, type));
        }
    }

    /// <summary>The storage lab as the pool's SRs see it, read through the storage toolkit stand-in's store.</summary>
    internal static class Storage
    {
        internal class Volume
        {
            public string Folder;
            public long Size;
            public long Used;
        }

        internal class Lun
        {
            public string Serial;
            public long Size;

            /// <summary>The SCSI id the hypervisor gives such a LUN: the vendor's NAA prefix and the serial in hex.</summary>
            public string ScsiId
            {
                get { return "360a98000" + BitConverter.ToString(Encoding.ASCII.GetBytes(Serial)).Replace("-", "").ToLowerInvariant(); }
            }
        }

        /// <summary>
        /// The online volume that server:path exports: on a 7-mode controller an NFS export of the
        /// vfiler owning the address; on a cluster a volume of the vserver owning the (NFS) address,
        /// mounted at that junction path and exported. Null when there is none.
        /// </summary>
        internal static Volume Nfs(string server, string path)
        {
            return StorageLab.Read(lab =>
            {
                LabController ctl = server == null ? null : lab.ByAddress(server);
                if (ctl == null)
                {
                    return null;
                }
                string owner = ctl.OwnerOf(server);
                LabVolume volume;
                if (ctl.IsCluster)
                {
                    volume = owner == null || !ctl.interfaces.Any(i => i.address == server && i.protocols.Contains("nfs")) ? null
                        : ctl.volumes.FirstOrDefault(v => v.owner == owner && v.junction == path && (ctl.exports.Any(e => e.actualPath == "/vol/" + v.name)
                            || ctl.exportRules.Any(r => r.vserver == owner && r.policy == v.exportPolicy)));
                }
                else
                {
                    LabExport export = ctl.exports.FirstOrDefault(e => e.path == path && e.owner == owner);
                    volume = export == null ? null : ctl.volumes.FirstOrDefault(v => "/vol/" + v.name == export.actualPath);
                }
                return volume == null || volume.state != "online" ? null
                    : new Volume { Folder = ctl.VolumeFolder(volume), Size = volume.DataSize, Used = ctl.Used(volume) };
            });
        }

        /// <summary>
        /// The online LUNs mapped to an initiator group holding one of the initiators: iSCSI groups
        /// of the controller (vfiler, vserver) answering on the target address, or, with no target,
        /// FC groups of every controller. FC port names compare without colons, in any case.
        /// </summary>
        internal static List<Lun> Luns(string target, IEnumerable<string> initiators)
        {
            HashSet<string> names = new HashSet<string>(initiators.Where(i => i != null).Select(Normal));
            return StorageLab.Read(lab => lab.controllers.Where(c => target == null || lab.ByAddress(target) == c).SelectMany(ctl =>
            {
                string owner = target == null ? null : ctl.OwnerOf(target);
                return ctl.luns.Where(l => l.online).Where(l =>
                {
                    string volumeOwner = ctl.volumes.Where(v => v.name == l.Volume).Select(v => v.owner).FirstOrDefault();
                    return (target == null || volumeOwner == owner) && ctl.igroups.Any(g => g.owner == volumeOwner && l.maps.Contains(g.name)
                        && (g.protocol == "mixed" || g.protocol == (target == null ? "fcp" : "iscsi")) && g.initiators.Any(i => names.Contains(Normal(i))));
                }).Select(l => new Lun { Serial = l.serial, Size = l.size });
            }).ToList());
        }

        private static string Normal(string initiator)
        {
            return initiator.Replace(":", "").ToLowerInvariant();
        }
    }
}
