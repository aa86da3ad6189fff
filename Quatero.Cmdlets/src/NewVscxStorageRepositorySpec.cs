/*
 * Builds a StorageRepositorySpec and writes it to the pipeline. The spec describes either an
 * existing Xen storage repository or one or more storage repositories still to be created on a
 * storage container. The parameter set picks the shape: existingSrByName and existingSrByOpaqueRef
 * resolve a Xen SR reference through the session, newSingleSr passes a name, container and sizing
 * through, and newMultipleSrs adds a gold volume and a list of clone names. Sizes and options are
 * passed on as the caller's strings, unparsed. Each pipeline record yields at most one spec, and a
 * validation failure writes a non-terminating error and emits nothing for that record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Quatero.Cmdlets.spec;
using XenAPI;
using Quatero.Cmdlets;
using Quatero.Cmdlets.util;
using log4net;
using System.Collections;

namespace Quatero.Cmdlets
{
    /// <summary>
    /// Create a new storage repository spec.
    /// </summary>
    [Cmdlet(VerbsCommon.New, "VscxStorageRepositorySpec", DefaultParameterSetName = "existingSrByName")]
    public class NewVscxStorageRepositorySpec : PSCmdlet
    {
        /// <summary>
        /// Shared by every invocation of this cmdlet; each ProcessRecord logs here which path it
        /// took and the spec it wrote.
        /// </summary>
        private static readonly ILog logger = CmdletsLogManager.GetLogger(typeof(NewVscxStorageRepositorySpec));
        
        /// <summary>
        /// The name of the existing storage repository to clone into. Required.
        /// </summary>
        [Parameter(ParameterSetName = "existingSrByName", Position = 0, Mandatory = true, HelpMessage = "The name of the existing SR to clone into.")]
        [Parameter(ParameterSetName = "newSingleSr", Position = 0, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The name of the new storage repository to create.")]
        [Alias("name_label")]
        public string Name
        { get; set; }

        /// <summary>
        /// The name of the new storage repositories to create.
        /// </summary>
        [Parameter(ParameterSetName = "newMultipleSrs", Position = 1, Mandatory = true, HelpMessage = "The names of the new storage repositories to create.")]
        public string[] StorageRepositoryCloneName;

        /// <summary>
        /// Optionally specify the uuid of the storage repository to clone into.
        /// </summary>
        [Parameter(ParameterSetName = "existingSrByName", HelpMessage = "The UUID of the existing SR to clone into.")]
        public string Uuid
        { get; set; }

        /// <summary>
        /// The opaque_ref of the existing storage repository to clone into. Required.
        /// </summary>
        [Parameter(ParameterSetName = "existingSrByOpaqueRef", Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The XenRef of the existing SR to clone into.")]
        [Alias("opaque_ref")]
        public string OpaqueRef
        { get; set; }

        /// <summary>
        /// The authenticated XenSession object. Required.
        /// </summary>
        [Parameter(ParameterSetName = "existingSrByName", Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The Xen session to use to gather the SR details.")]
        [Parameter(ParameterSetName = "existingSrByOpaqueRef", Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The Xen session to use to gather the SR details.")]
        [Alias("Session", "Xen")]
        public Session XenSession
        { get; set; }

        /// <summary>
        /// The name of the volume to clone the new storage repositorys' volume from.
        /// </summary>
        [Parameter(ParameterSetName = "newMultipleSrs", Position = 0, Mandatory = true, HelpMessage = "The name of the volume to clone the new storage repositories' volumes from.")]
        public string GoldVolumeName
        { get; set; }

        /// <summary>
        /// The name of the aggregate to contain the new storage repository.
        /// </summary>
        [Parameter(ParameterSetName = "newSingleSr", Position = 1, Mandatory = true, HelpMessage = "The name of the aggregate to contain the new storage repository.")]
        [Parameter(ParameterSetName = "newMultipleSrs", Position = 2, Mandatory = true, HelpMessage = "The name of the aggregate to contain the new storage repositories.")]
        public string Container
        { get; set; }

        /// <summary>
        /// The size of the new storage repository's virtual disk.
        /// </summary>
        [Parameter(ParameterSetName = "newSingleSr", Position = 2, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The size of the new storage repository.")]
        [Parameter(ParameterSetName = "newMultipleSrs", Position = 3, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The size of the new storage repositories.")]
        public string Size
        { get; set; }

        /// <summary>
        /// The space reserve of the new storage repository's virtual disk.
        /// </summary>
        [Parameter(ParameterSetName = "newSingleSr", Position = 3, HelpMessage = "The space reserve of the new storage repository.")]
        [Parameter(ParameterSetName = "newMultipleSrs", Position = 4, HelpMessage = "The space reserve of the new storage repositories.")]
        public string SpaceReserve
        { get; set; }

        /// <summary>
        /// Is autogrow enabled for the new storage repository.
        /// </summary>
        [Parameter(ParameterSetName = "newSingleSr", Position = 4, HelpMessage = "Enable auto grow.")]
        [Parameter(ParameterSetName = "newMultipleSrs", Position = 5, HelpMessage = "Enable auto grow.")]
        public SwitchParameter AutoGrow
        { get; set; }

        /// <summary>
        /// The autogrow increment size of the new storage repository.
        /// </summary>
        [Parameter(ParameterSetName = "newSingleSr", Position = 5, HelpMessage = "The auto grow increment.")]
        [Parameter(ParameterSetName = "newMultipleSrs", Position = 6, HelpMessage = "The auto grow increment.")]
        public string AutoGrowIncrementSize
        { get; set; }

        /// <summary>
        /// The autogrow maximum size of the new storage repository.
        /// </summary>
        [Parameter(ParameterSetName = "newSingleSr", Position = 6, HelpMessage = "The auto grow maximum size.")]
        [Parameter(ParameterSetName = "newMultipleSrs", Position = 7, HelpMessage = "The auto grow maximum size.")]
        public string AutoGrowMaximumSize
        { get; set; }

        /// <summary>
        /// The volume options of the new storage repository.
        /// </summary>
        [Parameter(ParameterSetName = "newSingleSr", Position = 7, HelpMessage = "Volume options.")]
        [Parameter(ParameterSetName = "newMultipleSrs", Position = 8, HelpMessage = "Volume options.")]
        public Hashtable VolumeOptions
        { get; set; }
        
        /// <summary>
        /// Runs once per pipeline record. When an existing-SR parameter set is active, it first
        /// resolves an existing SR, and a resolved reference short-circuits into a single
        /// existing-SR spec. Otherwise it validates the auto grow arguments and builds a new-SR
        /// spec, choosing the constructor by whether a gold volume name was bound.
        /// </summary>
        protected override void ProcessRecord()
        {
            logger.Info("New-VscxStorageRepositorySpec");

            // Stays null for the newSingleSr and newMultipleSrs sets, and that null is what later
            // routes control to the new-SR branches.
            XenRef<SR> existingSr = null;
            // These strings must match the ParameterSetName values in the attributes above
            // exactly; a mismatched name would fall through to the new-SR code with no SR
            // resolved.
            if (ParameterSetName.Equals("existingSrByName") || ParameterSetName.Equals("existingSrByOpaqueRef"))
            {
                // Among the existing-SR sets, Name is bound only in existingSrByName, so a null
                // Name means the caller came through existingSrByOpaqueRef. Name is still
                // mandatory when Uuid is given, but the Uuid then takes precedence and Name only
                // selects this branch.
                if (Name != null)
                {
                    // Find a storage repository in Xen with the specified name label.
                    if (Uuid != null)
                    {
                        logger.DebugFormat("Getting SR by uuid: {0}", Uuid);
                        // The uuid lookup result is used as is; it is not checked against Name.
                        existingSr = SR.get_by_uuid(XenSession, Uuid);
                    }
                    else
                    {
                        logger.DebugFormat("Getting SR by name: {0}", Name);
                        // Name labels are not unique in Xen, so the result may hold zero, one or
                        // several references, and exactly one is required below.
                        List<XenRef<SR>> srRefs = SR.get_by_name_label(XenSession, Name);
                        // Example: two SRs both labelled "sr1" give Count 2, so an error is
                        // written and no spec is emitted for this record.
                        if (srRefs.Count > 1)
                        {
                            logger.Error("More than 1 SR with that name");
                            WriteError(new ErrorRecord(new ArgumentException(string.Format("More than 1 storage repository with name label {0} exists", Name)), "", ErrorCategory.InvalidArgument, Name));
                            return;
                        }
                        else if (srRefs.Count == 0)
                        {
                            // An empty result means no SR carries the label, and the record ends
                            // without output.
                            logger.Error("No SR found");
                            WriteError(new ErrorRecord(new ArgumentException(string.Format("No storage repository with name label {0} exists", Name)), "", ErrorCategory.InvalidArgument, Name));
                            return;
                        }
                        // With exactly one match, its reference becomes the existing SR.
                        existingSr = srRefs[0];
                    }
                    logger.DebugFormat("Opaque ref: {0}", existingSr.opaque_ref);
                }
                else
                {
                    logger.DebugFormat("Getting SR by opaque ref: {0}", OpaqueRef);
                    // The caller's opaque ref is wrapped without a Xen call, so an unknown ref is
                    // not detected here and only surfaces when the spec is later used.
                    existingSr = new XenRef<SR>(OpaqueRef);
                }
            }

            // For the new-SR sets this reports "null", since no lookup happened.
            WriteVerbose(string.Format("Found storage repository opaque_ref={0}", existingSr != null ? existingSr.opaque_ref : "null"));
            // Non-null only after one of the existing-SR branches above, so this path ends the
            // record with a spec that wraps just the reference.
            if (existingSr != null)
            {
                logger.Debug("Creating SR spec as single existing SR");
                StorageRepositorySpec spec = new StorageRepositorySpec(existingSr);
                logger.InfoFormat("Made SR spec {0}, writing to pipeline", spec);
                WriteVerbose("Created single existing storage repository spec");
                WriteObject(spec);
                return;
            }

            // If auto grow is present, make sure the increment and maximum sizes are also present.
            if (AutoGrow.IsPresent)
            {
                // Both sizes are needed together with the switch. Example: -AutoGrow with only
                // -AutoGrowIncrementSize leaves the maximum null, so an error is written. Without
                // the switch these sizes are not checked and are passed on as given.
                if (AutoGrowIncrementSize == null || AutoGrowMaximumSize == null)
                {
                    logger.Error("AutoGrow present but AutoGrowIncrementSize or AutoGrowMaximumSize null");
                    WriteError(new ErrorRecord(new ArgumentException("You must specify the IncrementSize and MaximumSize when using the AutoGrow parameter"), "", ErrorCategory.InvalidArgument, AutoGrow));
                    return;
                }
            }

            // GoldVolumeName is bound only in newMultipleSrs, where it is mandatory, so null here
            // means the newSingleSr set, and Name holds the single SR's name.
            if (GoldVolumeName == null)
            {
                logger.Debug("Creating SR spec as new multiple SRs (no gold volume)");
                // Every sizing argument goes on as the caller's string; SpaceReserve, the auto
                // grow sizes and VolumeOptions may be null when not given.
                StorageRepositorySpec spec = new StorageRepositorySpec(Name, Container, Size, SpaceReserve, AutoGrow, AutoGrowIncrementSize, AutoGrowMaximumSize, VolumeOptions);
                logger.InfoFormat("Made SR spec {0}, writing to pipeline", spec);
                WriteVerbose("Created multiple storage repository spec");
                WriteObject(spec);
            }
            else
            {
                logger.Debug("Creating SR spec as new SRs from gold volume");
                // StorageRepositoryCloneName is mandatory in this set, so the array is bound here.
                // It is copied into a new List, so the spec holds its own list of the clone names.
                StorageRepositorySpec spec = new StorageRepositorySpec(GoldVolumeName, new List<String>(StorageRepositoryCloneName), 
                    Container, Size, SpaceReserve, AutoGrow, AutoGrowIncrementSize, AutoGrowMaximumSize, VolumeOptions);
                logger.InfoFormat("Made SR spec {0}, writing to pipeline", spec);
                WriteVerbose("Created multiple storage repository from gold volume spec");
                // One spec is written for the whole set of new SRs, not one per clone name.
                WriteObject(spec);
            }
        }
    }
}
