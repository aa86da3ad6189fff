using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DataONTAP.PowerShell.SDK;
using AlbeZo;
using log4net;

namespace Quatero.Cmdlets.data {
    /// <summary>
    /// The Preferences are an object that contains all preferences used to create a clone job.
    /// Preferences are specified by the user as a hashtable, and all defaults are set within this
    /// object.  Most preferences have a 1-to-1 mapping with a preference for provisioning.
    /// </summary>
    internal class Preferences {
        /// <summary>
        /// A list of preferences that the user can come up with to define a clone job.  There is one-
        /// to-one mapping between these preferences and properties in the Preferences object.
        /// </summary>
        internal Preferences(Hashtable preferences) {
            // A null table is treated as an empty one, so every preference below falls back to its
            // default.
            if (preferences == null) {
                logger.Debug("No preferences specified, taking defaults");
                preferences = new Hashtable();
            }
            
            logger.Debug("Received the following hashtable as input to preferences");
            // Keys are cast to string, so a table with a non-string key throws here before any
            // preference is read.
            foreach (string key in preferences.Keys) {
                logger.DebugFormat("  {0} : {1}", key, preferences[key]);
            }
            
            // note: default values are kept here
            EnableVolumeSis = (bool?) preferences["volume_sis_enable"] ?? true;
            
            // Values are unboxed with a direct cast, so a value of another boxed type (for example
            // a long or a string "10") throws an InvalidCastException rather than falling back to
            // the default.
            VolumeSnapReserve = (int?) preferences["volume_snap_reserve"] ?? 0;
            // Snap reserve is a percentage; anything outside 0 to 100 is replaced by the default
            // of 0 rather than rejected.
            if (VolumeSnapReserve < 0 || VolumeSnapReserve > 100) {
                logger.WarnFormat("The volume snap reserve has been set to {0} which is invalid.  It will be reset to 0.", VolumeSnapReserve);
                VolumeSnapReserve = 0;
            }
            
            DestroyParentIfLastClone = (bool?) preferences["destroy_parent_if_last_clone"] ?? false;
            ExportToAllXenNics = (bool?) preferences["export_to_all_xen_nics"] ?? false;
            
            // initialize to avoid returning NULL in cases where user specifies an empty string
            HashSet<string> networks = new HashSet<string>();
            
            // we are splitting the string here so that the user can enter a comma separated
            // list of networks, and if there is just one network (say, 192.168.1.0/24) the 
            // resulting list will have just that one item in it.
            if (!string.IsNullOrEmpty((string) preferences["nfs_mount_networks"])) {
                // The value is kept only when it contains a dot, so an entry with no dot at all,
                // such as "none", leaves the set empty, meaning no network filter.
                var nfsMountNetworks = (string) preferences["nfs_mount_networks"];
                if (!string.IsNullOrEmpty(nfsMountNetworks) && nfsMountNetworks.Contains(".")) {
                    // Splits on both commas and semicolons; entries are not trimmed, so "a, b"
                    // keeps a leading space on the second entry, and duplicates collapse in the
                    // set.
                    networks = new HashSet<string>(nfsMountNetworks.Split(new [] { ',', ';' } ));
                }                
            }
            NfsMountNetworks = networks;
            
            // A fresh set for each property so the four network lists never share one instance.
            networks = new HashSet<string>();
            if (!string.IsNullOrEmpty((string) preferences["restrict_nfs_mount_networks"])) {
                var restrictedNfsMountNetworks = (string) preferences["restrict_nfs_mount_networks"];
                if (!string.IsNullOrEmpty(restrictedNfsMountNetworks) && restrictedNfsMountNetworks.Contains(".")) {
                    networks = new HashSet<string>(restrictedNfsMountNetworks.Split(new [] { ',', ';' } ));
                }                
            }
            RestrictedNfsMountNetworks = networks;
            
            networks = new HashSet<string>();
            if (!string.IsNullOrEmpty((string) preferences["iscsi_mount_networks"])) {
                var iscsiMountNetworks = (string) preferences["iscsi_mount_networks"];
                if (!string.IsNullOrEmpty(iscsiMountNetworks) && iscsiMountNetworks.Contains(".")) {
                    networks = new HashSet<string>(iscsiMountNetworks.Split(new [] { ',', ';' } ));
                }                
            }
            IscsiMountNetworks = networks;
            
            networks = new HashSet<string>();
            if (!string.IsNullOrEmpty((string) preferences["restrict_iscsi_mount_networks"])) {
                var restrictedIscsiMountNetworks = (string) preferences["restrict_iscsi_mount_networks"];
                if (!string.IsNullOrEmpty(restrictedIscsiMountNetworks) && restrictedIscsiMountNetworks.Contains(".")) {
                    networks = new HashSet<string>(restrictedIscsiMountNetworks.Split(new [] { ',', ';' } ));
                }                
            }
            RestrictedIscsiMountNetworks = networks;
            
            MountUsingHostname = (bool?) preferences["mount_using_hostname"] ?? false;
            OnlyOffline = (bool?) preferences["only_offline"] ?? false;
            
            // need to convert the wrapper to bytes and it is provided in gigabytes
            var size = preferences["volume_wrapper_buffer"] != null ? System.Convert.ToInt64(preferences["volume_wrapper_buffer"]) : 5L;
            // The buffer is given in GiB; the default of 5 GiB becomes 5 * 1024^3 = 5368709120
            // bytes.
            VolumeWrapperBuffer = (long) AlbeZo.Sizes.Convert(size, Size.GIGABYTE, Size.BYTE);
            // The minimum is fixed at 5 GiB and is not read from the table; it is not applied to
            // VolumeWrapperBuffer here.
            MinimumVolumeWrapperBuffer = (long) AlbeZo.Sizes.Convert(5, Size.GIGABYTE, Size.BYTE);
            
            SpaceReserveVolumeWrapper = (bool?) preferences["space_reserve_volume_wrapper"] ?? false;
            VolumeWrapperAutoGrowIncrementPercentage = (int?) preferences["volume_wrapper_autogrow_increment"] ?? 5;
            // Percentages outside 0 to 100 fall back to 5.
            if (VolumeWrapperAutoGrowIncrementPercentage < 0 || VolumeWrapperAutoGrowIncrementPercentage > 100) {
                logger.WarnFormat("The volume wrapper autogrow increment has been set to {0} which is invalid.  It will be reset to 5.", VolumeWrapperAutoGrowIncrementPercentage);
                VolumeWrapperAutoGrowIncrementPercentage = 5;
            }
            VolumeWrapperAutoGrowMaxMultiplier = (int?) preferences["volume_wrapper_autogrow_max_multiplier"] ?? 2;
            // Zero is accepted; only negative multipliers fall back to 2.
            if (VolumeWrapperAutoGrowMaxMultiplier < 0) {
                logger.WarnFormat("The volume wrapper autogrow max multiplier is less than 0 which is invalid.  It will be reset to 2.", VolumeWrapperAutoGrowMaxMultiplier);
                VolumeWrapperAutoGrowMaxMultiplier = 2;
            }
            
            DestroyVolumeIfLastLun = (bool?) preferences["destroy_volume_if_last_lun"] ?? false;
            ExportToSubnet = (bool?) preferences["export_to_subnet"] ?? false;

            // ToString expects every network set to be non-null, which the code above ensures.
            logger.Debug("Built the following preferences to use: " + ToString());
        }

