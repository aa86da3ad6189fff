/*
 * Clones a source Xen virtual machine into the destinations described by a CloneSpec, using the
 * storage controller and Xen session inherited from VscxCmdlet. Each pipeline record is validated
 * and confirmed through ShouldProcess, then handed to VmCloner, whose progress callback feeds
 * PowerShell's progress display. Once cloning returns, the clone names from the spec are written
 * out. Any exception becomes a non-terminating error, so later records still run.
 */
using System;
using System.Collections;
using System.Linq;
using System.Management.Automation;
using XenAPI;
using Quatero.Cmdlets.util;
using log4net;
using Quatero.Cmdlets.spec;
using NetApp.Ontapi.Filer.C;

namespace Quatero.Cmdlets
{
    /// <summary>
    /// Create a virtual machine clone on a storage repository.
    /// </summary>
    [Cmdlet(VerbsCommon.New, "VscxVirtualMachineClone", SupportsShouldProcess=true, ConfirmImpact=ConfirmImpact.Low)]
    public class NewVscxVirtualMachineClone : VscxCmdlet
    {
        private new static readonly ILog logger = CmdletsLogManager.GetLogger(typeof(NewVscxVirtualMachineClone));

        /// <summary>
        /// The list of preferred IP addresses to use when mounting a new storage repository.
        /// </summary>
        [Parameter(HelpMessage = "The list of preferred IP addresses to use when mounting a new storage repository.")]
        public String[] PreferredIPAddress;

        /// <summary>
        /// Map each source to destination SR.
        /// </summary>
        /// <example>
        /// $cloneSpec = New-VmCloneSpec $sourceVm $( $( $( New-VscxVmCloneTestSpec 5 ), ( New-VscxVmCloneTestSpec 5 ), ( New-VscxVmCloneTestSpec 5 ) | New-VscxOptimalStorageRepositorySpec ) | New-VmCloneSpec )
        /// </example>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, HelpMessage="The details of the clone operation.")]
        public CloneSpec CloneSpec
        { get; set; }

        /// <summary>
        /// User preferences.
        /// </summary>
        [Parameter(HelpMessage = "User preferences.")]
        public Hashtable Preferences
        { get; set; }
        
        /// <summary>
        /// Process a single record from the pipeline.
        /// </summary>
        protected override void ProcessRecord()
        {
            logger.Info("New-VscxVirtualMachineClone (start)");
            try
            {
                // When an NcController is connected through the cluster management interface, a
                // vserver name is required before any cloning. Other controller types skip this
                // check.
                if (Controller is NcController)
                {
                    NcController xxx = (NcController)Controller;
                    if (xxx.GetConnectionType().Equals(NetApp.Ontapi.ConnectionType.ZAPI_ONTAPCLUSTER) && string.IsNullOrEmpty(xxx.Vserver))
                    {
                        logger.Error("You must specify the vserver parameter on the Controller when connecting through the cluster management LIF");
                        WriteError(new ErrorRecord(new ArgumentException("You must specify the vserver parameter on the Controller when connecting through the cluster management LIF"), "", ErrorCategory.InvalidArgument, Controller));
                        return;
                    }
                }

                // The spec checks run in order and stop at the first failure, so at most one error
                // is written, and nothing is confirmed or cloned.
                if (CloneSpec == null)
                {
                    logger.Error("You must specify a valid CloneSpec.");
                    base.WriteError(new ErrorRecord(new ArgumentException("You must specify a valid CloneSpec."), "", ErrorCategory.InvalidArgument, CloneSpec));
                    return;
                }
                if (CloneSpec.Source == null)
                {
                    logger.Error("You must specify a valid source VM within the CloneSpec.");
                    base.WriteError(new ErrorRecord(new ArgumentException("You must specify a valid source VM within the CloneSpec."), "", ErrorCategory.InvalidArgument, CloneSpec));
                    return;
                }
                // Clones is keyed by clone name; an empty map would leave nothing to clone and no
                // names to write out below.
                if (CloneSpec.Clones == null || CloneSpec.Clones.Count == 0)
                {
                    logger.Error("You must specify the details of the VM clones within the CloneSpec.");
                    base.WriteError(new ErrorRecord(new ArgumentException("You must specify the details of the VM clones within the CloneSpec."), "", ErrorCategory.InvalidArgument, CloneSpec));
                    return;
                }
                if (CloneSpec.DestinationSrSpec == null)
                {
                    logger.Error("You must specify a valid destination storage repository spec to continue.");
                    base.WriteError(new ErrorRecord(new ArgumentException("You must specify a valid destination storage repository spec to continue."), "", ErrorCategory.InvalidArgument, CloneSpec));
                    return;
                }

                // This Xen call runs before the confirmation prompt, only to name the source VM in
                // the messages; a bad Source reference throws into the catch below.
                string sourceVmName = VM.get_name_label(XenSession, CloneSpec.Source);
                // Returns false under -WhatIf or when the user declines. With ConfirmImpact Low, a
                // prompt appears only with -Confirm or a low $ConfirmPreference.
                if (!ShouldProcess(string.Format("Creating virtual machine clones from {0}", sourceVmName), string.Format("Are you sure you want to create new virtual machine clones from source VM {0}", sourceVmName), "Creating virtual machine clones"))
                {
                    return;
                }
                else
                {
                    VmCloner srg = new VmCloner(this, Controller, XenSession, Preferences, PreferredIPAddress);
                    WriteVerbose("Creating clones");
                    // The callback may receive null, which is skipped. Activity id 0 is reused for
                    // every update, so each description replaces the previous one in a single
                    // progress bar.
                    srg.CreateClones(CloneSpec, progressDescription =>
                    {
                        if (progressDescription != null)
                        {
                            WriteProgress(new ProgressRecord(0, "Cloning", progressDescription));
                        }
                    });
                    logger.Info("Created clones");
                    // Reached only after CreateClones returns without throwing; if it throws, no
                    // names are written.
                    foreach (string cloneName in CloneSpec.Clones.Keys)
                    {
                        WriteObject(cloneName);
                    }
                }
            }
            catch (Exception e)
            {
                // Anything else goes to the caller.
                logger.Error("ApiException", e);
                // Every failure, including Xen and controller errors, gets category
                // InvalidOperation with the session as its target.
                WriteError(new ErrorRecord(e, "ApiException", ErrorCategory.InvalidOperation, this.XenSession));
            }
            finally
            {
                // Runs on every exit from try, including the early validation returns, so the
                // start and end log lines pair up.
                logger.Info("New-VscxVirtualMachineClone (end)");
            }
        }
    }
}
