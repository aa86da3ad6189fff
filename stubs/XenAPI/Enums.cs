// Stands in for the hypervisor SDK: the enumerations the program uses.
namespace XenAPI
{
    public enum vm_power_state
    {
        Halted, Paused, Running, Suspended
    }

    public enum vbd_type
    {
        CD, Disk
    }

    public enum vbd_mode
    {
        RO, RW
    }

    public enum task_status_type
    {
        pending, success, failure, cancelling, cancelled, unknown
    }

    public enum API_Version
    {
        LATEST
    }
}
