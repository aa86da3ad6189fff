using System.Collections.Generic;
using System.IO;
using System.Linq;
using Chronophasia;
using Chronophasia.data;
using XenAPI;
using Xunit;

namespace Tests
{
    /// <summary>001's hypervisor helpers on the seed pool, with a session made as the start command makes it.</summary>
    public class ChronophasiaTests
    {
        private const string SeedSessionRef = "OpaqueRef:3913767b-690b-49d1-9d5b-3e178f9def9c";
        private const string LabNfsUuid = "9b94dbdc-39d3-46c3-9efa-06dab080983c";

        private static Session StartSession()
        {
            TestLab.Create();
            return new Session("https://127.0.0.11/", SeedSessionRef);
        }

        [Fact]
        public void GetXenHostsReadsThePoolAndGivesBackSavedCredentials()
        {
            Session session = StartSession();

            IDictionary<string, XenHost> hosts = HostUtil.GetXenHosts(session);

            Assert.Equal(new[] { "xenhost1", "xenhost2" }, hosts.Keys.OrderBy(k => k));
            XenHost master = hosts["xenhost1"];
            Assert.True(master.Master);
            Assert.False(hosts["xenhost2"].Master);
            Assert.Equal("127.0.0.11", master.Address);
            Assert.Equal("8.2.1", master.Version);
            Assert.Equal(8, master.CpuCount);
            Assert.Equal(68719476736L, master.Memory);
            StorageRepository sr = Assert.Single(master.StorageRepositories);
            Assert.Equal(new[] { "labnfs", "nfs", "127.0.0.21", "/vol/labnfs" },
                new[] { sr.Name, sr.Type, sr.MountServer, sr.MountPath });

            master.Username = "root";
            master.Password = "xenpass";
            HostUtil.UpdateHost(master);
            XenHost again = HostUtil.GetXenHosts(session)["xenhost1"];

            Assert.Equal("root", again.Username);
            Assert.Equal("xenpass", again.Password);
            Assert.NotEmpty(Directory.GetFiles(System.Environment.GetEnvironmentVariable("HOME"), "*hosts.dat",
                SearchOption.AllDirectories));
        }

        [Fact]
        public void GetSRDeviceConfigGivesTheNfsServerAndPath()
        {
            Session session = StartSession();

            Dictionary<string, string> config =
                StorageRepositoryUtil.GetSRDeviceConfig(session, SR.get_by_uuid(session, LabNfsUuid));

            Assert.Equal("127.0.0.21", config["server"]);
            Assert.Equal("/vol/labnfs", config["serverPath"]);
        }

        [Fact]
        public void GetSRDeviceConfigGivesABlockSrsConfigWithItsSerial()
        {
            Session session = StartSession();
            XenRef<SR> sr = SR.create(session, null,
                new Dictionary<string, string> { { "target", "127.0.0.21" }, { "SCSIid", "360a98000685037516b3257764c6d3458" }, { "serial", "hP7Qk2WvLm4X" } },
                0, "labiscsi", "", "lvmoiscsi", null, true, null);

            Dictionary<string, string> config = StorageRepositoryUtil.GetSRDeviceConfig(session, sr);

            Assert.Equal("hP7Qk2WvLm4X", config["serial"]);
        }

        [Fact]
        public void GetSRDeviceConfigOfADestroyedSrIsNull()
        {
            Session session = StartSession();
            XenRef<SR> sr = SR.get_by_uuid(session, LabNfsUuid);
            foreach (XenRef<PBD> pbd in SR.get_PBDs(session, sr))
            {
                PBD.unplug(session, pbd);
            }
            SR.destroy(session, sr);

            Assert.Null(StorageRepositoryUtil.GetSRDeviceConfig(session, sr));
        }

        [Fact]
        public void FindVMsInStorageRepositoryGivesEachVmOnce()
        {
            Session session = StartSession();

            List<VirtualMachine> vms =
                StorageRepositoryUtil.FindVMsInStorageRepository(session, SR.get_by_uuid(session, LabNfsUuid));

            VirtualMachine vm = Assert.Single(vms);
            Assert.Equal("labvm", vm.Name);
            Assert.Equal(vm_power_state.Halted, vm.PowerState);
        }
    }
}
