/*
 * Runs storage cmdlets through powerShellAccessor.InvokeScript to handle file clones, SIS on
 * volumes, NDMP copies, volume resizing, LUNs and initiator groups. Most operations come as a pair
 * of overloads: the ElsatraFiler one calls Na-prefixed cmdlets, and the ElsatraDataVServer one
 * calls Nc-prefixed cmdlets, which usually add -ZapiRetryCount 3. Each call passes the connection
 * object and its arguments as positional $args, so no value is pasted into the C# command text.
 * Some filer overloads switch to the PhysicalFiler connection when a vFiler has one. Several
 * operations chain calls in a fixed order: NDMP copies go to a temporary folder and are then moved
 * and cleaned up, and LUN and igroup creation is followed by a comment or ALUA setting.
 */
using System.Management.Automation;

namespace AlbeZo
{
    using log4net;

    using AlbeZo.data;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security;
    using System.Text;
    using System.Text.RegularExpressions;

    public partial class ControllerUtil
    {
        /// <summary>
        /// Starts a clone and returns the first object the cmdlet emits, or null if it emits
        /// nothing. When snapshotFirst is false, -NoSnap is appended. The returned object is what
        /// CloneClear and CloneStop take as cloneOpsInfo.
        /// </summary>
        private PSObject CloneStart(ElsatraFiler filer, string sourcePath, string destinationPath, bool snapshotFirst)
        {
            logger.DebugFormat("CloneStart {0}, {1}, {2}", sourcePath, destinationPath, snapshotFirst);

            string command = "Start-NaClone -Controller $args[0] -SourcePath $args[1] -DestinationPath $args[2] -ErrorAction Stop";
            if (!snapshotFirst)
            {
                command += " -NoSnap";
            }
            var parameters = new object[] { filer.ConnectionInfo.PSObject, sourcePath, destinationPath };
            var result = this.powerShellAccessor.InvokeScript(command, parameters);
            if (result.Count == 0)
            {
                return null;
            }

            return result.First();
        }

        private void CloneClear(ElsatraFiler filer, PSObject cloneOpsInfo)
        {
            logger.Debug("CloneClear");

            string command = "Clear-NaClone -Controller $args[0] -OpsInfo $args[1] -ErrorAction Stop";
            // The cmdlet gets the unwrapped BaseObject of the PSObject returned by CloneStart, not
            // the wrapper.
            var parameters = new object[] { filer.ConnectionInfo.PSObject, cloneOpsInfo.BaseObject };
            this.powerShellAccessor.InvokeScript(command, parameters);
        }

        private void CloneStop(ElsatraFiler filer, PSObject cloneOpsInfo)
        {
            logger.Debug("CloneStop");

            string command = "Stop-NaClone -Controller $args[0] -OpsInfo $args[1] -ErrorAction Stop";
            var parameters = new object[] { filer.ConnectionInfo.PSObject, cloneOpsInfo.BaseObject };
            this.powerShellAccessor.InvokeScript(command, parameters);
        }

        /// <summary>
        /// Clones a file within a volume. Both paths must have the form
        /// /vol/&lt;volume&gt;/&lt;rest&gt;, and the cmdlet gets the source volume name plus paths
        /// relative to each path's own volume. The method returns 0 whatever the cmdlet outputs,
        /// and that output is discarded.
        /// </summary>
        internal long SisClone(ElsatraDataVServer dataVServer, string sourcePath, string destinationPath)
        {
            string volumeName = this.GetVolumeNameFromPath(sourcePath);
            string destinationVolumeName = this.GetVolumeNameFromPath(destinationPath);
            // GetVolumeNameFromPath returns null for an empty path, for a path outside /vol/, or
            // for a bare volume path with no slash after the name, so any of these ends here with
            // an exception.
            if (string.IsNullOrEmpty(volumeName) || string.IsNullOrEmpty(destinationVolumeName))
            {
                throw new Exception(string.Format("Could not get the volume name from the source path ({0}) or destination path ({1})", sourcePath, destinationPath));
            }

            // Skips "/vol/<volume>/" to get the relative path. For example, "/vol/v1/dir/f" gives
            // volume "v1", and ("/vol/v1").Length + 1 = 8, so Substring(8) is "dir/f".
            var relativeSourcePath = sourcePath.Substring(("/vol/" + volumeName).Length + 1);
            var relativeDestinationPath = destinationPath.Substring(("/vol/" + destinationVolumeName).Length + 1);

            string command = "New-NcClone -Controller $args[0] -Volume $args[1] -SourcePath $args[2] -DestinationPath $args[3] -ErrorAction Stop -ZapiRetryCount 3";
            // Only the source volume name is passed as -Volume. The destination volume name is
            // used only to strip its prefix from the destination path.
            var parameters = new object[] { dataVServer.ConnectionInfo.PSObject, volumeName, relativeSourcePath, relativeDestinationPath };
            this.powerShellAccessor.InvokeScript(command, parameters);

            return 0L;
        }

