using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using AlbeZo;
using AlbeZo.data;
using Newtonsoft.Json.Linq;
using Quatero.Cmdlets;
using Quatero.Cmdlets.spec;
using XenAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Vscx cmdlets (003) run as the program runs them: in a runspace that imports VSCX.psd1 from
    /// the program's folder, with the parameters the wizards pass, on a temp lab.
    /// </summary>
    public class CmdletTests
    {
        private const string SeedSessionRef = "OpaqueRef:3913767b-690b-49d1-9d5b-3e178f9def9c";
        private const string LabVmUuid = "1a5974bb-e827-4f2f-9924-d3439791b0d2";

        /// <summary>A temp lab, the start command's session, the controller manager and the VSCX runspace.</summary>
        private sealed class Lab
        {
            public readonly string Folder;
            public readonly Session Session;
            public readonly ControllerManager Manager;
            public readonly Runspace Runspace;

            public Lab()
            {
                Folder = TestLab.Create();
                Session = new Session("https://127.0.0.11/", SeedSessionRef);
                Manager = new OfftapFactory(new OfftapPreferences(), null).ControllerManager;
                InitialSessionState iss = InitialSessionState.CreateDefault();
                iss.ImportPSModule(new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VSCX.psd1") });
                Runspace = RunspaceFactory.CreateRunspace(iss);
                Runspace.Open();
            }

            public ElsatraPhysicalFiler Filer7()
            {
                return (ElsatraPhysicalFiler)Manager.AddConnection(new ElsatraConnectionInfo("127.0.0.21", "root", "filerpass", 0, false, 30000));
            }

            public ElsatraDataVServer Svm1()
            {
                return ((ElsatraAdminVServer)Manager.AddConnection(new ElsatraConnectionInfo("127.0.0.31", "admin", "clusterpass", 0, false, 30000))).DataVServers["svm1"];
            }

            /// <summary>A Vscx cmdlet with the controller and session every wizard passes.</summary>
            public PowerShell Command(string name, ElsatraController controller)
            {
                PowerShell ps = PowerShell.Create();
                ps.Runspace = Runspace;
                ps.AddCommand(name);
                ps.AddParameter("Controller", controller.ConnectionInfo.PSObject);
                ps.AddParameter("XenSession", Session);
                return ps;
            }

            public XenRef<SR> Sr(string name)
            {
                return SR.get_by_name_label(Session, name).Single();
            }
        }

        /// <summary>The keys of the program's user preferences with the cmdlets' default values.</summary>
        private static Hashtable Preferences()
        {
            return new Hashtable
            {
                { "volume_sis_enable", true }, { "volume_snap_reserve", 0 }, { "destroy_parent_if_last_clone", false },
                { "export_to_all_xen_nics", false }, { "nfs_mount_networks", "" }, { "restrict_nfs_mount_networks", "" },
                { "iscsi_mount_networks", "" }, { "restrict_iscsi_mount_networks", "" }, { "mount_using_hostname", false },
                { "only_offline", false }, { "volume_wrapper_buffer", 5L }, { "space_reserve_volume_wrapper", false },
                { "volume_wrapper_autogrow_increment", 5 }, { "volume_wrapper_autogrow_max_multiplier", 2 },
                { "destroy_volume_if_last_lun", false }, { "export_to_subnet", false }
            };
        }

        /// <summary>The volume options the create wizard passes (fractional reserve 0 on these ONTAPI versions).</summary>
        private static Hashtable VolumeOptions()
        {
            return new Hashtable { { "fractional_reserve", "0" }, { "minra", "off" }, { "no_atime_update", "on" }, { "nosnap", "on" } };
        }

        /// <summary>Runs the command; the errors it wrote are returned with the output.</summary>
        private static Collection<PSObject> Run(PowerShell ps, out List<ErrorRecord> errors)
        {
            Collection<PSObject> output = ps.Invoke();
            errors = ps.Streams.Error.ToList();
            return output;
        }

        private static Collection<PSObject> RunClean(PowerShell ps)
        {
            List<ErrorRecord> errors;
            Collection<PSObject> output = Run(ps, out errors);
            Assert.True(errors.Count == 0, string.Join("\n", errors.Select(e => e.Exception.ToString())));
            return output;
        }

        /// <summary>New-VscxStorageRepository for NFS as the create wizard passes it.</summary>
        private static PowerShell NewNfs(Lab lab, ElsatraController controller, string name, string container, double size)
        {
            PowerShell ps = lab.Command("New-VscxStorageRepository", controller);
            ps.AddParameter("Name", name);
            ps.AddParameter("Aggregate", container);
            if (controller is ElsatraPhysicalFiler)
            {
                ps.AddParameter("PreferredIPAddress", ((ElsatraPhysicalFiler)controller).UsableInterfaces.Keys.ToArray());
            }
            ps.AddParameter("Size", size);
            ps.AddParameter("Preferences", Preferences());
            ps.AddParameter("VolumeOptions", VolumeOptions());
            ps.AddParameter("Reserve", "none");
            return ps;
        }

        [Fact]
        public void NfsRepositoryOnTheSevenModeController()
        {
            Lab lab = new Lab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            PowerShell ps = NewNfs(lab, filer, "nfs7", "aggr1", 2.0 * (1L << 30));
            ps.AddParameter("AutoGrow", true);
            ps.AddParameter("Increment", 1.0 * (1L << 30));
            ps.AddParameter("MaxSize", 4.0 * (1L << 30));

            Assert.Equal("nfs7", RunClean(ps).Single().BaseObject);

            XenRef<SR> sr = lab.Sr("nfs7");
            Assert.Equal(2, SR.get_PBDs(lab.Session, sr).Count(pbd => PBD.get_currently_attached(lab.Session, pbd)));
            Assert.Equal(2L << 30, SR.get_record(lab.Session, sr).physical_size);
            lab.Manager.UpdateController(filer);
            lab.Manager.UpdateVolume(filer, "nfs7", true);
            ElsatraVolume volume = filer.Volumes["nfs7"];
            Assert.True(volume.IsSisEnabled);
            Assert.Equal(0, volume.SnapshotReservePercentage);
            Assert.Equal(0, volume.FractionalReservePercentage);
            Assert.True(volume.IsAutoSizeEnabled);
            Assert.Equal(4L << 30, volume.AutoSizeMaximum);
            Assert.Equal("/vol/nfs7", filer.Exports["/vol/nfs7"]);
        }

        [Fact]
        public void NfsRepositoryOnTheClusterVserver()
        {
            Lab lab = new Lab();
            ElsatraDataVServer svm = lab.Svm1();

            Assert.Equal("cmnfs2", RunClean(NewNfs(lab, svm, "cmnfs2", "aggr1", 1.0 * (1L << 30))).Single().BaseObject);

            XenRef<SR> sr = lab.Sr("cmnfs2");
            Dictionary<string, string> config = PBD.get_device_config(lab.Session, SR.get_PBDs(lab.Session, sr)[0]);
            Assert.Equal(new[] { "127.0.0.32", "/cmnfs2" }, new[] { config["server"], config["serverpath"] });
            Assert.Equal(1L << 30, SR.get_record(lab.Session, sr).physical_size);
            lab.Manager.UpdateVolumes(svm);
            Assert.Equal("/cmnfs2", svm.Volumes["cmnfs2"].JunctionPath);
        }

        /// <summary>New-VscxStorageRepository for a LUN as the create wizard passes it.</summary>
        private static PowerShell NewBlock(Lab lab, ElsatraDataController controller, string name, string container, SrProtocols protocol, bool wrapper)
        {
            PowerShell ps = lab.Command("New-VscxStorageRepository", controller);
            ps.AddParameter("Name", name);
            ps.AddParameter("Container", container);
            ps.AddParameter("Preferences", Preferences());
            ps.AddParameter("VolumeOptions", VolumeOptions());
            ps.AddParameter("Size", 1.0 * (1L << 30));
            ps.AddParameter("Protocol", protocol);
            ps.AddParameter("Reserve", "none");
            if (wrapper)
            {
                ps.AddParameter("CreateVolumeWrapper");
            }
            return ps;
        }

        [Fact]
        public void IscsiRepositoryInAVolumeAndInItsOwnWrapper()
        {
            Lab lab = new Lab();
            ElsatraPhysicalFiler filer = lab.Filer7();

            RunClean(NewBlock(lab, filer, "iscsi1", "lunvol", SrProtocols.ISCSI, false));
            RunClean(NewBlock(lab, filer, "iscsi2", "aggr1", SrProtocols.ISCSI, true));

            lab.Manager.UpdateController(filer);
            PowerShell nodeName = PowerShell.Create();
            nodeName.Runspace = lab.Runspace;
            nodeName.AddCommand("Get-NaIscsiNodeName");
            nodeName.AddParameter("Controller", filer.ConnectionInfo.PSObject);
            string iqn = (string)nodeName.Invoke().Single().BaseObject;
            foreach (string path in new[] { "/vol/lunvol/iscsi1", "/vol/iscsi2/iscsi2" })
            {
                ElsatraLun lun = filer.Luns[path];
                XenRef<SR> sr = lab.Sr(path.Split('/').Last());
                Assert.Equal("lvmoiscsi", SR.get_type(lab.Session, sr));
                Dictionary<string, string> config = PBD.get_device_config(lab.Session, SR.get_PBDs(lab.Session, sr)[0]);
                Assert.Equal(lun.SerialNumber, config["serial"]);
                Assert.False(string.IsNullOrEmpty(config["SCSIid"]));
                Assert.Equal(2, SR.get_PBDs(lab.Session, sr).Count(pbd => PBD.get_currently_attached(lab.Session, pbd)));
                Assert.Equal(iqn, config["targetIQN"]);
                Assert.Equal(1L << 30, SR.get_record(lab.Session, sr).physical_size);
            }
            Assert.Equal((1L << 30) + (5L << 30), filer.Volumes["iscsi2"].TotalSize);
        }

        [Fact]
        public void FcRepositoryWithTheHostsPortNames()
        {
            Lab lab = new Lab();
            ElsatraDataVServer svm = lab.Svm1();
            List<string> wwpns = new List<string>();
            foreach (string address in new[] { "127.0.0.11", "127.0.0.12" })
            {
                foreach (string wwpn in lab.Manager.InvokeSsh(address, "root", "xenpass", "cat /sys/class/fc_host/host*/port_name").Trim().Split())
                {
                    wwpns.Add(wwpn.StartsWith("0x") ? wwpn.Substring(2) : wwpn);
                }
            }
            PowerShell ps = NewBlock(lab, svm, "fc1", "aggr1", SrProtocols.FCP, true);
            ps.AddParameter("WorldWidePortName", wwpns.ToArray());

            RunClean(ps);

            XenRef<SR> sr = lab.Sr("fc1");
            Assert.Equal("lvmohba", SR.get_type(lab.Session, sr));
            lab.Manager.UpdateLuns(svm);
            Assert.Equal(svm.Luns["/vol/fc1/fc1"].SerialNumber, PBD.get_device_config(lab.Session, SR.get_PBDs(lab.Session, sr)[0])["serial"]);
        }

        [Fact]
        public void NewRepositoryRefusesBadArguments()
        {
            Lab lab = new Lab();
            ElsatraDataVServer svm = lab.Svm1();
            List<ErrorRecord> errors;

            PowerShell growing = NewNfs(lab, svm, "nogrow", "aggr1", 1.0 * (1L << 30));
            growing.AddParameter("AutoGrow", true);
            Run(growing, out errors);
            Assert.Contains("IncrementSize and MaximumSize", Assert.Single(errors).Exception.Message);

            ElsatraAdminVServer cluster = (ElsatraAdminVServer)lab.Manager.GetControllers().Single(c => c is ElsatraAdminVServer);
            Run(NewNfs(lab, cluster, "novserver", "aggr1", 1.0 * (1L << 30)), out errors);
            Assert.Contains("vserver parameter", Assert.Single(errors).Exception.Message);

            Run(NewBlock(lab, svm, "nowwpn", "aggr1", SrProtocols.FCP, true), out errors);
            Assert.Contains("world wide port names", Assert.Single(errors).Exception.Message);

            Assert.Empty(SR.get_by_name_label(lab.Session, "nogrow").Concat(SR.get_by_name_label(lab.Session, "novserver")).Concat(SR.get_by_name_label(lab.Session, "nowwpn")));
        }

        private const string LabNfsFolder = "volumes/filer7/labnfs/9b94dbdc-39d3-46c3-9efa-06dab080983c/";

        /// <summary>Invoke-VscxStorageRepositoryDedupe as the dedupe wizard passes it; gives the volume as read after.</summary>
        private static ElsatraVolume Dedupe(Lab lab, ElsatraDataController controller, string srName, DedupeActions action, string volumeName)
        {
            PowerShell ps = lab.Command("Invoke-VscxStorageRepositoryDedupe", controller);
            ps.AddParameter("Name", srName);
            ps.AddParameter("DedupeAction", action);
            Assert.Equal(lab.Sr(srName).opaque_ref, ((XenRef<SR>)RunClean(ps).Single().BaseObject).opaque_ref);
            lab.Manager.UpdateVolume(controller, volumeName, true);
            return controller.Volumes[volumeName];
        }

        /// <summary>Puts a dedupe run in progress on a volume of the lab (runs in the lab end at once).</summary>
        private static void SetSisRunning(Lab lab, string controller, string volume)
        {
            string file = Path.Combine(lab.Folder, "storage.json");
            JObject storage = JObject.Parse(File.ReadAllText(file));
            storage["controllers"].Single(c => (string)c["name"] == controller)["volumes"].Single(v => (string)v["name"] == volume)["sis"]["status"] = "active";
            File.WriteAllText(file, storage.ToString());
        }

        [Fact]
        public void DedupeOfTheNfsRepositoryVolume()
        {
            Lab lab = new Lab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            // The guest has written the same data twice before dedupe is turned on.
            File.Copy(Path.Combine(lab.Folder, LabNfsFolder + "e28f5879-1546-4896-8400-6efab2356d3d.vhd"), Path.Combine(lab.Folder, "volumes/filer7/labnfs/copy.img"));

            Assert.True(Dedupe(lab, filer, "labnfs", DedupeActions.ENABLE, "labnfs").IsSisEnabled);
            ElsatraVolume started = Dedupe(lab, filer, "labnfs", DedupeActions.START, "labnfs");
            Assert.True(started.LastSisEndDate > DateTime.Now.AddDays(-1));
            Assert.Equal(0, started.SisSavedSize);
            Assert.Equal(4096, Dedupe(lab, filer, "labnfs", DedupeActions.SCAN, "labnfs").SisSavedSize);

            SetSisRunning(lab, "filer7", "labnfs");
            Assert.Equal(ElsatraVolume.SisStatuses.IDLE, Dedupe(lab, filer, "labnfs", DedupeActions.STOP, "labnfs").SisStatus);
            SetSisRunning(lab, "filer7", "labnfs");
            ElsatraVolume disabled = Dedupe(lab, filer, "labnfs", DedupeActions.DISABLE, "labnfs");
            Assert.False(disabled.IsSisEnabled);
            Assert.Equal(ElsatraVolume.SisStatuses.IDLE, disabled.SisStatus);
        }

        [Fact]
        public void DedupeOfALunsVolume()
        {
            Lab lab = new Lab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            RunClean(NewBlock(lab, filer, "iscsi1", "lunvol", SrProtocols.ISCSI, false));

            ElsatraVolume started = Dedupe(lab, filer, "iscsi1", DedupeActions.START, "lunvol");
            Assert.True(started.IsSisEnabled);
            Assert.True(started.LastSisEndDate > DateTime.Now.AddDays(-1));
            Assert.False(Dedupe(lab, filer, "iscsi1", DedupeActions.DISABLE, "lunvol").IsSisEnabled);
        }

        [Fact]
        public void DedupeOnTheClusterWithoutTheSisLicence()
        {
            Lab lab = new Lab();
            ElsatraDataVServer svm = lab.Svm1();
            ElsatraAdminVServer cluster = (ElsatraAdminVServer)lab.Manager.GetControllers().Single(c => c is ElsatraAdminVServer);
            RunClean(NewNfs(lab, svm, "cmnfs2", "aggr1", 1.0 * (1L << 30)));
            Assert.DoesNotContain("a_sis", cluster.Licenses);

            Assert.False(Dedupe(lab, svm, "cmnfs2", DedupeActions.DISABLE, "cmnfs2").IsSisEnabled);
            ElsatraVolume started = Dedupe(lab, svm, "cmnfs2", DedupeActions.START, "cmnfs2");
            Assert.True(started.IsSisEnabled);
            Assert.True(started.LastSisEndDate > DateTime.Now.AddDays(-1));

            List<ErrorRecord> errors;
            PowerShell ps = lab.Command("Invoke-VscxStorageRepositoryDedupe", cluster);
            ps.AddParameter("Name", "cmnfs2");
            ps.AddParameter("DedupeAction", DedupeActions.START);
            Run(ps, out errors);
            Assert.Contains("vserver parameter", Assert.Single(errors).Exception.Message);
        }

        /// <summary>Set-VscxStorageRepositorySize as the resize wizard passes it.</summary>
        private static PowerShell Resize(Lab lab, ElsatraDataController controller, string srName, long newSize)
        {
            PowerShell ps = lab.Command("Set-VscxStorageRepositorySize", controller);
            ps.AddParameter("Name", srName);
            ps.AddParameter("NewSize", newSize);
            return ps;
        }

        [Fact]
        public void NfsRepositoryIsResizedAndBlockRepositoryRefused()
        {
            Lab lab = new Lab();
            ElsatraPhysicalFiler filer = lab.Filer7();

            Assert.Equal(lab.Sr("labnfs").opaque_ref, ((XenRef<SR>)RunClean(Resize(lab, filer, "labnfs", 20L << 30)).Single().BaseObject).opaque_ref);
            Assert.Equal(20L << 30, SR.get_record(lab.Session, lab.Sr("labnfs")).physical_size);
            lab.Manager.UpdateVolume(filer, "labnfs");
            Assert.Equal(20L << 30, filer.Volumes["labnfs"].TotalSize);

            RunClean(NewBlock(lab, filer, "iscsi1", "lunvol", SrProtocols.ISCSI, false));
            List<ErrorRecord> errors;
            Assert.Empty(Run(Resize(lab, filer, "iscsi1", 2L << 30), out errors));
            Assert.Equal("lvmoiscsi SR resize is currently not supported.", Assert.Single(errors).Exception.Message);
            lab.Manager.UpdateLuns(filer);
            Assert.Equal(1L << 30, filer.Luns["/vol/lunvol/iscsi1"].TotalSize);
        }

        /// <summary>Remove-VscxStorageRepository as the destroy wizard passes it.</summary>
        private static PowerShell Remove(Lab lab, ElsatraDataController controller, string srName, Hashtable preferences)
        {
            PowerShell ps = lab.Command("Remove-VscxStorageRepository", controller);
            ps.AddParameter("Name", srName);
            ps.AddParameter("Preferences", preferences);
            ps.AddParameter("Confirm", false);
            return ps;
        }

        [Fact]
        public void NfsRepositoryIsRemovedWithItsVmAndVolume()
        {
            Lab lab = new Lab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            XenRef<VM> vm = VM.get_by_uuid(lab.Session, LabVmUuid);
            XenRef<Task> start = VM.async_start(lab.Session, vm, false, true);
            Assert.Equal(task_status_type.success, Task.get_status(lab.Session, start));
            List<XenRef<PBD>> pbds = SR.get_PBDs(lab.Session, lab.Sr("labnfs"));

            Assert.Empty(RunClean(Remove(lab, filer, "labnfs", Preferences())));

            Assert.Empty(VM.get_by_name_label(lab.Session, "labvm"));
            Assert.Empty(SR.get_by_name_label(lab.Session, "labnfs"));
            Assert.Throws<Failure>(() => PBD.get_currently_attached(lab.Session, pbds[0]));
            lab.Manager.UpdateVolumes(filer);
            Assert.DoesNotContain("labnfs", filer.Volumes.Keys);

            List<ErrorRecord> errors;
            Run(Remove(lab, filer, "labnfs", Preferences()), out errors);
            Assert.Equal("No storage repository with name label labnfs exists", Assert.Single(errors).Exception.Message);
        }

        [Fact]
        public void BlockRepositoriesAreRemovedAndTheirLunsOfflinedOrDestroyed()
        {
            Lab lab = new Lab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            RunClean(NewBlock(lab, filer, "iscsi1", "lunvol", SrProtocols.ISCSI, false));
            RunClean(NewBlock(lab, filer, "iscsi2", "aggr1", SrProtocols.ISCSI, true));
            Hashtable offline = Preferences();
            offline["only_offline"] = true;
            Hashtable lastLun = Preferences();
            lastLun["destroy_volume_if_last_lun"] = true;

            RunClean(Remove(lab, filer, "iscsi1", offline));
            RunClean(Remove(lab, filer, "iscsi2", lastLun));

            Assert.Empty(SR.get_by_name_label(lab.Session, "iscsi1").Concat(SR.get_by_name_label(lab.Session, "iscsi2")));
            lab.Manager.UpdateController(filer);
            Assert.False(filer.Luns["/vol/lunvol/iscsi1"].Online);
            Assert.DoesNotContain("/vol/iscsi2/iscsi2", filer.Luns.Keys);
            Assert.DoesNotContain("iscsi2", filer.Volumes.Keys);
            Assert.Contains("lunvol", filer.Volumes.Keys);
        }

        /// <summary>A spec cmdlet in the VSCX runspace with its parameters given as name, value, ...</summary>
        private static PowerShell SpecCommand(Lab lab, string name, object[] parameters)
        {
            PowerShell ps = PowerShell.Create();
            ps.Runspace = lab.Runspace;
            ps.AddCommand(name);
            for (int i = 0; i < parameters.Length; i += 2)
            {
                ps.AddParameter((string)parameters[i], parameters[i + 1]);
            }
            return ps;
        }

        private static List<T> Spec<T>(Lab lab, string name, params object[] parameters)
        {
            return RunClean(SpecCommand(lab, name, parameters)).Select(o => (T)o.BaseObject).ToList();
        }

        /// <summary>The one error a spec cmdlet writes, with no output.</summary>
        private static string SpecError(Lab lab, string name, params object[] parameters)
        {
            List<ErrorRecord> errors;
            Assert.Empty(Run(SpecCommand(lab, name, parameters), out errors));
            return Assert.Single(errors).Exception.Message;
        }

        /// <summary>
        /// Clones of the seed's halted VM made with New-VscxVirtualMachineClone as the clone wizard passes it, from
        /// specs made by the spec cmdlets; gives the SR each clone's disks are on, by clone name.
        /// </summary>
        private static Dictionary<string, string> Clone(Lab lab, int count, StorageRepositorySpec destination)
        {
            ElsatraPhysicalFiler filer = lab.Filer7();
            VmSpec[] vms = Spec<VmSpec>(lab, "New-VscxVmSpec", "Count", count, "Prefix", "clone").ToArray();
            CloneSpec spec = Spec<CloneSpec>(lab, "New-VscxCloneSpec", "Name", "labvm", "XenSession", lab.Session,
                "VmSpec", vms, "DestinationStorageRepositorySpec", destination).Single();
            PowerShell ps = lab.Command("New-VscxVirtualMachineClone", filer);
            ps.AddParameter("CloneSpec", spec);
            ps.AddParameter("Preferences", Preferences());
            ps.AddParameter("PreferredIPAddress", filer.UsableInterfaces.Keys.ToArray());

            Assert.Equal(vms.Select(v => v.Name), RunClean(ps).Select(o => (string)o.BaseObject));
            Assert.Contains("Cloning virtual hard disks", ps.Streams.Progress.Select(p => p.StatusDescription));

            Dictionary<string, string> srs = new Dictionary<string, string>();
            foreach (VmSpec vm in vms)
            {
                XenRef<VM> clone = VM.get_by_name_label(lab.Session, vm.Name).Single();
                List<XenRef<VDI>> disks = VM.get_VBDs(lab.Session, clone).Where(b => VBD.get_type(lab.Session, b) == vbd_type.Disk)
                    .Select(b => VBD.get_VDI(lab.Session, b)).ToList();
                Assert.Equal(new[] { vm.Name + " 0", vm.Name + " 1" }, disks.Select(d => VDI.get_name_label(lab.Session, d)));
                srs[vm.Name] = SR.get_name_label(lab.Session, disks.Select(d => VDI.get_SR(lab.Session, d).opaque_ref).Distinct().Single());
                Assert.Single(VM.get_VIFs(lab.Session, clone));
            }
            return srs;
        }

        [Fact]
        public void VmIsClonedOntoTheExistingRepository()
        {
            Lab lab = new Lab();
            StorageRepositorySpec destination = Spec<StorageRepositorySpec>(lab, "New-VscxStorageRepositorySpec", "Name", "labnfs", "XenSession", lab.Session).Single();

            Assert.Equal(new[] { "labnfs", "labnfs" }, Clone(lab, 2, destination).Values);
            Assert.Equal(6, SR.get_VDIs(lab.Session, lab.Sr("labnfs")).Count);
        }

        [Fact]
        public void VmIsClonedOntoOneNewRepository()
        {
            Lab lab = new Lab();
            StorageRepositorySpec destination = Spec<StorageRepositorySpec>(lab, "New-VscxStorageRepositorySpec",
                "Name", "clonesr", "Container", "aggr1", "Size", "2g").Single();

            Assert.Equal(new[] { "clonesr", "clonesr" }, Clone(lab, 2, destination).Values);
            Assert.Equal(2L << 30, SR.get_record(lab.Session, lab.Sr("clonesr")).physical_size);
        }

        [Fact]
        public void VmIsClonedOntoNewRepositoriesFromAGoldVolume()
        {
            Lab lab = new Lab();
            StorageRepositorySpec destination = Spec<StorageRepositorySpec>(lab, "New-VscxStorageRepositorySpec",
                "GoldVolumeName", "gold", "StorageRepositoryCloneName", new[] { "srA", "srB" }, "Container", "aggr1", "Size", "2g").Single();

            Assert.Equal(new[] { "srA", "srB", "srB" }, Clone(lab, 3, destination).Values);
            Assert.Empty(SR.get_by_name_label(lab.Session, "gold"));
            ElsatraPhysicalFiler filer = lab.Filer7();
            Assert.Equal("gold", filer.Volumes["srA"].ParentVolumeName);
        }

        [Fact]
        public void SpecsAndClonesRefuseBadArguments()
        {
            Lab lab = new Lab();
            Assert.Equal("Number must be a positive number", SpecError(lab, "New-VscxVmSpec", "Count", 0));
            Assert.Equal("No VM with name label novm exists", SpecError(lab, "New-VscxCloneSpec", "Name", "novm", "XenSession", lab.Session,
                "VmSpec", new[] { new VmSpec("clone1", false) }, "DestinationStorageRepositorySpec", new StorageRepositorySpec(lab.Sr("labnfs"))));
            Assert.Contains("IncrementSize and MaximumSize", SpecError(lab, "New-VscxStorageRepositorySpec", "Name", "clonesr", "Container", "aggr1", "Size", "2g", "AutoGrow", true));

            XenRef<VM> vm = VM.get_by_uuid(lab.Session, LabVmUuid);
            Task.get_status(lab.Session, VM.async_start(lab.Session, vm, false, true));
            PowerShell ps = lab.Command("New-VscxVirtualMachineClone", lab.Filer7());
            ps.AddParameter("CloneSpec", new CloneSpec(vm, new Dictionary<string, VmSpec> { { "clone1", new VmSpec("clone1", false) } }, new StorageRepositorySpec(lab.Sr("labnfs"))));
            ps.AddParameter("Preferences", Preferences());
            List<ErrorRecord> errors;
            Run(ps, out errors);
            Assert.Equal("Cannot clone a powered on VM.", Assert.Single(errors).Exception.Message);
            Assert.Empty(VM.get_by_name_label(lab.Session, "clone1"));
        }
    }
}
