using Chronophasia;
using XenAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 001's hypervisor helpers on a branch the jobs' own tests do not take (the jobs use them on the SRs of the pool).
    /// </summary>
    public class ChronophasiaTests
    {
        [Fact]
        public void GetSRDeviceConfigOfADestroyedSrIsNull()
        {
            GuiLab lab = new GuiLab();
            XenRef<SR> sr = SR.get_by_uuid(lab.Session, GuiLab.LabNfsUuid);
            foreach (XenRef<PBD> pbd in SR.get_PBDs(lab.Session, sr))
            {
                PBD.unplug(lab.Session, pbd);
            }
            SR.destroy(lab.Session, sr);

            Assert.Null(StorageRepositoryUtil.GetSRDeviceConfig(lab.Session, sr));
        }
    }
}