        /// <summary>
        /// Setting used when provisioning new volumes.  This determines if the new volume is automatically
        /// managed for space efficiency or not.  You can change the frequency of space efficiency scans
        /// on the volume by modifying schedule of the job manager on the storage controller.
        /// </summary>
        public bool EnableVolumeSis { get; private set; }

        /// <summary>
        /// The amount of snap reserve (percentage of total capacity of the volume) to reserve on all
        /// new volumes provisioned.  
        /// </summary>
        public int VolumeSnapReserve { get; private set; }

        /// <summary>
        /// If all clones of a set of volume is destroyed, and this setting is enabled, the original
        /// snapshot all the clone was made from, along with the parent volume, will be destroyed.
        /// </summary>
        public bool DestroyParentIfLastClone { get; private set; }
        
        /// <summary>
        /// If the cluster has more than one NIC in the network on the XenServer host, setting this
        /// to true will allow the hosts to use all NICs instead of one.
        /// </summary>
        public bool ExportToAllXenNics { get; private set; }

        /// <summary>
        /// A string of comma delimited networks to look for when exporting volumes.  This is
        /// a Class C network, e.g. 192.168.1.0/24.  The networks will all be exported by default if
        /// this setting is not used.  This is for exporting via NFS.
        /// </summary>
        public HashSet<string> NfsMountNetworks { get; private set; }

