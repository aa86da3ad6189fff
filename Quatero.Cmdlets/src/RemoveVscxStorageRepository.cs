/*
 * Resolves one Xen storage repository by uuid, name label or opaque ref, then passes its reference
 * to StorageRepositoryUtil to destroy it, using the inherited controller and Xen session. The
 * byName set looks the SR up through Xen and requires a unique match, while byOpaqueRef uses the
 * given ref directly. Failures become non-terminating errors, and storage API failures are tagged
 * in the exception data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;
using Quatero.Cmdlets.util;
using log4net;
using NetApp.Ontapi;
using NetApp.Ontapi.Filer.C;

namespace Quatero.Cmdlets
{
    /// <summary>
    /// Remove a storage repository.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "VscxStorageRepository", DefaultParameterSetName = "byName", SupportsShouldProcess=true, ConfirmImpact=ConfirmImpact.High)]
    public class RemoveVscxStorageRepository : VscxCmdlet
    {
        private new static readonly ILog logger = CmdletsLogManager.GetLogger(typeof(RemoveVscxStorageRepository));

        /// <summary>
        /// Name of the storage repository to remove. Required.
        /// </summary>
        [Parameter(ParameterSetName = "byName", Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The name of the storage repository.")]
        [Alias("name_label")]
        public string Name
        { get; set; }

        /// <summary>
        /// Optionally specify the uuid of the storage repository.
        /// </summary>
        [Parameter(ParameterSetName = "byName", Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The uuid of the storage repository.")]
        public string Uuid
        { get; set; }
        
        /// <summary>
        /// Opaque ref of the storage repository to remove. Required.
        /// </summary>
        [Parameter(ParameterSetName = "byOpaqueRef", Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The opaque_ref of the storage repository.")]
        [Alias("opaque_ref")]
        public string OpaqueRef
        { get; set; }

        /// <summary>
        /// User preferences.
        /// </summary>
        [Parameter(HelpMessage="User preferences.")]
        public Hashtable Preferences
        { get; set; }
        
        /// <summary>
        /// Runs once per pipeline record, so each piped name or ref is resolved and destroyed in
        /// turn.
        /// </summary>
        protected override void ProcessRecord()
        {
            logger.Info("Remove-VscxStorageRepository (start)");

            // This check sits outside try. An exception here is not turned into an error record,
            // and neither an exception nor the early return here writes the end log line.
            if (Controller is NcController)
            {
                NcController xxx = (NcController)Controller;
                if (xxx.GetConnectionType().Equals(NetApp.Ontapi.ConnectionType.ZAPI_ONTAPCLUSTER) && string.IsNullOrEmpty(xxx.Vserver))
                {
                    logger.Error("You must specify the vserver parameter on the controller when connecting through the cluster management LIF");
                    WriteError(new ErrorRecord(new ArgumentException("You must specify the vserver parameter on the Controller when connecting through the cluster management LIF"), "", ErrorCategory.InvalidArgument, Controller));
                    return;
                }
            }

            try
            {
                XenAPI.XenRef<XenAPI.SR> sr;
                // Name is bound only in byName, so null here means byOpaqueRef. A given Uuid
                // overrides Name for the lookup.
                if (Name != null)
                {
                    // Find a storage repository in Xen with the specified name label
                    if (Uuid != null)
                    {
                        logger.Debug("Getting SR by uuid: " + Uuid);
                        sr = XenAPI.SR.get_by_uuid(XenSession, Uuid);
                    }
                    else
                    {
                        logger.Debug("Getting SR by name: " + Name);
                        // Duplicate labels are possible, so a unique match is required. Example:
                        // if no SR is labelled "data", an error is written and nothing is
                        // destroyed.
                        List<XenAPI.XenRef<XenAPI.SR>> srRefs = XenAPI.SR.get_by_name_label(XenSession, Name);
                        if (srRefs.Count > 1)
                        {
                            logger.Error("More than 1 SR with that name");
                            WriteError(new ErrorRecord(new ArgumentException(string.Format("More than 1 storage repository with name label {0} exist", Name)), "", ErrorCategory.InvalidArgument, Name));
                            return;
                        }
                        else if (srRefs.Count == 0)
                        {
                            logger.Error("No SR found");
                            WriteError(new ErrorRecord(new ArgumentException(string.Format("No storage repository with name label {0} exists", Name)), "", ErrorCategory.InvalidArgument, Name));
                            return;
                        }
                        sr = srRefs[0];
                    }
                    logger.DebugFormat("Opaque ref: {0}", sr.opaque_ref);
                    WriteVerbose(string.Format("Found storage repository opaque ref {0}", sr.opaque_ref));
                }
                else
                {
                    logger.Debug("Getting SR by opaque ref: " + OpaqueRef);
                    // The ref is wrapped without asking Xen, so an unknown ref only fails inside
                    // the destroy call, where the catch reports it.
                    sr = new XenAPI.XenRef<XenAPI.SR>(OpaqueRef);
                }

                // Preferences are passed through to the utility unchanged; this cmdlet does not
                // read them.
                StorageRepositoryUtil util = new StorageRepositoryUtil(this, Controller, XenSession, Preferences);

                WriteVerbose("Destroying storage repository");
                util.DestroyStorageRepository(sr);

                logger.Info("Destroyed SR");
            }
            catch (Exception e)
            {
                // Anything else goes to the caller.
                logger.Error("ApiException", e);
                // A RuntimeException whose inner ErrorRecord holds an ONTAP authentication or API
                // failure is tagged with ZAPI_FAILED under the key "code". This lets callers tell
                // storage API failures apart from other failures.
                if (e is RuntimeException)
                {
                    RuntimeException rte = (RuntimeException)e;
                    if (rte.ErrorRecord.Exception is NaAuthException || rte.ErrorRecord.Exception is NaApiFailedException)
                    {
                        // Add extra info to indicate a ZAPI problem.
                        e.Data.Add("code", ErrorCodes.ZAPI_FAILED);
                    }
                }
                // Written as a non-terminating error against the session, so the next piped record
                // is still processed.
                WriteError(new ErrorRecord(e, "ApiException", ErrorCategory.InvalidOperation, this.XenSession));
            }
            finally
            {
                // Logged after success or failure alike, including the early lookup returns inside
                // try.
                logger.Info("Remove-VscxStorageRepository (end)");
            }
        }
    }
}
