using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlbeZo;
using AlbeZo.data;
using Chronophasia;
using Chronophasia.data;
using log4net;
using Quatero.Cmdlets;
using XenAPI;

namespace VSC
{
    /// <summary>
    /// Finds the storage controller, volume and LUN behind a storage repository of the pool. Its device
    /// config (001) places an NFS repository by the address and path that its controller owns (002
    /// ElsatraController.Owns), and a LUN-based one by the LUN's serial number. The repositories the
    /// program provisions are remembered in srcontrollers.dat in the program's data folder, one
    /// "uuid=controller id" line each, so they are found without a search.
    /// </summary>
    public static class SRControllerFinder
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SRControllerFinder));

        private static readonly object mapLock = new object();

        /// <summary>
        /// Device configs read so far, by repository uuid (reading a LUN's serial may take SSH calls to
        /// every host).
        /// </summary>
        private static readonly IDictionary<string, IDictionary<string, string>> deviceConfigs =
            new Dictionary<string, IDictionary<string, string>>();

        private static readonly IDictionary<SrProtocols, string> srTypes = new Dictionary<SrProtocols, string>
        {
            { SrProtocols.NFS, "nfs" }, { SrProtocols.ISCSI, "lvmoiscsi" }, { SrProtocols.FCP, "lvmohba" }
        };

        private static string MapFile
        {
            get { return Path.Combine(ProgramFolders.Data, "srcontrollers.dat"); }
        }

        /// <summary>
        /// The data controller (filer, vFiler or data vserver) that holds the repository, or null.
        /// </summary>
        public static ElsatraDataController GetController(ControllerManager controllerManager, Session session, string uuid)
        {
            string id;
            if (ReadMap().TryGetValue(uuid, out id) && controllerManager.GetController(id) is ElsatraDataController)
            {
                return (ElsatraDataController)controllerManager.GetController(id);
            }
            IDictionary<string, string> deviceConfig = GetDeviceConfig(controllerManager, session, uuid, true);
            return controllerManager.GetControllers().OfType<ElsatraDataController>().ToList()
                .FirstOrDefault(controller => Holds(controllerManager, controller, deviceConfig));
        }

        /// <summary>
        /// The repository's device config: server and serverPath for NFS, the PBD's config with the LUN
        /// serial for iSCSI and FC; empty when the repository is attached to no host.
        /// </summary>
        public static IDictionary<string, string> GetDeviceConfig(ControllerManager controllerManager, Session session,
            string uuid, bool useCached)
        {
            lock (deviceConfigs)
            {
                if (useCached && deviceConfigs.ContainsKey(uuid))
                {
                    return deviceConfigs[uuid];
                }
            }
            IDictionary<string, string> deviceConfig = StorageRepositoryUtil.GetSRDeviceConfig(session, SR.get_by_uuid(session, uuid))
                ?? new Dictionary<string, string>();
            lock (deviceConfigs)
            {
                deviceConfigs[uuid] = deviceConfig;
            }
            return deviceConfig;
        }

        /// <summary>
        /// The name of the volume that holds the repository. found tells whether the controller's
        /// cached volumes hold it; if not, the name comes from the mount path or the LUN and the
        /// caller reads the volume from the controller.
        /// </summary>
        public static string GetVolumeName(ControllerManager controllerManager, ElsatraDataController controller,
            Session session, string uuid, out bool found)
        {
            IDictionary<string, string> deviceConfig = GetDeviceConfig(controllerManager, session, uuid, true);
            string path;
            if (deviceConfig.TryGetValue("serverPath", out path))
            {
                ElsatraVolume volume = controller.GetVolume(path);
                found = volume != null;
                // "/vol/<name>" on a filer, "/<name>" (the junction path) on a vserver.
                string mountName = path.TrimEnd('/');
                return found ? volume.Name : mountName.Substring(mountName.LastIndexOf('/') + 1);
            }
            ElsatraLun lun = FindLun(controllerManager, controller, deviceConfig, out found);
            found = lun != null && controller.Volumes.ContainsKey(lun.VolumeName);
            return lun != null ? lun.VolumeName : null;
        }

        /// <summary>
        /// The path of the LUN behind an iSCSI or FC repository (null for NFS). found tells whether
        /// the controller's cached LUNs hold it.
        /// </summary>
        public static string GetLunPath(ControllerManager controllerManager, ElsatraDataController controller,
            Session session, string uuid, out bool found)
        {
            ElsatraLun lun = FindLun(controllerManager, controller, GetDeviceConfig(controllerManager, session, uuid, true), out found);
            return lun != null ? lun.Path : null;
        }

        /// <summary>
        /// The pool's repositories of the given protocol (ALL: NFS, iSCSI and FC) that the controller
        /// holds, by name.
        /// </summary>
        public static IDictionary<string, SR> GetStorageRepositories(Session session, ElsatraDataController controller,
            SrProtocols protocol, bool useCachedHosts)
        {
            ControllerManager controllerManager = Program.CONTROLLER_MANAGER;
            IDictionary<string, string> map = ReadMap();
            IDictionary<string, SR> repositories = new Dictionary<string, SR>();
            foreach (XenRef<SR> srRef in SR.get_all(session))
            {
                SR sr = SR.get_record(session, srRef);
                if (!(protocol == SrProtocols.ALL ? srTypes.Values.Contains(sr.type)
                    : srTypes.ContainsKey(protocol) && srTypes[protocol] == sr.type))
                {
                    continue;
                }
                try
                {
                    string id;
                    bool held = map.TryGetValue(sr.uuid, out id) ? id == controller.Id
                        : Holds(controllerManager, controller, GetDeviceConfig(controllerManager, session, sr.uuid, useCachedHosts));
                    if (held)
                    {
                        repositories[sr.name_label] = sr;
                    }
                }
                catch (Exception e)
                {
                    log.Error("Could not place storage repository " + sr.name_label, e);
                }
            }
            return repositories;
        }

        /// <summary>
        /// Remembers that the controller holds the new repository.
        /// </summary>
        public static void PersistSRController(string uuid, Session session, ElsatraDataController controller,
            ICollection<XenHost> hosts)
        {
            lock (mapLock)
            {
                IDictionary<string, string> map = ReadMap();
                map[uuid] = controller.Id;
                WriteMap(map);
            }
        }

        /// <summary>
        /// Forgets a destroyed repository.
        /// </summary>
        public static void RemoveSR(string uuid)
        {
            lock (mapLock)
            {
                IDictionary<string, string> map = ReadMap();
                if (map.Remove(uuid))
                {
                    WriteMap(map);
                }
            }
            lock (deviceConfigs)
            {
                deviceConfigs.Remove(uuid);
            }
        }

        /// <summary>
        /// An NFS repository is held by the controller that owns its server address and path (its
        /// volumes are read again first if the path is not among them); an iSCSI or FC one by the
        /// controller with a LUN of its serial number.
        /// </summary>
        private static bool Holds(ControllerManager controllerManager, ElsatraDataController controller,
            IDictionary<string, string> deviceConfig)
        {
            string server, path;
            if (deviceConfig.TryGetValue("server", out server) && deviceConfig.TryGetValue("serverPath", out path))
            {
                if (controller.Interfaces.ContainsKey(server) && controller.GetVolume(path) == null)
                {
                    controllerManager.UpdateVolumes(controller);
                }
                return controller.Owns(server, path);
            }
            bool found;
            return FindLun(controllerManager, controller, deviceConfig, out found) != null;
        }

        /// <summary>
        /// The controller's LUN with the repository's serial number: from its cached LUNs (found) or
        /// else from the controller itself.
        /// </summary>
        private static ElsatraLun FindLun(ControllerManager controllerManager, ElsatraDataController controller,
            IDictionary<string, string> deviceConfig, out bool found)
        {
            string serial;
            found = false;
            if (!deviceConfig.TryGetValue("serial", out serial))
            {
                return null;
            }
            ElsatraLun lun = controller.Luns.Values.FirstOrDefault(x => x.SerialNumber == serial);
            found = lun != null;
            return lun ?? controllerManager.GetLunFromSerialNumber(controller, serial);
        }

        private static IDictionary<string, string> ReadMap()
        {
            IDictionary<string, string> map = new Dictionary<string, string>();
            lock (mapLock)
            {
                if (File.Exists(MapFile))
                {
                    foreach (string line in File.ReadAllLines(MapFile).Where(x => x.Contains("=")))
                    {
                        map[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                    }
                }
            }
            return map;
        }

        private static void WriteMap(IDictionary<string, string> map)
        {
            Directory.CreateDirectory(ProgramFolders.Data);
            File.WriteAllLines(MapFile, map.Select(x => x.Key + "=" + x.Value).ToArray());
        }
    }
}
