/*
 * Holds a VM's reference, name label and power state as read when it was built; it never refreshes
 * itself.
 */
using XenAPI;

namespace Chronophasia.data
{
    public class VirtualMachine
    {
        public XenRef<VM> XenRef { get; private set; }
        public string Name { get; private set; }
        public vm_power_state PowerState { get; private set; }

        internal VirtualMachine(XenRef<VM> xenref, string name, vm_power_state powerState)
        {
            this.XenRef = xenref;
            this.Name = name;
            this.PowerState = powerState;
        }
    }
}
