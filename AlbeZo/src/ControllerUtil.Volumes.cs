/*
 * Reads volume data from a storage controller through PowerShell scripts and caches it as
 * ElsatraVolume objects, keyed by volume name. There are two PopulateVolumes overloads. The
 * ElsatraFiler one runs Get-NaVol, optionally makes extra per-volume calls in deep mode, and keeps
 * UsableVolumes in step with Volumes. The ElsatraDataVServer one runs Get-NcVol with an attribute
 * template and fills its Volumes map. In both, a null script result leaves the cache untouched.
 * Passing a volume name refreshes just that entry, while passing no name refreshes everything and
 * drops volumes the controller no longer reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Text;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using AlbeZo.data;

namespace AlbeZo
{
    public partial class ControllerUtil
    {
        /// <summary>
        /// Refreshes filer.Volumes and filer.UsableVolumes from one Get-NaVol call. When volName is
        /// null, every volume is listed and stale entries are pruned at the end; otherwise only
        /// that name is fetched and other entries stay as they are. When deep is true, each volume
        /// costs extra script calls (fractional reserve, snapshot size, snapmirror), so a full deep
        /// refresh scales with the number of volumes.
        /// </summary>
        internal void PopulateVolumes(ElsatraFiler filer, string volName = null, Boolean deep = false)
        {
            logger.Debug("PopulateVolumes (start): " + filer);

            // Script arguments are positional: $args[0] is always the connection object, and
            // $args[1] exists only when a name filter is appended, so the Append and the Add must
            // stay paired.
            StringBuilder cmd = new StringBuilder("Get-NaVol -Controller $args[0]");
            List<object> args = new List<object>();

            args.Add(filer.ConnectionInfo.PSObject);
            if (volName != null)
            {
                cmd.Append(" -Names $args[1]");
                args.Add(volName);
            }

            ICollection<PSObject> results = powerShellAccessor.InvokeScript(cmd.ToString(), args.ToArray());

            // If we're populating the volumes for a volume profile, this will always be null
            if (results == null)
            {
                return;
            }

            // Physical filers first work out which volumes belong to vfilers, so that those
            // volumes can later be taken out of UsableVolumes once the main listing has been
            // processed.
            if (filer is ElsatraPhysicalFiler)
            {
                List<string> vfilerVolumes = new List<string>();
                // Licenses are loaded before IsLicensed is checked here and again in the deep
                // snapmirror step further down.
                GetLicenses(filer);

                // if user has multistore license, find out what volumes vfilers own, as these
                // volumes should not be included in the vserver volume list.
                if (filer.IsLicensed("multistore"))
                {
                    String cmd2 = "Get-NaVfiler -Controller $args[0] -ErrorAction Stop";
                    Object[] args2 = new Object[] { filer.ConnectionInfo.PSObject };

                    // The vfiler listing uses -ErrorAction Stop so that a failing command raises
                    // an exception into this catch. The method then continues with whatever vfiler
                    // volumes were gathered before the failure.
                    try
                    {
                        ICollection<PSObject> vfilers = powerShellAccessor.InvokeScript(cmd2, args2);
                        foreach (PSObject vfiler in vfilers)
                        {
                            String vfilerName = (String)vfiler.Properties["Name"].Value;

                            // vfiler0 is skipped, so volumes listed under it are not removed from
                            // UsableVolumes.
                            if (!vfilerName.Equals("vfiler0"))
                            {
                                Object[] vfilerVolumeInfo = (Object[])vfiler.Properties["Vfstores"].Value;
                                foreach (Object volInfo in vfilerVolumeInfo)
                                {
                                    // Each Vfstores entry has its first five characters removed,
                                    // the length of "/vol/", leaving a bare volume name. For
                                    // example, "/vol/data1" becomes "data1", which matches the
                                    // Name keys used in Volumes.
                                    vfilerVolumes.Add(volInfo.ToString().Substring("/vol/".Length));
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                        // do nothing.. command is not supported
                    }
                }
                ((ElsatraPhysicalFiler)filer).VfilerVolumes = vfilerVolumes;
            }

            // Every name seen in this listing is collected here so that, on a full refresh, cached
            // volumes that are absent from it can be removed at the end.
            List<String> allVolumeNames = new List<string>(results.Count);
            foreach (PSObject result in results)
            {
                String name = (String)result.Properties["Name"].Value;
                logger.Debug("Processing volume named " + name);
                allVolumeNames.Add(name);

                String uuid = (String)result.Properties["Uuid"].Value;
                // The type string is parsed case-insensitively. Enum.Parse throws
                // ArgumentException if the string matches no member of ElsatraVolume.Types, and
                // that aborts the whole refresh.
                ElsatraVolume.Types type = (ElsatraVolume.Types)Enum.Parse(typeof(ElsatraVolume.Types), (String)result.Properties["Type"].Value, true);
                // A null State from the controller leaves the volume as OFFLINE. A non-null value
                // such as "online" parses case-insensitively to ONLINE.
                ElsatraVolume.States state = ElsatraVolume.States.OFFLINE;
                String stateString = (String)result.Properties["State"].Value;
                if (stateString != null)
                {
                    state = (ElsatraVolume.States)Enum.Parse(typeof(ElsatraVolume.States), stateString, true);
                }

                bool spaceReserveEnabled = (Boolean?)result.Properties["SpaceReserveEnabled"].Value ?? false;
                // A null SpaceReserve falls back to the name of SpaceGuarantees.NONE, which parses
                // to NONE.
                ElsatraVolume.SpaceGuarantees spaceReserve = (ElsatraVolume.SpaceGuarantees)Enum.Parse(
                    typeof(ElsatraVolume.SpaceGuarantees),
                    (String)result.Properties["SpaceReserve"].Value ?? Enum.GetName(typeof(ElsatraVolume.SpaceGuarantees), ElsatraVolume.SpaceGuarantees.NONE),
                    true);
                Int32 snapshotReservePercentage = (Int32?)result.Properties["SnapshotPercentReserved"].Value ?? 0;
                // Sizes arrive as nullable Decimal. Null becomes 0, and Decimal.ToInt64 drops any
                // fractional part and throws OverflowException outside the Int64 range.
                Int64 snapshotReserveSize = Decimal.ToInt64((Decimal?)result.Properties["SnapshotBlocksReserved"].Value ?? 0);
                Int64 usedSize = Decimal.ToInt64((Decimal?)result.Properties["SizeUsed"].Value ?? 0);
                Int64 totalSize = Decimal.ToInt64((Decimal?)result.Properties["SizeTotal"].Value ?? 0);
                Int64 availableSize = Decimal.ToInt64((Decimal?)result.Properties["SizeAvailable"].Value ?? 0);
                String aggregate = (String)result.Properties["ContainingAggregate"].Value;
                

                Int64 autoSizeIncrementSize = 0;
                Int64 autoSizeMaximumSize = 0;
                Boolean autoSizeEnabled = false;
                // Autosize is read by reflection from a nested AutosizeInfo object. The values are
                // gathered for every volume but are only copied onto the volume in deep mode.
                Object autoSizeStuff = result.Properties["Autosize"].Value;
                if (autoSizeStuff != null)
                {
                    Object autoSizeInfo = autoSizeStuff.GetType().GetProperty("AutosizeInfo").GetValue(autoSizeStuff, null);
                    autoSizeIncrementSize = Decimal.ToInt64((Decimal?)autoSizeInfo.GetType().GetProperty("IncrementSize").GetValue(autoSizeInfo, null) ?? 0);
                    autoSizeMaximumSize = Decimal.ToInt64((Decimal?)autoSizeInfo.GetType().GetProperty("MaximumSize").GetValue(autoSizeInfo, null) ?? 0);
                    autoSizeEnabled = (Boolean?)autoSizeInfo.GetType().GetProperty("IsEnabled").GetValue(autoSizeInfo, null) ?? false;
                }

                String cloneParentVolume = null;
                // Only the first CloneParent entry is used. A null or empty array leaves
                // cloneParentVolume null, so the volume is not treated as a clone.
                Object[] cloneParentAttrs = (Object[])result.Properties["CloneParent"].Value;
                if (cloneParentAttrs != null && cloneParentAttrs.Length > 0)
                {
                    Object parentAttrs = cloneParentAttrs[0];
                    cloneParentVolume = (String)parentAttrs.GetType().GetProperty("ParentVolumeName").GetValue(parentAttrs, null);
                }

                ElsatraVolume vol = new ElsatraVolume(name, uuid, type, state, spaceReserveEnabled, spaceReserve, snapshotReservePercentage, snapshotReserveSize, usedSize, totalSize, availableSize, aggregate, cloneParentVolume);
                Object[] children = (Object[])result.Properties["CloneChildren"].Value;
                // CloneChildCount is set only when CloneChildren is non-null, so otherwise it
                // keeps whatever the ElsatraVolume constructor gives it.
                if (children != null)
                {
                    vol.CloneChildCount = children.Length;
                }
                
                // The deep branch adds data that takes separate calls or nested objects: autosize,
                // fractional reserve, snapshot size, dedupe state and snapmirror roles.
                if (deep)
                {
                    vol.IsAutoSizeEnabled = autoSizeEnabled;
                    vol.AutoSizeIncrement = autoSizeIncrementSize;
                    vol.AutoSizeMaximum = autoSizeMaximumSize;
                    // Issues its own Get-NaVolOption call for this volume. It yields 0 when the
                    // option is absent or the call returns null.
                    vol.FractionalReservePercentage = GetVolumeFractionalReservePercentage(filer, vol.Name);

                    // Snapshot size is requested only for ONLINE volumes, so other volumes keep
                    // the TotalSnapshotSize they had when constructed.
                    if (vol.State == ElsatraVolume.States.ONLINE)
                    {
                        vol.TotalSnapshotSize = GetSnapshotSize(filer, vol.Name);
                    }

                    // The Sis value comes in two shapes: either its fields sit inside a nested
                    // SisInfo object, or they sit on the Sis object itself. Both branches read the
                    // same six fields, so a change to one should be mirrored in the other.
                    Object sisStuff = result.Properties["Sis"].Value;
                    if (sisStuff == null)
                    {
                        vol.IsSisEnabled = false;
                    }
                    else
                    {
                        Object sisInfo = sisStuff.GetType().GetProperty("SisInfo").GetValue(sisStuff, null);
                        if (sisInfo != null)
                        {
                            // A null State is treated as "disabled", and the comparison is
                            // case-insensitive, so "Enabled" and "ENABLED" both count as enabled.
                            vol.IsSisEnabled = ((String)sisInfo.GetType().GetProperty("State").GetValue(sisInfo, null) ?? "disabled").ToLower() == "enabled";
                            // A null Status falls back to the name of SisStatuses.IDLE. Any other
                            // string must match a SisStatuses member, ignoring case, or Enum.Parse
                            // throws.
                            vol.SisStatus = (ElsatraVolume.SisStatuses)Enum.Parse(typeof(ElsatraVolume.SisStatuses), (String)sisInfo.GetType().GetProperty("Status").GetValue(sisInfo, null) ?? Enum.GetName(typeof(ElsatraVolume.SisStatuses), ElsatraVolume.SisStatuses.IDLE), true);
                            vol.SisSavedSize = Decimal.ToInt64((Decimal?)sisInfo.GetType().GetProperty("SizeSaved").GetValue(sisInfo, null) ?? 0);
                            vol.SisSavedPercentage = (Int32?)sisInfo.GetType().GetProperty("PercentageSaved").GetValue(sisInfo, null) ?? 0;
                            // Date strings that are null or that ParseZAPIDate cannot turn into a
                            // date become DateTime.MinValue, which stands for "no operation
                            // recorded".
                            vol.LastSisBeginDate = ParseZAPIDate((String)sisInfo.GetType().GetProperty("LastOperationBegin").GetValue(sisInfo, null)) ?? DateTime.MinValue;
                            vol.LastSisEndDate = ParseZAPIDate((String)sisInfo.GetType().GetProperty("LastOperationEnd").GetValue(sisInfo, null)) ?? DateTime.MinValue;
                        }
                        else
                        {
                            vol.IsSisEnabled = ((String)sisStuff.GetType().GetProperty("State").GetValue(sisStuff, null) ?? "disabled").ToLower() == "enabled";
                            vol.SisStatus = (ElsatraVolume.SisStatuses)Enum.Parse(typeof(ElsatraVolume.SisStatuses), (String)sisStuff.GetType().GetProperty("Status").GetValue(sisStuff, null) ?? Enum.GetName(typeof(ElsatraVolume.SisStatuses), ElsatraVolume.SisStatuses.IDLE), true);
                            vol.SisSavedSize = Decimal.ToInt64((Decimal?)sisStuff.GetType().GetProperty("SizeSaved").GetValue(sisStuff, null) ?? 0);
                            vol.SisSavedPercentage = (Int32?)sisStuff.GetType().GetProperty("PercentageSaved").GetValue(sisStuff, null) ?? 0;
                            vol.LastSisBeginDate = ParseZAPIDate((String)sisStuff.GetType().GetProperty("LastOperationBegin").GetValue(sisStuff, null)) ?? DateTime.MinValue;
                            vol.LastSisEndDate = ParseZAPIDate((String)sisStuff.GetType().GetProperty("LastOperationEnd").GetValue(sisStuff, null)) ?? DateTime.MinValue;
                        }
                    }

                    // Snapmirror source and destination are looked up only when the license is
                    // present and the volume is ONLINE, so offline volumes keep their constructed
                    // defaults.
                    if (filer.IsLicensed("snapmirror") && vol.State == ElsatraVolume.States.ONLINE)
                    {
                        GetSnapmirrorSourceDest(filer, vol);
                    }
                }
                
                // The volume is stamped only after all fields, including the deep ones, have been
                // set.
                vol.LastUpdatedNow();

                // A name not yet cached is a newly discovered volume and goes into UsableVolumes.
                // A name that is already cached but was dropped from UsableVolumes earlier stays
                // out, because of the ContainsKey check below.
                if (!filer.Volumes.ContainsKey(name))
                {
                    filer.UsableVolumes[name] = vol;
                }

                // The fresh object replaces the cached one in Volumes, and also in UsableVolumes
                // where it is still present, so both maps hold the same instance per name.
                filer.Volumes[name] = vol;
                if (filer.UsableVolumes.ContainsKey(name))
                {
                    filer.UsableVolumes[name] = vol;
                }
            }

            // Vfiler-owned volumes are removed from UsableVolumes after the loop, since the loop
            // may have just added them as newly discovered. They stay in Volumes.
            if (filer is ElsatraPhysicalFiler)
            {
                foreach (string vfilerVolume in ((ElsatraPhysicalFiler)filer).VfilerVolumes)
                {
                    if (((ElsatraPhysicalFiler)filer).UsableVolumes.ContainsKey(vfilerVolume))
                    {
                        ((ElsatraPhysicalFiler)filer).UsableVolumes.Remove(vfilerVolume);
                    }
                }
            }

            // Pruning happens only on a full listing. A single-volume refresh sees one name, and
            // pruning then would wipe every other cached volume.
            if (volName == null)
            {
                // ToList copies the stale keys before the loop, because removing from a Dictionary
                // while enumerating its Keys throws InvalidOperationException.
                foreach (String key in filer.Volumes.Keys.Where(x => !allVolumeNames.Contains(x)).ToList())
                {
                    filer.Volumes.Remove(key);
                    if (filer.UsableVolumes.ContainsKey(key))
                    {
                        filer.UsableVolumes.Remove(key);
                    }
                } 
            }

            logger.Debug("PopulateVolumes (end)");
        }

        /// <summary>
        /// Runs Get-NaVolOption for a single volume and scans the returned options for the one
        /// named "fractional_reserve". Its Value string is parsed with Int32.Parse, so "100" yields
        /// 100 and a non-numeric value throws FormatException. If results are null or the option is
        /// missing, 0 is returned.
        /// </summary>
        private int GetVolumeFractionalReservePercentage(ElsatraFiler filer, string volumeName)
        {
            logger.Debug("GetVolumeFractionalReservePercentage (start): " + filer);

            StringBuilder cmd = new StringBuilder("Get-NaVolOption -Controller $args[0] -Name $args[1]");
            List<object> args = new List<object>();

            args.Add(filer.ConnectionInfo.PSObject);
            args.Add(volumeName);

            ICollection<PSObject> results = powerShellAccessor.InvokeScript(cmd.ToString(), args.ToArray());

            int fractionalReservePercent = 0;

            if (results != null)
            {
                foreach (PSObject option in results)
                {
                    // Option names are compared exactly and case-sensitively, and the loop stops
                    // at the first match.
                    if (option.Properties["Name"].Value.ToString() == "fractional_reserve")
                    {
                        fractionalReservePercent = Int32.Parse((string)option.Properties["Value"].Value);
                        break;
                    }
                }
            }

            logger.Debug("GetVolumeFractionalReservePercentage (end): " + filer);

            return fractionalReservePercent;
        }

        // Clustered Data OnTAP Volume Methods

        internal void PopulateVolumes(ElsatraDataVServer dataVServer, string volumeName = null, Boolean updateSisDetails = false)
        {
            logger.Debug("PopulateVolumes (start): " + dataVServer);

            // The template from Get-NcVol -Template selects which attributes the final Get-NcVol
            // returns. Each Initialize-NcObjectProperty creates a sub-object, and each field set
            // to an empty string is included in the query. The export and clone groups are
            // initialized without individual fields. The parsing loop below reads only these
            // groups, and it treats any group that comes back null as absent.
            string cmd = @"$template = Get-NcVol -Template -Controller $args[0]
                              Initialize-NcObjectProperty $template VolumeIdAttributes 1
                              $template.VolumeIdAttributes.Name = """"
                              $template.VolumeIdAttributes.Uuid = """"
                              $template.VolumeIdAttributes.ContainingAggregateName = """"
                              $template.VolumeIdAttributes.JunctionPath = """"
                              Initialize-NcObjectProperty $template VolumeStateAttributes 1
                              $template.VolumeStateAttributes.State = """"
                              $template.VolumeStateAttributes.IsInconsistent = """"
                              $template.VolumeStateAttributes.IsVserverRoot = """"
                              Initialize-NcObjectProperty $template VolumeSpaceAttributes 1
                              $template.VolumeSpaceAttributes.PercentageSnapshotReserve = """"
                              $template.VolumeSpaceAttributes.SnapshotReserveSize = """"
                              $template.VolumeSpaceAttributes.SizeTotal = """"
                              $template.VolumeSpaceAttributes.SizeUsed = """"
                              $template.VolumeSpaceAttributes.SizeAvailable = """"
                              $template.VolumeSpaceAttributes.PercentageSizeUsed = """"
                              $template.VolumeSpaceAttributes.SpaceGuarantee = """"
                              $template.VolumeSpaceAttributes.IsSpaceGuaranteeEnabled = """"
                              $template.VolumeSpaceAttributes.PercentageFractionalReserve = """"
                              Initialize-NcObjectProperty $template VolumeSisAttributes 1
                              $template.VolumeSisAttributes.PercentageDeduplicationSpaceSaved = """"
                              $template.VolumeSisAttributes.DeduplicationSpaceSaved = """"
                              Initialize-NcObjectProperty $template VolumeAutosizeAttributes 1
                              $template.VolumeAutosizeAttributes.IncrementSize = """"
                              $template.VolumeAutosizeAttributes.IsEnabled = """"
                              $template.VolumeAutosizeAttributes.MaximumSize = """"
                              Initialize-NcObjectProperty $template VolumeMirrorAttributes 1
                              $template.VolumeMirrorAttributes.IsDataProtectionMirror = """"
                              $template.VolumeMirrorAttributes.IsLoadSharingMirror = """"
                              Initialize-NcObjectProperty $template VolumeExportAttributes 1
                              Initialize-NcObjectProperty $template VolumeCloneAttributes 1
                              Get-NcVol -Attributes $template -Controller $args[0] -Name $args[1]";

            List<object> args = new List<object>();
            args.Add(dataVServer.ConnectionInfo.PSObject);

            // The script always refers to $args[1] as the -Name value, but that argument is added
            // only when a volume name is given.
            if (volumeName != null)
            {
                args.Add(volumeName);
            }

            ICollection<PSObject> results = powerShellAccessor.InvokeScript(cmd, args.ToArray());

            // If we're populating the volumes for a volume profile, this will always be null
            if (results == null) {
                return;
            }
            
            // The cache is cleared only on a full listing, and only after a non-null result, so a
            // failed or null call keeps the old volumes. A single-name refresh just overwrites
            // that one entry.
            if (volumeName == null) {
                dataVServer.Volumes.Clear();
            }

            foreach (PSObject result in results)
            {

                // Identity fields default to an empty string. A result without VolumeIdAttributes
                // is therefore stored under the key "".
                string name = "";
                string uuid = "";
                string aggregate = "";
                string junctionPath = "";
                if (result.Properties["VolumeIdAttributes"].Value != null)
                {
                    object volumeIdAttributes = result.Properties["VolumeIdAttributes"].Value;
                    name = (string)volumeIdAttributes.GetType().GetProperty("Name").GetValue(volumeIdAttributes, null) ?? "";
                    uuid = (string)volumeIdAttributes.GetType().GetProperty("Uuid").GetValue(volumeIdAttributes, null) ?? "";
                    aggregate = (string)volumeIdAttributes.GetType().GetProperty("ContainingAggregateName").GetValue(volumeIdAttributes, null) ?? "";
                    junctionPath = (string)volumeIdAttributes.GetType().GetProperty("JunctionPath").GetValue(volumeIdAttributes, null) ?? "";
                }
                logger.Debug("Processing volume named " + name);

                ElsatraVolume.States state = ElsatraVolume.States.OFFLINE;
                bool isInconsistent = false;
                bool isVserverRoot = false;
                if (result.Properties["VolumeStateAttributes"].Value != null)
                {
                    object volumeStateAttributes = result.Properties["VolumeStateAttributes"].Value;
                    // A missing state string becomes "offline" and parses to OFFLINE. Any other
                    // value must match a States member, ignoring case, or Enum.Parse throws.
                    string stateString = (String)volumeStateAttributes.GetType().GetProperty("State").GetValue(volumeStateAttributes, null) ?? "offline";
                    state = (ElsatraVolume.States)Enum.Parse(typeof(ElsatraVolume.States), stateString, true);
                    isInconsistent = (Boolean?)volumeStateAttributes.GetType().GetProperty("IsInconsistent").GetValue(volumeStateAttributes, null) ?? false;
                    isVserverRoot = (Boolean?)volumeStateAttributes.GetType().GetProperty("IsVserverRoot").GetValue(volumeStateAttributes, null) ?? false;
                }

                int snapshotReservePercentage = 0;
                Int64 snapshotReserveSize = 0;
                Int64 totalSize = 0;
                Int64 usedSize = 0;
                Int64 availableSize = 0;
                int usedSizePercentage = 0;
                ElsatraVolume.SpaceGuarantees spaceReserve = ElsatraVolume.SpaceGuarantees.NONE;
                bool spaceReserveEnabled = false;
                int percentageFractionalReserve = 0;

                // All space figures default to 0 and the guarantee defaults to NONE when the space
                // group is absent. Decimal values are truncated to Int64 as in the other overload.
                if (result.Properties["VolumeSpaceAttributes"].Value != null)
                {
                    object volumeSpaceAttributes = result.Properties["VolumeSpaceAttributes"].Value;
                    snapshotReservePercentage = (Int32?)volumeSpaceAttributes.GetType().GetProperty("PercentageSnapshotReserve").GetValue(volumeSpaceAttributes, null) ?? 0;
                    snapshotReserveSize = Decimal.ToInt64((Decimal?)volumeSpaceAttributes.GetType().GetProperty("SnapshotReserveSize").GetValue(volumeSpaceAttributes, null) ?? 0);
                    totalSize = Decimal.ToInt64((Decimal?)volumeSpaceAttributes.GetType().GetProperty("SizeTotal").GetValue(volumeSpaceAttributes, null) ?? 0);
                    usedSize = Decimal.ToInt64((Decimal?)volumeSpaceAttributes.GetType().GetProperty("SizeUsed").GetValue(volumeSpaceAttributes, null) ?? 0);
                    availableSize = Decimal.ToInt64((Decimal?)volumeSpaceAttributes.GetType().GetProperty("SizeAvailable").GetValue(volumeSpaceAttributes, null) ?? 0);
                    usedSizePercentage = (Int32?)volumeSpaceAttributes.GetType().GetProperty("PercentageSizeUsed").GetValue(volumeSpaceAttributes, null) ?? 0;
                    // A null guarantee string is replaced by "none", which parses
                    // case-insensitively to NONE.
                    String spaceReserveString = (String)volumeSpaceAttributes.GetType().GetProperty("SpaceGuarantee").GetValue(volumeSpaceAttributes, null) ?? "none";
                    spaceReserve = (ElsatraVolume.SpaceGuarantees)Enum.Parse(typeof(ElsatraVolume.SpaceGuarantees), spaceReserveString, true);
                    spaceReserveEnabled = (Boolean?)volumeSpaceAttributes.GetType().GetProperty("IsSpaceGuaranteeEnabled").GetValue(volumeSpaceAttributes, null) ?? false;
                    percentageFractionalReserve = (Int32?)volumeSpaceAttributes.GetType().GetProperty("PercentageFractionalReserve").GetValue(volumeSpaceAttributes, null) ?? 0;
                }

                int sisSavedPercentage = 0;
                Int64 sisSavedSize = 0;
                // Only the saved size and percentage come from this listing. Status and dates are
                // left to GetSisDetails.
                if (result.Properties["VolumeSisAttributes"].Value != null)
                {
                    object volumeSisAttributes = result.Properties["VolumeSisAttributes"].Value;
                    sisSavedPercentage = (Int32?)volumeSisAttributes.GetType().GetProperty("PercentageDeduplicationSpaceSaved").GetValue(volumeSisAttributes, null) ?? 0;
                    sisSavedSize = Decimal.ToInt64((Decimal?)volumeSisAttributes.GetType().GetProperty("DeduplicationSpaceSaved").GetValue(volumeSisAttributes, null) ?? 0);
                }

                Int64 autoSizeIncrementSize = 0;
                Int64 autoSizeMaximumSize = 0;
                bool autoSizeEnabled = false;
                if (result.Properties["VolumeAutosizeAttributes"].Value != null)
                {
                    object volumeAutosizeAttributes = result.Properties["VolumeAutosizeAttributes"].Value;
                    autoSizeIncrementSize = Decimal.ToInt64((Decimal?)volumeAutosizeAttributes.GetType().GetProperty("IncrementSize").GetValue(volumeAutosizeAttributes, null) ?? 0);
                    autoSizeMaximumSize = Decimal.ToInt64((Decimal?)volumeAutosizeAttributes.GetType().GetProperty("MaximumSize").GetValue(volumeAutosizeAttributes, null) ?? 0);
                    autoSizeEnabled = (Boolean?)volumeAutosizeAttributes.GetType().GetProperty("IsEnabled").GetValue(volumeAutosizeAttributes, null) ?? false;
                }

                bool isDataProtectionMirror = false;
                bool isLoadSharingMirror = false;
                // The two mirror flags are read here and combined into the destination flag when
                // the volume is built.
                if (result.Properties["VolumeMirrorAttributes"].Value != null)
                {
                    object volumeMirrorAttributes = result.Properties["VolumeMirrorAttributes"].Value;
                    isDataProtectionMirror = (Boolean?)volumeMirrorAttributes.GetType().GetProperty("IsDataProtectionMirror").GetValue(volumeMirrorAttributes, null) ?? false;
                    isLoadSharingMirror = (Boolean?)volumeMirrorAttributes.GetType().GetProperty("IsLoadSharingMirror").GetValue(volumeMirrorAttributes, null) ?? false;
                }

                string exportPolicyName = "";
                if (result.Properties["VolumeExportAttributes"].Value != null)
                {
                    object volumeExportAttributes = result.Properties["VolumeExportAttributes"].Value;
                    exportPolicyName = (String)volumeExportAttributes.GetType().GetProperty("Policy").GetValue(volumeExportAttributes, null) ?? "";
                }

                string cloneParentVolume = null;
                Int64 cloneChildCount = 0;
                if (result.Properties["VolumeCloneAttributes"].Value != null)
                {
                    object volumeCloneAttributes = result.Properties["VolumeCloneAttributes"].Value;
                    // Convert.ToInt64 returns 0 when CloneChildCount is null, so a group without a
                    // count gives 0 children.
                    cloneChildCount = Convert.ToInt64(volumeCloneAttributes.GetType().GetProperty("CloneChildCount").GetValue(volumeCloneAttributes, null));
                    Object parentAttributes = volumeCloneAttributes.GetType().GetProperty("VolumeCloneParentAttributes").GetValue(volumeCloneAttributes, null);
                    // The parent sub-object is null for a volume that is not a clone, which leaves
                    // cloneParentVolume null.
                    if (parentAttributes != null)
                    {
                        cloneParentVolume = (String)parentAttributes.GetType().GetProperty("Name").GetValue(parentAttributes, null);
                    }
                }

                // Every volume from this listing is created with type FLEX, and fields that the
                // other overload fetches only in deep mode are filled here unconditionally.
                ElsatraVolume vol = new ElsatraVolume(name, uuid, ElsatraVolume.Types.FLEX, state, spaceReserveEnabled, spaceReserve, snapshotReservePercentage, snapshotReserveSize, usedSize, totalSize, availableSize, aggregate, cloneParentVolume);
                vol.UsedSizePercentage = usedSizePercentage;
                vol.FractionalReservePercentage = percentageFractionalReserve;
                vol.CloneChildCount = cloneChildCount;
                vol.IsAutoSizeEnabled = autoSizeEnabled;
                vol.AutoSizeIncrement = autoSizeIncrementSize;
                vol.AutoSizeMaximum = autoSizeMaximumSize;
                vol.JunctionPath = junctionPath;
                vol.ExportPolicyName = exportPolicyName;
                vol.IsVServerRoot = isVserverRoot;
                vol.IsInconsistent = isInconsistent;
                // A volume that is either a data-protection or a load-sharing mirror is marked
                // as a destination; these attributes do not identify a source.
                vol.IsSnapMirrorDestination = isDataProtectionMirror || isLoadSharingMirror;
                vol.IsSnapMirrorSource = false;
                vol.SisSavedSize = sisSavedSize;
                vol.SisSavedPercentage = sisSavedPercentage;

                // Add these fields, but only read whatever's already cached on NetApp
                if (updateSisDetails)
                {
                    // Runs only when updateSisDetails is true. The saved size and percentage
                    // already set above come from the main listing.
                    GetSisDetails(dataVServer, vol);
                }

                vol.LastUpdatedNow();
                // Entries are replaced by name. This overload has no usable-volume map, so Volumes
                // is the only collection it updates.
                dataVServer.Volumes[name] = vol;
            }
            logger.Debug("PopulateVolumes (end)");
        }
    }
}