        /// <summary>
        /// This setting is useful if you have some hosts that should have certain volumes exported to
        /// specific networks.  This is treated according to NFS rules in which subnets are specified.  
        /// This is useful if you wanted a set of hosts to mount clones of XenApp clones while a
        /// different set of clones of hosts to mount a XenDesktop set of volumes. 
        /// If this is not specified, then this setting will be ignored while exporting volumes for 
        /// NFS.
        /// </summary>
        public HashSet<string> RestrictedNfsMountNetworks { get; private set; }

        /// <summary>
        /// A string of comma delimited networks to look for when exporting volumes.  This is
        /// a Class C network, e.g. 192.168.1.0/24.  The networks will all be exported by default if
        /// this setting is not used.  This is for exporting via iSCSI.
        /// </summary>
        public HashSet<string> IscsiMountNetworks { get; private set; }

        /// <summary>
        /// This setting is useful if you have some hosts that should have certain volumes exported to
        /// specific networks.  Subnets are specified in the same way as for NFS.  
        /// This is useful if you wanted a set of hosts to mount clones of XenApp clones while a
        /// different set of clones of hosts to mount a XenDesktop set of volumes. 
        /// If this is not specified, then this setting will be ignored while exporting volumes for 
        /// iSCSI.
        /// </summary>
        public HashSet<string> RestrictedIscsiMountNetworks { get; private set; }

        /// <summary>
        /// Setting this to true will result in the mount point on the XenServer record made based on
        /// the hostname of the Ontap controller that contains the source volume.  Setting this to false,
        /// or letting it remain the default, will make the mount point based on the IP address.
        /// </summary>
        public bool MountUsingHostname { get; private set; }

        /// <summary>
        /// If the virtual machine is powered on and this is set to true, no action will be taken on
        /// that virtual machine.
        /// </summary>
        public bool OnlyOffline { get; private set; }

        /// <summary>
        /// The volume wrapper that is created is sized by taking the sum of the virtual images that need
        /// to live in the volume and padding it by a certain percentage.  By default, the wrapper is
        /// 5GB, but it may need to be more than this depending on customer workload when using thin
        /// provisioning.  This is because any wasted free space is available for snapmirror or vaulting.
        /// </summary>
        public long VolumeWrapperBuffer { get; private set; }

        /// <summary>
        /// Because 5GB is a good starting point for snapmirror for the operating system files of an 
        /// operating system, this cannot be changed to anything less than 5GB.
        /// </summary>
        public long MinimumVolumeWrapperBuffer { get; private set; }

        /// <summary>
        /// Setting this to true and thick provisioning the volumes will cause the volumes to be created
        /// at their full thick size.  While ONTAP will complain about oververprovisioning, it has seen in
        /// testing to provision these fine --- and will thin provision the setting as data is actually
        /// written to the volume.
        /// </summary>
        public bool SpaceReserveVolumeWrapper { get; private set; }