        /// <summary>
        /// Returns the path component right after "/vol/", or null. For example, "/vol/v1/a/b" is
        /// stripped to "v1/a/b", the first slash is at index 2, and the result is "v1". The method
        /// returns null for "/vol/v1", because nothing follows the volume name.
        /// </summary>
        private string GetVolumeNameFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                logger.Debug("GetVolumeNameFromPath null/empty, returning null");
                return null;
            }

            if (!path.StartsWith("/vol/"))
            {
                logger.DebugFormat("GetVolumeNameFromPath doesn't start with /vol/ (returning null): {0}", path);
                return null;
            }

            string stripped = path.Substring("/vol/".Length);
            int index = stripped.IndexOf("/");
            if (index == -1)
            {
                logger.DebugFormat("GetVolumeNameFromPath path has no slash, returning null: {0}", path);
                return null;
            }

            string volumeName = stripped.Substring(0, index);
            logger.DebugFormat("GetVolumeNameFromPath path {0} -> volume name {1}", path, volumeName);
            return volumeName;
        }

        /// <summary>
        /// Copies a file with NDMP on a filer. NDMP is enabled first, the file is copied into a
        /// .tmpNdmpDir folder beside the destination, and it is then moved to its final name. After
        /// the move, the restore_symboltable file that the cmdlet leaves there is deleted, and then
        /// the temporary folder is deleted. Enabling NDMP runs outside the try block, so its errors
        /// are not wrapped.
        /// </summary>
        internal void NdmpCopy(ElsatraFiler filer, string sourcePath, string destinationPath)
        {
            logger.DebugFormat("Enable-NaNdmp: {0}", filer.Name);
            string command = "Enable-NaNdmp -Controller $args[0]";
            var parameters = new object[] { filer.ConnectionInfo.PSObject };
            this.powerShellAccessor.InvokeScript(command, parameters);

            // The greedy first group takes everything up to the last slash. For example,
            // "/vol/v1/dir/f" gives folder "/vol/v1/dir" and name "f". On a path with no match,
            // both groups are empty strings.
            Regex regex = new Regex("^(/.*)/(.*)");
            Match instanceMatch = regex.Match(sourcePath);
            string baseNameNative = instanceMatch.Groups[2].Value;
            instanceMatch = regex.Match(destinationPath);
            string destinationFolderNative = instanceMatch.Groups[1].Value;
            string destinationFilenameNative = instanceMatch.Groups[2].Value;
            // For example, a destination of "/vol/v1/dir/g" makes the temporary folder
            // "/vol/v1/dir/.tmpNdmpDir". The copy lands there under the source file's base name
            // and is renamed to "g" afterwards.
            string tempFolderNative = destinationFolderNative + "/.tmpNdmpDir";
            dynamic controllerPSObject = filer.ConnectionInfo.PSObject;
            // The credentials are read by reflection on the connection object's runtime type, as
            // are the user name, SecurePassword and Address below. A missing property ends in an
            // exception.
            dynamic credentialsPSObject = controllerPSObject.GetType().GetProperty("Credentials").GetValue(controllerPSObject, null);
            try
            {
                string userName = (string)credentialsPSObject.GetType().GetProperty("UserName").GetValue(credentialsPSObject, null);
                var password = (SecureString)credentialsPSObject.GetType().GetProperty("SecurePassword").GetValue(credentialsPSObject, null);

                // Unless the user is "root", the account password is not used directly. The code
                // runs "ndmpd password <user>" over SSH instead, targeting the physical filer when
                // a vFiler has one.
                if ("root" != userName)
                {
                    // We may need to create an NDMP user and/or update the NDMP password.
                    string ndmpdCommand = "Invoke-NaSsh -Controller $args[0] -Command (\"ndmpd password \" + $args[1])";
                    var ndmpdParameters = new List<object>();
                    var controllerPSObjectTemp = filer.ConnectionInfo.PSObject;

                    if (filer is ElsatraVFiler && ((ElsatraVFiler)filer).PhysicalFiler != null)
                    {
                        var vFiler = (ElsatraVFiler)filer;
                        controllerPSObjectTemp = vFiler.PhysicalFiler.ConnectionInfo.PSObject;
                    }

                    ndmpdParameters.Add(controllerPSObjectTemp);
                    ndmpdParameters.Add(userName);

                    ICollection<PSObject> ndmpdResults = this.powerShellAccessor.InvokeScript(
                        ndmpdCommand.ToString(),
                        ndmpdParameters.ToArray());
                    // If the output has the form "password <value>", the text after "password "
                    // replaces the account password for the NDMP copy. Otherwise the account
                    // password from the credentials is kept.
                    if (null != ndmpdResults && ndmpdResults.Count > 0)
                    {
                        string ndmpdResult = ((dynamic)ndmpdResults.First()).BaseObject;
                        Regex regex2 = new Regex("password\\s(.*)");
                        Match m = regex2.Match(ndmpdResult);
                        if (m.Success)
                        {
                            password = new SecureString();
                            m.Groups[1].ToString().ToList().ForEach(c => password.AppendChar(c));
                        }
                    }
                }

                // The same controller address and credential are used as both source and
                // destination. The copy therefore always stays on one controller.
                object address = controllerPSObject.GetType().GetProperty("Address").GetValue(controllerPSObject, null);
                logger.DebugFormat("NdmpCopy {0} -> {1}", sourcePath, destinationPath);
                var credential = new PSCredential(userName, password);
                // The command and parameters variables declared for Enable-NaNdmp are reused here.
                command = "Invoke-NaNdmpCopy -SrcController $args[0] -DstController $args[0] -SrcCredential $args[1] -DstCredential $args[1] -SrcPath $args[2] -DstPath $args[3] -SrcAuthType md5 -DstAuthType md5 -ErrorAction Stop";
                parameters = new object[] { address, credential, sourcePath, tempFolderNative };
                this.powerShellAccessor.InvokeScript(command, parameters);
                // This order matters: the file has to leave .tmpNdmpDir before the folder is
                // deleted. Each of these steps throws on failure, which lands in the catch below.
                MoveFile(filer, tempFolderNative + "/" + baseNameNative, destinationFolderNative + "/" + destinationFilenameNative);
                DeleteFile(filer, tempFolderNative + "/restore_symboltable");
                DeleteDirectory(filer, tempFolderNative);
            }
            catch (Exception e)
            {
                // Any failure inside the try is logged and rethrown, wrapped in a generic
                // exception with the original as its inner exception.
                logger.Error("NdmpCopy failed", e);
                throw new Exception("NdmpCopy failed", e);
            }
        }

        /// <summary>
        /// The data-vserver version of NdmpCopy. It uses the same temporary-folder sequence, but
        /// turns paths into vserver-named NDMP paths. It connects to an address from
        /// GetNdmpCopyIpAddress, which skips interfaces on restrictedNetworks. NDMP is enabled only
        /// when an AdminVServer is set.
        /// </summary>
        internal void NdmpCopy(ElsatraDataVServer dataVServer, string sourcePath, string destinationPath, HashSet<string> restrictedNetworks)
        {
            logger.DebugFormat("NcNdmpCopy {0} -> {1}", sourcePath, destinationPath);

            logger.Debug("enable it");
            // With an AdminVServer, every vserver whose VserverType is "node" is collected,
            // skipping empty names. NDMP is then enabled on each node through the admin
            // connection. Errors here are raised outside the try and are not wrapped.
            if (dataVServer.AdminVServer != null)
            {
                var controllerNodeList = new List<string>();
                string command = "Get-NcVserver -Controller $args[0] -ZapiRetryCount 3";
                var parameters = new object[] { dataVServer.AdminVServer.ConnectionInfo.PSObject };
                var vServerResult = this.powerShellAccessor.InvokeScript(command, parameters);
                foreach (var psObject in vServerResult)
                {
                    var vserverType = (string)psObject.Properties["VserverType"].Value;
                    if ("node" == vserverType)
                    {
                        var vserverName = (string)psObject.Properties["VserverName"].Value;
                        if (!string.IsNullOrEmpty(vserverName))
                        {
                            controllerNodeList.Add(vserverName);
                        }
                    }
                }

                foreach (var node in controllerNodeList)
                {
                    command = "Enable-NcNdmp -Controller $args[0] -Node $args[1]";
                    parameters = new object[] { dataVServer.AdminVServer.ConnectionInfo.PSObject, node };
                    this.powerShellAccessor.InvokeScript(command, parameters);
                }
            }

            logger.Debug("now invoke it");
            try
            {
                Regex regex = new Regex("^(/.*)/(.*)");
                Match instanceMatch = regex.Match(sourcePath);
                string baseNameNative = instanceMatch.Groups[2].Value;
                instanceMatch = regex.Match(destinationPath);
                string destinationFolderNative = instanceMatch.Groups[1].Value;
                string destinationFilenameNative = instanceMatch.Groups[2].Value;
                string tempFolderNative = destinationFolderNative + "/.tmpNdmpDir";

                // Swaps "vol" for the vserver name to form the NDMP path. For example, "/vol/v1/f"
                // on vserver "svm1" becomes "/svm1/v1/f". Only the first occurrence is replaced.
                string sourcePathEncoded = new Regex("vol").Replace(sourcePath, m => dataVServer.Name, 1);
                string tempFolderNativeEncoded = new Regex("vol").Replace(tempFolderNative, m => dataVServer.Name, 1);
                string ndmpCopyIPAddress = this.GetNdmpCopyIpAddress(dataVServer, restrictedNetworks);
                // A null address means no interface qualified. The exception is caught below and
                // rethrown, wrapped as "NdmpCopy failed".
                if (ndmpCopyIPAddress == null)
                {
                    throw new Exception("Could not get the ndmpcopy IP address");
                }

                dynamic controllerPSObject = dataVServer.ConnectionInfo.PSObject;
                dynamic credentialsPSObject = controllerPSObject.GetType().GetProperty("Credentials").GetValue(controllerPSObject, null);
                string userName = (string)credentialsPSObject.GetType().GetProperty("UserName").GetValue(credentialsPSObject, null);
                var password = (SecureString)credentialsPSObject.GetType().GetProperty("SecurePassword").GetValue(credentialsPSObject, null);
                // Unlike the filer version, there is no special case for non-root users: the
                // connection's own user and password are always used.
                var credential = new PSCredential(userName, password);
                var command = "Invoke-NaNdmpCopy -SrcController $args[0] -DstController $args[0] -SrcCredential $args[1] -DstCredential $args[1] -SrcPath $args[2] -DstPath $args[3] -SrcAuthType md5 -DstAuthType md5 -ErrorAction Stop";
                var parameters = new object[] { ndmpCopyIPAddress, credential, sourcePathEncoded, tempFolderNativeEncoded };
                this.powerShellAccessor.InvokeScript(command, parameters);

                MoveFile(dataVServer, tempFolderNative + "/" + baseNameNative, destinationFolderNative + "/" + destinationFilenameNative);
                DeleteFile(dataVServer, tempFolderNative + "/restore_symboltable");
                DeleteDirectory(dataVServer, tempFolderNative);
            }
            catch (Exception e)
            {
                logger.Error("NdmpCopy failed", e);
                throw new Exception("NdmpCopy failed", e);
            }
        }

        /// <summary>
        /// Without an AdminVServer, this returns the connection's Address as a string. Otherwise it
        /// calls PopulateInterfaces to refresh the vserver's interfaces and returns the IP of the
        /// first one that lists "nfs" and whose Network is not in restrictedNetworks. Which
        /// interface counts as first follows the enumeration order of Interfaces.Values.
        /// restrictedNetworks must be non-null in that branch. The method returns null if no
        /// interface matches.
        /// </summary>
        private string GetNdmpCopyIpAddress(ElsatraDataVServer dataVServer, HashSet<string> restrictedNetworks)
        {
            if (dataVServer.AdminVServer == null)
            {
                dynamic controllerPSObject = dataVServer.ConnectionInfo.PSObject;
                dynamic controllerAddress = controllerPSObject.GetType().GetProperty("Address").GetValue(controllerPSObject, null);
                logger.DebugFormat("GetNdmpCopyIpAddress of controller {0} returning controller.Address ({1})", dataVServer.Name, controllerAddress.ToString());
                return controllerAddress.ToString();
            }

            PopulateInterfaces(dataVServer);
            foreach (var iface in dataVServer.Interfaces.Values)
            {
                if (iface.Protocols.Contains("nfs") && !restrictedNetworks.Contains(iface.Network))
                {
                    logger.DebugFormat("GetNdmpCopyIpAddress of controller {0} returning {1} from Get-NcNetInterface", dataVServer.Name, iface.IpAddress);
                    return iface.IpAddress;
                }
            }

            logger.DebugFormat("GetNdmpCopyIpAddress of controller {0} returning null", dataVServer.Name);
            return null;
        }

        /// <summary>
        /// Enables SIS on a volume, going through the physical filer's connection when a vFiler has
        /// one. GetLicenses runs first so IsLicensed sees current license data. Without the a_sis
        /// license, the method does nothing and does not report it.
        /// </summary>
        internal void EnableSis(ElsatraFiler filer, string volumeName)
        {
            logger.DebugFormat("EnableSis {0}", volumeName);
            object controllerPSObject = filer.ConnectionInfo.PSObject;

            if (filer is ElsatraVFiler && ((ElsatraVFiler)filer).PhysicalFiler != null)
            {
                var vFiler = (ElsatraVFiler)filer;
                controllerPSObject = vFiler.PhysicalFiler.ConnectionInfo.PSObject;
            }

            GetLicenses(filer);
            if (filer.IsLicensed("a_sis"))
            {
                string command = "Enable-NaSis -Controller $args[0] -Path $args[1] -ErrorAction Stop";
                var parameters = new object[] { controllerPSObject, volumeName };
                this.powerShellAccessor.InvokeScript(command, parameters);
            }
        }

        /// <summary>
        /// The data-vserver version skips the license check and passes the volume as -Name rather
        /// than -Path.
        /// </summary>
        internal void EnableSis(ElsatraDataVServer dataVServer, string volumeName)
        {
            logger.DebugFormat("EnableSis {0}", volumeName);
            string command = "Enable-NcSis -Controller $args[0] -Name $args[1] -ErrorAction Stop -ZapiRetryCount 3";
            var parameters = new object[] { dataVServer.ConnectionInfo.PSObject, volumeName };
            this.powerShellAccessor.InvokeScript(command, parameters);
        }

        internal void DisableSis(ElsatraFiler filer, string volumeName)
        {
            logger.DebugFormat("DisableSis {0}", volumeName);
            // Always uses the filer's own connection, even for a vFiler, unlike EnableSis and
            // ResizeVolume.
            string command = "Disable-NaSis -Controller $args[0] -Path $args[1] -ErrorAction Stop";
            var parameters = new object[] { filer.ConnectionInfo.PSObject, volumeName };
            this.powerShellAccessor.InvokeScript(command, parameters);
        }

        internal void DisableSis(ElsatraDataVServer dataVServer, string volumeName)
        {
            logger.DebugFormat("DisableSis {0}", volumeName);
            string command = "Disable-NcSis -Controller $args[0] -Name $args[1] -ZapiRetryCount 3";
            var parameters = new object[] { dataVServer.ConnectionInfo.PSObject, volumeName };
            this.powerShellAccessor.InvokeScript(command, parameters);
        }

        /// <summary>
        /// Starts SIS without -Scan. It is the same as calling the three-argument overload with
        /// scan false.
        /// </summary>
        internal void StartSis(ElsatraFiler filer, string volumeName)
        {
            this.StartSis(filer, volumeName, false);
        }

        internal void StartSis(ElsatraFiler filer, string volumeName, bool scan)
        {
            logger.DebugFormat("StartSis {0}, {1}", volumeName, scan);
            // With scan true, " -Scan" is appended to the fixed command text. The volume name
            // still travels as $args[1].
            var buffer = new StringBuilder("Start-NaSis -Controller $args[0] -Path $args[1] -ErrorAction Stop");
            if (scan)
            {
                buffer.Append(" -Scan");
            }

            var parameters = new object[] { filer.ConnectionInfo.PSObject, volumeName };
            this.powerShellAccessor.InvokeScript(buffer.ToString(), parameters);
        }

        /// <summary>
        /// Starts SIS on a data vserver's volume without a scan, by delegating with scan false.
        /// </summary>
        internal void StartSis(ElsatraDataVServer dataVServer, string volumeName)
        {
            this.StartSis(dataVServer, volumeName, false);
        }

        internal void StartSis(ElsatraDataVServer dataVServer, string volumeName, bool scan)
        {
            logger.DebugFormat("StartSis {0}, {1}", volumeName, scan);
            // Same as the filer version, but uses Start-NcSis with -Name and a retry count of 3.
            var buffer = new StringBuilder("Start-NcSis -Controller $args[0] -Name $args[1] -ErrorAction Stop -ZapiRetryCount 3");
            if (scan)
            {
                buffer.Append(" -Scan");
            }

            var parameters = new object[] { dataVServer.ConnectionInfo.PSObject, volumeName };
            this.powerShellAccessor.InvokeScript(buffer.ToString(), parameters);
        }

        /// <summary>
        /// Stops SIS on the volume through the filer's own connection.
        /// </summary>
        internal void StopSis(ElsatraFiler filer, string volumeName)
        {
            logger.DebugFormat("StopSis {0}", volumeName);
            string command = "Stop-NaSis -Controller $args[0] -Path $args[1] -ErrorAction Stop";
            var parameters = new object[] { filer.ConnectionInfo.PSObject, volumeName };
            this.powerShellAccessor.InvokeScript(command, parameters);
        }

        internal void StopSis(ElsatraDataVServer dataVServer, string volumeName)
        {
            logger.DebugFormat("StopSis {0}", volumeName);
            string command = "Stop-NcSis -Controller $args[0] -Name $args[1] -ErrorAction Stop -ZapiRetryCount 3";
            var parameters = new object[] { dataVServer.ConnectionInfo.PSObject, volumeName };
            this.powerShellAccessor.InvokeScript(command, parameters);
        }

        /// <summary>
        /// Sets a volume's size through the physical filer when the filer is a vFiler that has one.
        /// The size string goes to -NewSize unchanged, so its format is whatever the cmdlet
        /// accepts.
        /// </summary>
        internal void ResizeVolume(ElsatraFiler filer, string volumeName, string size)
        {
            logger.DebugFormat("ResizeVolume {0}", volumeName);
            object controllerPSObject = filer.ConnectionInfo.PSObject;

            if (filer is ElsatraVFiler && ((ElsatraVFiler)filer).PhysicalFiler != null)
            {
                var vFiler = (ElsatraVFiler)filer;
                controllerPSObject = vFiler.PhysicalFiler.ConnectionInfo.PSObject;
            }

            string command = "Set-NaVolSize -Controller $args[0] -Name $args[1] -NewSize $args[2] -ErrorAction Stop";
            var parameters = new object[] { controllerPSObject, volumeName, size };
            logger.Debug("Invoking Set-NaVolSize");
            this.powerShellAccessor.InvokeScript(command, parameters);
        }

        /// <summary>
        /// Resizes the volume through the data vserver's own connection. There is no
        /// physical-controller redirect here.
        /// </summary>
        internal void ResizeVolume(ElsatraDataVServer dataVServer, string volumeName, string size)
        {
            logger.DebugFormat("ResizeVolume {0}", volumeName);
            string command = "Set-NcVolSize -Controller $args[0] -Name $args[1] -NewSize $args[2] -ErrorAction Stop -ZapiRetryCount 3";
            var parameters = new object[] { dataVServer.ConnectionInfo.PSObject, volumeName, size };
            logger.Debug("Invoking Set-NcVolSize");
            this.powerShellAccessor.InvokeScript(command, parameters);
        }

        /// <summary>
        /// Creates a LUN, sets its comment, and then refreshes the filer's LUN data for that path
        /// through PopulateLuns. That refresh lets filer.Luns[lunPath] return the new LUN. If
        /// New-NaLun succeeds but the comment call fails, the LUN exists but is not returned.
        /// </summary>
        internal ElsatraLun CreateLun(ElsatraFiler filer, string lunPath, string size, string spaceReserve, string type, string comment)
        {
            logger.DebugFormat("CreateLun {0} of size {1} with space reserve {2}", lunPath, size, spaceReserve);
            var buffer = new StringBuilder("New-NaLun -Controller $args[0] -Path $args[1] -Size $args[2] -Type $args[3] -ErrorAction Stop");
            // Only the exact lowercase name of SpaceGuarantees.NONE ("none") adds -Unreserved. Any
            // other value, including a different case, leaves the LUN reserved.
            if (spaceReserve == ElsatraVolume.SpaceGuarantees.NONE.ToString().ToLower())
            {
                buffer.Append(" -Unreserved");
            }

            var parameters = new object[] { filer.ConnectionInfo.PSObject, lunPath, size, type };
            logger.Debug("Invoking New-NaLun");
            this.powerShellAccessor.InvokeScript(buffer.ToString(), parameters);
            buffer = new StringBuilder("Set-NaLunComment -Controller $args[0] -Path $args[1] -Comment $args[2] -ErrorAction Stop");
            parameters = new object[] { filer.ConnectionInfo.PSObject, lunPath, comment };
            logger.Debug("Invoking Set-NaLunComment");
            this.powerShellAccessor.InvokeScript(buffer.ToString(), parameters);
            this.PopulateLuns(filer, lunPath, true);

            return filer.Luns[lunPath];
        }

        /// <summary>
        /// Same sequence as the filer version, but the type is passed as -OsType to New-NcLun. The
        /// LUN is then looked up in dataVServer.Luns after PopulateLuns.
        /// </summary>
        internal ElsatraLun CreateLun(ElsatraDataVServer dataVServer, string lunPath, string size, string spaceReserve, string type, string comment)
        {
            logger.DebugFormat("CreateLun {0} of size {1} with space reserve {2}", lunPath, size, spaceReserve);
            var buffer = new StringBuilder("New-NcLun -Controller $args[0] -Path $args[1] -Size $args[2] -OsType $args[3] -ErrorAction Stop -ZapiRetryCount 3");
            if (spaceReserve == ElsatraVolume.SpaceGuarantees.NONE.ToString().ToLower())
            {
                buffer.Append(" -Unreserved");
            }

            var parameters = new object[] { dataVServer.ConnectionInfo.PSObject, lunPath, size, type };
            logger.Debug("Invoking New-NcLun");
            this.powerShellAccessor.InvokeScript(buffer.ToString(), parameters);
            buffer = new StringBuilder("Set-NcLunComment -Controller $args[0] -Path $args[1] -Comment $args[2] -ErrorAction Stop -ZapiRetryCount 3");
            parameters = new object[] { dataVServer.ConnectionInfo.PSObject, lunPath, comment };
            logger.Debug("Invoking Set-NcLunComment");
            this.powerShellAccessor.InvokeScript(buffer.ToString(), parameters);
            this.PopulateLuns(dataVServer, lunPath, true);

            return dataVServer.Luns[lunPath];
        }

        /// <summary>
        /// Maps the LUN to the named initiator group. The igroup must already exist; CreateIGroup
        /// returns the name actually used.
        /// </summary>
        internal void MapLun(ElsatraFiler filer, string lunPath, string iGroupName)
        {
            logger.DebugFormat("MapLun {0}", lunPath);
            string command = "Add-NaLunMap -Controller $args[0] -Path $args[1] -InitiatorGroup $args[2] -ErrorAction Stop";
            var parameters = new object[] { filer.ConnectionInfo.PSObject, lunPath, iGroupName };
            logger.Debug("Invoking Add-NaLunMap");
            this.powerShellAccessor.InvokeScript(command, parameters);
        }

        /// <summary>
        /// Maps the LUN on a data vserver, with a retry count of 3.
        /// </summary>
        internal void MapLun(ElsatraDataVServer dataVServer, string lunPath, string iGroupName)
        {
            logger.DebugFormat("MapLun {0}", lunPath);
            string command = "Add-NcLunMap -Controller $args[0] -Path $args[1] -InitiatorGroup $args[2] -ErrorAction Stop -ZapiRetryCount 3";
            var parameters = new object[] { dataVServer.ConnectionInfo.PSObject, lunPath, iGroupName };
            logger.Debug("Invoking Add-NcLunMap");
            this.powerShellAccessor.InvokeScript(command, parameters);
        }

        /// <summary>
        /// Lists the filer's initiator groups, keyed by name. If two results share a name, the
        /// later one overwrites the earlier. Protocol and Type are parsed case-insensitively, and a
        /// value not in the enums throws. ALUA defaults to false when null.
        /// </summary>
        internal Dictionary<string, ElsatraIGroup> GetIGroups(ElsatraFiler filer)
        {
            var iGroups = new Dictionary<string, ElsatraIGroup>();
            string command = "Get-NaIgroup -Controller $args[0] -ErrorAction Stop";
            var parameters = new object[] { filer.ConnectionInfo.PSObject };
            var results = this.powerShellAccessor.InvokeScript(command, parameters);

            foreach (var psObject in results)
            {
                var name = (string)psObject.Properties["Name"].Value;
                var protocol = (ElsatraIGroup.Protocols)Enum.Parse(typeof(ElsatraIGroup.Protocols), (string)psObject.Properties["Protocol"].Value, true);
                var type = (ElsatraIGroup.OperatingSystems)Enum.Parse(typeof(ElsatraIGroup.OperatingSystems), (string)psObject.Properties["Type"].Value, true);
                bool isALUA = (bool?)psObject.Properties["ALUA"].Value ?? false;
                var initiators = new HashSet<string>();

                if (psObject.Properties["Initiators"].Value != null)
                {
                    // Initiators come back as an array of objects, and InitiatorName is read from
                    // each by reflection. Null names are skipped.
                    var psInitiators = new List<dynamic>((dynamic[])psObject.Properties["Initiators"].Value);
                    foreach (var psInitiator in psInitiators)
                    {
                        var name2 = (string)psInitiator.GetType().GetProperty("InitiatorName").GetValue(psInitiator, null);

                        if (name2 != null)
                        {
                            // Names are normalised so that set lookups ignore case and colons. For
                            // FCP, "21:00:00:E0:8B:05:05:04" becomes "210000e08b050504". Other
                            // protocols keep their colons.
                            name2 = name2.ToLower();

                            if (protocol == ElsatraIGroup.Protocols.FCP)
                            {
                                name2 = name2.Replace(":", string.Empty);
                            }

                            initiators.Add(name2);
                        }
                    }
                }

                iGroups[name] = new ElsatraIGroup(name, protocol, type, initiators, isALUA);
            }

            logger.DebugFormat("GetIGroups: found {0} iGroups", iGroups != null ? iGroups.Count.ToString() : "null");
            return iGroups;
        }

        /// <summary>
        /// The data-vserver version runs Get-NcIgroup and then applies the same parsing and
        /// initiator normalisation as the filer overload.
        /// </summary>
        internal Dictionary<string, ElsatraIGroup> GetIGroups(ElsatraDataVServer dataVServer)
        {
            var iGroups = new Dictionary<string, ElsatraIGroup>();
            string command = "Get-NcIgroup -Controller $args[0] -ErrorAction Stop -ZapiRetryCount 3";
            var parameters = new object[] { dataVServer.ConnectionInfo.PSObject };
            var results = this.powerShellAccessor.InvokeScript(command, parameters);

            foreach (var psObject in results)
            {
                var name = (string)psObject.Properties["Name"].Value;
                var protocol = (ElsatraIGroup.Protocols)Enum.Parse(typeof(ElsatraIGroup.Protocols), (string)psObject.Properties["Protocol"].Value, true);
                var type = (ElsatraIGroup.OperatingSystems)Enum.Parse(typeof(ElsatraIGroup.OperatingSystems), (string)psObject.Properties["Type"].Value, true);
                bool isALUA = (bool?)psObject.Properties["ALUA"].Value ?? false;
                var initiators = new HashSet<string>();

                if (psObject.Properties["Initiators"].Value != null)
                {
                    var psInitiators = new List<dynamic>((dynamic[])psObject.Properties["Initiators"].Value);
                    foreach (var psInitiator in psInitiators)
                    {
                        var name2 = (string)psInitiator.GetType().GetProperty("InitiatorName").GetValue(psInitiator, null);

                        if (name2 != null)
                        {
                            name2 = name2.ToLower();

                            if (protocol == ElsatraIGroup.Protocols.FCP)
                            {
                                name2 = name2.Replace(":", string.Empty);
                            }

                            initiators.Add(name2);
                        }
                    }
                }

                iGroups[name] = new ElsatraIGroup(name, protocol, type, initiators, isALUA);
            }

            logger.DebugFormat("GetIGroups: found {0} iGroups", iGroups != null ? iGroups.Count.ToString() : "null");
            return iGroups;
        }

        /// <summary>
        /// Creates an igroup under a name not yet in use and returns that name, which can differ
        /// from iGroupName. Callers must use the returned value, for example when calling MapLun.
        /// </summary>
        internal string CreateIGroup(ElsatraFiler filer, string iGroupName, string protocol, string osType, bool useAlua)
        {
            var iGroups = this.GetIGroups(filer);
            if (useAlua)
            {
                // With ALUA, "_alua" is appended before the uniqueness check, so "host" becomes
                // "host_alua".
                iGroupName = iGroupName + "_alua";
            }

            int i = 0;
            string iGroupNameCopy = iGroupName;
            // The counter is appended to the base name each time, not stacked onto the last try.
            // If "host_alua" is taken, the names tried are "host_alua0000", then "host_alua0001",
            // and so on. A name taken after GetIGroups ran is not seen.
            while (iGroups.ContainsKey(iGroupNameCopy))
            {
                iGroupNameCopy = string.Format("{0}{1:0000}", iGroupName, i);
                ++i;
            }

            iGroupName = iGroupNameCopy;
            string command = "New-NaIgroup -Controller $args[0] -Name $args[1] -Protocol $args[2] -Type $args[3] -ErrorAction Stop";
            var parameters = new object[] { filer.ConnectionInfo.PSObject, iGroupName, protocol, osType };
            this.powerShellAccessor.InvokeScript(command, parameters);
            // The ALUA key is always set, to true or false. If setting it fails, the failure is
            // only logged at debug level; the igroup stays created and its name is still returned.
            try
            {
                command = "Set-NaIgroup -Controller $args[0] -Name $args[1] -Key alua -Value $args[2] -ErrorAction Stop";
                parameters = new object[] { filer.ConnectionInfo.PSObject, iGroupName, useAlua };
                this.powerShellAccessor.InvokeScript(command, parameters);
            }
            catch (Exception e)
            {
                logger.Debug("Failed to configure ALUA");
            }

            return iGroupName;
        }

        /// <summary>
        /// The data-vserver version uses the same naming rules: an "_alua" suffix, then a
        /// four-digit counter until the name is free. It then runs New-NcIgroup and a best-effort
        /// Set-NcIgroup for ALUA.
        /// </summary>
        internal string CreateIGroup(ElsatraDataVServer dataVServer, string iGroupName, string protocol, string osType, bool useAlua)
        {
            var iGroups = this.GetIGroups(dataVServer);
            if (useAlua)
            {
                iGroupName = iGroupName + "_alua";
            }

            int i = 0;
            string iGroupNameCopy = iGroupName;
            while (iGroups.ContainsKey(iGroupNameCopy))
            {
                iGroupNameCopy = string.Format("{0}{1:0000}", iGroupName, i);
                ++i;
            }

            iGroupName = iGroupNameCopy;
            string command = "New-NcIgroup -Controller $args[0] -Name $args[1] -Protocol $args[2] -Type $args[3] -ErrorAction Stop -ZapiRetryCount 3";
            var parameters = new object[] { dataVServer.ConnectionInfo.PSObject, iGroupName, protocol, osType };
            this.powerShellAccessor.InvokeScript(command, parameters);
            // As with the filer version, an ALUA failure does not undo the new igroup, and the
            // caller still gets its name.
            try
            {
                command = "Set-NcIgroup -Controller $args[0] -Name $args[1] -Key alua -Value $args[2] -ErrorAction Stop -ZapiRetryCount 3";
                parameters = new object[] { dataVServer.ConnectionInfo.PSObject, iGroupName, useAlua };
                this.powerShellAccessor.InvokeScript(command, parameters);
            }
            catch (Exception e)
            {
                logger.Debug("Failed to configure ALUA");
            }

            return iGroupName;
        }
    }
}
