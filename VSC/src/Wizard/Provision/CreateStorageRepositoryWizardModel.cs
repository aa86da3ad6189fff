/*
 * Holds the choices the create-storage-repository wizard collects. These sit on top of the
 * controller, hosts, pass-through controller and interface list inherited from
 * TargetControllerWizardModel. All values are plain settable properties with no checks.
 */
using System.Collections.Generic;
using AlbeZo;
using AlbeZo.data;
using Quatero.Cmdlets;
using VSC.Wizard.Common;
using VSC.RBAC;
using VSC.Wizard;
using XenAPI;
using log4net;

namespace VSC.Wizard.Provision
{
    public class CreateStorageRepositoryWizardModel : TargetControllerWizardModel
    {
        public double size { get; set; }
        public string name { get; set; }
        public string containerName { get; set; }
        public bool thinProvision { get; set; }
        public bool autoGrow { get; set; }
        public double growIncrement { get; set; }
        public double maxSize { get; set; }
        public IList<string> storageRepositoryNames { get; set; }
        public string goldVolumeName { get; set; }
        public SrProtocols srProtocol { get; set; }
        public bool createVolumeWrapper { get; set; }
        public string[] wwpn { get; set; }
        public bool automaticallySetStorageRepositoryNames { get; set; }

        public CreateStorageRepositoryWizardModel()
        {
            // The name list starts empty rather than null, so it can be added to without a null
            // check.
            this.storageRepositoryNames = new List<string>();
        }
    }
}
