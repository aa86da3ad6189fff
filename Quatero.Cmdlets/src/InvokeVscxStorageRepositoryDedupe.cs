/*
 * Applies a deduplication (SIS) action to the storage controller volume that backs a XenAPI
 * storage repository, where the repository is found by name, uuid or opaque reference. For an
 * "nfs" repository the volume name comes from StorageRepositoryUtil.GetSRVolumeName. For
 * "lvmoiscsi" and "lvmohba" repositories it comes from the LUN that matches the repository's
 * serial number. The volume's SIS state is read once, and the requested action then issues only
 * the enable, start, stop or disable calls that this state calls for. Failures go through
 * WriteError, and the SR reference is written to the pipeline only after ShouldProcess approves.
 */
using System;
using System.Management.Automation;
using System.Collections.Generic;

using log4net;

using NetApp.Ontapi;
using NetApp.Ontapi.Filer.C;
using XenAPI;

using Quatero.Cmdlets.util;

namespace Quatero.Cmdlets {
    /// <summary>
    /// Invoke-VscxStorageRepositoryDedupe cmdlet
    /// </summary>
    [Cmdlet(VerbsLifecycle.Invoke, "VscxStorageRepositoryDedupe", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.Low, DefaultParameterSetName = "byName")]
    [OutputType(new string[1] {"XenAPI.SR"})]
    public class InvokeVscxStorageRepositoryDedupe : VscxCmdlet {

        // Static, so every invocation of the cmdlet logs through the same logger, alongside its
        // WriteVerbose and WriteError output.
        private static ILog logger = CmdletsLogManager.GetLogger(typeof(InvokeVscxStorageRepositoryDedupe));

