using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using AlbeZo;
using AlbeZo.data;
using XenAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The controller manager (002) as the program builds it, on the lab's storage controllers: its
    /// scripts run through the PowerShell engine stand-in and the storage toolkit stand-in.
    /// </summary>
    public class ControllerTests
    {
        private static ControllerManager NewManager()
        {
            return new OfftapFactory(new OfftapPreferences(), null).ControllerManager;
        }

        /// <summary>A connection as the controller wizard makes one: address, login, port 0, HTTP, 30 s.</summary>
        private static ElsatraConnectionInfo Connection(string address, string user, string password)
        {
            return new ElsatraConnectionInfo(address, user, password, 0, false, 30000);
        }

        /// <summary>The passthrough the Vscx cmdlets use, over the controller manager's own accessor.</summary>
        private static ControllerUtilPassthrough Passthrough()
        {
            Type accessor = typeof(ControllerManager).Assembly.GetType("AlbeZo.PowerShellPipelineAccessor");
            return new ControllerUtilPassthrough((IPowerShellAccessor)Activator.CreateInstance(accessor, true));
        }

        [Fact]
        public void SevenModeControllerIsReadWithItsVfilerAndStorage()
        {
            TestLab.Create();
            ElsatraPhysicalFiler filer = (ElsatraPhysicalFiler)NewManager().AddConnection(Connection("127.0.0.21", "root", "filerpass"));

            Assert.Equal("filer7", filer.Name);
            Assert.Equal(new[] { "a_sis", "fcp", "flex_clone", "iscsi", "multistore", "nfs", "snapmirror" }, filer.Licenses.OrderBy(l => l));
            Assert.Equal(new[] { "aggr0", "aggr1" }, filer.Aggregates.Keys.OrderBy(a => a));
            Assert.Equal(new[] { "labnfs", "lunvol", "vol0" }, filer.UsableVolumes.Keys.OrderBy(v => v));
            Assert.Equal(10L << 30, filer.Volumes["labnfs"].TotalSize);
            Assert.Equal(8192, filer.Volumes["labnfs"].UsedSize);
            Assert.Equal("hP7Qk2WvLm4X", filer.Luns["/vol/lunvol/lun0"].SerialNumber);
            Assert.Equal(new[] { "127.0.0.21", "127.0.0.23" }, filer.Interfaces.Keys.OrderBy(i => i));
            Assert.Equal("/vol/labnfs", filer.Exports["/vol/labnfs"]);

            ElsatraVFiler vfiler = filer.VFilers["vfiler1"];
            Assert.Equal("127.0.0.22", vfiler.ConnectionInfo.ConnectIpAddress);
            Assert.Equal(new[] { "vfiler1_root" }, vfiler.Volumes.Keys);
            Assert.Equal(new[] { "127.0.0.22" }, vfiler.Interfaces.Keys);
        }

        [Fact]
        public void ClusterControllerIsReadWithItsDataVserver()
        {
            TestLab.Create();
            ElsatraAdminVServer cluster = (ElsatraAdminVServer)NewManager().AddConnection(Connection("127.0.0.31", "admin", "clusterpass"));

            Assert.Equal("cluster1", cluster.Name);
            Assert.Equal("3a9c5e7b-7f89-11e4-9b1c-00a098abcdef", cluster.Id);
            Assert.DoesNotContain("a_sis", cluster.Licenses);
            Assert.Contains("nfs", cluster.Licenses);
            Assert.Equal(new[] { "cluster1-01" }, cluster.NodeVServers.Values.Select(n => n.Name));

            ElsatraDataVServer svm = cluster.DataVServers["svm1"];
            Assert.Equal("cluster1-01", svm.Aggregates["aggr1"].HomeNodeName);
            Assert.Equal(new[] { "cmluns", "cmnfs", "svm1_root" }, svm.Volumes.Keys.OrderBy(v => v));
            Assert.Equal("/cmnfs", svm.Volumes["cmnfs"].JunctionPath);
            Assert.Equal("80AjK+4bRq2Z", svm.Luns["/vol/cmluns/lun0"].SerialNumber);
            Assert.Equal(new[] { "127.0.0.32", "svm1_fc1" }, svm.Interfaces.Keys.OrderBy(i => i));
            Assert.True(svm.IsNfsEnabled && svm.IsIscsiEnabled && svm.IsFcpEnabled);
        }

        [Fact]
        public void WrongPasswordOrNodeAddressIsRefused()
        {
            TestLab.Create();
            ControllerManager manager = NewManager();

            RuntimeException refused = Assert.Throws<RuntimeException>(() => manager.ConnectivityChecker.verifyConnectivity(Connection("127.0.0.21", "root", "wrong")));
            Assert.Equal("NaAuthException", refused.ErrorRecord.Exception.GetType().Name);
            Assert.Null(manager.AddConnection(Connection("127.0.0.31", "admin", "wrong")));
            Assert.Null(manager.AddConnection(Connection("127.0.0.33", "admin", "clusterpass")));
            Assert.Empty(manager.GetControllers());
        }

        [Fact]
        public void ControllersAreSavedAndLoadedByANewManager()
        {
            TestLab.Create();
            ElsatraController filer = NewManager().AddConnection(Connection("127.0.0.21", "root", "filerpass"));

            ControllerManager loaded = NewManager();
            ElsatraPhysicalFiler again = (ElsatraPhysicalFiler)loaded.GetController(filer.Id);
            Assert.Equal("filer7", again.Name);
            Assert.Equal("NaController", again.ConnectionInfo.PSObject.GetType().Name);
            loaded.UpdateVolumes(again);
            Assert.Contains("labnfs", again.Volumes.Keys);
        }

        [Fact]
        public void DiscoveryFindsTheLabControllers()
        {
            TestLab.Create();
            Assert.Equal(new[] { "127.0.0.21", "127.0.0.31" },
                NewManager().DiscoverControllers("127.0.0.1", "127.0.0.254", false, 1000).Select(c => c.ConnectIpAddress));
        }

        [Fact]
        public void VolumeCreatedAndResizedOnTheVserverIsSeenByUpdate()
        {
            TestLab.Create();
            ControllerManager manager = NewManager();
            ElsatraDataVServer svm = ((ElsatraAdminVServer)manager.AddConnection(Connection("127.0.0.31", "admin", "clusterpass"))).DataVServers["svm1"];
            ControllerUtilPassthrough passthrough = Passthrough();
            object controller = svm.ConnectionInfo.PSObject;

            passthrough.CreateVolume(controller, "newvol", "aggr1", "2g", "volume");
            passthrough.SetVolumeSnapReserve(controller, "newvol", 0);
            manager.UpdateVolumes(svm);
            Assert.Equal(2L << 30, svm.Volumes["newvol"].TotalSize);
            Assert.Equal("/newvol", svm.Volumes["newvol"].JunctionPath);

            passthrough.ResizeVolume(controller, "newvol", "3g");
            manager.UpdateVolume(svm, "newvol");
            Assert.Equal(3L << 30, svm.Volumes["newvol"].TotalSize);

            RuntimeException full = Assert.Throws<RuntimeException>(() => passthrough.CreateVolume(controller, "hugevol", "aggr1", "10t", "volume"));
            Assert.Equal("NaApiFailedException", full.ErrorRecord.Exception.GetType().Name);
        }

        [Fact]
        public void DedupeEnabledAndStartedIsSeenByUpdate()
        {
            TestLab.Create();
            ControllerManager manager = NewManager();
            ElsatraPhysicalFiler filer = (ElsatraPhysicalFiler)manager.AddConnection(Connection("127.0.0.21", "root", "filerpass"));
            ControllerUtilPassthrough passthrough = Passthrough();
            object controller = filer.ConnectionInfo.PSObject;
            const string disks = "/vol/labnfs/9b94dbdc-39d3-46c3-9efa-06dab080983c/";

            passthrough.SisClone(controller, disks + "e28f5879-1546-4896-8400-6efab2356d3d.vhd", disks + "copy.vhd", true);
            passthrough.EnableSis(controller, "labnfs");
            passthrough.StartSis(controller, "labnfs");
            manager.UpdateVolume(filer, "labnfs", true);

            ElsatraVolume volume = filer.Volumes["labnfs"];
            Assert.True(volume.IsSisEnabled);
            Assert.Equal(4096, volume.SisSavedSize);
            Assert.Equal(8192, volume.UsedSize);
            Assert.True(volume.LastSisEndDate > DateTime.Now.AddDays(-1));
        }
    
        [Fact]
        public void NfsStorageRepositoryTakesItsSizeAndDisksFromTheVolume()
        {
            TestLab.Create();
            Session session = new Session("https://127.0.0.11/", "OpaqueRef:3913767b-690b-49d1-9d5b-3e178f9def9c");
            ControllerManager manager = NewManager();
            ElsatraPhysicalFiler filer = (ElsatraPhysicalFiler)manager.AddConnection(Connection("127.0.0.21", "root", "filerpass"));
            ControllerUtilPassthrough passthrough = Passthrough();
            XenRef<SR> sr = SR.get_by_uuid(session, "9b94dbdc-39d3-46c3-9efa-06dab080983c");

            Dictionary<string, string> config = Chronophasia.StorageRepositoryUtil.GetSRDeviceConfig(session, sr);
            Assert.True(filer.Owns(config["server"], config["serverPath"]));

            passthrough.ResizeVolume(filer.ConnectionInfo.PSObject, "labnfs", "20g");
            passthrough.DeleteFile(filer.ConnectionInfo.PSObject, "/vol/labnfs/9b94dbdc-39d3-46c3-9efa-06dab080983c/f18ea221-29b8-490e-9e34-067f4596c5fe.vhd");
            SR.scan(session, sr);
            manager.UpdateVolume(filer, "labnfs");

            SR record = SR.get_record(session, sr);
            Assert.Equal(20L << 30, record.physical_size);
            Assert.Equal(filer.Volumes["labnfs"].TotalSize, record.physical_size);
            Assert.Equal(filer.Volumes["labnfs"].UsedSize, record.physical_utilisation);
            Assert.Equal(new[] { "e28f5879-1546-4896-8400-6efab2356d3d" }, SR.get_VDIs(session, sr).Select(v => VDI.get_location(session, v)));
            Assert.Equal("labvm", Assert.Single(Chronophasia.StorageRepositoryUtil.FindVMsInStorageRepository(session, sr)).Name);
        }
    }
}
