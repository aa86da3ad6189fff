/*
 * Picks controller IP addresses for NFS and iSCSI storage mounts and spreads the load by counting
 * how many mounts each address has been handed. The constructor builds one candidate table per
 * protocol from the controller interfaces. It keeps those that share a network with a host
 * interface or, failing that, those allowed by a non-empty mount-network set, then drops any on
 * restricted networks. Callers ask GetNextBestNfsIp or GetNextBestIscsiIp for the least-used
 * address, optionally limited to one home node. Those methods do not change counts, so the
 * matching Increment call must follow, or the same address keeps winning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using AlbeZo.data;
using Quatero.Cmdlets.data;
using NetApp.Ontapi;
using NetApp.Ontapi.Filer.C;

namespace Quatero.Cmdlets.util
{
    internal class StorageRepositoryIpHash
    {
        private static log4net.ILog logger = CmdletsLogManager.GetLogger(typeof(StorageRepositoryIpHash));
        internal IDictionary<string, ElsatraInterface> ControllerInterfaces { get; private set; }
        internal IDictionary<string, Interface> HostInterfaces { get; private set; }
        internal System.Collections.Generic.HashSet<string> NfsMountNetworks { get; private set; }
        internal System.Collections.Generic.HashSet<string> IscsiMountNetworks { get; private set; }

        /// <summary>
        /// Maps each candidate IP address to the number of mounts handed out so far; an address is
        /// a candidate exactly when it is a key. Keys must also be keys of ControllerInterfaces,
        /// since the lookups below index that dictionary by IP address.
        /// </summary>
        private IDictionary<string, int> nfsMounts = new Dictionary<string, int>();
        private IDictionary<string, int> iscsiMounts = new Dictionary<string, int>();

        /// <summary>
        /// A null preferredIPAddresses admits every controller interface. A non-null one admits
        /// only the addresses it lists, so an empty array admits none.
        /// </summary>
        internal StorageRepositoryIpHash(AbstractController controller, IDictionary<string, ElsatraInterface> controllerInterfaces, IDictionary<string, Interface> hostInterfaces, HashSet<string> nfsMountNetworks, HashSet<string> restrictedNfsNetworks, HashSet<string> iscsiMountNetworks, HashSet<string> restrictedIscsiNetworks, string[] preferredIPAddresses)
        {
            logger.Debug("new StorageRepositoryIpHash");
            if (controllerInterfaces != null)
            {
                logger.DebugFormat("  Controller interfaces: {0}", string.Join(",", controllerInterfaces.Values.Select(x => x.ToString()).ToArray()));
            }
            else
            {
                logger.Debug("  Controller interfaces null");
            }

            if (hostInterfaces != null)
            {
                logger.DebugFormat("  Host interfaces: {0}", string.Join(",", hostInterfaces.Values.Select(x => x.ToString()).ToArray()));
            }
            else
            {
                logger.Debug("  Host interfaces null");
            }

            if (nfsMountNetworks != null)
            {
                logger.DebugFormat("  NFS mount networks: {0}", string.Join(",", nfsMountNetworks.ToArray()));
            }
            else
            {
                logger.Debug("  NFS mount networks null");
            }

            if (restrictedNfsNetworks != null)
            {
                logger.DebugFormat("  Restricted NFS networks: {0}", string.Join(",", restrictedNfsNetworks.ToArray()));
            }
            else
            {
                logger.Debug("  Restricted NFS networks null");
            }

            if (iscsiMountNetworks != null)
            {
                logger.DebugFormat("  iSCSI mount networks: {0}", string.Join(",", iscsiMountNetworks.ToArray()));
            }
            else
            {
                logger.Debug("  iSCSI mount networks null");
            }

            if (restrictedIscsiNetworks != null)
            {
                logger.DebugFormat("  Restricted iSCSI networks: {0}", string.Join(",", restrictedIscsiNetworks.ToArray()));
            }
            else
            {
                logger.Debug("  Restricted iSCSI networks null");
            }

            if (preferredIPAddresses != null)
            {
                logger.DebugFormat("  Preferred IP addresses: {0}", string.Join(",", preferredIPAddresses));
            }
            else
            {
                logger.Debug("  Preferred IP addresses null");
            }

            ControllerInterfaces = controllerInterfaces;
            HostInterfaces = hostInterfaces;
            NfsMountNetworks = nfsMountNetworks;
            IscsiMountNetworks = iscsiMountNetworks;

            foreach (ElsatraInterface controllerInterface in ControllerInterfaces.Values)
            {
                if (preferredIPAddresses == null || preferredIPAddresses.Contains(controllerInterface.IpAddress))
                {
                    // On the direct path, the interface qualifies when any host interface reports
                    // a Network string identical to this interface's Network, meaning both sit on
                    // the same subnet as far as those strings show.
                    IEnumerable<KeyValuePair<string, Interface>> matching = HostInterfaces.Where(x => x.Value.Network == controllerInterface.Network);
                    if (matching.Count() > 0)
                    {
                        // For an NcController an interface counts only when its Role is "data" and
                        // its Protocols list the protocol. Other controller kinds add the address
                        // to both tables without these checks.
                        if (controller is NcController)
                        {
                            if ("data".Equals(controllerInterface.Role))
                            {
                                if (controllerInterface.Protocols.Contains("nfs"))
                                    nfsMounts[controllerInterface.IpAddress] = 0;
                                if (controllerInterface.Protocols.Contains("iscsi"))
                                    iscsiMounts[controllerInterface.IpAddress] = 0;
                            }
                        }
                        else
                        {
                            nfsMounts[controllerInterface.IpAddress] = 0;
                            iscsiMounts[controllerInterface.IpAddress] = 0;
                        }
                    }
                    else
                    {
                        // When no host shares this subnet, the address is still admitted if the
                        // mount-network set is non-empty. Only the set's count is tested here, not
                        // whether it holds this interface's network.
                        if (NfsMountNetworks.Count != 0 && controllerInterface.IpAddress != null)
                        {
                            if (controller is NcController)
                            {
                                if ("data".Equals(controllerInterface.Role) && controllerInterface.Protocols.Contains("nfs"))
                                    nfsMounts[controllerInterface.IpAddress] = 0;
                            }
                            else
                            {
                                nfsMounts[controllerInterface.IpAddress] = 0;
                            }
                        }

                        if (IscsiMountNetworks.Count != 0 && controllerInterface.IpAddress != null)
                        {
                            if (controller is NcController)
                            {
                                if ("data".Equals(controllerInterface.Role) && controllerInterface.Protocols.Contains("iscsi"))
                                    iscsiMounts[controllerInterface.IpAddress] = 0;
                            }
                            else
                            {
                                iscsiMounts[controllerInterface.IpAddress] = 0;
                            }
                        }
                    }
                }
            }

            // Restriction runs after admission, so it overrides every path above. An address
            // leaves only the table for the restricted protocol: an interface on a restricted NFS
            // network can stay an iSCSI candidate.
            foreach (ElsatraInterface controllerInterface in ControllerInterfaces.Values.ToList())
            {
                if (restrictedNfsNetworks.Contains(controllerInterface.Network) && nfsMounts.ContainsKey(controllerInterface.IpAddress))
                {
                    nfsMounts.Remove(controllerInterface.IpAddress);
                }
                if (restrictedIscsiNetworks.Contains(controllerInterface.Network) && iscsiMounts.ContainsKey(controllerInterface.IpAddress))
                {
                    iscsiMounts.Remove(controllerInterface.IpAddress);
                }
            }
        }

        /// <summary>
        /// Returns the count from before the increment and stores count + 1, so the first call for
        /// a fresh address returns 0 and leaves 1. An address that is not a candidate yields null
        /// and is not added.
        /// </summary>
        internal int? IncrementNfsMount(string ipAddress)
        {
            if (nfsMounts.ContainsKey(ipAddress))
            {
                int nfsMount = nfsMounts[ipAddress];
                nfsMounts[ipAddress] = nfsMount + 1;
                return nfsMount;
            }
            return null;
        }

        internal int? IncrementIscsiMount(string ipAddress)
        {
            if (iscsiMounts.ContainsKey(ipAddress))
            {
                int iscsiMount = iscsiMounts[ipAddress];
                iscsiMounts[ipAddress] = iscsiMount + 1;
                return iscsiMount;
            }
            return null;
        }

        private bool IsNfsMountsEmpty()
        {
            return nfsMounts.Count == 0;
        }

        private bool IsIscsiMountsEmpty()
        {
            return iscsiMounts.Count == 0;
        }

        /// <summary>
        /// A null nodeName ranks every NFS candidate; otherwise only candidates whose home node
        /// matches are ranked. Both empty cases return null, so callers must check for null before
        /// mounting.
        /// </summary>
        internal string GetNextBestNfsIp(string nodeName)
        {
            if (IsNfsMountsEmpty())
            {
                logger.Warn("StorageRepositoryIpHash.GetNextBestNfsIp IsEmpty");
                return null;
            }

            IDictionary<string, int> optimalMounts = nfsMounts;
            if (nodeName != null)
            {
                optimalMounts = GetOptimalNfsMounts(nodeName);
            }

            if (optimalMounts.Count == 0)
            {
                logger.Warn("No optimal NFS mounts.  This is likely due to an attempt at indirect data access");
                return null;
            }
            
            // Counts become keys in ascending order, so ElementAt(0) holds the lowest count.
            // Addresses with equal counts share one key, and the one written last survives. With
            // counts a=2, b=0, c=0 enumerated in that order, the ranking is {0:c, 2:a} and c is
            // returned.
            SortedDictionary<int, string> mountRankings = new SortedDictionary<int,string>();
            foreach (string ipAddress in optimalMounts.Keys)
            {
                mountRankings[optimalMounts[ipAddress]] = ipAddress;
            }

            string result = mountRankings.ElementAt(0).Value;
            logger.DebugFormat("GetNextBestNfsIp {0} returning {1}", nodeName, result);
            return result;
        }

        /// <summary>
        /// Same selection as GetNextBestNfsIp, run over the iSCSI table and its counts.
        /// </summary>
        internal string GetNextBestIscsiIp(string nodeName)
        {
            if (IsIscsiMountsEmpty())
            {
                logger.Warn("StorageRepositoryIpHash.GetNextBestIscsiIp IsEmpty");
                return null;
            }

            IDictionary<string, int> optimalMounts = iscsiMounts;
            if (nodeName != null)
            {
                optimalMounts = GetOptimalIscsiMounts(nodeName);
            }

            if (optimalMounts.Count == 0)
            {
                logger.Warn("No optimal iSCSI mounts.  This is likely due to an attempt at indirect data access");
                return null;
            }

            SortedDictionary<int, string> mountRankings = new SortedDictionary<int, string>();
            foreach (string ipAddress in optimalMounts.Keys)
            {
                mountRankings[optimalMounts[ipAddress]] = ipAddress;
            }

            string result = mountRankings.ElementAt(0).Value;
            logger.DebugFormat("GetNextBestIscsiIp {0} returning {1}", nodeName, result);
            return result;
        }

        /// <summary>
        /// Copies the NFS candidates whose controller interface has a HomeNodeName equal to
        /// nodeName, together with their current counts. The comparison is case-sensitive string
        /// equality.
        /// </summary>
        private IDictionary<string, int> GetOptimalNfsMounts(string nodeName)
        {
            IDictionary<string, int> optimalMounts = new Dictionary<string, int>();
            foreach (string ipAddress in nfsMounts.Keys)
            {
                ElsatraInterface controllerInterface = ControllerInterfaces[ipAddress];
                if (nodeName.Equals(controllerInterface.HomeNodeName))
                {
                    optimalMounts[ipAddress] = nfsMounts[ipAddress];
                }
            }
            logger.DebugFormat("GetOptimalNfsMounts {0} found {1}", nodeName, optimalMounts.Count);
            return optimalMounts;
        }
        
        /// <summary>
        /// The iSCSI counterpart of GetOptimalNfsMounts, filtering the same way.
        /// </summary>
        private IDictionary<string, int> GetOptimalIscsiMounts(string nodeName)
        {
            IDictionary<string, int> optimalMounts = new Dictionary<string, int>();
            foreach (string ipAddress in iscsiMounts.Keys)
            {
                ElsatraInterface controllerInterface = ControllerInterfaces[ipAddress];
                if (nodeName.Equals(controllerInterface.HomeNodeName))
                {
                    optimalMounts[ipAddress] = iscsiMounts[ipAddress];
                }
            }
            logger.DebugFormat("GetOptimalIscsiMounts {0} found {1}", nodeName, optimalMounts.Count);
            return optimalMounts;
        }

        /// <summary>
        /// Collects the distinct, non-null InterfaceName values of the iSCSI candidates, so several
        /// addresses on one device yield one entry. An empty table gives an empty set.
        /// </summary>
        internal HashSet<string> GetUsableIscsiNetworkDevices()
        {
            HashSet<string> usableIscsiNetworkDevices = new HashSet<string>();
            foreach (string ipAddress in iscsiMounts.Keys)
            {
                string iscsiHash = ControllerInterfaces[ipAddress].InterfaceName;
                if (iscsiHash != null && !usableIscsiNetworkDevices.Contains(iscsiHash))
                {
                    usableIscsiNetworkDevices.Add(iscsiHash);
                }
            }
            return usableIscsiNetworkDevices;
        }
    }
}
