// Stands in for the hypervisor SDK: the virtual machine record and its calls, worked on the pool in the lab.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace XenAPI
{
    public class VM
    {
        public string name_label { get; set; }
        public string name_description { get; set; }
        public vm_power_state power_state { get; set; }
        public long memory_target { get; set; }
        public long memory_static_max { get; set; }
        public long memory_dynamic_min { get; set; }
        public long memory_dynamic_max { get; set; }
        public long VCPUs_max { get; set; }
        public long VCPUs_at_startup { get; set; }

        [JsonProperty]
        internal string uuid { get; set; }

        public static List<XenRef<VM>> get_all(Session session)
        {
            return Lab.Read(session, lab => Lab.Refs(lab.VMs));
        }

        public static string get_name_label(Session session, string vm)
        {
            return Field(session, vm, v => v.name_label);
        }

        public static vm_power_state get_power_state(Session session, string vm)
        {
            return Field(session, vm, v => v.power_state);
        }

        public static XenRef<VM> get_by_uuid(Session session, string uuid)
        {
            return Lab.Read(session, lab => Lab.ByUuid(lab.VMs, uuid, v => v.uuid));
        }

        public static List<XenRef<VM>> get_by_name_label(Session session, string label)
        {
            return Lab.Read(session, lab => Lab.Refs(lab.VMs, v => v.name_label == label));
        }

        public static VM get_record(Session session, string vm)
        {
            return Field(session, vm, v => v);
        }

        public static List<XenRef<VBD>> get_VBDs(Session session, string vm)
        {
            return Lab.Read(session, lab =>
            {
                Lab.Get(lab.VMs, vm);
                return Lab.Refs(lab.VBDs, b => b.VM.opaque_ref == vm);
            });
        }

        public static List<XenRef<VIF>> get_VIFs(Session session, string vm)
        {
            return Lab.Read(session, lab =>
            {
                Lab.Get(lab.VMs, vm);
                return Lab.Refs(lab.VIFs, f => f.VM.opaque_ref == vm);
            });
        }

        public static long get_VCPUs_at_startup(Session session, string vm)
        {
            return Field(session, vm, v => v.VCPUs_at_startup);
        }

        public static long get_memory_target(Session session, string vm)
        {
            return Field(session, vm, v => v.memory_target);
        }

        public static void hard_shutdown(Session session, string vm)
        {
            // Sets Halted from any power state with no check, whereas the real pool refuses to
            // hard-shut-down a VM that is already Halted and answers with VM_BAD_POWER_STATE.
            Lab.Change(session, lab => { Lab.Get(lab.VMs, vm).power_state = vm_power_state.Halted; });
        }

        /// <summary>Removes the VM with its VBDs and VIFs; the disks stay.</summary>
        public static void destroy(Session session, string vm)
        {
            // There is no power-state check here, so a running VM is removed as well, whereas the
            // real pool refuses to destroy a running VM.
            Lab.Change(session, lab =>
            {
                Lab.Get(lab.VMs, vm);
                lab.VMs.Remove(vm);
                foreach (XenRef<VBD> vbd in Lab.Refs(lab.VBDs, b => b.VM.opaque_ref == vm))
                {
                    lab.VBDs.Remove(vbd);
                }
                foreach (XenRef<VIF> vif in Lab.Refs(lab.VIFs, f => f.VM.opaque_ref == vm))
                {
                    lab.VIFs.Remove(vif);
                }
            });
        }

        /// <summary>A halted copy of the VM named new_name, its disks copied to the SR.</summary>
        public static XenRef<Task> async_copy(Session session, string vm, string new_name, string sr)
        {
            // The source VM's power state is not checked here, whereas the real pool copies only a
            // halted VM and answers a running one with VM_BAD_POWER_STATE.
            return Task.Run(session, lab =>
            {
                VM copy = Lab.Copy(Lab.Get(lab.VMs, vm));
                Lab.Get(lab.SRs, sr);
                copy.uuid = Guid.NewGuid().ToString();
                copy.name_label = new_name;
                copy.power_state = vm_power_state.Halted;
                string copyRef = Lab.NewRef();
                lab.VMs[copyRef] = copy;
                foreach (VBD source in lab.VBDs.Values.Where(b => b.VM.opaque_ref == vm).ToList())
                {
                    VBD vbd = Lab.Copy(source);
                    vbd.uuid = Guid.NewGuid().ToString();
                    vbd.VM = new XenRef<VM>(copyRef);
                    if (vbd.type == vbd_type.Disk && vbd.VDI != null)
                    {
                        vbd.VDI = SrBackend.CopyDisk(lab, vbd.VDI, sr);
                    }
                    lab.VBDs[Lab.NewRef()] = vbd;
                }
                foreach (VIF source in lab.VIFs.Values.Where(f => f.VM.opaque_ref == vm).ToList())
                {
                    VIF vif = Lab.Copy(source);
                    vif.uuid = Guid.NewGuid().ToString();
                    vif.VM = new XenRef<VM>(copyRef);
                    lab.VIFs[Lab.NewRef()] = vif;
                }
                return copyRef;
            });
        }

        /// <summary>A new halted VM from the record's fields.</summary>
        public static XenRef<Task> async_create(Session session, VM record)
        {
            return Task.Run(session, lab =>
            {
                VM vm = Lab.Copy(record);
                vm.uuid = Guid.NewGuid().ToString();
                vm.power_state = vm_power_state.Halted;
                string vmRef = Lab.NewRef();
                lab.VMs[vmRef] = vm;
                return vmRef;
            });
        }

        public static XenRef<Task> async_start(Session session, string vm, bool start_paused, bool force)
        {
            // The force argument is ignored here, whereas in the real pool it lets the start skip
            // pre-boot safety checks, such as a host CPU that differs from the one the VM last
            // booted on.
            return Task.Run(session, lab =>
            {
                VM record = Lab.Get(lab.VMs, vm);
                if (record.power_state != vm_power_state.Halted)
                {
                    throw new Failure("VM_BAD_POWER_STATE", vm, "Halted", record.power_state.ToString());
                }
                record.power_state = start_paused ? vm_power_state.Paused : vm_power_state.Running;
                return null;
            });
        }

        private static T Field<T>(Session session, string vm, Func<VM, T> field)
        {
            return Lab.Read(session, lab => field(Lab.Get(lab.VMs, vm)));
        }
    }
}
