/*
 * Grows the controller volume behind an NFS storage repository and then asks XenAPI to rescan the
 * repository so the new size can be picked up. The repository is resolved by name, uuid or opaque
 * reference, and any type other than "nfs" is rejected with an error. Two private helpers drive a
 * XenServer host over SSH through util.Invoker.InvokeSSH: they rescan the underlying block
 * devices, grow the LVM physical volumes, run xe sr-scan, and parse the new physical-size from xe
 * sr-param-list. One helper handles single-path iSCSI and the other handles multipath devices.
 * ShellQuote escapes the values they place into those shell commands.
 */
using System;
using System.Management.Automation;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

using XenAPI;
using NetApp.Ontapi;
using NetApp.Ontapi.Filer.C;
using log4net;

using Quatero.Cmdlets.util;

namespace Quatero.Cmdlets {

    /// <summary>
    /// Set-VscxStorageRepositorySize cmdlet
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "VscxStorageRepositorySize", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.Medium, DefaultParameterSetName = "byName")]
    [OutputType(new string[1] { "XenAPI.SR" })]
    public class SetVscxStorageRepositorySize : VscxCmdlet {

        // Static, so every invocation of the cmdlet logs through the same logger.
        private static ILog logger = CmdletsLogManager.GetLogger(typeof(SetVscxStorageRepositorySize));

        ///<summary>
        ///The name of the storage repository to resize
        ///</summary>
        [Parameter(ParameterSetName = "byName", Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The name of the storage repository.")] [Alias("name_label")]
        public string Name { get; set; }

        ///<summary>
        ///The uuid of the storage repository to resize
        ///</summary>
        [Parameter(ParameterSetName = "byName", ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The uuid of the storage repository.")]
        public string Uuid { get; set; }

        ///<summary>
        ///The opaque ref of the storage repository to resize
        ///</summary>
        [Parameter(ParameterSetName = "byOpaqueRef", Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The opaque_ref of the storage repository.")] [Alias("opaque_ref")]
        public string OpaqueRef { get; set; }

        ///<summary>
        ///The new size for the containing volume
        ///</summary>
        [Parameter(ParameterSetName = "byName", Mandatory = true, HelpMessage = "The new size of the storage repository in bytes.")]
        [Parameter(ParameterSetName = "byOpaqueRef", Mandatory = true, HelpMessage = "The new size of the storage repository in bytes.")]
        public string NewSize;

        // Runs once for each pipeline record, and each record resolves and resizes its own
        // repository.
        protected override void ProcessRecord() {
            logger.Info("Set-VscxStorageRepositorySize (start)");

            // A cluster-level connection with no vserver set is rejected before any XenAPI call.
            // Controllers of other types skip this check.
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
                // bound. Uuid, when given, wins over Name for the lookup.
                if (Name != null) {
                    // get by uuid
                    if (Uuid != null) {
                        logger.Debug("Getting SR by uuid: " + Uuid);
                        sr = SR.get_by_uuid(XenSession, Uuid);
                    }
                    // get by name label
                    else {
                        logger.Debug("Getting SR by name: " + Name);
                        List<XenRef<SR>> srs = SR.get_by_name_label(XenSession, Name);
                        // XenAPI name labels need not be unique, so a name that matches two
                        // repositories is refused. Exactly one match is taken as srs[0].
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
                    // No lookup happens here. A bad reference first fails at SR.get_type and ends
                    // in the catch block.
                    sr = new XenRef<SR>(OpaqueRef);
                }

                // An empty preferences table is passed, so the utility receives a preferences
                // object with no entries.
                Hashtable prefs = new Hashtable();
                StorageRepositoryUtil util = new StorageRepositoryUtil(this, Controller, XenSession, prefs);

                // The type is read before ShouldProcess, so an unsupported type is reported even
                // under -WhatIf.
                string srType = SR.get_type(XenSession, sr);

                // if it's an NFS
                if ("nfs".Equals(srType)) {
                    string volumename = util.GetSRVolumeName(sr);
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

                    // The label is fetched only for the confirmation text. In the opaque-reference
                    // set, this is the only place the name is resolved.
                    string srName = SR.get_name_label(XenSession, sr);
                    if (ShouldProcess(
                        string.Format("Resizing storage repository {0} to {1}", srName, NewSize),
                        string.Format("Are you sure you want to resize storage repository {0} to {1}", srName, NewSize),
                        "Resizing storage repository"
                    )) {
                        logger.InfoFormat("Resizing volume {0}", volumename);
                        WriteVerbose(string.Format("Resizing volume {0}", volumename));
                        // NewSize is passed to the controller as the given string, so its format
                        // is interpreted by the invoker.
                        util.Invoker.ResizeVolume(Controller, volumename, NewSize);

                        logger.Info("Initiating SR scan");
                        WriteVerbose("Initiating storage repository scan");
                        // The scan follows the resize so XenAPI re-reads the repository, letting
                        // its recorded size reflect the grown volume.
                        SR.scan(XenSession, sr);

                        logger.Info("Done, writing storage repository XenRef to pipeline");
                        WriteObject(sr);
                    }
                }
                // only NFS storage repositories can be resized
                else {
                    // Every non-NFS type, including lvmoiscsi and lvmohba, ends here. For example,
                    // an lvmohba repository gives "lvmohba SR resize is currently not supported."
                    string message = String.Format("{0} SR resize is currently not supported.", srType);
                    logger.Error(message);
                    WriteError(new ErrorRecord(new System.ArgumentException(message), string.Empty, ErrorCategory.InvalidOperation, Name));
                }
            }
            catch (Exception ex) {
                logger.Error("ApiException", ex);
                if (ex is System.Management.Automation.RuntimeException) {
                    System.Management.Automation.RuntimeException ex1 = (System.Management.Automation.RuntimeException)ex;
                    // Controller authentication and API failures wrapped in a RuntimeException are
                    // tagged with ZAPI_FAILED in the exception's Data before being reported.
                    if (ex1.ErrorRecord.Exception is NaAuthException || ex1.ErrorRecord.Exception is NaApiFailedException) {
                        ex.Data.Add("code", ErrorCodes.ZAPI_FAILED);
                    }
                }
                WriteError(new ErrorRecord(ex, "ApiException", ErrorCategory.InvalidOperation, XenSession));
            }
            finally {
                logger.Info("Set-VscxStorageRepositorySize (end)");
            }


        }

        // Wraps the value in single quotes and turns each embedded quote into '\'' so a POSIX
        // shell reads the whole value as one literal word. For example, ab'c becomes 'ab'\''c',
        // and null becomes ''.
        private static string ShellQuote(string value) {
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }

        // Runs five SSH steps in order on the host. It finds the repository's physical volume with
        // pvscan, rescans that block device, grows it and any further multipath devices with
        // pvresize, rescans the repository with xe, and finally returns the physical-size that xe
        // reports.
        private long IscsiSrRescan(StorageRepositoryUtil util, string address, string user, string password, string uuid) {
            logger.Debug("Rescanning iSCSI SR (enter)");
            string response;

            // find dev path
            string sshCmd = "pvscan | grep " + ShellQuote(uuid);
            response = util.Invoker.InvokeSSH(address, user, password, sshCmd);
            logger.Debug(response);

            // The pvscan line is split on single spaces, and the second token is taken as the
            // device. For example, "PV /dev/sdc VG ..." yields "/dev/sdc".
            String[] varray = response.Trim().Split(' ');
            string path = varray[1];

            // rescan device at path
            sshCmd = "echo 1 > /sys" + path.Replace("dev", "block") + "/device/rescan ; dmesg | tail";
            response = util.Invoker.InvokeSSH(address, user, password, sshCmd);
            logger.Debug(response);

            // resize
            sshCmd = "pvresize " + path;
            // Grows the LVM physical volume to the newly rescanned device size. The output of this
            // command drives the loop below.
            response = util.Invoker.InvokeSSH(address, user, password, sshCmd);
            logger.Debug(response);

            // resize next multipath pvs until you resize all (if there's no multipath at all, you should be exiting after first iteration)
            string dev;
            int index;
            // Each pass strips quotes, cuts the text from its first '/', and takes the token
            // before the next space as a device. A device other than path is resized, and that
            // output feeds the next pass. The loop ends once the parsed device equals path.
            do {
                response = response.Trim().Replace("\"", "");
                index = response.IndexOf('/');
                response = response.Substring(index);
                varray = response.Split(' ');
                dev = varray[0];
                if (!dev.Equals(path)) {
                    logger.Debug("Resizing next device in path: " + dev);
                    sshCmd = "pvresize " + dev;
                    response = util.Invoker.InvokeSSH(address, user, password, sshCmd);
                    logger.Debug(response);
                }
            } while (!path.Equals(dev));

            // rescan sr
            sshCmd = "xe sr-scan uuid=" + ShellQuote(uuid);
            // After the physical volumes grow, xe sr-scan lets XenAPI pick up the larger size.
            response = util.Invoker.InvokeSSH(address, user, password, sshCmd);

            // obtain new size
            sshCmd = "xe sr-param-list uuid=" + ShellQuote(uuid) + " | grep physical-size";
            response = util.Invoker.InvokeSSH(address, user, password, sshCmd);
            logger.Debug(response);

            // The grep line has the form "physical-size ( RO): 10733223936". The text after the
            // colon is parsed, giving 10733223936 in this example.
            varray = response.Trim().Split(':');
            long newSize = -1;
            long.TryParse(varray[1].Trim(), out newSize);
            logger.Debug("New size is: " + newSize);

            logger.Debug("Rescanning iSCSI SR (exit)");
            return newSize;
        }

        // Accepts only lvmohba and lvmoiscsi and throws for any other type. It rescans every path
        // under the multipath map named by iscsiId, then resizes the map, grows
        // /dev/mapper/<iscsiId> with pvresize, rescans the repository with xe, and returns the
        // parsed physical-size.
        private long MultipathSrRescan(StorageRepositoryUtil util, string address, string user, string password, string uuid, string iscsiId, string type) {
            logger.Debug("Rescanning Multipath SR (enter)");
            string response;

            // rescan device paths
            if (type.Equals("lvmohba") || type.Equals("lvmoiscsi")) {
                // scan for new block devices if FC
                string sshCmd = "/usr/sbin/lpfc/lun_scan -r";
                // Trimming carriage returns, line feeds and spaces makes a command with no output
                // count as empty in the check below.
                response = util.Invoker.InvokeSSH(address, user, password, sshCmd).Trim(new char[] { '\r', '\n', ' ' });
                logger.DebugFormat("Result of {0} is {1}", sshCmd, response);

                // no 'lun_scan' script available
                // > or, if its iSCSI (rather than FC)
                if (string.IsNullOrEmpty(response) || type.Equals("lvmoiscsi")) {
                    // get multipath information
                    sshCmd = "mpathutil status";
                    response = util.Invoker.InvokeSSH(address, user, password, sshCmd);
                    logger.DebugFormat("Result of {0} is {1}", sshCmd, response);

                    // The map must appear in the mpathutil output. Otherwise no paths could be
                    // found, so the method throws instead of continuing.
                    if (!response.Contains(iscsiId)) {
                        throw new Exception("SCSI Id " + iscsiId + " not found!");
                    }

                    // get required portion of the output
                    response = response.Substring(response.IndexOf(iscsiId) + iscsiId.Length);
                    StringReader sr = new StringReader(response);
                    string line;
                    // A line containing 33 consecutive letters or digits is taken as the start of
                    // the next map's section, and it ends the collection.
                    Regex regularExpression = new Regex(@"([0-9]|[a-z]|[A-Z]){33}");
                    // Path lines carry a host:channel:target:lun address followed by the device
                    // name. For example, "|- 2:0:0:1 sdc 8:32 active" gives deviceId "sdc", which
                    // is added as "/dev/sdc".
                    Regex deviceRegularExpression = new Regex(@".*\d+:\d+:\d+:\d+\s+(?<deviceId>[a-z]+)\s+.*");
                    IList<string> pvPaths = new List<string>();
                    // collect the block devices listed under the multipath device
                    // (because there might be more than one path under the parent)
                    while ((line = sr.ReadLine()) != null) {
                        line = line.Trim();
                        // Device lines are tested before the stop pattern, so a path line is
                        // always collected first.
                        if (deviceRegularExpression.IsMatch(line)) {
                            string deviceId = deviceRegularExpression.Match(line).Result("${deviceId}");
                            pvPaths.Add("/dev/" + deviceId);
                        }
                        else if (regularExpression.IsMatch(line)) {
                            // finished reading needed data
                            break;
                        }
                    }

                    // rescan each device
                    foreach (string pvPath in pvPaths) {
                        // The same "dev" to "block" mapping as in IscsiSrRescan, producing
                        // /sys/block/<device>/device/rescan for each path.
                        sshCmd = "echo 1 > /sys" + pvPath.Replace("dev", "block") + "/device/rescan ; dmesg | tail";
                        response = util.Invoker.InvokeSSH(address, user, password, sshCmd);
                        logger.DebugFormat("Result of {0} is {1}", sshCmd, response);
                    }
                }
            }
            else {
                throw new Exception("Invalid type for a multipath SR resize: " + type);
            }

            // rescan multipath device
            string multipathCommand = "multipathd -k" + ShellQuote("resize map " + iscsiId);
            // Resizing the multipath map must follow the per-path rescans so the map picks up the
            // grown paths before pvresize runs.
            response = util.Invoker.InvokeSSH(address, user, password, multipathCommand);
            logger.DebugFormat("Result of {0} is {1}", multipathCommand, response);

            // resize
            string sshCmd1 = "pvresize " + ShellQuote("/dev/mapper/" + iscsiId);
            // Grows the physical volume on the multipath device, so LVM sees the larger size.
            response = util.Invoker.InvokeSSH(address, user, password, sshCmd1);
            logger.DebugFormat("Result of {0} is {1}", sshCmd1, response);

            // rescan sr
            string sshCmd2 = "xe sr-scan uuid=" + ShellQuote(uuid);
            // Rescans the repository so XenAPI records the grown physical volume.
            response = util.Invoker.InvokeSSH(address, user, password, sshCmd2);
            logger.DebugFormat("Result of {0} is {1}", sshCmd2, response);

            // obtain new size
            string sshCmd3 = "xe sr-param-list uuid=" + ShellQuote(uuid) + " | grep physical-size";
            response = util.Invoker.InvokeSSH(address, user, password, sshCmd3);
            logger.DebugFormat("Result of {0} is {1}", sshCmd3, response);

            // The value after the colon in the physical-size line is parsed in the same way as in
            // IscsiSrRescan.
            string[] varray = response.Trim().Split(':');
            long newSize = -1;
            long.TryParse(varray[1].Trim(), out newSize);
            logger.Debug("New size is: " + newSize);

            logger.Debug("Rescanning Multipath SR (exit)");
            return newSize;
        }
    }
}
