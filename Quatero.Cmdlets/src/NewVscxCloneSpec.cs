/*
 * Builds a CloneSpec that pairs one source XenServer VM with the clones to make and where to store
 * them, then writes it to the pipeline. ProcessRecord first finds the source VM by UUID, by a
 * unique name label, or by a raw opaque reference. It then keys the supplied VmSpec entries by
 * name and combines them with the destination storage repository spec. Memory and CPU count are
 * applied only when given. A failed name lookup writes an error and produces no object for that
 * input record.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Quatero.Cmdlets.spec;
using log4net;
using XenAPI;

// VSC Extension Cmdlets
namespace Quatero.Cmdlets {
    /// <summary>
    /// When PowerShell cannot tell the two parameter sets apart from the bound arguments, it
    /// resolves to byName.
    /// </summary>
    [Cmdlet(VerbsCommon.New, "VscxCloneSpec", DefaultParameterSetName="byName")]
    public class NewVscxCloneSpec : PSCmdlet {
        [Parameter(ParameterSetName="byName", Position=0, Mandatory=true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage="The name of the VM to clone.")]
        [Alias("name_label")]
        public string Name { get; set; }

        /// <summary>
        /// Uuid belongs only to the byName set, so it can be given only together with Name. When
        /// both are present, the UUID alone selects the source VM and Name is not used in the
        /// lookup.
        /// </summary>
        [Parameter(ParameterSetName="byName", Mandatory=false, ValueFromPipeline = false, ValueFromPipelineByPropertyName = false, HelpMessage="The UUID of the VM to clone.")]
        public string Uuid { get; set; }

        /// <summary>
        /// In this set no server lookup happens. The string is wrapped as a VM reference as-is.
        /// </summary>
        [Parameter(ParameterSetName="byOpaqueRef", Position=0, Mandatory=true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage="The opaque_ref of the VM to clone.")]
        [Alias("opaque_ref")]
        public string OpaqueRef { get; set; }

        /// <summary>
        /// The session is declared in both sets so that it is mandatory at position 1 whichever way
        /// the source VM is named.
        /// </summary>
        [Parameter(ParameterSetName="byName", Position=1, Mandatory=true, HelpMessage="The Xen session to use to gather the source VM details.")]
        [Parameter(ParameterSetName="byOpaqueRef", Position=1, Mandatory=true, HelpMessage="The Xen session to use to gather the source VM details.")]
        [Alias("Session", "Xen")]
        public Session XenSession { get; set; }

        [Parameter(Mandatory=true, HelpMessage="The clones to create. Use New-VscxVmSpec to create this collection.")]
        public VmSpec[] VmSpec { get; set; }

        [Parameter(Mandatory=true, HelpMessage="The destination of the clones. Use New-VscxStorageRepositorySpec to create this object.")]
        public StorageRepositorySpec DestinationStorageRepositorySpec { get; set; }
        
        /// <summary>
        /// Memory is kept as text and parsed into a data size only when it is not null or empty.
        /// </summary>
        [Parameter(Mandatory=false, HelpMessage="The amount of memory per VM.")]
        public string Memory { get; set; }
        
        /// <summary>
        /// The int defaults to 0, which ProcessRecord treats as not set. Only values above 0 reach
        /// the spec.
        /// </summary>
        [Parameter(Mandatory=false, HelpMessage="The number of CPUs per VM.")]
        public int CPUCount { get; set; }
        
        protected override void ProcessRecord() {
            logger.Info("New-VscxCloneSpec");

            XenRef<VM> sourceVm;
            // A non-null Name means the byName set was bound, because Name is mandatory there and
            // absent from byOpaqueRef.
            if (Name != null) {
                if (Uuid != null) {
                    logger.DebugFormat("Getting source VM by uuid: {0}", Uuid);
                    sourceVm = VM.get_by_uuid(XenSession, Uuid);
                } else {
                    logger.DebugFormat("Getting source VM by name: {0}", Name);
                    var vms = VM.get_by_name_label(XenSession, Name);
                    // Both lookup failures write a non-terminating error and return early, so no
                    // CloneSpec is emitted for this record but later pipeline records are still
                    // processed.
                    if (vms.Count > 1) {
                        logger.Error("More than 1 VM found");
                        WriteError(new ErrorRecord(new ArgumentException(string.Format("More than 1 VM with name label {0} exists", Name)), "", ErrorCategory.InvalidArgument, Name));
                        return;
                    }
                    
                    if (vms.Count == 0) {
                        logger.Error("No VM found");
                        WriteError(new ErrorRecord(new ArgumentException(string.Format("No VM with name label {0} exists", Name)), "", ErrorCategory.InvalidArgument, Name));
                        return;
                    }
                    sourceVm = vms[0];
                }
                
                logger.DebugFormat("Source opaque ref: {0}", sourceVm.opaque_ref);
                WriteVerbose(string.Format("Found source opaque ref {0}", sourceVm.opaque_ref));
            } else {
                logger.DebugFormat("Getting source VM by opaque ref: {0}", OpaqueRef);
                sourceVm = new XenRef<VM>(OpaqueRef);
            }

            // Clone specs are keyed by their Name. Dictionary.Add throws ArgumentException if two
            // VmSpecs share a name, which ends the record before any spec is written.
            var cloneSpecs = new Dictionary<String, VmSpec>();
            logger.DebugFormat("Creating dictionary of {0} VmSpecs", VmSpec.Length);
            foreach (var vmSpec in VmSpec) {
                cloneSpecs.Add(vmSpec.Name, vmSpec);
            }
            
            logger.Debug("Creating CloneSpec");
            WriteVerbose("Creating CloneSpec object");
            var spec = new CloneSpec(sourceVm, cloneSpecs, DestinationStorageRepositorySpec);
            if (!string.IsNullOrEmpty(Memory)) {
                logger.DebugFormat("Memory {0}", Memory);
                spec.Memory = DataONTAP.PowerShell.SDK.NaControllerCmdletUtils.ParseDataSize(Memory, 0L);
            }
            
            if (CPUCount > 0) {
                logger.DebugFormat("CPUs {0}", CPUCount);
                spec.NumberOfCPUs = CPUCount;
            }
            
            logger.InfoFormat("Done, writing CloneSpec object: {0}", spec.ToString());
            WriteObject(spec); 
        }

        /// <summary>
        /// One logger is shared by all instances of the cmdlet.
        /// </summary>
        private static ILog logger = CmdletsLogManager.GetLogger(typeof(NewVscxCloneSpec));
    }
}
