/*
 * Holds the clone wizard's choices on top of the target controller fields: the source VM, clone
 * names, memory, vCPUs, power-on, and either an existing SR or a model for a new one.
 * GetSharedBlocksLimit picks a limit from the controller's version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XenAPI;
using AlbeZo;
using VSC.Wizard.Provision;
using VSC.Wizard.Common;
using Quatero.Cmdlets;

namespace VSC.Wizard.Clone
{
    public class CloneWizardModel : TargetControllerWizardModel
    {
        public IList<string> cloneNames { get; set; }
        public XenRef<VM> vm { get; set; }
        public Int64 totalClonesSizeBytes { get; set; }

        public Session session { get; set; }

        public Int64 memory { get; set; }
        public int vCPUs { get; set; }
        public bool powerOn { get; set; }
        public SR existingStorageRepository { get; set; }
        public CreateStorageRepositoryWizardModel srModel { get; set; }

        /// <summary>
        /// Contains all storage repositories associated with all hosts in the pool
        /// </summary>
        public IDictionary<string, SR> controllerStorageRepositories { get; set; }

        public CloneWizardModel()
        {
            // set default values
            this.memory = 1024;
            this.vCPUs = 1;
            this.powerOn = false;
            // Starting with an empty dictionary lets callers fill it without a null check.
            this.controllerStorageRepositories = new Dictionary<string, SR>();
        }

        /// <summary>
        /// Reads the version as "major.minor" from the pass-through controller when one is set,
        /// otherwise from the target controller. Version 8.1 or later (for example 8.1 or 9.0)
        /// gives 32000, and earlier versions such as 7.3 give 250. A version with no minor part
        /// ("8") or a non-numeric part throws inside the try and keeps 250.
        /// </summary>
        internal int GetSharedBlocksLimit()
        {
            int defaultSharedBlockCountLimit = 250;

            string nodeMajorMinorVersion = passThroughController != null ? passThroughController.GetMajorMinorVersion() :
                controller.GetMajorMinorVersion();

            string[] splitMajorMinorVersion = nodeMajorMinorVersion.Split('.');
            try
            {
                int majorVersion = int.Parse(splitMajorMinorVersion[0]);
                int minorVersion = int.Parse(splitMajorMinorVersion[1]);

                if (majorVersion > 8 ||
                    (majorVersion == 8 && minorVersion >= 1))
                {
                    defaultSharedBlockCountLimit = 32000;
                }
            }
            catch (Exception)
            {
                // will not throw an exception unless unexpected version is retrieved from SIS status call
                ;
            }

            return defaultSharedBlockCountLimit;

        }
    }
}
