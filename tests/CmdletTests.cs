/*
 * Exercises the Vscx cmdlets through PowerShell objects that GuiLab builds (NewSr, Command)
 * against a fresh lab in each test, then checks the result in XenAPI and in the controller's
 * refreshed volumes, LUNs and exports. Successful runs go through GuiLab.RunClean, while error
 * paths go through Run, which hands back the error stream so a test can demand exactly one error
 * record and check its message. Spec cmdlets are built by SpecCommand in the program's runspace,
 * and their outputs are passed into New-VscxVirtualMachineClone. The last test runs the module in
 * a separate pwsh process while the process from StartHostSsh runs, and it always stops that
 * process afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using AlbeZo.data;
using Quatero.Cmdlets;
using Quatero.Cmdlets.spec;
using VSC.Properties;
using XenAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Vscx cmdlets (003) in the program's runspace with the parameters the wizards pass, on a temp lab: the
    /// branches and error paths that the wizards' own tests do not take (a 7-mode NFS SR with the saved
    /// preferences, FC on the vserver, dedupe of a running volume and on the cluster, a running VM's SR removed,
    /// clones onto new SRs from a gold volume, the arguments the cmdlets refuse).
    /// </summary>
    public class CmdletTests
    {
        /// <summary>Runs the command; the errors it wrote are returned with the output.</summary>
        private static Collection<PSObject> Run(PowerShell ps, out List<ErrorRecord> errors)
        {
            // Errors written to the error stream do not make Invoke throw, so the output is
            // returned as is and the test reads the errors from the stream afterwards.
            Collection<PSObject> output = ps.Invoke();
            // The errors are copied into a list here, so callers get a snapshot taken right after
            // this invocation.
            errors = ps.Streams.Error.ToList();
            return output;
        }

        [Fact]
        public void NfsRepositoryOnTheSevenModeControllerTakesTheSavedPreferences()
        {
            GuiLab lab = new GuiLab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            // The preferences are saved before the command is built and run, because the volume
            // assertions below expect a 20% snapshot reserve, dedupe off and nosnap "off", none of
            // which the command passes itself.
            Settings.Default.volume_snap_reserve = 20;
            Settings.Default.volume_sis_enable = false;
            Settings.Default.nosnap = "off";
            Settings.Default.Save();
            try
            {
                // Sizes are in bytes: 2.0 * (1L << 30) is 2147483648, or 2 GB.
                PowerShell ps = lab.NewSr(filer, "nfs7", "aggr1", SrProtocols.NFS, 2.0 * (1L << 30));
                // AutoGrow needs Increment and MaxSize as well. The bad-arguments test shows that
                // AutoGrow on its own is refused with an "IncrementSize and MaximumSize" error.
                ps.AddParameter("AutoGrow", true);
                ps.AddParameter("Increment", 1.0 * (1L << 30));
                ps.AddParameter("MaxSize", 4.0 * (1L << 30));

                // The command's only output is the new SR's name label.
                Assert.Equal("nfs7", GuiLab.RunClean(ps).Single().BaseObject);
            }
            finally
            {
                // Reset runs in finally so that a failed run still restores the default
                // preferences, and later tests in the same process do not build volumes with these
                // values.
                Settings.Default.Reset();
            }

            XenRef<SR> sr = SR.get_by_name_label(lab.Session, "nfs7").Single();
            // Two attached PBDs are expected, which shows the SR was plugged as well as created.
            Assert.Equal(2, SR.get_PBDs(lab.Session, sr).Count(pbd => PBD.get_currently_attached(lab.Session, pbd)));
            // The controller and volume objects are cached, so they are read again before their
            // properties are checked against what the filer now holds.
            GuiLab.Manager.UpdateController(filer);
            GuiLab.Manager.UpdateVolume(filer, "nfs7", true);
            ElsatraVolume volume = filer.Volumes["nfs7"];
            // With the 20% snapshot reserve the volume, and so the SR, offers 80% of the 2 GB asked for.
            Assert.Equal((long)Math.Ceiling(0.8 * (2L << 30)), volume.TotalSize);
            // The SR's physical size must match the volume's reduced size. With 2147483648 asked
            // for, 0.8 of it is 1717986918.4, which rounds up to 1717986919.
            Assert.Equal(volume.TotalSize, SR.get_record(lab.Session, sr).physical_size);
            Assert.False(volume.IsSisEnabled);
            Assert.Equal(20, volume.SnapshotReservePercentage);
            // nosnap is read from the lab's stored volume record rather than from ElsatraVolume.
            Assert.Equal("off", (string)lab.Volume("filer7", "nfs7")["options"]["nosnap"]);
            Assert.Equal(0, volume.FractionalReservePercentage);
            Assert.True(volume.IsAutoSizeEnabled);
            // 4L << 30 is 4294967296, the MaxSize passed above.
            Assert.Equal(4L << 30, volume.AutoSizeMaximum);
            Assert.Equal("/vol/nfs7", filer.Exports["/vol/nfs7"]);
        }

        [Fact]
        public void FcRepositoryOnTheVserverWithTheHostsPortNames()
        {
            GuiLab lab = new GuiLab();
            ElsatraDataVServer svm = lab.Cluster1().DataVServers["svm1"];
            List<string> wwpns = new List<string>();
            foreach (string address in new[] { "127.0.0.11", "127.0.0.12" })
            {
                // Trim and then Split() with no arguments give one token per whitespace-separated
                // port name, across every fc_host on the host.
                foreach (string wwpn in GuiLab.Manager.InvokeSsh(address, "root", "xenpass", "cat /sys/class/fc_host/host*/port_name").Trim().Split())
                {
                    // A leading "0x" is removed, so the names are passed as bare hex.
                    wwpns.Add(wwpn.StartsWith("0x") ? wwpn.Substring(2) : wwpn);
                }
            }
            PowerShell ps = lab.NewSr(svm, "fc1", "aggr1", SrProtocols.FCP, 1L << 30, true);
            ps.AddParameter("WorldWidePortName", wwpns.ToArray());

            GuiLab.RunClean(ps);

            XenRef<SR> sr = SR.get_by_name_label(lab.Session, "fc1").Single();
            // lvmohba is the XenServer SR type for LVM over a hardware HBA, which confirms that
            // FCP was mapped to that driver.
            Assert.Equal("lvmohba", SR.get_type(lab.Session, sr));
            // The LUN list is cached, so it is read again before the new LUN's serial number is
            // looked up.
            GuiLab.Manager.UpdateLuns(svm);
            // The SR is tied to its LUN through the first PBD's device_config "serial" entry,
            // which must equal the serial number of /vol/fc1/fc1.
            Assert.Equal(svm.Luns["/vol/fc1/fc1"].SerialNumber, PBD.get_device_config(lab.Session, SR.get_PBDs(lab.Session, sr)[0])["serial"]);
        }

        [Fact]
        public void NewRepositoryRefusesBadArguments()
        {
            GuiLab lab = new GuiLab();
            ElsatraAdminVServer cluster = lab.Cluster1();
            ElsatraDataVServer svm = cluster.DataVServers["svm1"];
            List<ErrorRecord> errors;

            // Each case below leaves out one thing the command needs: increment and maximum sizes
            // when growing, a vserver when run on the cluster admin, and port names for FCP.
            PowerShell growing = lab.NewSr(svm, "nogrow", "aggr1", SrProtocols.NFS, 1L << 30);
            growing.AddParameter("AutoGrow", true);
            Run(growing, out errors);
            Assert.Contains("IncrementSize and MaximumSize", Assert.Single(errors).Exception.Message);

            // The cluster admin is given here in place of svm1, so the command asks for a vserver.
            Run(lab.NewSr(cluster, "novserver", "aggr1", SrProtocols.NFS, 1L << 30), out errors);
            Assert.Contains("vserver parameter", Assert.Single(errors).Exception.Message);

            Run(lab.NewSr(svm, "nowwpn", "aggr1", SrProtocols.FCP, 1L << 30, true), out errors);
            Assert.Contains("world wide port names", Assert.Single(errors).Exception.Message);

            // None of the three refused names may leave an SR behind.
            Assert.Empty(SR.get_by_name_label(lab.Session, "nogrow").Concat(SR.get_by_name_label(lab.Session, "novserver")).Concat(SR.get_by_name_label(lab.Session, "nowwpn")));
        }

        /// <summary>Invoke-VscxStorageRepositoryDedupe as the dedupe wizard passes it; gives the volume as read after.</summary>
        private static ElsatraVolume Dedupe(GuiLab lab, ElsatraDataController controller, string srName, DedupeActions action, string volumeName)
        {
            // The command is bound to the given controller. In the cluster test, binding it to the
            // admin vserver in place of svm1 is what triggers the vserver error.
            PowerShell ps = lab.Command("Invoke-VscxStorageRepositoryDedupe", controller);
            ps.AddParameter("Name", srName);
            ps.AddParameter("DedupeAction", action);
            // The output is the SR's reference. It is compared by its opaque_ref string with the
            // SR found by name, not as a XenRef object.
            Assert.Equal(SR.get_by_name_label(lab.Session, srName).Single().opaque_ref, ((XenRef<SR>)GuiLab.RunClean(ps).Single().BaseObject).opaque_ref);
            // The volume is read again so that the dedupe state after the action is returned, not
            // the cached state.
            GuiLab.Manager.UpdateVolume(controller, volumeName, true);
            return controller.Volumes[volumeName];
        }

        [Fact]
        public void DedupeOfARunningVolumeIsStoppedBeforeItIsDisabled()
        {
            GuiLab lab = new GuiLab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            // Dedupe is enabled first, and then the lab marks it as running, so that DISABLE meets
            // a running dedupe.
            Assert.True(Dedupe(lab, filer, "labnfs", DedupeActions.ENABLE, "labnfs").IsSisEnabled);
            lab.SetSisRunning("filer7", "labnfs");

            ElsatraVolume disabled = Dedupe(lab, filer, "labnfs", DedupeActions.DISABLE, "labnfs");

            Assert.False(disabled.IsSisEnabled);
            // An IDLE status together with IsSisEnabled false shows the running dedupe was
            // stopped, not just switched off.
            Assert.Equal(ElsatraVolume.SisStatuses.IDLE, disabled.SisStatus);
        }

        [Fact]
        public void DedupeOnTheClusterWithoutTheSisLicence()
        {
            GuiLab lab = new GuiLab();
            ElsatraAdminVServer cluster = lab.Cluster1();
            ElsatraDataVServer svm = cluster.DataVServers["svm1"];
            GuiLab.RunClean(lab.NewSr(svm, "cmnfs2", "aggr1", SrProtocols.NFS, 1L << 30));
            // This is a precondition: the cluster has no a_sis licence, so the actions below must
            // work without it.
            Assert.DoesNotContain("a_sis", cluster.Licenses);

            Assert.False(Dedupe(lab, svm, "cmnfs2", DedupeActions.DISABLE, "cmnfs2").IsSisEnabled);
            // START enables dedupe too, and it must record an end date within the last day.
            ElsatraVolume started = Dedupe(lab, svm, "cmnfs2", DedupeActions.START, "cmnfs2");
            Assert.True(started.IsSisEnabled);
            Assert.True(started.LastSisEndDate > DateTime.Now.AddDays(-1));

            List<ErrorRecord> errors;
            // The same START sent to the cluster admin in place of svm1 writes the vserver error.
            PowerShell ps = lab.Command("Invoke-VscxStorageRepositoryDedupe", cluster);
            ps.AddParameter("Name", "cmnfs2");
            ps.AddParameter("DedupeAction", DedupeActions.START);
            Run(ps, out errors);
            Assert.Contains("vserver parameter", Assert.Single(errors).Exception.Message);
        }

        [Fact]
        public void BlockRepositoryIsNotResized()
        {
            GuiLab lab = new GuiLab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            GuiLab.RunClean(lab.NewSr(filer, "iscsi1", "lunvol", SrProtocols.ISCSI, 1L << 30));
            PowerShell ps = lab.Command("Set-VscxStorageRepositorySize", filer);
            ps.AddParameter("Name", "iscsi1");
            ps.AddParameter("NewSize", 2L << 30);

            List<ErrorRecord> errors;
            // A resize of an iSCSI SR returns no output and writes one error.
            Assert.Empty(Run(ps, out errors));

            Assert.Equal("lvmoiscsi SR resize is currently not supported.", Assert.Single(errors).Exception.Message);
            GuiLab.Manager.UpdateLuns(filer);
            // The LUN keeps its 1L << 30 (1073741824 bytes) size after the refused resize.
            Assert.Equal(1L << 30, filer.Luns["/vol/lunvol/iscsi1"].TotalSize);
        }

        /// <summary>Remove-VscxStorageRepository as the destroy wizard passes it.</summary>
        private static PowerShell Remove(GuiLab lab, ElsatraDataController controller, string srName)
        {
            PowerShell ps = lab.Command("Remove-VscxStorageRepository", controller);
            ps.AddParameter("Name", srName);
            ps.AddParameter("Preferences", VSC.View.Preferences.getUserPreferences());
            // Confirm set to false suppresses the ShouldProcess prompt, which the module test
            // shows is otherwise asked.
            ps.AddParameter("Confirm", false);
            return ps;
        }

        [Fact]
        public void NfsRepositoryIsRemovedWithItsRunningVmAndVolume()
        {
            GuiLab lab = new GuiLab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            lab.StartVm();
            // The PBDs are read before the removal, so afterwards the test can check that they no
            // longer exist.
            List<XenRef<PBD>> pbds = SR.get_PBDs(lab.Session, SR.get_by_uuid(lab.Session, GuiLab.LabNfsUuid));

            Assert.Empty(GuiLab.RunClean(Remove(lab, filer, "labnfs")));

            Assert.Empty(VM.get_by_name_label(lab.Session, "labvm"));
            Assert.Empty(SR.get_by_name_label(lab.Session, "labnfs"));
            // Reading a removed PBD raises a XenAPI Failure, because the reference no longer
            // exists.
            Assert.Throws<Failure>(() => PBD.get_currently_attached(lab.Session, pbds[0]));
            GuiLab.Manager.UpdateVolumes(filer);
            Assert.DoesNotContain("labnfs", filer.Volumes.Keys);

            List<ErrorRecord> errors;
            // Removing the same name a second time writes a "no storage repository" error and does
            // nothing else.
            Run(Remove(lab, filer, "labnfs"), out errors);
            Assert.Equal("No storage repository with name label labnfs exists", Assert.Single(errors).Exception.Message);
        }

        /// <summary>A spec cmdlet in the VSCX runspace with its parameters given as name, value, ...</summary>
        private static PowerShell SpecCommand(string name, object[] parameters)
        {
            PowerShell ps = PowerShell.Create();
            // The command runs in the program's own runspace, where the Vscx module's spec cmdlets
            // are loaded.
            ps.Runspace = VSC.Program.RUN_SPACE;
            ps.AddCommand(name);
            // Parameters come in name/value pairs. An odd-length array would read past the end at
            // parameters[i + 1].
            for (int i = 0; i < parameters.Length; i += 2)
            {
                ps.AddParameter((string)parameters[i], parameters[i + 1]);
            }
            return ps;
        }

        private static List<T> Spec<T>(string name, params object[] parameters)
        {
            // Each output's BaseObject is cast to T, so a spec cmdlet that returns another type
            // throws InvalidCastException here.
            return GuiLab.RunClean(SpecCommand(name, parameters)).Select(o => (T)o.BaseObject).ToList();
        }

        /// <summary>The one error a spec cmdlet writes, with no output.</summary>
        private static string SpecError(string name, params object[] parameters)
        {
            List<ErrorRecord> errors;
            // A refused spec must produce no output, and its single error's message is returned
            // for the caller to compare.
            Assert.Empty(Run(SpecCommand(name, parameters), out errors));
            return Assert.Single(errors).Exception.Message;
        }

        [Fact]
        public void VmIsClonedOntoNewRepositoriesFromAGoldVolume()
        {
            GuiLab lab = new GuiLab();
            ElsatraPhysicalFiler filer = lab.Filer7();
            // Two clone SR names from the "gold" volume, each "2g" in size, are returned as one
            // spec.
            StorageRepositorySpec destination = Spec<StorageRepositorySpec>("New-VscxStorageRepositorySpec",
                "GoldVolumeName", "gold", "StorageRepositoryCloneName", new[] { "srA", "srB" }, "Container", "aggr1", "Size", "2g").Single();
            // Count 3 with Prefix "clone" gives three VmSpecs, whose names are compared with the
            // clone command's output below.
            VmSpec[] vms = Spec<VmSpec>("New-VscxVmSpec", "Count", 3, "Prefix", "clone").ToArray();
            CloneSpec spec = Spec<CloneSpec>("New-VscxCloneSpec", "Name", "labvm", "XenSession", lab.Session,
                "VmSpec", vms, "DestinationStorageRepositorySpec", destination).Single();
            PowerShell ps = lab.Command("New-VscxVirtualMachineClone", filer);
            ps.AddParameter("CloneSpec", spec);
            ps.AddParameter("Preferences", VSC.View.Preferences.getUserPreferences());
            // Every usable interface address of the filer is offered as a preferred IP address.
            ps.AddParameter("PreferredIPAddress", filer.UsableInterfaces.Keys.ToArray());

            // The command returns the clone names in the same order as the VmSpecs.
            Assert.Equal(vms.Select(v => v.Name), GuiLab.RunClean(ps).Select(o => (string)o.BaseObject));

            Assert.Contains("Cloning virtual hard disks", ps.Streams.Progress.Select(p => p.StatusDescription));
            // Three clones over two new SRs: the last one takes the remainder.
            Assert.Equal(new[] { "srA", "srB", "srB" }, vms.Select(v => lab.CloneSr(v.Name)));
            // "2g" becomes 2L << 30, which is 2147483648 bytes of physical size for srA.
            Assert.Equal(2L << 30, SR.get_record(lab.Session, SR.get_by_name_label(lab.Session, "srA").Single()).physical_size);
            // The gold volume itself never becomes an SR.
            Assert.Empty(SR.get_by_name_label(lab.Session, "gold"));
            GuiLab.Manager.UpdateVolumes(filer);
            // srA must be a volume clone of gold, as recorded in its parent volume name.
            Assert.Equal("gold", filer.Volumes["srA"].ParentVolumeName);
        }

        [Fact]
        public void SpecsAndClonesRefuseBadArguments()
        {
            GuiLab lab = new GuiLab();
            XenRef<SR> labnfs = SR.get_by_uuid(lab.Session, GuiLab.LabNfsUuid);
            // A count of 0 is refused when the VM spec is made, before any clone is attempted.
            Assert.Equal("Number must be a positive number", SpecError("New-VscxVmSpec", "Count", 0));
            Assert.Equal("No VM with name label novm exists", SpecError("New-VscxCloneSpec", "Name", "novm", "XenSession", lab.Session,
                "VmSpec", new[] { new VmSpec("clone1", false) }, "DestinationStorageRepositorySpec", new StorageRepositorySpec(labnfs)));
            Assert.Contains("IncrementSize and MaximumSize", SpecError("New-VscxStorageRepositorySpec", "Name", "clonesr", "Container", "aggr1", "Size", "2g", "AutoGrow", true));

            XenRef<VM> vm = lab.StartVm();
            PowerShell ps = lab.Command("New-VscxVirtualMachineClone", lab.Filer7());
            // The clone spec is built directly here, because New-VscxCloneSpec is not run in this
            // case, so the refusal of the running VM must come from the clone command itself.
            ps.AddParameter("CloneSpec", new CloneSpec(vm, new Dictionary<string, VmSpec> { { "clone1", new VmSpec("clone1", false) } }, new StorageRepositorySpec(labnfs)));
            ps.AddParameter("Preferences", VSC.View.Preferences.getUserPreferences());
            List<ErrorRecord> errors;
            Run(ps, out errors);
            Assert.Equal("Cannot clone a powered on VM.", Assert.Single(errors).Exception.Message);
            // The refused clone leaves no VM with that name.
            Assert.Empty(VM.get_by_name_label(lab.Session, "clone1"));
        }

        /// <summary>
        /// The module as its users run it, in PowerShell 7 (pwsh on PATH) with the hosts' SSH stand-in and the hosts'
        /// login saved by the program: an iSCSI SR made and removed with each host's LUN map, Remove asking first
        /// (refused without a console), and an unknown name's error category.
        /// </summary>
        [Fact]
        public void ModuleInPowerShellAsksBeforeDestroyingAndKeepsTheHostsLunMap()
        {
            GuiLab lab = new GuiLab();
            // The host logins are saved first, because the script's LUN map and SR commands reach
            // the hosts through the process started below.
            lab.SaveHostLogins();
            // The script is written one folder above the lab folder.
            string script = Path.Combine(lab.Folder, "..", "job.ps1");
            // The expected output is seven lines. First come the LUN map entry counts of the two
            // hosts after the create (1, 1). Then the SR count (1) after the Remove, which asks
            // for confirmation and is refused without a console, with the error swallowed by the
            // catch. Then the category of the unknown name's error (InvalidArgument). Finally,
            // after the confirmed Remove, the SR count (0) and both map counts (0, 0).
            File.WriteAllText(script, string.Join("\n",
                "Import-Module ./VSCX.psd1",
                "$xen = New-Object XenAPI.Session 'https://127.0.0.11/', '" + GuiLab.SessionRef + "'",
                "$c = Connect-NaController 127.0.0.21 -Credential (New-Object PSCredential 'root', (ConvertTo-SecureString 'filerpass' -AsPlainText -Force))",
                "$sr = @{ Controller = $c; XenSession = $xen; Name = 'psiscsi' }",
                "New-VscxStorageRepository @sr -Size 1g -Container lunvol -Protocol ISCSI | Out-Null",
                "$map = { foreach ($h in 'xenhost1', 'xenhost2') { @((Get-Content \"$env:VSC_LAB/hosts/$h/var/lib/vsc/lunmap.json\" | ConvertFrom-Json).PSObject.Properties).Count } }",
                "& $map",
                "try { Remove-VscxStorageRepository @sr -ErrorAction Stop } catch { }",
                "[XenAPI.SR]::get_by_name_label($xen, 'psiscsi').Count",
                "Set-VscxStorageRepositorySize @sr -Name nosuchsr -NewSize 2g -ErrorVariable e -ErrorAction SilentlyContinue",
                "$e[0].CategoryInfo.Category.ToString()",
                "Remove-VscxStorageRepository @sr -Confirm:$false",
                "[XenAPI.SR]::get_by_name_label($xen, 'psiscsi').Count",
                "& $map"));
            Process ssh = lab.StartHostSsh();
            try
            {
                // The working directory is the test's base directory, so that "./VSCX.psd1" in the
                // script resolves there.
                Process pwsh = Process.Start(new ProcessStartInfo("pwsh", "-NonInteractive -NoProfile -File " + script)
                {
                    UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
                });
                // Standard output is read to its end before WaitForExit. Waiting first could block
                // if pwsh filled the pipe buffer.
                string output = pwsh.StandardOutput.ReadToEnd();
                pwsh.WaitForExit();
                // RemoveEmptyEntries drops blank lines, so only the seven values are compared.
                Assert.Equal(new[] { "1", "1", "1", "InvalidArgument", "0", "0", "0" },
                    output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            finally
            {
                // The process is killed only if it is still running, and it is waited for in every
                // case, so it is gone before the next test starts.
                if (!ssh.HasExited)
                {
                    ssh.Kill();
                }
                ssh.WaitForExit();
            }
        }
    }
}