        /// <summary>
        /// Setting this to a non-zero number will result in this percentage of increase to be applied
        /// during autogrow operations, which result when the volume needs to grow due to the thick
        /// provisoning setting above.
        /// </summary>
        public int VolumeWrapperAutoGrowIncrementPercentage { get; private set; }

        /// <summary>
        /// The autogrow max size is the last size the volume will grow to as a possible
        /// multiplier.  Previously, ONTAP was not respecting this and would grow the volume
        /// to 2x of this setting.
        /// </summary>
        public int VolumeWrapperAutoGrowMaxMultiplier { get; private set; }

        /// <summary>
        /// Whether or not to destroy the volume when a Destroy of the last LUN in the volume is performed.
        /// </summary>
        public bool DestroyVolumeIfLastLun { get; private set; }

        /// <summary>
        /// Whether or not to export volumes to the subnet if the hosts are determined to be on the 
        /// same subnet (i.e. to the storage repository's 'host' attribute instead of the IP
        /// addresses themselves).
        /// </summary>
        public bool ExportToSubnet { get; private set; }

        /// <summary>
        /// The output is meant for debug logging and lists every property on one line.
        /// </summary>
        public override string ToString() {
            var sb = new StringBuilder();
            sb.Append("Preferences[");
            sb.Append("  EnableVolumeSis=");
            sb.Append(this.EnableVolumeSis);
            sb.Append(", ");
            sb.Append("  VolumeSnapReserve=");
            sb.Append(this.VolumeSnapReserve);
            sb.Append(", ");
            sb.Append("  DestroyParentIfLastClone=");
            sb.Append(this.DestroyParentIfLastClone);
            sb.Append(", ");
            sb.Append("  ExportToAllXenNics=");
            sb.Append(this.ExportToAllXenNics);
            sb.Append(", ");
            sb.Append("  NfsMountNetworks=");
            sb.Append(string.Join(",", NfsMountNetworks.ToArray()));
            sb.Append(", ");
            sb.Append("  RestrictedNfsMountNetworks=");
            sb.Append(string.Join(",", RestrictedNfsMountNetworks.ToArray()));
            sb.Append(", ");
            sb.Append("  IscsiMountNetworks=");
            sb.Append(string.Join(",", IscsiMountNetworks.ToArray()));
            sb.Append(", ");
            sb.Append("  RestrictedIscsiMountNetworks=");
            sb.Append(string.Join(",", RestrictedIscsiMountNetworks.ToArray()));
            sb.Append(", ");
            sb.Append("  MountUsingHostname=");
            sb.Append(this.MountUsingHostname);
            sb.Append(", ");
            sb.Append("  OnlyOffline=");
            sb.Append(this.OnlyOffline);
            sb.Append(", ");
            sb.Append("  VolumeWrapperBuffer=");
            sb.Append(this.VolumeWrapperBuffer);
            sb.Append(", ");
            sb.Append("  MinimumVolumeWrapperBuffer=");
            sb.Append(this.MinimumVolumeWrapperBuffer);
            sb.Append(", ");
            sb.Append("  SpaceReserveVolumeWrapper=");
            sb.Append(this.SpaceReserveVolumeWrapper);
            sb.Append(", ");
            sb.Append("  VolumeWrapperAutoGrowIncrementPercentage=");
            sb.Append(this.VolumeWrapperAutoGrowIncrementPercentage);
            sb.Append(", ");
            sb.Append("  VolumeWrapperAutoGrowMaxMultiplier=");
            sb.Append(this.VolumeWrapperAutoGrowMaxMultiplier);
            sb.Append(", ");
            sb.Append("  DestroyVolumeIfLastLun=");
            sb.Append(this.DestroyVolumeIfLastLun);
            sb.Append(", ");
            sb.Append("  ExportToSubnet=");
            sb.Append(ExportToSubnet);
            sb.Append("]");
            return sb.ToString();
        }

        private static ILog logger = CmdletsLogManager.GetLogger(typeof(Preferences));
    }
}