        ///<summary>
        ///The name of the storage repository to modify
        ///</summary>
        [Parameter(ParameterSetName = "byName", Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The name of the storage repository.")] [Alias("name_label")]
        public string Name { get; set; }

        ///<summary>
        ///The uuid of the storage repository to modify
        ///</summary>
        [Parameter(ParameterSetName = "byName", ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The uuid of the storage repository.")]
        public string Uuid { get; set; }

        ///<summary>
        ///The opaque ref of the storage repository to modify
        ///</summary>
        [Parameter(ParameterSetName = "byOpaqueRef", Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The opaque_ref of the storage repository.")] [Alias("opaque_ref")]
        public string OpaqueRef { get; set; }

        ///<summary>
        ///The dedupe action to carry out on the storage repository's corresponding volume or lun's volume
        ///</summary>
        [Parameter(Mandatory = true, HelpMessage = "Specify to enable sis.")]
        public DedupeActions DedupeAction { get; set; }

        // Runs once for each pipeline record, and each record resolves its own repository from the
        // bound parameters.
        protected override void ProcessRecord() {
            logger.Info("Invoke-VscxStorageRepositoryDedupe");

            // A cluster-level connection with no vserver set is rejected before any XenAPI call is
            // made. Controllers of other types skip this check.
            if (Controller is NcController) {
                NcController nc = (NcController)Controller;
                if (ConnectionType.CLUSTER == nc.GetConnectionType() && string.IsNullOrEmpty(nc.Vserver)) {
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

            try {
                XenRef<SR> sr;

                // Name is mandatory in the byName set, so a non-null Name means that set was
                // bound. In that set Uuid, when given, takes precedence over Name for the lookup.
                if (Name != null) {
                    // get by uuid
                    if (Uuid != null) {
                        logger.DebugFormat("Getting SR by uuid: {0}", Uuid);
                        sr = SR.get_by_uuid(XenSession, Uuid);
                    }
                    // get by name label
                    else {
                        logger.DebugFormat("Getting SR by name: {0}", Name);
                        List<XenRef<SR>> srs = SR.get_by_name_label(XenSession, Name);
                        // XenAPI name labels need not be unique, so an ambiguous name is an error
                        // rather than a guess. For example, two repositories labelled "sr1" stop
                        // here, and exactly one is taken as srs[0].
                        if (srs.Count > 1) {
                            logger.Error("More than 1 SR with that name");
                            WriteError(new ErrorRecord(new System.ArgumentException(string.Format("More than 1 storage repository with name label {0} exist", Name)), string.Empty, ErrorCategory.InvalidArgument, Name));
                            return;
                        }
                        else if (srs.Count == 0) {
                            logger.Error("No SR found");
                            WriteError(new ErrorRecord(new System.ArgumentException(string.Format("No storage repository with name label {0} exists", Name)), string.Empty, ErrorCategory.InvalidArgument, Name));
                            return;
                        }
                        else {
                            sr = srs[0];
                        }
                    }
                    logger.DebugFormat("Opaque ref: {0}", sr.opaque_ref);
                    WriteVerbose(string.Format("Found storage repository opaque ref {0}", sr.opaque_ref));
                }
                // get by opaque ref
                else {
                    logger.DebugFormat("Getting SR by opaque ref: {0}", OpaqueRef);
                    // Wrapping the string does not look anything up. A bad reference first fails
                    // at SR.get_type below and ends in the catch block.
                    sr = new XenRef<SR>(OpaqueRef);
                }

                // Built without preferences. Its Invoker carries every controller call made below.
                StorageRepositoryUtil util = new StorageRepositoryUtil(this, Controller, XenSession);
                // The repository type picks how the backing volume is found. Types other than the
                // three handled below get the same "does not exist" error.
                string srType = SR.get_type(XenSession, sr);
                string volumename = null;

                // get SR volume name
                if ("nfs".Equals(srType)) {
                    // A null result is treated as the repository not being on this controller, or
                    // being detached.
                    volumename = util.GetSRVolumeName(sr);
                    if (volumename == null) {
                        logger.Error("Got null volume name");
                        WriteError(new ErrorRecord(
                            new System.ArgumentException("Storage repository does not exist on the specified controller or is detached"),
                            string.Empty,
                            ErrorCategory.InvalidArgument,
                            Controller
                        ));
                        return;
                    }
                    logger.InfoFormat("Found volume name: {0}", volumename);
                    WriteVerbose(string.Format("Found volume name: {0}", volumename));
                }
                // get LUN volume name
                else if ("lvmoiscsi".Equals(srType) || "lvmohba".Equals(srType)) {
                    // A block repository is matched to its LUN through the serial number. The
                    // dedupe action then targets the volume that contains that LUN, not the LUN
                    // itself.
                    string srSerialNumber = util.GetSrSerialNumber(sr);
                    AlbeZo.data.ElsatraLun lun = util.Invoker.GetLunFromSerialNumber(Controller, srSerialNumber);
                    if (lun == null) {
                        logger.Error("Got null volume name");
                        WriteError(new ErrorRecord(
                            new System.ArgumentException("Storage repository does not exist on the specified controller or is detached"),
                            string.Empty,
                            ErrorCategory.InvalidArgument,
                            Controller
                        ));
                        return;
                    }
                    volumename = lun.VolumeName;
                    logger.InfoFormat("Found lun with path: {0}", lun.Path);
                    WriteVerbose(string.Format("Found lun with path: {0}", lun.Path));
                }
                else {
                    WriteError(new ErrorRecord(
                            new System.ArgumentException("Storage repository does not exist on the specified controller or is detached"),
                            string.Empty,
                            ErrorCategory.InvalidArgument,
                            Controller
                    ));
                    return;
                }

                WriteVerbose("Getting Sis status");
                // The status is read before ShouldProcess, so -WhatIf still queries the
                // controller.
                AlbeZo.data.ElsatraVolume vol = util.Invoker.GetVolume(Controller, volumename, true);

                if (ShouldProcess(
                    string.Format("Setting dedupe to {0}", DedupeAction),
                    string.Format("Are you sure you want to change the dedupe setting to {0}", DedupeAction),
                    "Modifying dedupe setting"
                )) {
                    // SCAN behaves like START while SIS is off. Once SIS is enabled, it calls
                    // StartSis with an extra true argument even if SIS is already active.
                    if (DedupeAction == DedupeActions.SCAN) {
                        if (!vol.IsSisEnabled) {
                            logger.Info("Enabling and starting Sis");
                            WriteVerbose("Enabling Sis");
                            util.Invoker.EnableSis(Controller, volumename);
                            WriteVerbose("Starting Sis");
                            util.Invoker.StartSis(Controller, volumename);
                        }
                        else {
                            logger.Info("Starting Sis");
                            WriteVerbose("Starting Sis");
                            util.Invoker.StartSis(Controller, volumename, true);
                        }
                    }
                    else if (DedupeAction == DedupeActions.START) {
                        // START enables SIS before starting it when SIS is off, and makes no call
                        // when SIS is already ACTIVE.
                        if (!vol.IsSisEnabled) {
                            logger.Info("Enabling and starting Sis");
                            WriteVerbose("Enabling Sis");
                            util.Invoker.EnableSis(Controller, volumename);
                            WriteVerbose("Starting Sis");
                            util.Invoker.StartSis(Controller, volumename);
                        }
                        else if (vol.SisStatus != AlbeZo.data.ElsatraVolume.SisStatuses.ACTIVE) {
                            // in case dedupe is STATE_ENABLED, don't do anything
                            logger.Info("Starting Sis");
                            WriteVerbose("Starting Sis");
                            util.Invoker.StartSis(Controller, volumename);
                        }
                    }
                    else if (DedupeAction == DedupeActions.STOP) {
                        // STOP issues a call only while SIS is ACTIVE. Any other state leaves the
                        // volume unchanged.
                        if (vol.SisStatus == AlbeZo.data.ElsatraVolume.SisStatuses.ACTIVE) {
                            logger.Info("Stopping Sis");
                            WriteVerbose("Stopping Sis");
                            util.Invoker.StopSis(Controller, volumename);
                        }
                    }
                    else if (DedupeAction == DedupeActions.ENABLE) {
                        if (!vol.IsSisEnabled) {
                            logger.Info("Enabling Sis");
                            WriteVerbose("Enabling Sis");
                            util.Invoker.EnableSis(Controller, volumename);
                        }
                    }
                    else if (DedupeAction == DedupeActions.DISABLE) {
                        // For DISABLE, an ACTIVE volume is stopped and then disabled, an enabled
                        // but idle volume is only disabled, and a volume with SIS already off gets
                        // no call.
                        if (vol.SisStatus == AlbeZo.data.ElsatraVolume.SisStatuses.ACTIVE) {
                            // if SiS status is SIS_STATE_ENABLED, you have to stop SIS first
                            logger.Info("Stopping and disabling Sis");
                            WriteVerbose("Stopping Sis");
                            util.Invoker.StopSis(Controller, volumename);
                            WriteVerbose("Disabling Sis");
                            util.Invoker.DisableSis(Controller, volumename);
                        }
                        else if (vol.IsSisEnabled) {
                            logger.Info("Disabling Sis");
                            WriteVerbose("Disabling Sis");
                            util.Invoker.DisableSis(Controller, volumename);
                        }
                    }

                    logger.Info("Done, writing sr (XenRef<SR>) object to pipeline");
                    // Written even when the chosen action needed no change on the controller.
                    WriteObject(sr);
                }

            }
            catch (Exception ex) {
                logger.Error("ApiException", ex);
                // A RuntimeException that wraps a controller authentication or API failure is
                // tagged with ZAPI_FAILED in its Data, so callers can tell it apart from other
                // errors.
                if (ex is System.Management.Automation.RuntimeException) {
                    System.Management.Automation.RuntimeException ex1 = (System.Management.Automation.RuntimeException)ex;
                    if(ex1.ErrorRecord.Exception is NaAuthException || ex1.ErrorRecord.Exception is NaApiFailedException) {
                        ex.Data.Add("code", ErrorCodes.ZAPI_FAILED);
                    }
                }
                WriteError(new ErrorRecord(ex, "ApiException", ErrorCategory.InvalidOperation, XenSession));
            }
        }
    }
}
