/*
 * Runs storage-controller operations by building PowerShell cmdlet scripts and handing them, with
 * positional arguments, to powerShellAccessor.InvokeScript; in every script $args[0] is the
 * connection object the cmdlet targets. Most operations come in pairs: an ElsatraFiler overload
 * that uses Na-prefixed cmdlets, and an ElsatraDataVServer overload that uses Nc-prefixed cmdlets
 * and passes a retry count of 3. For a vfiler that has a PhysicalFiler, several filer overloads
 * send the command over the physical filer's connection. DestroyVolume reads and trims the Volumes
 * dictionaries through PopulateVolumes, and it always takes a volume offline before removing it.
 * SisClone starts a clone and then polls it until it finishes, falls back to a copy, or fails.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using AlbeZo.data;

namespace AlbeZo {
    public partial class ControllerUtil {

        #region volume

        /// <summary>
        /// Assigns an existing volume to the named vfiler with Set-NaVfilerStorage.
        /// CreateVolumeClones calls it once for each clone it creates on behalf of a vfiler, so a
        /// new clone becomes visible to that vfiler.
        /// </summary>
        internal void AddToVFiler(ElsatraFiler filer, string vfilerName, string volumeName) {
            logger.DebugFormat("AddToVFiler {0},{1}, {2}", filer, vfilerName, volumeName);

            // The default is the filer's own connection. A vfiler with no PhysicalFiler keeps that
            // default, and only a vfiler whose PhysicalFiler is set sends the command through the
            // physical controller.
            Object controller = filer.ConnectionInfo.PSObject;
            if (filer is ElsatraVFiler && ((ElsatraVFiler)filer).PhysicalFiler != null) {
                ElsatraVFiler vFiler = (ElsatraVFiler)filer;
                controller = vFiler.PhysicalFiler.ConnectionInfo.PSObject;
            }

            // With -ErrorAction Stop a cmdlet error becomes terminating, so a failed assignment is
            // not merely written to the error stream.
            const string script = "Set-NaVfilerStorage -Controller $args[0] -Name $args[1] -AddStorage $args[2] -ErrorAction Stop";
            object[] parameters = { controller, vfilerName, volumeName };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        /// <summary>
        /// The snapshot is always created as snapshotName plus ".0", so "nightly" becomes
        /// "nightly.0". Callers must use the returned name, for example as the snapshotName they
        /// pass to CreateVolumeClones, because the name they passed in does not exist on the
        /// controller.
        /// </summary>
        internal string CreateSnapshot(ElsatraFiler filer, string parentVolumeName, string snapshotName) {
            logger.DebugFormat("CreateSnapshot {0}, {1}", parentVolumeName, snapshotName);

            string name = snapshotName + ".0";
            const string script = "New-NaSnapshot -Controller $args[0] -TargetName $args[1] -SnapName $args[2] -ErrorAction Stop";
            object[] snapshotParameters = { filer.ConnectionInfo.PSObject, parentVolumeName, name };
            powerShellAccessor.InvokeScript(script, snapshotParameters);
            return name;
        }

        /// <summary>
        /// Behaves like the filer overload, including the ".0" suffix and the returned name. Only
        /// the cmdlet and its parameter names differ (-Volume and -Snapshot in place of -TargetName
        /// and -SnapName).
        /// </summary>
        internal string CreateSnapshot(ElsatraDataVServer dataVServer, string parentVolumeName, string snapshotName) {
            logger.DebugFormat("CreateSnapshot {0}, {1}", parentVolumeName, snapshotName);

            string name = snapshotName + ".0";
            const string script = "New-NcSnapshot -Controller $args[0] -Volume $args[1] -Snapshot $args[2] -ErrorAction Stop -ZapiRetryCount 3";
            object[] snapshotParameters = { dataVServer.ConnectionInfo.PSObject, parentVolumeName, name };
            powerShellAccessor.InvokeScript(script, snapshotParameters);
            return name;
        }

        /// <summary>
        /// Makes one New-NaVolClone call per entry in cloneNames, in list order, with every clone
        /// taken from the same parent snapshot and space-reserve setting. An empty list makes no
        /// call. If one call throws, the names after it are not cloned.
        /// </summary>
        internal void CreateVolumeClones(ElsatraFiler filer, string parentVolumeName, string snapshotName, string spaceReserve, List<string> cloneNames) {
            logger.InfoFormat("Creating volume clones from parent volume {0}", parentVolumeName);

            Object controller = filer.ConnectionInfo.PSObject;
            // vFilerName stays null for a plain filer and for a vfiler without a PhysicalFiler. In
            // those cases the clones are created on the filer itself and the vfiler assignment
            // step is skipped.
            string vFilerName = null;
            if (filer is ElsatraVFiler && ((ElsatraVFiler)filer).PhysicalFiler != null) {
                ElsatraVFiler vFiler = (ElsatraVFiler)filer;
                vFilerName = vFiler.Name;
                controller = vFiler.PhysicalFiler.ConnectionInfo.PSObject;
            }

            const string script = "New-NaVolClone -Controller $args[0] -ParentVolume $args[1] -ParentSnapshot $args[2] -CloneVolume $args[3] -SpaceReserve $args[4] -ErrorAction Stop";
            foreach (string cloneName in cloneNames) {
                object[] cloneParameters = { controller, parentVolumeName, snapshotName, cloneName, spaceReserve };
                powerShellAccessor.InvokeScript(script, cloneParameters);
                // The clone is first created on the physical controller and then handed to the
                // vfiler. AddToVFiler works out the physical connection again from filer.
                if (vFilerName != null) {
                    AddToVFiler(filer, vFilerName, cloneName);
                }
            }
        }

        /// <summary>
        /// Each clone is mounted at a junction path built from its own name, so "clone1" is mounted
        /// at "/clone1". No vfiler assignment step applies to this overload.
        /// </summary>
        internal void CreateVolumeClones(ElsatraDataVServer dataVServer, string parentVolumeName, string snapshotName, string spaceReserve, List<string> cloneNames) {
            logger.InfoFormat("Creating volume clones from parent volume {0}", parentVolumeName);

            const string script =
                "New-NcVolClone -Controller $args[0] -ParentVolume $args[1] -ParentSnapshot $args[2] -CloneVolume $args[3] " +
                "-JunctionPath $args[4] -SpaceReserve $args[5] -ErrorAction Stop -ZapiRetryCount 3";
            foreach (string cloneName in cloneNames) {
                object[] cloneParameters = { dataVServer.ConnectionInfo.PSObject, parentVolumeName, snapshotName, cloneName, "/" + cloneName, spaceReserve };
                powerShellAccessor.InvokeScript(script, cloneParameters);
            }
        }

        /// <summary>
        /// Exports "/vol/" + volumeName and passes hosts as both -ReadWrite and -Root, since
        /// $args[2] appears twice in the script. The log line joins hosts with String.Join, which
        /// throws ArgumentNullException when hosts is null, before any cmdlet runs.
        /// </summary>
        internal void ExportVolume(ElsatraFiler filer, string volumeName, string[] hosts) {
            logger.DebugFormat("ExportVolume {0}", volumeName);

            // The export is persistent, disallows setuid, and allows only the sys security flavor.
            string script = "Set-NaNfsExport -Controller $args[0] -Persistent -NoSuid -SecurityFlavors sys -Path $args[1] -ReadWrite $args[2] -Root $args[2] -ErrorAction Stop";
            logger.DebugFormat("Calling {0} with volume path {1} on hosts {2}", script, "/vol/" + volumeName, String.Join(",", hosts));
            object[] parameters = { filer.ConnectionInfo.PSObject, "/vol/" + volumeName, hosts };
            powerShellAccessor.InvokeScript(script, parameters);
            logger.Debug("Invoking Update-NaNfsExport");
            // Update-NaNfsExport runs only after Set-NaNfsExport has succeeded, so the new export
            // rule is applied on the controller.
            powerShellAccessor.InvokeScript("Update-NaNfsExport -Controller $args[0] -ErrorAction Stop", new object[] { filer.ConnectionInfo.PSObject });
        }

        /// <summary>
        /// The export path comes from GetVolumePath, which depends on the vserver's API version,
        /// rather than always being "/vol/" + volumeName. As in the filer overload, the host list
        /// grants both read-write and root access.
        /// </summary>
        internal void ExportVolume(ElsatraDataVServer dataVServer, string volumeName, string[] hosts) {
            logger.DebugFormat("ExportVolume {0}", volumeName);

            const string script = "Add-NcNfsExport -Controller $args[0] -Path $args[1] -ReadWrite $args[2] -Root $args[2] -ErrorAction Stop -ZapiRetryCount 3";
            string volumePath = GetVolumePath(dataVServer, volumeName);
            object[] parameters = { dataVServer.ConnectionInfo.PSObject, volumePath, hosts };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        /// <summary>
        /// Versions below 1.21 get "/name" and all later versions get "/vol/name". For example,
        /// 1.20 with volume "data" gives "/data", while 1.21 or 2.0 gives "/vol/data". A major
        /// version of 0 always gives "/data", whatever the minor version.
        /// </summary>
        private string GetVolumePath(ElsatraDataVServer dataVServer, string volumeName) {
            string volumePath;
            if (dataVServer.OntapiMajorVersion < 1 || (dataVServer.OntapiMajorVersion == 1 && dataVServer.OntapiMinorVersion < 21)) {
                volumePath = String.Format("/{0}", volumeName);
            } else {
                volumePath = String.Format("/vol/{0}", volumeName);
            }
            return volumePath;
        }

        /// <summary>
        /// Sets the volume offline with Set-NaVol -Offline. DestroyVolume relies on this step
        /// before it removes the volume.
        /// </summary>
        internal void OfflineVolume(ElsatraFiler filer, string volumeName) {
            logger.DebugFormat("OfflineVolume {0}", volumeName);

            const string script = "Set-NaVol -Offline -Controller $args[0] -Name" +
                                  " $args[1] -ErrorAction Stop";
            object[] parameters = { filer.ConnectionInfo.PSObject, volumeName };
            powerShellAccessor.InvokeScript(script, parameters);
            logger.DebugFormat("Finished offlining volume {0}", volumeName);
        }

        /// <summary>
        /// Removes the volume from its junction with Dismount-NcVol. The vserver overload of
        /// OfflineVolume runs this first.
        /// </summary>
        internal void UnmountVolume(ElsatraDataVServer dataVServer, string volumeName) {
            logger.DebugFormat("UnmountVolume {0}", volumeName);

            const string script = "Dismount-NcVol -Controller $args[0] -Name $args[1] -ErrorAction Stop -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject, volumeName };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        /// <summary>
        /// The unmount runs before the offline step. If UnmountVolume throws, the offline cmdlet is
        /// never run.
        /// </summary>
        internal void OfflineVolume(ElsatraDataVServer dataVServer, string volumeName) {
            logger.DebugFormat("OfflineVolume {0}", volumeName);

            UnmountVolume(dataVServer, volumeName);
            const string script = "Set-NcVol -Offline -Controller $args[0] -Name" +
                                  " $args[1] -ErrorAction Stop -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject, volumeName };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        /// <summary>
        /// Refreshes the cached entry with PopulateVolumes, then reads the volume from
        /// filer.Volumes. It takes the volume offline and removes it. It can then destroy the
        /// parent, and it drops the cache entry last. For example, destroying clone "c1" of parent
        /// "p" with destroyParentIfLastClone set removes c1, re-reads p, and destroys p if p now
        /// has no clone children.
        /// </summary>
        internal void DestroyVolume(ElsatraFiler filer, string volumeName, bool destroyParentIfLastClone) {
            logger.InfoFormat("DestroyVolume {0}", volumeName);
            PopulateVolumes(filer, volumeName, false);
            ElsatraVolume volume = filer.Volumes[volumeName];
            // The parent name is read from the cached entry before the volume is removed, because
            // the code reads nothing about the volume after Remove-NaVol runs.
            string parentVolumeName = volume.ParentVolumeName;
            OfflineVolume(filer, volumeName);
            
            const string script = "Remove-NaVol -Controller $args[0] -Name $args[1] -ErrorAction Stop -Confirm:$false";
            object[] parameters = { filer.ConnectionInfo.PSObject, volumeName };
            powerShellAccessor.InvokeScript(script, parameters);

            // A null ParentVolumeName means the volume is not a clone, so there is no parent to
            // check.
            if (destroyParentIfLastClone && parentVolumeName != null) {
                PopulateVolumes(filer, parentVolumeName, false);
                ElsatraVolume parentVolume = filer.Volumes[parentVolumeName];
                // The parent is re-read only after the child's removal, so the CloneChildCount
                // checked here is taken after that removal.
                if (parentVolume.CloneChildCount == 0) {
                    // The recursive call passes false, so at most one parent level is destroyed. A
                    // grandparent is never checked.
                    DestroyVolume(filer, parentVolumeName, false);
                }
            }

            logger.InfoFormat("Finished destroying volume {0}", volumeName);
            // The cache entry is removed only after every earlier step has succeeded. If any
            // cmdlet throws, the entry for volumeName stays in filer.Volumes.
            filer.Volumes.Remove(volumeName);
        }

        /// <summary>
        /// Follows the same steps as the filer overload: refresh, capture the parent name, offline
        /// (which unmounts here), remove, optionally destroy the parent one level up, and drop the
        /// cache entry. It also removes the volume's own export policy.
        /// </summary>
        internal void DestroyVolume(ElsatraDataVServer dataVServer, string volumeName, bool destroyParentIfLastClone) {
            logger.InfoFormat("DestroyVolume {0}", volumeName);
            PopulateVolumes(dataVServer, volumeName, false);
            ElsatraVolume volume = dataVServer.Volumes[volumeName];
            string parentVolumeName = volume.ParentVolumeName;
            OfflineVolume(dataVServer, volumeName);

            string script = "Remove-NcVol -Controller $args[0] -Name $args[1] -ErrorAction Stop -Confirm:$false -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject, volumeName };
            powerShellAccessor.InvokeScript(script, parameters);

            // Export policy removal is skipped when the name is empty or "default". For any other
            // name, a failure is logged at debug level and swallowed, so the parent check and
            // cache cleanup still run.
            if (!String.IsNullOrEmpty(volume.ExportPolicyName) && volume.ExportPolicyName != "default") {
                try {
                    script = "Remove-NcExportPolicy -Controller $args[0] -Name $args[1] -Confirm:$false -ErrorAction Stop -ZapiRetryCount 3";
                    parameters = new Object[] { dataVServer.ConnectionInfo.PSObject, volume.ExportPolicyName };
                    powerShellAccessor.InvokeScript(script, parameters);
                } catch (Exception ex) {
                    logger.Debug("Failed to remove export policy " + volume.ExportPolicyName, ex);
                }
            }

            if (destroyParentIfLastClone && parentVolumeName != null) {
                PopulateVolumes(dataVServer, parentVolumeName, false);
                ElsatraVolume parentVolume = dataVServer.Volumes[parentVolumeName];
                if (parentVolume.CloneChildCount == 0) {
                    DestroyVolume(dataVServer, parentVolumeName, false);
                }
            }

            logger.InfoFormat("Finished destroying volume {0}", volumeName);
            dataVServer.Volumes.Remove(volumeName);
        }

        #endregion

        #region lun

        /// <summary>
        /// Sets a LUN offline by path with Set-NaLun -Offline. DestroyLun on a filer calls this
        /// first.
        /// </summary>
        internal void OfflineLun(ElsatraFiler filer, string lunPath) {
            logger.InfoFormat("OfflineLun {0}", lunPath);

            const string script = "Set-NaLun -Offline -Controller $args[0] -Path" +
                                  " $args[1] -ErrorAction Stop";
            object[] parameters = { filer.ConnectionInfo.PSObject, lunPath };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        /// <summary>
        /// The vserver counterpart of OfflineLun. The vserver overload of DestroyLun does not call
        /// it.
        /// </summary>
        internal void OfflineLun(ElsatraDataVServer dataVServer, string lunPath) {
            logger.InfoFormat("OfflineLun {0}", lunPath);

            const string script = "Set-NcLun -Offline -Controller $args[0] -Path" +
                                  " $args[1] -ErrorAction Stop -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject, lunPath };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        /// <summary>
        /// The LUN is taken offline before Remove-NaLun. If the offline step throws, no removal is
        /// attempted.
        /// </summary>
        internal void DestroyLun(ElsatraFiler filer, string lunPath) {
            logger.InfoFormat("DestroyLun {0}", lunPath);
            OfflineLun(filer, lunPath);

            const string script = "Remove-NaLun -Controller $args[0] -Path" +
                                  " $args[1] -ErrorAction Stop -Confirm:$false";
            object[] parameters = { filer.ConnectionInfo.PSObject, lunPath };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        /// <summary>
        /// Unlike the filer overload, this skips the offline step and passes -Force to Remove-NcLun
        /// in its place.
        /// </summary>
        internal void DestroyLun(ElsatraDataVServer dataVServer, string lunPath) {
            logger.InfoFormat("DestroyLun {0}", lunPath);

            const string script = "Remove-NcLun -Controller $args[0] -Path" +
                                  " $args[1] -Force -ErrorAction Stop -Confirm:$false -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject, lunPath };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        #endregion

        #region users & groups
        /// <summary>
        /// Builds a map from group name to ElsatraUnixGroup out of every object
        /// Get-NcNameMappingUnixGroup returns. Assignment through the indexer means a repeated name
        /// keeps its last entry rather than throwing.
        /// </summary>
        internal Dictionary<string, ElsatraUnixGroup> GetUnixGroups(ElsatraDataVServer dataVServer) {
            Dictionary<string, ElsatraUnixGroup> groups = new Dictionary<string, ElsatraUnixGroup>();
            const string script = "Get-NcNameMappingUnixGroup -Controller $args[0] -ErrorAction Stop -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject };
            ICollection<PSObject> psObjects = powerShellAccessor.InvokeScript(script, parameters);
            foreach (PSObject psObject in psObjects) {
                string name = (string)psObject.Properties["GroupName"].Value;
                // A null GroupId becomes 0. Any value present must be a boxed long for the cast to
                // succeed, and it is then narrowed to int for the group object.
                long id = (long?)psObject.Properties["GroupId"].Value ?? 0;
                groups[name] = new ElsatraUnixGroup(name, (int)id);
            }
            logger.DebugFormat("GetUnixGroups: found {0} groups", (groups != null ? groups.Count.ToString() : "null"));
            return groups;
        }

        /// <summary>
        /// Builds a map from user name to ElsatraUnixUser. As with groups, a repeated name keeps
        /// its last entry.
        /// </summary>
        internal Dictionary<string, ElsatraUnixUser> GetUnixUsers(ElsatraDataVServer dataVServer) {
            Dictionary<string, ElsatraUnixUser> users = new Dictionary<string, ElsatraUnixUser>();
            const string script = "Get-NcNameMappingUnixUser -Controller $args[0] -ErrorAction Stop -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject };
            ICollection<PSObject> psObjects = powerShellAccessor.InvokeScript(script, parameters);
            foreach (PSObject psObject in psObjects) {
                string name = (string)psObject.Properties["UserName"].Value;
                // A null UserId or GroupId becomes 0, and both are kept as long, unlike the group
                // id in GetUnixGroups.
                long uid = (long?)psObject.Properties["UserId"].Value ?? 0;
                long gid = (long?)psObject.Properties["GroupId"].Value ?? 0;
                users[name] = new ElsatraUnixUser(name, uid, gid);
            }
            logger.DebugFormat("GetUnixUsers: found {0} users", (users != null ? users.Count.ToString() : "null"));
            return users;
        }

        /// <summary>
        /// Creates a name-mapping unix group with the given name and id through
        /// New-NcNameMappingUnixGroup.
        /// </summary>
        internal void CreateUnixGroup(ElsatraDataVServer dataVServer, string name, long groupId) {
            logger.DebugFormat("Creating unix group {0} id {1}", name, groupId);

            const string script = "New-NcNameMappingUnixGroup -Controller $args[0] -Name $args[1] -GroupId $args[2] -ErrorAction Stop -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject, name, groupId };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        /// <summary>
        /// Creates a name-mapping unix user with the given user id and primary group id through
        /// New-NcNameMappingUnixUser.
        /// </summary>
        internal void CreateUnixUser(ElsatraDataVServer dataVServer, string name, long userId, long groupId) {
            logger.DebugFormat("Creating unix user {0} id {1} group {2}", name, userId, groupId);

            const string script = "New-NcNameMappingUnixUser -Controller $args[0] -Name $args[1] -UserId $args[2] -GroupId $args[3] -ErrorAction Stop -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject, name, userId, groupId };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        #endregion

        #region export rules

        /// <summary>
        /// Reads every export rule on the vserver into a set. This script has no -ErrorAction Stop,
        /// unlike the other scripts in this file. Duplicate rules collapse according to
        /// ElsatraExportRule's equality.
        /// </summary>
        internal HashSet<ElsatraExportRule> GetExportRules(ElsatraDataVServer dataVServer) {
            HashSet<ElsatraExportRule> exportRules = new HashSet<ElsatraExportRule>();
            string script = "Get-NcExportRule -Controller $args[0] -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject };
            ICollection<PSObject> psObjects = powerShellAccessor.InvokeScript(script, parameters);
            foreach (PSObject psObject in psObjects) {
                // Null policy name, client match and anonymous user id become empty strings, and a
                // null RuleIndex becomes 0, so the constructor never receives null for these.
                string policyName = (string)psObject.Properties["PolicyName"].Value ?? "";
                string clientMatch = (string)psObject.Properties["ClientMatch"].Value ?? "";
                long ruleIndex = (long?)psObject.Properties["RuleIndex"].Value ?? 0;
                string anonymousUserId = (string)psObject.Properties["AnonymousUserId"].Value ?? "";
                var roRule = new HashSet<string>();
                // RoRule must hold a string array for the cast to succeed. A null value leaves
                // roRule as the empty set created above.
                string[] roValues = (string[])psObject.Properties["RoRule"].Value;
                if (roValues != null) {
                    roRule = new HashSet<string>(roValues);
                }
                exportRules.Add(new ElsatraExportRule(ruleIndex, policyName, clientMatch, anonymousUserId, roRule));
            }
            return exportRules;
        }
        
        /// <summary>
        /// Adds an export rule. roRule, rwRule and superUserSecurity fill the read-only, read-write
        /// and superuser security-flavor parameters at positions 4 to 6. The two switches are
        /// appended only when their flags are true, so with both set the script ends in
        /// "-ZapiRetryCount 3 -EnableSetUid -EnableDev".
        /// </summary>
        internal void CreateDefaultExportRule(ElsatraDataVServer dataVServer, string policyName, string protocol, string clientMatch, string roRule, string rwRule, string superUserSecurity, bool allowSetUid, bool allowDeviceCreation) {
            StringBuilder sb = new StringBuilder();
            sb.Append("New-NcExportRule -Controller $args[0] -Policy $args[1] -Protocol $args[2] -ClientMatch $args[3] -ReadOnlySecurityFlavor $args[4] -ReadWriteSecurityFlavor $args[5] -SuperUserSecurityFlavor $args[6] -ErrorAction Stop -ZapiRetryCount 3");
            if (allowSetUid) {
                sb.Append(" -EnableSetUid");
            }
            if (allowDeviceCreation) {
                sb.Append(" -EnableDev");
            }
            object[] parameters = { dataVServer.ConnectionInfo.PSObject, policyName, protocol, clientMatch, roRule, rwRule, superUserSecurity };
            powerShellAccessor.InvokeScript(sb.ToString(), parameters);
        }

        #endregion

        #region file management

        /// <summary>
        /// Creates the directory with mode 0755, through the physical filer's connection when filer
        /// is a vfiler with a PhysicalFiler.
        /// </summary>
        internal void CreateDirectory(ElsatraFiler filer, string path) {
            logger.DebugFormat("CreateDirectory {0}", path);

            Object controller = filer.ConnectionInfo.PSObject;
            if (filer is ElsatraVFiler && ((ElsatraVFiler)filer).PhysicalFiler != null) {
                ElsatraVFiler vFiler = (ElsatraVFiler)filer;
                controller = vFiler.PhysicalFiler.ConnectionInfo.PSObject;
            }

            const string script = "New-NaDirectory -Controller $args[0] -Path $args[1] -Permission 0755 -ErrorAction Stop";
            object[] parameters = { controller, path };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        /// <summary>
        /// Creates the directory with mode 0755 through the vserver's connection.
        /// </summary>
        internal void CreateDirectory(ElsatraDataVServer dataVServer, string path) {
            logger.DebugFormat("CreateDirectory {0}", path);

            const string script = "New-NcDirectory -Controller $args[0] -Path $args[1] -Permission 0755 -ErrorAction Stop -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject, path };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        internal void DeleteDirectory(ElsatraFiler filer, string path) {
            // default behavior of powershell, will throw an exception if the directory is not empty.
            DeleteDirectory(filer, path, false);
        }

        /// <summary>
        /// With includeContents set, lists the directory first and calls DeleteFile on each entry
        /// except "." and "..", then removes the directory itself. For example, "/vol/v1/tmp"
        /// holding ".", ".." and "a.txt" leads to DeleteFile("/vol/v1/tmp/a.txt") and then
        /// Remove-NaDirectory on "/vol/v1/tmp". Entries are removed one level deep only, with no
        /// recursion.
        /// </summary>
        internal void DeleteDirectory(ElsatraFiler filer, string path, bool includeContents) {
            logger.DebugFormat("DeleteDirectory {0}, {1}", path, includeContents);

            Object controller = filer.ConnectionInfo.PSObject;
            if (filer is ElsatraVFiler && ((ElsatraVFiler)filer).PhysicalFiler != null) {
                ElsatraVFiler vFiler = (ElsatraVFiler)filer;
                controller = vFiler.PhysicalFiler.ConnectionInfo.PSObject;
            }

            if (includeContents) {
                // remove sub directories and files in the selected directory
                string readCommand = "Read-NaDirectory -Controller $args[0] -Path $args[1] -ErrorAction Stop";
                object[] readParameters = { controller, path };
                ICollection<PSObject> psObjects = powerShellAccessor.InvokeScript(readCommand, readParameters);
                foreach (PSObject psObject in psObjects) {
                    string name = (string)psObject.Properties["Name"].Value ?? "";
                    if ("." != name && ".." != name) {
                        // DeleteFile receives filer itself and sends its command over filer's own
                        // connection, not over the physical controller chosen above for the
                        // listing and the final removal.
                        DeleteFile(filer, String.Format("{0}/{1}", path, name));
                    }
                }
            }

            {
                const string script = "Remove-NaDirectory -Controller $args[0] -Path $args[1] -Confirm:$false -ErrorAction Stop";
                object[] parameters = { controller, path };
                powerShellAccessor.InvokeScript(script, parameters);
            }
        }

        internal void DeleteDirectory(ElsatraDataVServer dataVServer, string path) {
            // default behavior of powershell, will throw an exception if the directory is not empty.
            DeleteDirectory(dataVServer, path, false);
        }

        /// <summary>
        /// Works like the filer overload: each entry other than "." and ".." is passed to
        /// DeleteFile as path plus "/" plus name before Remove-NcDirectory runs. Every step uses
        /// the vserver's connection.
        /// </summary>
        internal void DeleteDirectory(ElsatraDataVServer dataVServer, string path, bool includeContents) {
            logger.DebugFormat("DeleteDirectory {0}, {1}", path, includeContents);

            if (includeContents) {
                // remove sub directories and files in the selected directory
                const string readCommand = "Read-NcDirectory -Controller $args[0] -Path $args[1] -ErrorAction Stop -ZapiRetryCount 3";
                object[] readParameters = { dataVServer.ConnectionInfo.PSObject, path };
                ICollection<PSObject> psObjects = powerShellAccessor.InvokeScript(readCommand, readParameters);
                foreach (PSObject psObject in psObjects) {
                    string name = (string)psObject.Properties["Name"].Value ?? "";
                    if ("." != name && ".." != name) {
                        DeleteFile(dataVServer, String.Format("{0}/{1}", path, name));
                    }
                }
            }

            {
                const string script = "Remove-NcDirectory -Controller $args[0] -Path $args[1] -Confirm:$false -ErrorAction Stop -ZapiRetryCount 3";
                object[] parameters = { dataVServer.ConnectionInfo.PSObject, path };
                powerShellAccessor.InvokeScript(script, parameters);
            }
        }

        /// <summary>
        /// Removes one path with Remove-NaFile over the filer's own connection. DeleteDirectory
        /// uses it for each directory entry.
        /// </summary>
        internal void DeleteFile(ElsatraFiler filer, string filePath) {
            logger.DebugFormat("DeleteFile {0}", filePath);

            const string script = "Remove-NaFile -Controller $args[0] -Path $args[1] -Confirm:$false -ErrorAction Stop";
            object[] parameters = { filer.ConnectionInfo.PSObject, filePath };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        /// <summary>
        /// Removes one path with Remove-NcFile over the vserver's connection.
        /// </summary>
        internal void DeleteFile(ElsatraDataVServer dataVServer, string filePath) {
            logger.DebugFormat("DeleteFile {0}", filePath);

            const string script = "Remove-NcFile -Controller $args[0] -Path $args[1] -Confirm:$false -ErrorAction Stop -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject, filePath };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        /// <summary>
        /// Renames or moves a file with Rename-NaFile, through the physical filer's connection for
        /// a vfiler that has a PhysicalFiler.
        /// </summary>
        internal void MoveFile(ElsatraFiler filer, string sourcePath, string destinationPath) {
            logger.DebugFormat("MoveFile {0} -> {1}", sourcePath, destinationPath);

            Object controller = filer.ConnectionInfo.PSObject;
            if (filer is ElsatraVFiler && ((ElsatraVFiler)filer).PhysicalFiler != null) {
                ElsatraVFiler vFiler = (ElsatraVFiler)filer;
                controller = vFiler.PhysicalFiler.ConnectionInfo.PSObject;
            }

            const string script = "Rename-NaFile -Controller $args[0] -Path $args[1] -NewPath $args[2] -ErrorAction Stop";
            object[] parameters = { controller, sourcePath, destinationPath };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        /// <summary>
        /// Renames or moves a file with Rename-NcFile over the vserver's connection.
        /// </summary>
        internal void MoveFile(ElsatraDataVServer dataVServer, string sourcePath, string destinationPath){
            logger.DebugFormat("MoveFile {0} -> {1}", sourcePath, destinationPath);

            const string script = "Rename-NcFile -Controller $args[0] -Path $args[1] -NewPath $args[2] -ErrorAction Stop -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject, sourcePath, destinationPath };
            powerShellAccessor.InvokeScript(script, parameters);
        }

        /// <summary>
        /// Starts a clone with CloneStart and, unless the first status is "completed", polls
        /// Get-NaClone about once a second until the state leaves "running". It returns the last
        /// BlocksCopied seen. A null start status, an immediate "completed" state, or a fallback
        /// copy each give 0. It throws when errorCore reaches 10 or is set to 99.
        /// </summary>
        internal long SisClone(ElsatraFiler filer, string sourcePath, string destinationPath, bool snapshotFirst,
            bool isFallBackToNdmpCopy, double fallBackThreshold) {
            logger.DebugFormat("SisClone {0}, {1}, {2}, {3}, {4}", sourcePath, destinationPath, snapshotFirst, isFallBackToNdmpCopy, fallBackThreshold);

            PSObject psObject = CloneStart(filer, sourcePath, destinationPath, snapshotFirst);
            if (psObject == null) {
                logger.Debug("we are running RR, just end");
                return 0;
            }
            long blocksCopied = 0;
            int errorCore = 0;
            // blocksCopied is updated only while polling, so a clone that reports "completed"
            // right away returns 0.
            string cloneState = (string)psObject.Properties["CloneState"].Value;
            logger.DebugFormat("Clone state: {0}", cloneState);
            if ("completed" != cloneState) {
                bool running = true;
                // The loop ends when the clone leaves the running state, a fallback copy is
                // requested, or errorCore reaches 10. An auth failure or a failed clone sets
                // errorCore to 99, which ends the loop at once.
                while (running && errorCore < 10) {
                    try {
                        const string script = "Get-NaClone -Controller $args[0] -OpsInfo $args[1]";
                        // BaseObject of the latest status is passed as -OpsInfo, so each poll asks
                        // about the same clone operation using the object the previous call
                        // returned.
                        object[] parameters = { filer.ConnectionInfo.PSObject, psObject.BaseObject };
                        ICollection<PSObject> psObjects = powerShellAccessor.InvokeScript(script, parameters);
                        // An empty result ends the loop with errorCore unchanged. The method then
                        // returns whatever blocksCopied held from earlier polls.
                        psObject = psObjects.FirstOrDefault();
                        if (psObject == null) {
                            logger.Debug("we are running RR, just end");
                            break;
                        }
                        cloneState = (string)psObject.Properties["CloneState"].Value;
                        if ("running" != cloneState) {
                            if ("failed" == cloneState) {
                                int error = (int?)psObject.Properties["Error"].Value ?? 0;
                                // The two error codes that the log lines call failover and node
                                // shutdown are treated as transient. Each one adds 1 to errorCore
                                // and waits 10 seconds before the next poll, so ten of them in a
                                // row end in the "Clone operation failed" exception.
                                if (error == 14549) {
                                    logger.Debug("cluster failover in progress");
                                    errorCore++;
                                    Thread.Sleep(10000);
                                } else if (error == 14548) {
                                    logger.Debug("node shutdown in progress");
                                    errorCore++;
                                    Thread.Sleep(10000);
                                } else {
                                    logger.Debug("can't create clone");
                                    try {
                                        logger.Debug("trying cloneclear");
                                        // CloneClear is retried once. If the second attempt also
                                        // throws, errorCore is not set to 99, and the catch at the
                                        // end of the loop decides whether polling continues.
                                        CloneClear(filer, psObject);
                                    } catch (Exception e) {
                                        logger.Debug("trying cloneclear again", e);
                                        CloneClear(filer, psObject);
                                    }
                                    // The clone has failed, with or without a reason, so the
                                    // loop ends and the failure is thrown below.
                                    errorCore = 99;
                                    string reason = (string)psObject.Properties["Reason"].Value;
                                    if (!String.IsNullOrEmpty(reason)) {
                                        // This exception is raised inside the loop's try block, so
                                        // the catch below logs it. Because errorCore is already
                                        // 99, the loop then ends and the method throws "Clone
                                        // operation failed".
                                        throw new Exception("Unable to create clone: " + reason);
                                    }
                                    logger.Debug("Unable to create clone, no reason found");
                                }
                            } else {
                                logger.Debug("cloneState not running and not failed; running = false");
                                running = false;
                            }
                        } else {
                            // The BlocksCopied and TotalBlocks values must be boxed decimals for
                            // these casts. percentCopied is the share of blocks copied, so 300 of
                            // 1000 gives 30.0. With TotalBlocks 0 and blocks copied, the double
                            // division gives positive infinity.
                            int percentDone = (int?)psObject.Properties["PercentDone"].Value ?? 0;
                            blocksCopied = decimal.ToInt64((decimal?)psObject.Properties["BlocksCopied"].Value ?? 0);
                            long totalBlocks = decimal.ToInt64((decimal?)psObject.Properties["TotalBlocks"].Value ?? 0);
                            double percentCopied = ((double)blocksCopied / totalBlocks) * 100;

                            // The fallback compares percentCopied, not PercentDone, with
                            // fallBackThreshold on the same 0 to 100 scale. With 300 of 1000
                            // blocks, PercentDone 40 and a threshold of 25, the clone is stopped
                            // and NdmpCopy runs. With a threshold of 50, polling simply continues.
                            if (percentDone < 99 && blocksCopied > 0) {
                                logger.Debug("we hit max shared blocks");

                                if (isFallBackToNdmpCopy && percentCopied > fallBackThreshold) {
                                    logger.Debug("requesting copy in place of clone");
                                    CloneStop(filer, psObject);
                                    NdmpCopy(filer, sourcePath, destinationPath);
                                    running = false;

                                    // Resetting blocksCopied makes the method return 0 after a
                                    // fallback copy instead of the clone's partial count.
                                    blocksCopied = 0;
                                }
                            }
                            // One second between polls while the clone is still running.
                            Thread.Sleep(1000);
                        }
                    } catch (Exception e) {
                        // let's handle certain errors without marking as a status error
                        logger.Warn("caught exception", e);
                        // An auth failure ends the loop at once. An API failure whose errno, read
                        // by reflection from a property named "errno", is one of the two transient
                        // codes waits 10 seconds without counting. Any other API failure or
                        // RuntimeException counts once toward the limit. Other exception types are
                        // only logged and leave errorCore unchanged.
                        if (e is System.Management.Automation.RuntimeException) {
                            System.Management.Automation.RuntimeException re = (System.Management.Automation.RuntimeException)e;
                            if (re.ErrorRecord.Exception.GetType().Name == "NaAuthException") {
                                errorCore = 99;
                            } else if (re.ErrorRecord.Exception.GetType().Name == "NaApiFailedException") {
                                Object ex = re.ErrorRecord.Exception;
                                int? errno = (int?)ex.GetType().GetProperty("errno").GetValue(ex, null);
                                if (errno == 14548 && errno != null) {
                                    Thread.Sleep(10000);    // sleep 10s and try again
                                } else {
                                    if (errno == 14549 && errno != null) {
                                        Thread.Sleep(10000);    // sleep 10s and try again
                                    } else {
                                        errorCore++;
                                    }
                                }
                            } else {
                                errorCore++;
                            }
                        }
                    }
                }
            }
            // errorCore below 10 means the loop ended by leaving the running state, by a fallback
            // copy, or by an empty poll result. A value of 10 or 99 falls through to the
            // exception.
            if (errorCore < 10) {
                logger.DebugFormat("blocks copied: {0}", blocksCopied);
                return blocksCopied;
            }

            logger.DebugFormat("Failed {0} times, throwing clone operation failed exception", errorCore);
            throw new Exception("Clone operation failed");
        }

        #endregion
    }
}
