/*
 * Clones a halted XenServer VM into a set of new VMs whose disk copies are made mostly on the
 * storage controller. CreateClones drives the whole run. It picks or creates a destination storage
 * repository and stages one copy of each source disk as numbered files in a temporary repository
 * directory. It then makes the further copies with SisClone, moves each file into its SR's
 * directory under a fresh uuid, rescans the SRs and builds VMs, VIFs and VBDs around the new VDIs.
 * The session, controller, srUtil and undo list are shared by these steps, and failures inside the
 * main try go to BailOut, which deletes the staged directory and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Text;
using NetApp.Ontapi.Filer.C;
using NetApp.Ontapi;
using XenAPI;
using Quatero.Cmdlets.data;
using Quatero.Cmdlets.spec;
using System.Net;
using System.Threading;
using AlbeZo;

namespace Quatero.Cmdlets.util
{
    /// <summary>
    /// One instance holds the session, the controller, the user name and the per-run helper state
    /// (srUtil, undo) that CreateClones and BailOut both read.
    /// </summary>
    internal class VmCloner
    {
        private static log4net.ILog logger = CmdletsLogManager.GetLogger(typeof (VmCloner));

        /// <summary>
        /// Chooses how MoveOrCopyVhd copies a staged disk when a copy is requested; the value is
        /// settled in CreateClones from where the single source SR sits relative to the
        /// destination.
        /// </summary>
        private enum FileLocation
        {
            /// <summary>
            /// Source and destination are the same SR, so MoveOrCopyVhd copies with SisClone inside
            /// the volume.
            /// </summary>
            SAME_VOLUME,
            /// <summary>
            /// Source is an NFS SR on this controller but not the destination, so MoveOrCopyVhd
            /// copies with NdmpCopy.
            /// </summary>
            SAME_CONTROLLER,
            /// <summary>
            /// Any other placement; MoveOrCopyVhd throws INVALID_FILE_LOCATION if asked to copy
            /// here, so this value is only workable together with the move path (copy == false).
            /// </summary>
            OTHER
        }

        /// <summary>
        /// Receives a short description before each stage, and null from the finally block of
        /// CreateClones once the run ends, whether it succeeded or failed.
        /// </summary>
        internal delegate void CloneProgressCallback(string progressDescription);

        /// <summary>
        /// Cleanup list read by BailOut; CreateClones adds the staged repository directory path as
        /// soon as it exists. BailOut skips XenRef&lt;SR&gt; entries and deletes string entries
        /// that carry the repository name marker.
        /// </summary>
        private List<object> undo = new List<object>();

        private PSCmdlet cmdlet;
        /// <summary>
        /// Every controller operation (directory create and delete, file move, SisClone, NdmpCopy,
        /// EMS logging) goes through this wrapper around the cmdlet.
        /// </summary>
        private ControllerUtilPassthrough invoker;
        private AbstractController controller;
        private Session session;
        private Hashtable preferences;
        private string[] preferredIPAddresses;

        /// <summary>
        /// Stays null until CreateClones builds it after the request has been logged, so BailOut
        /// checks it before using HomeNodeName for EMS messages.
        /// </summary>
        private StorageRepositoryUtil srUtil;
        /// <summary>
        /// Set once in the constructor and used in the event text and in the EMS messages,
        /// including those from BailOut.
        /// </summary>
        private string user;

        internal VmCloner(PSCmdlet cmdlet, AbstractController controller, Session session,
                          Hashtable preferences, string[] preferredIPAddresses)
        {
            this.cmdlet = cmdlet;
            this.invoker = new ControllerUtilPassthrough(new PowerShellCmdletAccessor(cmdlet));
            this.controller = controller;
            this.session = session;
            this.preferences = preferences;
            this.preferredIPAddresses = preferredIPAddresses;

            // The user name comes from a PSCredential stored in the session tag when one is
            // present. It is read through reflection on the UserName property.
            if (session.Tag != null && session.Tag is PSCredential)
            {
                this.user = (string) session.Tag.GetType().GetProperty("UserName").GetValue(session.Tag, null);
            }
            else
            {
                // Otherwise the controller must be an NaServer whose Credentials is a
                // NetworkCredential; any other type makes these casts throw InvalidCastException
                // during construction.
                this.user = ((NetworkCredential) ((NaServer) this.controller).Credentials).UserName;
            }
        }

        /// <summary>
        /// Runs the whole clone. It checks the power state, logs the request, and resolves the
        /// destination volume and SR. It stages disk copies, makes the per-clone copies, spreads
        /// them over SRs, scans, and creates and optionally starts each VM. Any exception in the
        /// try goes to BailOut, which always throws, so this method either finishes every clone or
        /// ends in an exception.
        /// </summary>
        internal void CreateClones(CloneSpec cloneSpec, CloneProgressCallback callback)
        {
            callback("Starting clone process");
            logger.DebugFormat("CreateClones from CloneSpec: {0}", cloneSpec != null ? cloneSpec.ToString() : "null");
            
            try
            {               
                callback("Checking VM power state");
                // Only a Halted source is accepted; the rejection happens before anything is
                // created, so BailOut finds nothing to delete.
                vm_power_state vmPowerState = VM.get_power_state(this.session, cloneSpec.Source);
                if (vmPowerState != vm_power_state.Halted)
                {
                    logger.DebugFormat("VM is in power state {0}, throwing exception", vmPowerState.ToString());
                    throw new Exception("Cannot clone a powered on VM.")
                              {
                                  Data = {{"code", ErrorCodes.CLONE_POWERED_ON_VM_ERROR}}
                              };
                }

                {
                    // Builds one event line describing the request. It goes to log4net at Info
                    // here and later to the controller's EMS log once HomeNodeName is known for
                    // the chosen volume.
                    string hostRef = session.this_host;
                    Dictionary<string, string> version = Host.get_software_version(session, hostRef);
                    StringBuilder sbEvent = new StringBuilder();
                    sbEvent.Append("Virtual Storage Console version " + StorageRepositoryUtil.Version);
                    sbEvent.Append(" Create VM clones: ");
                    sbEvent.Append(" userId: " + this.user);
                    sbEvent.Append(" XenServer version: " + version["product_version"] ?? "unknown");
                    sbEvent.Append(" Build: " + version["build_number"] ?? "unknown");
                    sbEvent.Append(" Number of clones: " + cloneSpec.Clones.Count);

                    // The description follows the same three-way choice used below: an existing
                    // SR, one new SR name, or several names that share a gold volume.
                    StorageRepositorySpec srSpec = cloneSpec.DestinationSrSpec;
                    if (srSpec.Sr != null)
                    {

                        sbEvent.AppendFormat(" Cloning source VM named {0} to existing SR named {1}.",
                                             VM.get_name_label(this.session, cloneSpec.Source),
                                             SR.get_name_label(this.session, srSpec.Sr));
                    }
                    else if (srSpec.Names.Count == 1)
                    {
                        sbEvent.AppendFormat(" Cloning source VM named {0} to new SR named {1}.",
                                             VM.get_name_label(this.session, cloneSpec.Source), srSpec.Names.First());
                    }
                    else
                    {
                        sbEvent.AppendFormat(
                            " Cloning source VM named {0} to new SRs with gold volume named {1} and SR clones named {2}.",
                            VM.get_name_label(this.session, cloneSpec.Source), srSpec.GoldVolumeName,
                            string.Join(",", srSpec.Names.ToArray()));
                    }
                    logger.Info(sbEvent.ToString());

                    // The empty-clone check comes after the request is logged but before any
                    // volume or directory exists, so nothing needs undoing.
                    if (cloneSpec.Clones.Count == 0)
                    {
                        throw new Exception("No clones have been specified.")
                                  {
                                      Data = {{"code", ErrorCodes.NO_CLONES_SPECIFIED}}
                                  };
                    }

                    // The lowercased prefix plus suffix form a marker in the repository directory
                    // name; BailOut builds the same marker to recognise directories it may delete,
                    // so the two must stay in sync.
                    string prefix = "IBM".ToLower();
                    string suffix = "_vscx";

                    // Appending DateTime.Now.Ticks keeps each run's directory name distinct; for
                    // example ticks 638000000000000000 give the marker followed by those digits.
                    // The same name is reused under every volume touched by this run.
                    string repositoryName = String.Format("{0}{1}{2}", prefix, suffix, DateTime.Now.Ticks);

                    string repositoryPath = null;
                    string newVolumeName = null;

                    // usingCopy means the disks are first copied by XenServer (VM.async_copy) into
                    // the destination SR and then moved, instead of being copied by the controller
                    // from the source SR.
                    bool usingCopy = false;

                    // First pass over the source disks: a VDI whose sm_config holds a vhd-parent
                    // key sets usingCopy, and the loop stops at the first one found.
                    foreach (XenRef<VBD> vbdRef in VM.get_VBDs(this.session, cloneSpec.Source))
                    {
                        if (VBD.get_type(this.session, vbdRef) == vbd_type.Disk)
                        {
                            XenRef<VDI> vdiRef = VBD.get_VDI(this.session, vbdRef);
                            Dictionary<string, string> smConfig = VDI.get_sm_config(this.session, vdiRef);

                            if (smConfig != null && smConfig.ContainsKey("vhd-parent"))
                            {
                                logger.ErrorFormat("smConfig of VDI {0} (in VBD {1}) contains key vhd-parent (using a copy)",
                                                   vdiRef != null ? vdiRef.opaque_ref : "null",
                                                   vbdRef != null ? vbdRef.opaque_ref : "null");
                                usingCopy = true;
                                break;
                            }
                        }
                    }

                    srSpec = cloneSpec.DestinationSrSpec;
                    this.srUtil = new StorageRepositoryUtil(this.cmdlet, this.controller, this.session,
                                                            this.preferences, this.preferredIPAddresses);

                    XenRef<SR> sr = null;
                    // The returned list of NFS SRs on this controller is what later decides
                    // whether the single source SR counts as local to the controller.
                    List<XenRef<SR>> nfsSRsOnController = this.srUtil.BuildIpHash();
                    if (srSpec.Sr != null)
                    {
                        logger.Debug("existing SR");
                        callback("Loading existing storage repository");
                        sr = srSpec.Sr;
                        // An existing SR must resolve to a volume on this controller; a null name
                        // stops the run with INVALID_SR_ERROR before any directory is made.
                        newVolumeName = this.srUtil.GetSRVolumeName(srSpec.Sr);
                        if (newVolumeName == null)
                        {
                            logger.Error("newVolumeName == null");
                            throw new Exception("The specified SR does not map to a volume on specified controller.")
                                      {
                                          Data = {{"code", ErrorCodes.INVALID_SR_ERROR}}
                                      };
                        }
                        // HomeNodeName is needed by every later LogToEms call, so it is set here
                        // for the existing volume before the event line is sent.
                        this.srUtil.HomeNodeName = this.invoker.GetHomeNodeNameFromVolume(this.controller, newVolumeName);
                        this.invoker.LogToEms(this.controller, sbEvent.ToString(),
                               6, StorageRepositoryUtil.ApplicationName, StorageRepositoryUtil.Version, this.srUtil.HomeNodeName);
                    }
                    else
                    {
                        logger.Debug("this is a request for a new SR");
                        callback("Creating new storage repository");
                        // With one name, that volume becomes the destination and is mounted. With
                        // several names, the gold volume is created but not mounted, and it is
                        // later cloned into one volume per name.
                        if (srSpec.Names.Count > 0)
                        {
                            if (srSpec.Names.Count == 1)
                            {
                                newVolumeName = srSpec.Names[0];
                            }
                            else
                            {
                                if (String.IsNullOrEmpty(srSpec.GoldVolumeName))
                                {
                                    logger.Debug("srSpec.GoldVolumeName is null or empty");
                                    throw new Exception("The gold volume name has not been specified.")
                                              {
                                                  Data = {{"code", ErrorCodes.NO_GOLD_VOLUME_SPECIFIED}}
                                              };
                                }
                                newVolumeName = srSpec.GoldVolumeName;
                            }

                            // The volume is created before either EMS message, so both messages
                            // carry the HomeNodeName in effect after creation.
                            this.srUtil.CreateStorageRepository(newVolumeName, srSpec, false);
                            this.invoker.LogToEms(this.controller,
                                       sbEvent.ToString(),
                                       6, StorageRepositoryUtil.ApplicationName, StorageRepositoryUtil.Version,
                                       this.srUtil.HomeNodeName);
                            this.invoker.LogToEms(this.controller,
                                       user + " has requested the creation of " + newVolumeName +
                                       " for use as an NFS based storage repository",
                                       6, StorageRepositoryUtil.ApplicationName,
                                       StorageRepositoryUtil.Version, this.srUtil.HomeNodeName);
                            // With several names, sr stays null here; the location step below may
                            // still mount the gold volume if a copy through XenServer turns out to
                            // be needed.
                            if (srSpec.Names.Count == 1)
                            {
                                logger.Debug("Only one SR requested; mount it");
                                callback("Mounting storage repository");
                                sr = this.srUtil.MountStorageRepository(newVolumeName);
                            }
                            else
                            {
                                logger.Debug("Multiple SRs requested, not mounting");
                            }
                        }
                        else
                        {
                            logger.Debug("Request for new SRs has no SR names");
                            throw new Exception("The new storage repository names have not been specified.")
                                      {
                                          Data = {{"code", ErrorCodes.NO_SR_NAMES_SPECIFIED}}
                                      };
                        }
                    }
                    logger.DebugFormat("new volume name = {0}", newVolumeName);
                    // newVolumeName is the same volume that LoadVhdFiles later returns as
                    // DestinationVolumeName in each of the three cases: the existing SR's volume,
                    // the gold volume, or the single name. Files staged under
                    // "/vol/<volume>/<repositoryName>" therefore land in this directory.
                    if (!String.IsNullOrEmpty(newVolumeName))
                    {
                        callback("Creating directory on controller");
                        // For example, volume "vol1" gives "/vol/vol1/" followed by the repository
                        // name.
                        repositoryPath = String.Format("/vol/{0}/{1}", newVolumeName, repositoryName);
                        logger.DebugFormat("Creating directory: {0}", repositoryPath);
                        this.invoker.CreateDirectory(this.controller, repositoryPath);

                        // The path is recorded right after the directory is created, so any later
                        // failure lets BailOut delete it with its contents.
                        undo.Add(repositoryPath);
                    }
                    else
                    {
                        logger.Debug("newVolumeName null or empty");
                        throw new Exception("New volume name was null.")
                                  {
                                      Data = {{"code", ErrorCodes.COULD_NOT_FIND_VOLUME_NAME}}
                                  };
                    }

                    // Second pass over the source VBDs: every disk's SR is collected once by
                    // opaque_ref, and the record of the last CD VBD is kept to be attached to each
                    // clone.
                    VBD dvdRecord = null;
                    Dictionary<string, XenRef<SR>> sourceSrs = new Dictionary<string, XenRef<SR>>();
                    List<XenRef<VBD>> vbds = VM.get_VBDs(this.session, cloneSpec.Source);

                    logger.Info("Building DVD details");
                    callback("Finding DVD drive");
                    foreach (XenRef<VBD> vbdRef in vbds)
                    {
                        vbd_type vbdType = VBD.get_type(this.session, vbdRef);
                        if (vbdType == vbd_type.Disk)
                        {
                            XenRef<VDI> vdiRef = VBD.get_VDI(this.session, vbdRef);
                            XenRef<SR> srRef = VDI.get_SR(this.session, vdiRef);

                            logger.DebugFormat("Found a disk, adding its VBD's SR {0} to sourceSrs",
                                               srRef != null ? srRef.opaque_ref : "null");
                            sourceSrs[srRef.opaque_ref] = srRef;
                        }
                        else if (vbdType == vbd_type.CD)
                        {
                            logger.Debug("Found dvdRecord");
                            dvdRecord = VBD.get_record(this.session, vbdRef);
                        }
                    }

                    // determine whether a copy or a native VM copy is necessary
                    callback("Determining file location");
                    // The default OTHER only matters when usingCopy is true, because files are
                    // then moved rather than copied.
                    FileLocation location = FileLocation.OTHER;
                    // Disks on more than one SR always go through the XenServer copy. With no disk
                    // VBDs at all, sourceSrs is empty and First() throws
                    // InvalidOperationException, which ends in BailOut.
                    if (sourceSrs.Count > 1)
                    {
                        logger.DebugFormat("{0} source SRs, shouldUseCopy = true", sourceSrs.Count);
                        usingCopy = true;
                    }
                    else
                    {
                        XenRef<SR> sourceSr = sourceSrs.Values.First();
                        // A single source SR on this controller keeps the controller-side copy,
                        // unless the earlier vhd-parent check already set usingCopy. It copies
                        // with SisClone when the source SR equals the destination SR and with
                        // NdmpCopy otherwise, including when the destination is a not yet mounted
                        // gold volume.
                        if (nfsSRsOnController.Contains(sourceSr))
                        {
                            if (sr == null)
                            {
                                logger.Debug("destination SR == null; SAME_CONTROLLER");
                                location = FileLocation.SAME_CONTROLLER;
                            }
                            else if (sourceSr.Equals(sr))
                            {
                                logger.Debug("source SR == destination SR; SAME_VOLUME");
                                location = FileLocation.SAME_VOLUME;
                            }
                            else
                            {
                                logger.Debug("source SR != destination SR; SAME_CONTROLLER");
                                location = FileLocation.SAME_CONTROLLER;
                            }
                        }
                        else
                        {
                            logger.Debug("nfsSRsOnController does not contain source SR; should use copy");
                            usingCopy = true;

                            // A copy through XenServer needs a mounted target SR, so a gold volume
                            // that was left unmounted is mounted here.
                            if (sr == null)
                            {
                                logger.Debug("destination SR is null; mounting new gold SR");
                                sr = this.srUtil.MountStorageRepository(newVolumeName);
                            }
                        }
                    }

                    logger.Info("Populating first copy of files");
                    callback("Creating temporary clone");
                    XenRef<VM> copyVMRef = null;

                    // The temporary copy is named after the repository with a trailing "0" and is
                    // written into sr, so its disks already sit on the destination volume when
                    // they are moved into the staging directory.
                    if (usingCopy)
                    {
                        if (sr == null)
                        {
                            sr = this.srUtil.MountStorageRepository(newVolumeName);
                        }
                        string opaqueRef;
                        string tempCloneName = String.Format("{0}0", repositoryName);

                        logger.InfoFormat("Creating temporary clone named {0} in SR named {1}", tempCloneName,
                                          SR.get_name_label(session, sr));
                        XenRef<Task> task = VM.async_copy(session, cloneSpec.Source, tempCloneName, sr);
                        try
                        {
                            task_status_type taskStatus;

                            // Polls every 50 ms until the task succeeds. A cancelled task throws,
                            // and a failed task throws with its error info joined by newlines, or
                            // "Unknown failure." if that info cannot be read. The same loop is
                            // repeated for every asynchronous call below.
                            while ((taskStatus = Task.get_status(session, task)) != task_status_type.success)
                            {
                                switch (taskStatus)
                                {
                                    case task_status_type.cancelled:
                                        throw new Exception("Cloning was cancelled by the user.");
                                    case task_status_type.failure:
                                        {
                                            string description;
                                            try
                                            {
                                                description = String.Join("\n", Task.get_error_info(session, task));
                                            }
                                            catch (Exception)
                                            {
                                                description = "Unknown failure.";
                                            }
                                            throw new Exception("Failure: " + description);
                                        }
                                    case task_status_type.pending:
                                    case task_status_type.cancelling:
                                    case task_status_type.unknown:
                                        Thread.Sleep(50);
                                        break;
                                }
                            }
                            opaqueRef = Task.get_result(session, task);
                            // The task result may come wrapped in a value element. For example
                            // "<value>OpaqueRef:x</value>" of length L gives Substring(7, L - 15),
                            // which is "OpaqueRef:x".
                            if (opaqueRef.StartsWith("<value>") && opaqueRef.EndsWith("</value>"))
                            {
                                opaqueRef = opaqueRef.Substring("<value>".Length,
                                                                opaqueRef.Length - "<value></value>".Length);
                            }

                            copyVMRef = new XenRef<VM>(opaqueRef);
                        }
                        finally
                        {
                            // The task object is destroyed in finally whether polling succeeded or
                            // threw.
                            Task.destroy(session, task);
                        }
                    }

                    logger.Info("Setting destination details");
                    callback("Setting destination details");
                    Dictionary<int, VhdFile> vhdFiles = new Dictionary<int, VhdFile>();
                    // Staged files come from the temporary copy when one exists, so the disks that
                    // are moved are the copies in the destination SR rather than the source's own
                    // disks.
                    if (copyVMRef != null)
                    {
                        vhdFiles = this.LoadVhdFiles(copyVMRef, this.srUtil, srSpec);
                    }
                    else
                    {
                        vhdFiles = this.LoadVhdFiles(cloneSpec.Source, this.srUtil, srSpec);
                    }

                    callback("Cloning virtual hard disks");
                    try
                    {
                        foreach (int count in vhdFiles.Keys)
                        {
                            VhdFile vhdFile = vhdFiles[count];
                            // Staged files carry clone index 0000 followed by the disk number.
                            // Disk 2, for example, becomes "0000hd0002", and the SisClone step
                            // later clones it.
                            string filename = String.Format("0000hd{0:0000}", count);
                            string destination = String.Format("/vol/{0}/{1}/{2}", vhdFile.DestinationVolumeName,
                                                               repositoryName, filename);
                            // Passing !usingCopy makes the copy path move the temporary clone's
                            // files with MoveFile. The controller path instead copies them with
                            // SisClone or NdmpCopy and leaves the source disks in place.
                            this.MoveOrCopyVhd(vhdFile, destination, location, !usingCopy);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Debug("Exception while calling MoveOrCopyVhd on vhdFiles", ex);

                        // Only an exception whose message is exactly "NdmpCopy failed" triggers
                        // the retry; any other exception is rethrown to the outer catch and so
                        // reaches BailOut.
                        if ("NdmpCopy failed" == ex.Message)
                        {
                            logger.Debug("'NdmpCopy failed' found, retrying with native VM copy");

                            // The retry falls back to the XenServer copy: location becomes OTHER
                            // and copy is false, so every disk of the new temporary clone is moved
                            // into the same staged names.
                            usingCopy = true;
                            location = FileLocation.OTHER;
                            if (sr == null)
                            {
                                sr = this.srUtil.MountStorageRepository(newVolumeName);
                            }
                            string opaqueRef;
                            string tempCloneName = String.Format("{0}0", repositoryName);

                            logger.InfoFormat("Creating temporary clone named {0} in SR named {1}", tempCloneName,
                                              SR.get_name_label(this.session, sr));
                            XenRef<Task> task = VM.async_copy(session, cloneSpec.Source, tempCloneName, sr);

                            try
                            {
                                task_status_type taskStatus;

                                while ((taskStatus = Task.get_status(session, task)) != task_status_type.success)
                                {
                                    switch (taskStatus)
                                    {
                                        case task_status_type.cancelled:
                                            throw new Exception("Cloning was cancelled by the user.");
                                        case task_status_type.failure:
                                            {
                                                string description;
                                                try
                                                {
                                                    description = String.Join("\n", Task.get_error_info(session, task));
                                                }
                                                catch (Exception)
                                                {
                                                    description = "Unknown failure.";
                                                }
                                                throw new Exception("Failure: " + description);
                                            }
                                        case task_status_type.pending:
                                        case task_status_type.cancelling:
                                        case task_status_type.unknown:
                                            Thread.Sleep(50);
                                            break;
                                    }
                                }
                                opaqueRef = Task.get_result(session, task);
                                if (opaqueRef.StartsWith("<value>") && opaqueRef.EndsWith("</value>"))
                                {
                                    opaqueRef = opaqueRef.Substring("<value>".Length,
                                                                    opaqueRef.Length - "<value></value>".Length);
                                }

                                copyVMRef = new XenRef<VM>(opaqueRef);
                            }
                            finally
                            {
                                Task.destroy(session, task);
                            }

                            // vhdFiles is replaced so that the later SisClone, move and VBD steps
                            // all use the temporary clone's disk list.
                            vhdFiles = this.LoadVhdFiles(copyVMRef, this.srUtil, srSpec);

                            foreach (int count in vhdFiles.Keys)
                            {
                                VhdFile vhdFile = vhdFiles[count];
                                string filename = String.Format("0000hd{0:0000}", count);
                                string destination = String.Format("/vol/{0}/{1}/{2}", vhdFile.DestinationVolumeName,
                                                                   repositoryName, filename);
                                this.MoveOrCopyVhd(vhdFile, destination, location, false);
                            }
                        }
                        else
                        {
                            throw ex;
                        }
                    }

                    logger.Info("We have first copy; deleting temporary clone");
                    callback("Cleaning up temporary clone");
                    // The temporary clone is torn down only after its disks have been moved out.
                    // VDI and VBD destroy failures are logged and skipped, while a failure of
                    // VM.destroy propagates to BailOut.
                    if (copyVMRef != null)
                    {
                        logger.Debug("temporary clone exists, destroying its vbds and vm");
                        foreach (XenRef<VBD> vbd in VM.get_VBDs(this.session, copyVMRef))
                        {
                            if (VBD.get_type(this.session, vbd) == vbd_type.Disk)
                            {
                                XenRef<VDI> vdi = VBD.get_VDI(this.session, vbd);
                                try
                                {
                                    VDI.destroy(this.session, vdi);
                                }
                                catch (Exception ex)
                                {
                                    logger.Warn("Failed to remove temp clone VDI", ex);
                                }
                            }
                            try
                            {
                                VBD.destroy(this.session, vbd);
                            }
                            catch (Exception ex)
                            {
                                logger.Warn("Failed to remove temp clone VBD", ex);
                            }
                        }
                        VM.destroy(this.session, copyVMRef);
                    }
                    else
                    {
                        logger.Debug("No temporary clone to delete");
                    }

                    logger.Info("Creating Sis clones");
                    callback("Cloning filer data");
                    foreach (int count in vhdFiles.Keys)
                    {
                        VhdFile vhdFile = vhdFiles[count];

                        // Without several names, every clone's copy stays in the one volume, so
                        // that volume needs as many files as there are clones.
                        int numClonesPerVolume = cloneSpec.Clones.Count;
                        if (srSpec.Names.Count > 1)
                        {
                            // When clones are spread over several new SRs, the last one also gets
                            // the remainder, so the gold volume holds that many copies. For example,
                            // 10 clones over 3 names gives 4.
                            numClonesPerVolume = cloneSpec.Clones.Count/srSpec.Names.Count + cloneSpec.Clones.Count%srSpec.Names.Count;
                        }

                        int counter = 0;

                        // Index starts at 1 because file 0000 was staged above, and counter trails
                        // index by one, so each clone is made from the previous file. With 3 per
                        // volume and disk 0, 0000hd0000 gives 0001hd0000, which then gives
                        // 0002hd0000. With one clone the loop does not run.
                        for (int index = 1; index < numClonesPerVolume; index++)
                        {
                            string sourceFilename = String.Format("{0:0000}hd{1:0000}", counter, count);
                            string sourceFilePath = String.Format("/vol/{0}/{1}/{2}", vhdFile.DestinationVolumeName,
                                                                  repositoryName, sourceFilename);

                            string cloneFilename = String.Format("{0:0000}hd{1:0000}", index, count);
                            string cloneFilePath = String.Format("/vol/{0}/{1}/{2}", vhdFile.DestinationVolumeName,
                                                                 repositoryName, cloneFilename);

                            this.invoker.SisClone(this.controller, sourceFilePath, cloneFilePath, true);
                            counter++;
                        }
                    }

                    logger.Info("Cloning SRs");
                    Dictionary<string, XenRef<SR>> newSRs = new Dictionary<string, XenRef<SR>>();
                    // The gold volume, which holds the staged and SIS-cloned files under the
                    // repository directory, is cloned into one volume per name. Each new volume is
                    // mounted and kept in newSRs under its name, and those names are the keys
                    // looked up in the move step.
                    if (srSpec.Names.Count > 1)
                    {
                        callback("Cloning storage repositories");
                        this.srUtil.CloneStorageRepository(srSpec.GoldVolumeName, repositoryName, srSpec.Names,
                                                           srSpec.SpaceReserve);
                        
                        foreach (string name in srSpec.Names)
                        {
                            newSRs.Add(name, this.srUtil.MountStorageRepository(name));
                        }
                    }

                    // Once the named volumes exist, the gold SR is unmounted and sr is cleared,
                    // which makes the move and scan steps use newSRs instead.
                    if (srSpec.Names.Count > 1 && !String.IsNullOrEmpty(srSpec.GoldVolumeName))
                    {
                        callback("Unmounting storage repository");
                        logger.Info("Unmounting gold SR");
                        if (sr != null)
                        {
                            this.srUtil.UnMount(sr);
                            sr = null;
                        }
                    }
                    else
                    {
                        logger.Info("No gold SR to unmount");
                    }

                    // Clone order follows the key order of cloneSpec.Clones. In the single-volume
                    // case the position vm also picks the staged file number for that clone.
                    string[] vmNames = cloneSpec.Clones.Keys.ToArray();
                    int numVMs = vmNames.Length;
                    Dictionary<string, List<string>> newVDIs = new Dictionary<string, List<string>>();

                    logger.InfoFormat("Moving {0} clones into the appropriate directories", numVMs);
                    callback("Moving clones into appropriate directories");
                    for (int vm = 0; vm < numVMs; vm++)
                    {
                        logger.DebugFormat("vm {0}", vm);
                        foreach (int count in vhdFiles.Keys)
                        {
                            // The key has the form "name disk", for example "web1 0". The VBD step
                            // rebuilds the same string to find the uuids, so both formats must
                            // match.
                            string vmAndCount = String.Format("{0} {1}", vmNames[vm], count);

                            VhdFile vhdFile = vhdFiles[count];

                            // A null name means no new SR name applies to this file, so the file
                            // stays in its destination volume.
                            string srName = vhdFile.GetNextSrName(numVMs, srSpec);

                            if (srName == null)
                            {
                                srName = vhdFile.DestinationVolumeName;
                                logger.DebugFormat("we have an existing SR, srName = {0}", srName);
                            }

                            // In the single-volume case clone i takes file i; vm 2 with disk 1
                            // reads "0002hd0001". With several names the per-volume counter comes
                            // from the VhdFile instead, because each volume holds only its share
                            // of the files.
                            int applicableCounter = vm;
                            if (srSpec.Names.Count > 1)
                            {
                                applicableCounter = vhdFile.GetCurrentFileCounter();
                                logger.DebugFormat(
                                    "we created more than 1 new storage repository so get the current file counter: {0}",
                                    applicableCounter);
                            }

                            string destinationFilename = String.Format("{0:0000}hd{1:0000}", applicableCounter, count);
                            string destinationPath = String.Format("/vol/{0}/{1}/{2}", srName, repositoryName,
                                                                   destinationFilename);

                            string sourcePath = null;

                            // The fresh uuid serves both as the file name "<uuid>.vhd" in the SR
                            // directory and, after the scan, as the key passed to VDI.get_by_uuid.
                            // This relies on the NFS SR naming each VDI after its file.
                            string uuid = Guid.NewGuid().ToString();
                            string newVdiFilename = String.Format("{0}.vhd", uuid);

                            // The target path is "/vol/<srName>/<srUuid>/<uuid>.vhd". The SR uuid
                            // comes from newSRs by name when new volumes were cloned, and from the
                            // single destination sr otherwise.
                            if (newSRs.Count > 0)
                            {
                                logger.DebugFormat("newSRs.count {0}", newSRs.Count);
                                string srUuid = SR.get_uuid(this.session, newSRs[srName]);
                                sourcePath = String.Format("/vol/{0}/{1}/{2}", srName, srUuid, newVdiFilename);
                            }
                            else
                            {
                                logger.Debug("newSRs.count 0");
                                string srUuid = SR.get_uuid(this.session, sr);
                                sourcePath = String.Format("/vol/{0}/{1}/{2}", srName, srUuid, newVdiFilename);
                            }

                            // The first path is the staged file in the repository directory and
                            // the second is the SR directory file, which is the same
                            // source-then-destination order that MoveOrCopyVhd passes to MoveFile.
                            this.invoker.MoveFile(this.controller, destinationPath, sourcePath);
                            // Clone names are unique dictionary keys and disk numbers are unique
                            // per clone, so each key ends up with exactly one uuid.
                            if (newVDIs.ContainsKey(vmAndCount))
                            {
                                newVDIs[vmAndCount].Add(uuid);
                            }
                            else
                            {
                                newVDIs.Add(vmAndCount, new List<string>());
                                newVDIs[vmAndCount].Add(uuid);
                            }
                        }
                    }

                    logger.Info("Scanning SRs");
                    // Scanning makes the SR pick up the moved files as VDIs; without it the uuid
                    // lookups in the VBD step would fail.
                    if (sr != null)
                    {
                        logger.Debug("Scanning destination SR");
                        callback("Scanning destination storage repository");
                        SR.scan(this.session, sr);
                    }
                    else
                    {
                        logger.DebugFormat("Scanning {0} new SRs", newSRs.Count);
                        callback("Scanning new storage repositories");
                        foreach (XenRef<SR> srRef in newSRs.Values)
                        {
                            SR.scan(this.session, srRef);
                        }
                    }

                    logger.Info("Creating clones, attaching disks");
                    callback("Creating Xen clones and attaching disks");
                    // For each clone, the source record is read again and copied without identity
                    // and device links. The copy is renamed, given any requested memory and CPU
                    // settings, and created, after which the source's VIFs, the moved disks and
                    // the DVD are attached.
                    for (int vm = 0; vm < numVMs; vm++)
                    {
                        VM vmRecord = VM.get_record(this.session, cloneSpec.Source);

                        string nextVMName = vmNames[vm];
                        VM newVmRecord = CreateNewVmRecord(vmRecord);

                        logger.DebugFormat("vm {0} name {1}", vm, nextVMName);
                        newVmRecord.name_label = nextVMName;
                        newVmRecord.name_description = String.Format("VM created by {0} Virtual Storage Console",
                                                                 "IBM N series");
                        // set memory
                        if (cloneSpec.Memory > 0)
                        {
                            // A positive value sets the target, static max and both dynamic bounds
                            // to the same number; memory_static_min is left as copied from the
                            // source. Zero or less keeps the source's memory settings.
                            logger.DebugFormat("  Setting memory_target = {0}", cloneSpec.Memory);
                            newVmRecord.memory_target = cloneSpec.Memory;
                            newVmRecord.memory_static_max = cloneSpec.Memory;
                            newVmRecord.memory_dynamic_min = cloneSpec.Memory;
                            newVmRecord.memory_dynamic_max = cloneSpec.Memory;
                        }

                        // set CPUs
                        if (cloneSpec.NumberOfCPUs > 0)
                        {
                            logger.DebugFormat("  Setting VCPUs_at_startup = {0}", cloneSpec.NumberOfCPUs);
                            newVmRecord.VCPUs_at_startup = cloneSpec.NumberOfCPUs;
                            // VCPUs_max is raised to match whenever the requested startup count
                            // exceeds the source's maximum, for example 8 requested against a
                            // maximum of 4.
                            if (newVmRecord.VCPUs_at_startup > vmRecord.VCPUs_max)
                            {
                                newVmRecord.VCPUs_max = newVmRecord.VCPUs_at_startup;
                            }
                        }

                        logger.Debug("  VM.create");
                        XenRef<VM> newVmRef;

                        string opaqueRef;
                        XenRef<Task> task = VM.async_create(session, newVmRecord);
                        try
                        {
                            task_status_type taskStatus;

                            while ((taskStatus = Task.get_status(session, task)) != task_status_type.success)
                            {
                                switch (taskStatus)
                                {
                                    case task_status_type.cancelled:
                                        throw new Exception("Cloning was cancelled by the user.");
                                    case task_status_type.failure:
                                        {
                                            string description;
                                            try
                                            {
                                                description = String.Join("\n", Task.get_error_info(session, task));
                                            }
                                            catch (Exception)
                                            {
                                                description = "Unknown failure.";
                                            }
                                            throw new Exception("Failure: " + description);
                                        }
                                    case task_status_type.pending:
                                    case task_status_type.cancelling:
                                    case task_status_type.unknown:
                                        Thread.Sleep(50);
                                        break;
                                }
                            }
                            opaqueRef = Task.get_result(session, task);
                            if (opaqueRef.StartsWith("<value>") && opaqueRef.EndsWith("</value>"))
                            {
                                opaqueRef = opaqueRef.Substring("<value>".Length,
                                                                opaqueRef.Length - "<value></value>".Length);
                            }

                            newVmRef = new XenRef<VM>(opaqueRef);
                        }
                        finally
                        {
                            Task.destroy(session, task);
                        }


                        logger.DebugFormat("    opaque ref {0}", newVmRef.opaque_ref);

                        logger.Debug("  Configuring networks");
                        // Every source VIF is recreated on the clone. CreateNewVifRecord leaves
                        // MAC out, so a MAC is set only when the clone spec supplies a map; that
                        // map must then have an entry for each VIF device, or the indexer throws
                        // KeyNotFoundException.
                        List<XenRef<VIF>> vifs = VM.get_VIFs(this.session, cloneSpec.Source);
                        foreach (XenRef<VIF> vifRef in vifs)
                        {
                            VIF vifRecord = VIF.get_record(this.session, vifRef);
                            VIF newVifRecord = CreateNewVifRecord(vifRecord);

                            Dictionary<string, string> macAddresses = cloneSpec.Clones[nextVMName].MacAddresses;
                            if (macAddresses != null)
                            {
                                newVifRecord.MAC = macAddresses[vifRecord.device];
                            }

                            // The copied record still points at the source VM, so it is repointed
                            // before creation.
                            newVifRecord.VM = newVmRef;
                            VIF.create(this.session, newVifRecord);
                        }

                        logger.Debug("  Adding VBDs");
                        foreach (int count in vhdFiles.Keys)
                        {
                            string vmAndCount = String.Format("{0} {1}", nextVMName, count);
                            VhdFile vhdFile = vhdFiles[count];
                            foreach (string uuid in newVDIs[vmAndCount])
                            {
                                // Each VDI is named after its "name disk" key, so the disks of
                                // different clones can be told apart in the SR.
                                XenRef<VDI> newVdiRef = VDI.get_by_uuid(this.session, uuid);
                                VDI.set_name_label(this.session, newVdiRef, vmAndCount);
                                VDI.set_name_description(this.session, newVdiRef,
                                                         String.Format("Created by {0} Virtual Storage Console",
                                                                       "IBM N series"));

                                // Device slot, mode and bootable flag come from the source disk's
                                // VhdFile, so each clone sees its disks where the source did.
                                VBD newVbd = new VBD();
                                newVbd.userdevice = vhdFile.UserDevice;
                                newVbd.device = vhdFile.Device;
                                newVbd.VDI = newVdiRef;
                                newVbd.VM = newVmRef;
                                newVbd.type = vbd_type.Disk;
                                newVbd.mode = vhdFile.VbdMode;
                                newVbd.bootable = vhdFile.IsBootable;
                                VBD.create(session, newVbd);
                            }
                        }

                        if (dvdRecord != null)
                        {
                            logger.Debug("  Adding DVD");
                            // The same CD record object is reused for every clone with only its VM
                            // field changed.
                            dvdRecord.VM = newVmRef;
                            VBD.create(this.session, dvdRecord);
                        }

                        if (cloneSpec.Clones[nextVMName].PowerOn)
                        {
                            logger.Debug("  Powering on");
                            // Starts the clone unpaused with force set, and waits for the task
                            // using the same polling rules as above.
                            task = VM.async_start(session, newVmRef, false, true);
                            try
                            {
                                task_status_type taskStatus;

                                while ((taskStatus = Task.get_status(session, task)) != task_status_type.success)
                                {
                                    switch (taskStatus)
                                    {
                                        case task_status_type.cancelled:
                                            throw new Exception("Cloning was cancelled by the user.");
                                        case task_status_type.failure:
                                            {
                                                string description;
                                                try
                                                {
                                                    description = String.Join("\n", Task.get_error_info(session, task));
                                                }
                                                catch (Exception)
                                                {
                                                    description = "Unknown failure.";
                                                }
                                                throw new Exception("Failure: " + description);
                                            }
                                        case task_status_type.pending:
                                        case task_status_type.cancelling:
                                        case task_status_type.unknown:
                                            Thread.Sleep(50);
                                            break;
                                    }
                                }
                            }
                            finally
                            {
                                Task.destroy(session, task);
                            }
                        }
                    }

                    callback("Finishing");
                    
                    // The completion message is logged before the staged directories are deleted.
                    this.invoker.LogToEms(this.controller, "Finished executing the cloning operation",
                        6, StorageRepositoryUtil.ApplicationName, StorageRepositoryUtil.Version, this.srUtil.HomeNodeName);

                    // Only the temporary repository directories are removed, a new SR's with the
                    // spare copies left in it. The VDI files were already moved out into the SR
                    // directories.
                    if (newSRs.Count > 0)
                    {
                        logger.InfoFormat("{0} newSRs, deleting their paths", newSRs.Count);
                        foreach (string newSrName in newSRs.Keys)
                        {
                            string newSrPath = String.Format("/vol/{0}/{1}", newSrName, repositoryName);
                            this.invoker.DeleteDirectory(this.controller, newSrPath, true);
                        }
                    }
                    else
                    {
                        logger.InfoFormat("0 newSRs, deleting repositoryPath {0}", repositoryPath);
                        this.invoker.DeleteDirectory(this.controller, repositoryPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // BailOut always throws, so the exception leaves this method wrapped with the same
                // message.
                BailOut(ex.Message, ex);
            }
            finally
            {
                // The null call lets the caller stop showing progress; it runs after BailOut has
                // thrown, too.
                callback(null);
            }
        }


        /// <summary>
        /// Overload for failures without an exception; it behaves the same way with a null inner
        /// exception.
        /// </summary>
        private void BailOut(string error)
        {
            BailOut(error, null);
        }

        /// <summary>
        /// Deletes every staged repository directory recorded in undo and logs the error to EMS if
        /// srUtil exists. It then throws a new exception carrying the message and the original as
        /// inner exception, so control never returns to the caller.
        /// </summary>
        private void BailOut(string error, Exception ex)
        {
            logger.Error("BailOut: " + error, ex);

            // get the repositoryName
            string repositoryPath;
            foreach (object o in undo)
            {
                if (!(o is XenRef<SR>))
                {
                    if (o is String)
                    {
                        repositoryPath = (string) o;
                        // Only paths carrying the run's marker are deleted, so a string in undo
                        // that lacks it is left alone.
                        if (repositoryPath.Contains("IBM".ToLower() + "_vscx"))
                        {
                            if (this.srUtil != null)
                            {
                                // The EMS message quotes undo[0], the first path recorded,
                                // whichever entry is being deleted.
                                this.invoker.LogToEms(this.controller,
                                           "User " + user + " requested " + undo[0] +
                                           " but there was a problem.  We will clean up the repository",
                                           6, StorageRepositoryUtil.ApplicationName, StorageRepositoryUtil.Version,
                                           this.srUtil.HomeNodeName);
                            }

                            this.invoker.DeleteDirectory(this.controller, repositoryPath, true);
                        }
                    }
                }
            }

            if (this.srUtil != null)
            {
                // The error is logged with level 3, where the other EMS messages use 6.
                this.invoker.LogToEms(this.controller, error, 3, StorageRepositoryUtil.ApplicationName, StorageRepositoryUtil.Version, this.srUtil.HomeNodeName);
            }
            Exception newEx = new Exception(error, ex);

            // A XenAPI Failure gets NFS_MOUNT_ERROR only when the message matches this exact text;
            // other Failures carry no code.
            if (ex is Failure)
            {
                if (error == "There was an error while attempting to mount the NFS share")
                {
                    newEx.Data.Add("code", ErrorCodes.NFS_MOUNT_ERROR);
                }
            }
            else if (ex is RuntimeException && (((RuntimeException)ex).ErrorRecord.Exception is NaAuthException || ((RuntimeException)ex).ErrorRecord.Exception is NaApiFailedException))
            {
                // A PowerShell RuntimeException whose ErrorRecord wraps an authentication or API
                // failure from the ONTAP library is tagged ZAPI_FAILED.
                newEx.Data.Add("code", ErrorCodes.ZAPI_FAILED);
            }
            
            throw newEx;
        }

        /// <summary>
        /// Builds one VhdFile per disk VBD of vm, keyed 0, 1, 2 in VBD order, which gives the disk
        /// numbers used in file names and VBD lookups. Non-disk VBDs are skipped without using a
        /// number. The destination volume follows the same three-way choice as CreateClones, so it
        /// matches the volume where the staging directory was created.
        /// </summary>
        private Dictionary<int, VhdFile> LoadVhdFiles(XenRef<VM> vm, StorageRepositoryUtil srUtil, StorageRepositorySpec srSpec)
        {
            int counter = 0;
            Dictionary<int, VhdFile> vhdFiles = new Dictionary<int, VhdFile>();
            List<XenRef<VBD>> sourceVbds = VM.get_VBDs(this.session, vm);
            foreach (XenRef<VBD> vbd in sourceVbds)
            {
                if (VBD.get_type(this.session, vbd) == vbd_type.Disk)
                {
                    XenRef<VDI> vdi = VBD.get_VDI(this.session, vbd);
                    XenRef<SR> sr = VDI.get_SR(this.session, vdi);
                    string sourceSrUuid = SR.get_uuid(this.session, sr);
                    string userDevice = VBD.get_userdevice(this.session, vbd);
                    string device = VBD.get_device(this.session, vbd);
                    vbd_mode mode = VBD.get_mode(this.session, vbd);
                    string location = VDI.get_location(this.session, vdi);
                    string sourceVolumeName = srUtil.GetSRVolumeName(sr);
                    bool isBootable = VBD.get_bootable(this.session, vbd);
                    string destinationVolumeName = null;
                    if (srSpec.Sr != null)
                    {
                        destinationVolumeName = srUtil.GetSRVolumeName(srSpec.Sr);

                    }
                    else if (srSpec.Names.Count > 1)
                    {
                        destinationVolumeName = srSpec.GoldVolumeName;
                    }
                    else
                    {
                        // Names[0] assumes at least one name; CreateClones has already rejected an
                        // empty list when no SR is given.
                        destinationVolumeName = srSpec.Names[0];
                    }

                    // The file name is the VDI location with ".vhd" appended, stored together with
                    // the source volume and SR uuid.
                    VhdFile vhdFile = new VhdFile(location + ".vhd", userDevice, device,
                                                  mode, sourceVolumeName, sourceSrUuid,
                                                  destinationVolumeName, isBootable);
                    vhdFiles.Add(counter, vhdFile);

                    counter++;
                }
            }
            logger.DebugFormat("LoadVhdFiles {0} returning {1}", vm != null ? vm.opaque_ref : "null",
                               vhdFiles != null ? vhdFiles.Count.ToString() : "null");
            return vhdFiles;
        }

        /// <summary>
        /// Places one staged disk at destinationPath. With copy true, the source stays and is
        /// copied by SisClone within a volume or by NdmpCopy across volumes, using the restricted
        /// NFS mount networks from the preferences. With copy false, the file is moved.
        /// </summary>
        private void MoveOrCopyVhd(VhdFile vhdFile, string destinationPath, FileLocation location, bool copy)
        {
            string sourcePath = vhdFile.GetSourcePath();

            if (copy)
            {
                if (location == FileLocation.SAME_VOLUME)
                {
                    logger.DebugFormat("MoveOrCopyVhd using SisClone to move from {0} to {1}", sourcePath,
                                       destinationPath);
                    this.invoker.SisClone(this.controller, sourcePath, destinationPath, true);
                    
                }
                else if (location == FileLocation.SAME_CONTROLLER)
                {
                    logger.DebugFormat("MoveOrCopyVhd using NdmpCopy to move from {0} to {1}", sourcePath, destinationPath);
                    Preferences prefs = new Preferences(this.preferences);
                    this.invoker.NdmpCopy(this.controller, sourcePath, destinationPath,
                               prefs.RestrictedNfsMountNetworks);
                }
                else
                {
                    // OTHER cannot be copied on the controller; CreateClones avoids this by
                    // passing copy false whenever usingCopy is set.
                    throw new Exception("Invalid file location.")
                              {
                                  Data = {{"code", ErrorCodes.INVALID_FILE_LOCATION}}
                              };
                }
            }
            else
            {
                logger.DebugFormat("MoveOrCopyVhd using MoveFile to move from {0} to {1}", sourcePath, destinationPath);
                this.invoker.MoveFile(this.controller, sourcePath,
                           destinationPath);
            }
        }


        /// <summary>
        /// Copies every public property of the source VM record by reflection except the ignored
        /// ones. Identity, snapshot and suspend links, device lists, boot history and other_config
        /// are dropped so that VM.create gets a fresh record. The caller then adds VIFs and VBDs
        /// itself.
        /// </summary>
        private VM CreateNewVmRecord(VM sourceRecord)
        {
            VM newRecord = new VM();
            List<string> ignore = new List<string>
                                      {"parent", "resident_on", "snapshot_info", "snapshot_metadata", "snapshot_of", "snapshots", "suspend_SR", "suspend_VDI", "uuid", "VBDs", "VGPUs", "VIFs", "VTPMs", "last_booted_record", "other_config", "last_boot_CPU_flags", "Changed", "opaque_ref"};

            foreach (PropertyInfo property in sourceRecord.GetType().GetProperties())
            {
                if (!ignore.Contains(property.Name))
                {
                    // The property is looked up by name on the new record, which has the same
                    // type, so every copied name resolves.
                    newRecord.GetType().GetProperty(property.Name).SetValue(newRecord, property.GetValue(sourceRecord, null), null);
                }
            }

            return newRecord;
        }

        /// <summary>
        /// Copies the source VIF record by reflection without its identity and MAC. The caller sets
        /// the VM and, if given, the MAC before VIF.create.
        /// </summary>
        private VIF CreateNewVifRecord(VIF sourceRecord)
        {
            VIF newRecord = new VIF();
            List<string> ignore = new List<string> { "Changed", "opaque_ref", "MAC" };

            foreach (PropertyInfo property in sourceRecord.GetType().GetProperties())
            {
                if (!ignore.Contains(property.Name))
                {
                    newRecord.GetType().GetProperty(property.Name).SetValue(newRecord, property.GetValue(sourceRecord, null), null);
                }
            }

            return newRecord;
        }
    }
}
