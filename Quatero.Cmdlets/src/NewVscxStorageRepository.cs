/*
 * Validates the parameters for a new storage repository, builds a StorageRepositorySpec for NFS or
 * for a block protocol (FCP or iSCSI), and passes it to
 * StorageRepositoryUtil.CreateStorageRepository. The checks run in a fixed order before
 * ShouldProcess: the autogrow pair, the cluster vserver, the protocol default, the volume-wrapper
 * protocol and the FCP port names. The first check that fails writes an error and returns. An NFS
 * spec carries the autogrow settings and volume options directly, while a block spec carries them
 * only when a volume wrapper is requested. The opaque reference string returned by the utility is
 * written to the pipeline.
 */
using System;
using System.Management.Automation;
using System.Collections;

using NetApp.Ontapi;
using NetApp.Ontapi.Filer.C;
using XenAPI;
using log4net;

using Quatero.Cmdlets.util;
using Quatero.Cmdlets.spec;

namespace Quatero.Cmdlets {
    /// <summary>
    /// New-VscxStorageRepository cmdlet
    /// </summary>
    [Cmdlet(VerbsCommon.New, "VscxStorageRepository", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.Low)]
    [OutputType(new string[1] {"XenAPI.SR"})]
    public class NewVscxStorageRepository : VscxCmdlet {

        // Static, so every invocation of the cmdlet logs through the same logger.
        private static ILog logger = CmdletsLogManager.GetLogger(typeof(NewVscxStorageRepository));

