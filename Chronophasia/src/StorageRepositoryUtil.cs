/*
 * Reads storage repository data through a XenAPI session. It lists repositories and their names,
 * finds the VMs with disks on a repository, and summarizes how a repository is backed. For NFS the
 * summary is the server address, resolved to an IP when it is a host name, plus the export path.
 * For other types it is a PBD's device config, with a serial number added from a host's LUN map
 * (via HostUtil and LunUtil) when the config has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XenAPI;
using Chronophasia.data;
using System.Net;
using System.Text.RegularExpressions;

namespace Chronophasia
{
    public class StorageRepositoryUtil
    {
        public static List<StorageRepository> GetStorageRepositories(Session session)
        {
            return GetStorageRepositoriesMap(session).Values.ToList();
        }

        /// <summary>
        /// Keyed by name label, so repositories sharing a label overwrite one another. The objects
        /// carry no type or mount details.
        /// </summary>
        public static IDictionary<String, StorageRepository> GetStorageRepositoriesMap(Session session)
        {
            IDictionary<String, StorageRepository> storageRepositories =
                new Dictionary<String, StorageRepository>();

            List<XenRef<SR>> srs = SR.get_all(session);
            foreach (XenRef<SR> sr in srs)
            {
                storageRepositories[SR.get_name_label(session, sr)] = new StorageRepository(
                    sr,
                    SR.get_name_label(session, sr),
                    SR.get_uuid(session, sr));
            }

            return storageRepositories;
        }

        /// <summary>
        /// Keeps duplicate names, in SR.get_all order.
        /// </summary>
        public static List<String> GetStorageRepositoryNames(Session session)
        {
            List<String> storageRepositories = new List<String>();

            List<XenRef<SR>> srs = SR.get_all(session);
            foreach (XenRef<SR> sr in srs)
            {
                storageRepositories.Add(SR.get_name_label(session, sr));
            }

            return storageRepositories;
        }

        /// <summary>
        /// Helper method for getting a Storage Repository deviceConfig
        /// </summary>
        /// <param name="session">the session</param>
        /// <param name="sr">the Storage Repository</param>
        /// <returns>the device config Dictionary</returns>
        public static Dictionary<string, string> GetSRDeviceConfig(Session session,
                                                                    XenRef<SR> sr)
        {
            try
            {
                List<XenRef<PBD>> pbdRefList = SR.get_PBDs(session, sr);
                if ("nfs" == SR.get_type(session, sr))
                {
                    String server = null;
                    String serverPath = null;

                    // Stops at the first PBD that has both values. Otherwise the values from the
                    // last PBD remain. A PBD lacking either key throws, and the outer handler
                    // rethrows that.
                    foreach (XenRef<PBD> pbd in pbdRefList)
                    {
                        Dictionary<string, string> config = PBD.get_device_config(session, pbd);
                        server = config["server"];
                        serverPath = config["serverpath"];
                        if (!String.IsNullOrEmpty(serverPath) && !String.IsNullOrEmpty(server))
                        {
                            break;
                        }
                    }
                    if (!String.IsNullOrEmpty(serverPath) && !String.IsNullOrEmpty(server))
                    {
                        // Determine if it is an IP or a host name
                        Regex ipAddressRegex = new Regex(
                            @"\b(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");
                        Match m = ipAddressRegex.Match(server);
                        if (!m.Success) // serverString is not an Ip
                        {
                            try
                            {
                                server = Dns.GetHostEntry(server).AddressList[0].ToString();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else
                    {
                        return null;
                    }
                    // Note the key serverPath here, which differs from the device config's
                    // serverpath.
                    return new Dictionary<string, string>() { { "server", server }, { "serverPath", serverPath } };
                }
                else
                {
                    // The first PBD that already has a serial is returned unchanged. Otherwise its
                    // SCSIid is looked up in each host's LUN map. Every such PBD calls GetXenHosts
                    // again, which also reloads the credential file. The returned dictionary is
                    // the PBD's own config with serial added.
                    foreach (XenRef<PBD> pbdRef in pbdRefList)
                    {
                        Dictionary<string, string> config = PBD.get_device_config(session, pbdRef);
                        if (config.ContainsKey("serial"))
                        {
                            return config;
                        }
                        string scsiId;
                        if (config.TryGetValue("SCSIid", out scsiId))
                        {
                            foreach (XenHost host in HostUtil.GetXenHosts(session).Values)
                            {
                                string serial = LunUtil.GetLunUtil(host).GetLunSerialNumber(scsiId);
                                if (!String.IsNullOrEmpty(serial))
                                {
                                    config["serial"] = serial;
                                    return config;
                                }
                            }
                        }
                    }
                    // Returned when no PBD yields a serial, including when no host's map knows the
                    // SCSI id.
                    return null;

                }
            }
            catch (Exception e)
            {
                // A repository removed while it is being read yields null instead of an error.
                if (e.Message.StartsWith("Object has been deleted."))
                {
                    return null;
                }
                else
                {
                    throw e;
                }
            }

        }

        /// <summary>
        ///  Helper method for finding the vms in a given Storage Repository
        /// </summary>
        /// <param name="session">the session</param>
        /// <param name="sr">the storage repository</param>
        /// <returns>the list of vms in sr</returns>
        public static List<VirtualMachine> FindVMsInStorageRepository(Session session,
                                                                        StorageRepository sr)
        {
            return FindVMsInStorageRepository(session, sr.XenRef);
        }

        /// <summary>
        ///  Helper method for finding the vms in a given Storage Repository
        /// </summary>
        /// <param name="session">the session</param>
        /// <param name="sr">the storage repository</param>
        /// <returns>the list of vms in sr</returns>
        public static List<VirtualMachine> FindVMsInStorageRepository(Session session,
                                                                        XenRef<SR> sr)
        {
            List<VirtualMachine> virtualMachines = new List<VirtualMachine>();

            List<XenRef<VDI>> vdiList = SR.get_VDIs(session, sr);
            foreach (XenRef<VDI> vdiRef in vdiList)
            {
                List<XenRef<VBD>> vbdList = VDI.get_VBDs(session, vdiRef);
                foreach (XenRef<VBD> vbdRef in vbdList)
                {
                    XenRef<VM> vm_ref = VBD.get_VM(session, vbdRef);
                    if (!virtualMachines.Any(x => x.XenRef.opaque_ref == vm_ref.opaque_ref))
                    {
                        // We haven't seen it yet.
                        string name = VM.get_name_label(session, vm_ref);
                        vm_power_state powerState = VM.get_power_state(session, vm_ref);
                        VirtualMachine virtualMachine = new VirtualMachine(vm_ref, name, powerState);
                        virtualMachines.Add(virtualMachine);
                    }
                }
            }
            return virtualMachines;
        }

    }
}