        /// <summary>
        /// The name of the new storage repository
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The name of the new storage repository.")]
        public System.String Name { get; set; }
        /// <summary>
        /// The size of the new storage repository
        /// </summary>
        [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The size of the new storage repository.")]
        public string Size;

        /// <summary>
        /// The container (volume/aggregate) of the new storage repository
        /// </summary>
        [Parameter(Position = 2, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The name of the containing aggregate or volume.")]
        [Alias("Aggr", "Aggregate", "Vol", "Volume")]
        public System.String Container { get; set; }

        /// <summary>
        /// The storage protocol (NFS/FC/iSCSI) of the new storage repository
        /// </summary>
        [Parameter(HelpMessage = "Specify the protocol of the new storage repository: NFS, FC, or iSCSI")]
        public SrProtocols Protocol { get; set; }

        /// <summary>
        /// Whether to create a volume wrapper around the LUN when using the FC or iSCSI protocols
        /// </summary>
        [Parameter(HelpMessage = "Specify whether we should create a new volume to contain the new LUN")]
        public SwitchParameter CreateVolumeWrapper { get; set; }

        /// <summary>
        /// The preferred IP addresses to use when mounting a new storage repository
        /// </summary>
        [Parameter(HelpMessage = "The list of preferred IP addresses to use when mounting a new storage repository.")]
        public string[] PreferredIPAddress;

        /// <summary>
        /// The world wide port name(s) (when the protocol is set to FCP)
        /// </summary>
        [Parameter(HelpMessage = "The world wide port name(s) when provisioning a FC storage repository")]
        public string[] WorldWidePortName;

        /// <summary>
        /// Whether to automatically increase the size of the containing volume
        /// </summary>
        [Parameter(Mandatory = false, HelpMessage = "Specify to enable autosize.")]
        public SwitchParameter AutoGrow { get; set; }

        /// <summary>
        /// If using autogrow, the amount by which to automatically increase the size of the containing volume
        /// </summary>
        [Parameter(Mandatory = false, HelpMessage = "The value for increment size.")]
        [Alias("Inc", "IncSize", "Increment")]
        public string AutoGrowIncrementSize;

        /// <summary>
        /// If using autogrow, the maximum size to which to allow the containing volume to grow
        /// </summary>
        [Parameter(Mandatory = false, HelpMessage = "The value for maximum size.")]
        [Alias("Max", "MaxSize")]
        public string AutoGrowMaximumSize;

        /// <summary>
        /// The space guarantee of the new volume (none, file or volume)
        /// </summary>
        [Alias("Reserve")]
        [Parameter(HelpMessage = "Specifies the type of volume guarantee the new volume will use.  Possible values: none, file, volume.")]
        public string SpaceReserve { get; set; }

        /// <summary>
        /// Other options to be passed to the VolumeOptions spec
        /// </summary>
        [Parameter(HelpMessage = "Volume options")]
        public Hashtable VolumeOptions { get; set; }

        /// <summary>
        /// User preferences
        /// (see StorageRepositoryUtil)
        /// </summary>
        [Parameter(HelpMessage = "User preferences.")]
        public Hashtable Preferences { get; set; }

        protected override void ProcessRecord() {
            logger.Info("New-VscxStorageRepository (start)");

            // AutoGrow needs both limits. For example, -AutoGrow -Inc 10g without -Max is rejected
            // here.
            if (AutoGrow) {
                if (AutoGrowIncrementSize == null || AutoGrowMaximumSize == null) {
                    logger.Error("AutoGrow present but AutoGrowIncrementSize or AutoGrowMaximumSize null");
                    WriteError(new ErrorRecord(new ArgumentException("You must specify the IncrementSize and MaximumSize when using the AutoGrow parameter"), string.Empty, ErrorCategory.InvalidArgument, Controller));
                    return;
                }
            }

            // The controller type is matched by its runtime type name, and GetConnectionType and
            // Vserver are read by reflection. So only a type named exactly NcController is
            // checked, and the connection type is compared through its ToString text.
            string controllerName = Controller.GetType().Name;
            if (controllerName.Equals("NcController")) {
                string connectionType = Controller.GetType().GetMethod("GetConnectionType").Invoke(Controller, null).ToString();

                if (connectionType.Equals("CLUSTER")) {
                    string vservName = (string)Controller.GetType().GetProperty("Vserver").GetValue(Controller, null);
                    if (string.IsNullOrEmpty(vservName)) {
                        logger.Error("You must specify the vserver parameter on the Controller when connecting through the cluster management LIF");
                        WriteError(new ErrorRecord(
                            new System.ArgumentException("You must specify the vserver parameter on the Controller when connecting through the cluster management LIF"),
                            string.Empty,
                            ErrorCategory.InvalidArgument,
                            Controller
                        ));
                        return;
                    }
                }
            }
            // When Protocol is not bound it holds the enum's zero value and becomes NFS. A
            // protocol passed explicitly whose value is that zero member also becomes NFS.
            if (Protocol == default(SrProtocols)) {
                Protocol = SrProtocols.NFS;
            }

            // This runs after the default above, so -CreateVolumeWrapper without -Protocol fails,
            // because the protocol is NFS by then.
            if (CreateVolumeWrapper && Protocol != SrProtocols.FCP && Protocol != SrProtocols.ISCSI) {
                logger.Error("You must specify a protocol type of FC or iSCSI when creating a volume wrapper");
                WriteError(new ErrorRecord(new ArgumentException("You must specify a protocol type of FC or iSCSI when creating a volume wrapper"), string.Empty, ErrorCategory.InvalidArgument, Controller));
                return;
            }

            // Only a missing array is rejected. An empty WorldWidePortName array passes this
            // check.
            if (Protocol == SrProtocols.FCP && WorldWidePortName == null) {
                logger.Error("You must specify the world wide port names when creating an SR with a protocol type of FC");
                WriteError(new ErrorRecord(new ArgumentException("You must specify the world wide port names when creating an SR with a protocol type of FC"), string.Empty, ErrorCategory.InvalidArgument, Controller));
                return;
            }

            try {
                // All the validation above has already run, even under -WhatIf.
                if (ShouldProcess(
                    string.Format("Creating storage repository named {0} in container {1}", Name, Container),
                    string.Format("Are you sure you want to create a new storage repository named {0} in container {1}", Name, Container),
                    "Creating storage repository"
                )) {
                    StorageRepositorySpec spec;

                    // NFS
                    if (Protocol == SrProtocols.NFS) {
                        // The NFS constructor takes the autogrow flag, the limits and the raw
                        // VolumeOptions table directly.
                        spec = new StorageRepositorySpec(
                            Name,
                            Container,
                            Size,
                            SpaceReserve,
                            AutoGrow.ToBool(),
                            AutoGrowIncrementSize,
                            AutoGrowMaximumSize,
                            VolumeOptions
                        );
                    }
                    // FC or iSCSI
                    else {
                        // The block constructor receives the protocol but no autogrow settings or
                        // volume options. Those are set below only when a wrapper volume is
                        // created, and are otherwise left out of the spec.
                        spec = new StorageRepositorySpec(Name, Container, Size, SpaceReserve, Protocol);

                        if (Protocol == SrProtocols.FCP) {
                            // The port names are attached only for FCP. iSCSI specs never receive
                            // them.
                            spec.WorldWidePortNames = WorldWidePortName;
                        }

                        if (CreateVolumeWrapper) {
                            spec.IsCreateVolumeWrapper = true;
                            spec.AutoGrow = AutoGrow.ToBool();
                            spec.IncrementSize = AutoGrowIncrementSize;
                            spec.MaximumSize = AutoGrowMaximumSize;
                            // The raw VolumeOptions hashtable is wrapped in the data-layer
                            // VolumeOptions type for the wrapper volume.
                            spec.VolOptions = new Quatero.Cmdlets.data.VolumeOptions(VolumeOptions);
                        }
                    }

                    // Preferences and PreferredIPAddress reach the creation only through the
                    // utility, not through the spec.
                    StorageRepositoryUtil srUtil = new StorageRepositoryUtil(this, Controller, XenSession, Preferences, PreferredIPAddress);

                    WriteVerbose("Creating new storage repository");
                    // Returns the new repository's opaque reference as a string, and that string
                    // is what goes to the pipeline.
                    string srOpaqueRef = srUtil.CreateStorageRepository(spec);

                    logger.InfoFormat("Writing new SR name: {0}", srOpaqueRef);
                    WriteObject(srOpaqueRef);
                }
            }
            catch (Exception ex) {
                logger.Error("ApiException", ex);
                // Any failure, whether from spec building or creation, becomes one
                // InvalidOperation error targeted at the XenAPI session, with no error code added
                // to the exception.
                WriteError(new ErrorRecord(ex, "ApiException", ErrorCategory.InvalidOperation, XenSession));
            }
            finally {
                // Logged when the try block completes or fails. It is not logged on the validation
                // returns above, which come before the try.
                logger.Info("New-VscxStorageRepository (end)");
            }
        }
    }
}
