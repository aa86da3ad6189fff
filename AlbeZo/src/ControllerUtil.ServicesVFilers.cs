/*
 * Discovers what a storage controller holds by running PowerShell cmdlets through
 * powerShellAccessor and copying the returned properties onto the Elsatra model objects.
 * GetController opens a connection and picks the model class from the returned object's type and
 * connection type. InitializeFiler then fills an ElsatraFiler in a fixed order: system info,
 * licenses, NFS, interfaces, then vfilers. InitializeVfilers builds one child object per vfiler on
 * the thread pool and merges the results into the shared controllers dictionary, keyed by Id. Most
 * other methods run one cmdlet against ConnectionInfo.PSObject and treat a null or empty result as
 * nothing found rather than as an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.Text.RegularExpressions;
using AlbeZo.data;
using System.Threading;
using System.Security;

namespace AlbeZo
{
    public partial class ControllerUtil
    {
        /// <summary>
        /// Populate all network interfaces.
        /// </summary>
        internal void PopulateInterfaces(ElsatraDataVServer dataVServer)
        {
            logger.DebugFormat("PopulateInterfaces on {0}", dataVServer.ToString());
            // Lists every network interface seen through the vserver's connection, with the same
            // -ZapiRetryCount 3 used by the other Nc calls here.
            string script = "Get-NcNetInterface -Controller $args[0] -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject };

            ICollection<PSObject> result = powerShellAccessor.InvokeScript(script, parameters);
            if (result == null || result.Count == 0)
            {
                // A null or empty result returns before Clear, so the interfaces recorded by the
                // last successful call stay in place.
                return;
            }

            // The map is rebuilt from scratch, so an interface no longer reported drops out.
            dataVServer.Interfaces.Clear();
            foreach (PSObject psObject in result)
            {
                string interfaceName = (string)psObject.Properties["InterfaceName"].Value;
                string currentNode = (string)psObject.Properties["CurrentNode"].Value;
                string homeNode = (string)psObject.Properties["HomeNode"].Value;
                string role = (string)psObject.Properties["Role"].Value;
                string operationalStatus = (string)psObject.Properties["OperationalStatus"].Value;
                // The match is exact and case-sensitive: any status other than the string "up",
                // including null, counts as down.
                bool isUp = ("up").Equals(operationalStatus);
                // A null IsHome is treated as not home.
                bool isHome = (bool?)psObject.Properties["IsHome"].Value ?? false;
                // Starting with an empty set gives interfaces without DataProtocols a non-null
                // set, and they fall through to the address branch.
                var protocols = new HashSet<string>();
                if (psObject.Properties["DataProtocols"].Value != null)
                {
                    protocols = new HashSet<string>((string[])psObject.Properties["DataProtocols"].Value);
                }
                if (protocols.Contains("fcp"))
                {
                    ElsatraInterface elsatraInterface = new ElsatraInterface(interfaceName);
                    elsatraInterface.Protocols = protocols;
                    elsatraInterface.Role = role;
                    elsatraInterface.IsUp = isUp;
                    elsatraInterface.IsHome = isHome;
                    elsatraInterface.CurrentNodeName = currentNode;
                    elsatraInterface.HomeNodeName = homeNode;
                    elsatraInterface.LastUpdatedNow();
                    // A second FCP interface with the same name replaces the first.
                    dataVServer.Interfaces[interfaceName] = elsatraInterface;
                    logger.DebugFormat("Found FCP interface {0}", elsatraInterface.ToString());
                }
                else
                {
                    string address = (string)psObject.Properties["Address"].Value;
                    // A non-FCP interface with no address is skipped entirely.
                    if (address != null)
                    {
                        string netmask = (string)psObject.Properties["Netmask"].Value;
                        ElsatraInterface elsatraInterface = new ElsatraInterface(interfaceName, address, netmask);
                        elsatraInterface.Protocols = protocols;
                        elsatraInterface.Role = role;
                        elsatraInterface.IsUp = isUp;
                        elsatraInterface.IsHome = isHome;
                        elsatraInterface.CurrentNodeName = currentNode;
                        elsatraInterface.HomeNodeName = homeNode;
                        elsatraInterface.LastUpdatedNow();
                        // A later interface reporting the same address replaces the earlier one.
                        dataVServer.Interfaces[address] = elsatraInterface;
                        logger.DebugFormat("Found interface {0}", elsatraInterface.ToString());
                    }
                }
            }
        }


        /// <summary>
        /// Populate service enablement
        /// </summary>
        internal void PopulateServices(ElsatraFiler filer) {
            // Each check stores its flag on the filer, and the returned booleans are ignored here.
            GetNfsEnabled(filer);
            GetIscsiEnabled(filer);
            GetFcpEnabled(filer);
        }

        /// <summary>
        /// Populate service enablement
        /// </summary>
        internal void PopulateServices(ElsatraDataVServer dataVServer)
        {
            // Overload resolution sends NFS to the Test-NcNfs overload for data vservers. iSCSI
            // and FCP go through the ElsatraFiler overloads, which run Test-NaIscsi and
            // Test-NaFcp.
            GetNfsEnabled(dataVServer);
            GetIscsiEnabled(dataVServer);
            GetFcpEnabled(dataVServer);
        }

        /// <summary>
        /// Reads the failover state from the first Get-NaCluster row. When no row comes back,
        /// nothing changes.
        /// </summary>
        private void PopulateClusterInfo(ElsatraPhysicalFiler filer)
        {
            string script = "Get-NaCluster -Controller $args[0]";
            object[] parameters = { filer.ConnectionInfo.PSObject };
            ICollection<PSObject> result = powerShellAccessor.InvokeScript(script, parameters);
            if (result == null || result.Count == 0)
            {
                return;
            }

            PSObject psObject = result.First();
            string state = (string)psObject.Properties["State"].Value;
            if (state != null)
            {
                // Enum.Parse ignores case here, so "connected" maps to CONNECTED. A string that
                // names no member throws ArgumentException.
                filer.ClusterFailoverState = (ElsatraPhysicalFiler.ClusterFailoverStates)Enum.Parse(typeof(ElsatraPhysicalFiler.ClusterFailoverStates), state, true);
                logger.DebugFormat("ClusterFailoverState {1} on {0}", filer.ToString(), filer.ClusterFailoverState.ToString());
            }
            else
            {
                // A missing State falls back to CONNECTED.
                filer.ClusterFailoverState = ElsatraPhysicalFiler.ClusterFailoverStates.CONNECTED;
                logger.DebugFormat("ClusterFailoverState left default on {0}", filer.ToString(), filer.ClusterFailoverState.ToString());
            }
        }

        /// <summary>
        /// GetSystemInfo runs first because it sets SystemId and a default Id, and
        /// InitializeVfilers builds vfiler ids from SystemId. GetLicenses runs before the
        /// IsLicensed checks. PopulateInterfaces runs before InitializeVfilers, which removes
        /// vfiler-owned addresses from the filer's Interfaces and UsableInterfaces.
        /// </summary>
        private void InitializeFiler(ElsatraFiler filer, IDictionary<string, ElsatraController> controllers)
        {
            GetSystemInfo(filer);
            GetLicenses(filer);
            if (filer.IsLicensed("nfs"))
            {
                GetNfsEnabled(filer);
            }
            PopulateInterfaces(filer);

            if (filer.IsLicensed("multistore"))
            {
                InitializeVfilers(filer, controllers);
            }
        }

        /// <summary>
        /// Refreshes only the vfiler list. Licenses are re-read first. Without a multistore
        /// license, discovery is skipped and the existing VFilers stay untouched.
        /// </summary>
        internal void PopulateVFilers(ElsatraFiler filer, IDictionary<string, ElsatraController> controllers)
        {
            GetLicenses(filer);
            if (filer.IsLicensed("multistore"))
            {
                InitializeVfilers(filer, controllers);
            }
        }

        /// <summary>
        /// Serves both sides of the vfiler relationship. For an ElsatraVFiler it fills that
        /// vfiler's own details from the first Get-NaVfiler row. For an ElsatraPhysicalFiler it
        /// turns every row except vfiler0 into a new ElsatraVFiler, builds them in parallel, and
        /// reconciles the result with VFilers and controllers. A null result changes nothing.
        /// </summary>
        private void InitializeVfilers(ElsatraFiler filer, IDictionary<string, ElsatraController> controllers)
        {
            string script = "Get-NaVfiler -Controller $args[0]";
            object[] parameters = { filer.ConnectionInfo.PSObject };

            ICollection<PSObject> result = powerShellAccessor.InvokeScript(script, parameters);
            if (result == null)
            {
                return;
            }

            // The ElsatraVFiler check must come before the ElsatraPhysicalFiler check. Any other
            // ElsatraFiler subtype ends in the NotSupportedException.
            if (filer is ElsatraVFiler)
            {
                ElsatraVFiler elsatraVFiler = (ElsatraVFiler)filer;

                // This value is provisional: it is overwritten below with the physical filer's
                // flag whenever PhysicalFiler is set.
                elsatraVFiler.Authenticated = true;

                PSObject psObject = result.First();
                string vFilerName = (string)psObject.Properties["Name"].Value;
                string vFilerUuid = (string)psObject.Properties["Uuid"].Value;
                elsatraVFiler.Name = vFilerName;
                // SystemId plus "-" plus Uuid is the same form the physical branch gives each
                // vfiler, so both paths produce matching controller keys. Example: SystemId "1234"
                // and Uuid "ab-cd" give "1234-ab-cd".
                elsatraVFiler.Id = elsatraVFiler.SystemId + "-" + vFilerUuid;

                // Interface, Ipaddress and Netmask are read from each Vfnets element by
                // reflection. Entries are keyed by address, so a repeated address overwrites the
                // earlier entry.
                object[] vFilerNetInterfaceObjects = (object[])psObject.Properties["Vfnets"].Value;
                for (int i = 0; i < vFilerNetInterfaceObjects.Length; i++)
                {
                    string interfaceName = (string)vFilerNetInterfaceObjects[i].GetType().GetProperty("Interface").GetValue(vFilerNetInterfaceObjects[i], null);
                    string address = (string)vFilerNetInterfaceObjects[i].GetType().GetProperty("Ipaddress").GetValue(vFilerNetInterfaceObjects[i], null);
                    string netmask = (string)vFilerNetInterfaceObjects[i].GetType().GetProperty("Netmask").GetValue(vFilerNetInterfaceObjects[i], null);
                    if (string.IsNullOrEmpty(netmask))
                    {
                        logger.WarnFormat("Netmask associated with IP {0} on vfiler {1} is null or empty... skipping interface.", address, vFilerName);
                    }
                    else
                    {
                        ElsatraInterface elsatraInterface = new ElsatraInterface(interfaceName, address, netmask);
                        elsatraInterface.LastUpdatedNow();
                        elsatraVFiler.Interfaces[address] = elsatraInterface;
                    }
                }

                // Only storage entries flagged IsEtc are examined. The first capture group of
                // regexVolumeName on the path becomes EtcVolumeName, and when several entries
                // match, the last one wins.
                object[] vFilerStorageObjects = (object[])psObject.Properties["Vfstores"].Value;
                for (int i = 0; i < vFilerStorageObjects.Length; i++)
                {
                    bool? isEtc = (bool?)vFilerStorageObjects[i].GetType().GetProperty("IsEtc").GetValue(vFilerStorageObjects[i], null);
                    if (isEtc != null && isEtc.HasValue && isEtc.Value)
                    {
                        string vFilerPath = (string)vFilerStorageObjects[i].GetType().GetProperty("Path").GetValue(vFilerStorageObjects[i], null);
                        Match volumeNameMatch = regexVolumeName.Match(vFilerPath);
                        if (volumeNameMatch.Success)
                        {
                            elsatraVFiler.EtcVolumeName = volumeNameMatch.Groups[1].Value;
                        }
                    }
                }

                // Get status.
                ElsatraVFiler.StatusType status = ElsatraVFiler.StatusType.UNKNOWN;
                // Status is requested through the physical filer's connection, by vfiler name.
                // Without a PhysicalFiler, both Authenticated and the UNKNOWN status stay as they
                // are.
                if (elsatraVFiler.PhysicalFiler != null)
                {
                    elsatraVFiler.Authenticated = elsatraVFiler.PhysicalFiler.Authenticated;
                    object vfilerPSObj = elsatraVFiler.PhysicalFiler.ConnectionInfo.PSObject;
                    // -ErrorAction Stop makes a cmdlet error terminate the call instead of
                    // producing an empty result.
                    script = "Get-NaVfilerStatus -Controller $args[0] -Name $args[1] -ErrorAction Stop";
                    object[] args = { vfilerPSObj, elsatraVFiler.Name };
                    result = powerShellAccessor.InvokeScript(script, args);
                    if (result != null && result.Count > 0)
                    {
                        // The comparison uses the lowercased text, so "Running" and "RUNNING" both
                        // count. Any other value leaves the status UNKNOWN.
                        string strStatus = result.First().ToString();
                        strStatus = strStatus.ToLower();
                        if (strStatus.Equals("running"))
                        {
                            status = ElsatraVFiler.StatusType.RUNNING;
                        }
                        else if (strStatus.Equals("stopped"))
                        {
                            status = ElsatraVFiler.StatusType.STOPPED;
                        }
                    }
                }
                elsatraVFiler.Status = status;
            }
            else if (filer is ElsatraPhysicalFiler)
            {
                // VFilerCount, set next, counts every row including vfiler0, so vfiler0 plus two
                // vfilers gives 3. The set collects only the newly created ElsatraVFiler objects.
                HashSet<ElsatraVFiler> hashSet = new HashSet<ElsatraVFiler>();

                ((ElsatraPhysicalFiler)filer).VFilerCount = result.Count;

                foreach (PSObject psObject in result)
                {
                    string vFilerName = (string)psObject.Properties["Name"].Value;
                    string vFilerUuid = (string)psObject.Properties["Uuid"].Value;

                    // The loop skips vfiler0, so it adds no ElsatraVFiler to the set. Its only effect
                    // is to set the physical filer's Id to SystemId + "-0".
                    if (vFilerName == "vfiler0")
                    {
                        // vfiler0 stands for the physical filer itself, so identify it by its system id.
                        filer.Id = filer.SystemId + "-0";
                        logger.DebugFormat("Found vfiler0; changed my id to {0}", filer.Id);
                        continue;
                    }

                    //
                    // Clone the physical filer's connection object and point the clone at this vfiler.
                    //
                    object vFilerPSObject = filer.ConnectionInfo.PSObject.GetType().GetMethod("GetMemberwiseClone").Invoke(filer.ConnectionInfo.PSObject, null);
                    // The shallow copy carries the physical filer's connection settings. Setting
                    // Vfiler on the copy rather than the original leaves the physical filer's own
                    // PSObject pointing where it was.
                    vFilerPSObject.GetType().GetProperty("Vfiler").SetValue(vFilerPSObject, vFilerName, null);
                    // A separate ElsatraConnectionInfo built from the physical filer's gives each
                    // vfiler its own connection object, holding the cloned PSObject.
                    ElsatraConnectionInfo elsatraConnectionInfo = new ElsatraConnectionInfo(filer.ConnectionInfo);
                    elsatraConnectionInfo.PSObject = vFilerPSObject;

                    ElsatraVFiler elsatraVFiler = new ElsatraVFiler(elsatraConnectionInfo, vFilerName, filer.Version);
                    // The Id uses the same SystemId-Uuid form as the vfiler branch above, so a
                    // vfiler found here and later refreshed keeps one key in controllers.
                    elsatraVFiler.Id = filer.SystemId + "-" + vFilerUuid;
                    elsatraVFiler.PhysicalFiler = filer;

                    object[] vFilerNetInterfaceObjects = (object[])psObject.Properties["Vfnets"].Value;
                    for (int i = 0; i < vFilerNetInterfaceObjects.Length; i++)
                    {
                        string address = (string)vFilerNetInterfaceObjects[i].GetType().GetProperty("Ipaddress").GetValue(vFilerNetInterfaceObjects[i], null);

                        if (elsatraConnectionInfo.ConnectIpAddress == filer.ConnectionInfo.ConnectIpAddress)
                        {
                            elsatraConnectionInfo.ConnectIpAddress = address;
                        }

                        string netmask = (string)vFilerNetInterfaceObjects[i].GetType().GetProperty("Netmask").GetValue(vFilerNetInterfaceObjects[i], null);
                        if (netmask == null || netmask == "")
                        {
                            logger.WarnFormat("Netmask associated with IP {0} on vfiler {1} is null or empty... skipping interface.", address, vFilerName);
                        }
                        else
                        {
                            string interfaceName = (string)vFilerNetInterfaceObjects[i].GetType().GetProperty("Interface").GetValue(vFilerNetInterfaceObjects[i], null);
                            ElsatraInterface elsatraInterface = new ElsatraInterface(interfaceName, address, netmask);
                            elsatraInterface.LastUpdatedNow();
                            logger.DebugFormat("Added network device(vfiler): dev {0}, ip {1}, netmask {2}", interfaceName, address, netmask);
                            ((ElsatraPhysicalFiler)filer).VFilerInterfaces[address] = elsatraInterface;

                            // The address belongs to the vfiler, not to the physical filer.
                            filer.Interfaces.Remove(address);
                            // The address is dropped from both of the physical filer's maps, so it
                            // is listed only under VFilerInterfaces.
                            filer.UsableInterfaces.Remove(address);
                        }
                    }

                    hashSet.Add(elsatraVFiler);
                }

                ElsatraPhysicalFiler elsatraPhysicalFiler = (ElsatraPhysicalFiler)filer;
                // ToList copies the keys so the loop does not enumerate the collection it removes
                // from. Names the new scan did not return are dropped from VFilers and from the
                // shared controllers map, the latter by the old vfiler's Id.
                foreach (string name in elsatraPhysicalFiler.VFilers.Keys.ToList())
                {
                    ElsatraVFiler elsatraVFiler = hashSet.FirstOrDefault(x => x.Name == name);
                    if (elsatraVFiler == null)
                    {
                        controllers.Remove(elsatraPhysicalFiler.VFilers[name].Id);
                        elsatraPhysicalFiler.VFilers.Remove(name);
                    }
                }

                // Events and work items share index i. ElementAt walks the unchanged set in the
                // same order each time, so event i and work item i belong to the same vfiler.
                ManualResetEvent[] manualEvents = new ManualResetEvent[hashSet.Count];
                ControllerBuilderThread[] threads = new ControllerBuilderThread[hashSet.Count];
                for (int i = 0; i < hashSet.Count; ++i)
                {
                    ElsatraVFiler elsatraVFiler = hashSet.ElementAt(i);
                    manualEvents[i] = new ManualResetEvent(false);
                    threads[i] = new ControllerBuilderThread(this, elsatraVFiler, controllers, manualEvents[i]);
                    ThreadPool.QueueUserWorkItem(new WaitCallback(threads[i].ThreadPoolCallback));
                }

                foreach (ManualResetEvent manualEvent in manualEvents)
                {
                    // Blocks until every event is set. The merge below reads each work item's
                    // Controller, so it must not start earlier.
                    manualEvent.WaitOne();
                }

                foreach (ControllerBuilderThread thread in threads)
                {
                    // A null Controller adds nothing. A vfiler already known keeps its old
                    // entries, because pruning only removed names missing from the scan. The merge
                    // runs on this thread after all waits, keying controllers by Id and VFilers by
                    // Name.
                    if (thread.Controller != null)
                    {
                        controllers[thread.Controller.Id] = thread.Controller;
                        ((ElsatraPhysicalFiler)filer).VFilers[thread.Controller.Name] = (ElsatraVFiler)thread.Controller;
                    }
                }
            }
            else
            {
                throw new NotSupportedException("Unsupported filer type");
            }
        }

        /// <summary>
        /// Connects with Connect-NaController and returns a model chosen by the base object's type
        /// name and GetConnectionType. It returns null when nothing comes back or the type is
        /// neither NcController nor NaController, and throws on an unknown connection type.
        /// </summary>
        internal ElsatraController GetController(ElsatraConnectionInfo connectionInfo)
        {
            SecureString password = new SecureString();
            // The password is copied character by character into a SecureString, because
            // PSCredential takes a SecureString.
            connectionInfo.ConnectPassword.ToList().ForEach(c => password.AppendChar(c));
            PSCredential credential = new PSCredential(connectionInfo.ConnectUserName, password);

            // Options are passed as positional $args, and -Port $args[3] is appended only for a
            // positive port, which keeps the indices in step with the parameter list. Example: SSL
            // on port 443 gives "... -HTTPS -Port $args[3]" with four parameters. Port 0 gives
            // "... -HTTPS" with three.
            StringBuilder script = new StringBuilder("Connect-NaController -Name $args[0] -Credential $args[1] -Timeout $args[2]");
            List<object> parameters = new List<object> { connectionInfo.ConnectIpAddress, credential, connectionInfo.ConnectTimeoutMSec };
            script.Append(connectionInfo.IsConnectSSL ? " -HTTPS" : " -HTTP");
            if (connectionInfo.ConnectPort > 0)
            {
                script.Append(" -Port $args[3]");
                parameters.Add(connectionInfo.ConnectPort);
            }

            ICollection<PSObject> result = powerShellAccessor.InvokeScript(script.ToString(), parameters.ToArray());
            if (result == null || result.Count == 0)
            {
                return null;
            }

            PSObject psObject = result.First();
            if (psObject == null)
            {
                return null;
            }

            string connectionType = psObject.Methods["GetConnectionType"].Invoke().ToString();

            if (psObject.BaseObject.GetType().Name == "NcController")
            {
                if (connectionType == "CLUSTER")
                {
                    // connectionInfo is the caller's own object. Its PSObject is set before the
                    // model is built, so the model and later cmdlets, including IsNodeMgmtLif, use
                    // the new connection.
                    connectionInfo.PSObject = psObject.BaseObject;
                    ElsatraAdminVServer adminVServer = new ElsatraAdminVServer(connectionInfo, (string)psObject.Properties["Name"].Value, (string)psObject.Properties["Version"].Value);
                    adminVServer.Id = this.GetId(adminVServer);
                    // A cluster reached through a node management address is refused by throwing,
                    // after the Id has been assigned.
                    if (IsNodeMgmtLif(adminVServer))
                    {
                        throw new Exception("Cannot connect to cluster using node_mgmt LIF");
                    }
                    return adminVServer;
                }

                if (connectionType == "VSERVER_DIRECT")
                {
                    connectionInfo.PSObject = psObject.BaseObject;
                    return new ElsatraDataVServer(connectionInfo, (string)psObject.Properties["Name"].Value, (string)psObject.Properties["Version"].Value);
                }

                // An NcController with any other connection type throws rather than returning
                // null.
                throw new NotImplementedException("Unknown connection type: " + connectionType);
            }

            if (psObject.BaseObject.GetType().Name == "NaController")
            {
                if (connectionType == "PFILER")
                {
                    connectionInfo.PSObject = psObject.BaseObject;
                    return new ElsatraPhysicalFiler(connectionInfo, (string)psObject.Properties["Name"].Value, (string)psObject.Properties["Version"].Value);
                }

                if (connectionType == "VFILER_DIRECT")
                {
                    connectionInfo.PSObject = psObject.BaseObject;
                    return new ElsatraVFiler(connectionInfo, (string)psObject.Properties["Name"].Value, (string)psObject.Properties["Version"].Value);
                }

                throw new NotImplementedException("Unknown connection type: " + connectionType);
            }

            // A base object of any other type gives null, the same as no result.
            return null;
        }

        /// <summary>
        /// Returns true when one of the cluster's interfaces has exactly the connect address, by
        /// plain string equality, and the role "node_mgmt". No interfaces, or no such match, gives
        /// false.
        /// </summary>
        private bool IsNodeMgmtLif(ElsatraAdminVServer adminVServer)
        {
            logger.Debug("Checking if this admin vserver was connected via a node mgmt LIF");
            string script = "Get-NcNetInterface -Controller $args[0] -ZapiRetryCount 3";
            object[] parameters = { adminVServer.ConnectionInfo.PSObject };

            ICollection<PSObject> result = powerShellAccessor.InvokeScript(script, parameters);
            if (result == null || result.Count == 0)
            {
                return false;
            }

            foreach (PSObject psObject in result)
            {
                string address = (string)psObject.Properties["Address"].Value;
                if (address != null && address == adminVServer.ConnectionInfo.ConnectIpAddress)
                {
                    string role = (string)psObject.Properties["Role"].Value;
                    if (role == "node_mgmt")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fills Name, SystemId, Model and a default Id from the first Get-NaSystemInfo row. With
        /// no row, the filer is left untouched.
        /// </summary>
        private void GetSystemInfo(ElsatraFiler filer)
        {
            string script = "Get-NaSystemInfo -Controller $args[0]";
            object[] parameters = { filer.ConnectionInfo.PSObject };

            ICollection<PSObject> result = powerShellAccessor.InvokeScript(script, parameters);
            if (result == null || result.Count == 0)
            {
                return;
            }

            PSObject psObject = result.First();
            filer.Name = (string)psObject.Properties["SystemName"].Value;
            if (psObject.Properties["SystemId"] != null)
            {
                filer.SystemId = (string)psObject.Properties["SystemId"].Value;
                // An Id already set is kept. Otherwise SystemId "1234" gives Id "1234-0", the same
                // form the vfiler0 case produces.
                if (string.IsNullOrEmpty(filer.Id))
                {
                    filer.Id = filer.SystemId + "-0";
                }
            }
            if (psObject.Properties["SystemModel"] != null)
            {
                filer.Model = (string)psObject.Properties["SystemModel"].Value;
            }
            if (psObject.Properties["SystemSerialNumber"] != null)
            {
                // The serial number is only logged, not stored on the filer.
                string systemSerialNumber = (string)psObject.Properties["SystemSerialNumber"].Value;
                logger.DebugFormat("Serial number for controller {0} ({1}) is {2}", filer.Name, filer.ConnectionInfo.ConnectIpAddress, systemSerialNumber);
            }
            else
            {
                logger.DebugFormat("Serial number for controller {0} ({1}) is not available", filer.Name, filer.ConnectionInfo.ConnectIpAddress);
            }
        }

        /// <summary>
        /// Logs, without storing, the cluster serial from Get-NcCluster and then each node's serial
        /// from Get-NcNode. An empty cluster result returns before the node query runs.
        /// </summary>
        private void LogSerialNumber(ElsatraAdminVServer cluster)
        {
            string script = "Get-NcCluster -Controller $args[0]";
            object[] parameters = { cluster.ConnectionInfo.PSObject };
            ICollection<PSObject> result = powerShellAccessor.InvokeScript(script, parameters);
            if (result == null || result.Count == 0)
            {
                return;
            }

            PSObject psObject = result.First();
            if (psObject.Properties["ClusterSerialNumber"] != null)
            {
                string clusterSerialNumber = (string)psObject.Properties["ClusterSerialNumber"].Value;
                logger.DebugFormat("Serial number for cluster {0} ({1}) is {2}", cluster.Name, cluster.ConnectionInfo.ConnectIpAddress, clusterSerialNumber);
            }
            else
            {
                logger.DebugFormat("Serial number for cluster {0} ({1}) is not available", cluster.Name, cluster.ConnectionInfo.ConnectIpAddress);
            }

            script = "Get-NcNode -Controller $args[0]";
            parameters = new object[] { cluster.ConnectionInfo.PSObject };
            result = powerShellAccessor.InvokeScript(script, parameters);
            if (result == null || result.Count == 0)
            {
                return;
            }

            foreach (PSObject nodeObject in result)
            {
                string node = (string)nodeObject.Properties["Node"].Value;
                // NcController is converted to text with ToString for the log line.
                string ncController = nodeObject.Properties["NcController"].Value.ToString();
                string nodeSerialNumber = (string)nodeObject.Properties["NodeSerialNumber"].Value;
                logger.DebugFormat("Serial number for node {0} ({1}) is {2}", node, ncController, nodeSerialNumber);
            }
        }

        /// <summary>
        /// Reads the IsEnabled property of the first Test-NaNfs row, and a missing property or a
        /// null value gives false. With no row it returns false without touching IsNfsEnabled,
        /// whereas the iSCSI and FCP checks store false in that case.
        /// </summary>
        private bool GetNfsEnabled(ElsatraFiler filer)
        {
            string script = "Test-NaNfs -Controller $args[0]";
            object[] parameters = { filer.ConnectionInfo.PSObject };

            ICollection<PSObject> result = powerShellAccessor.InvokeScript(script, parameters);
            if (result == null || result.Count == 0)
            {
                logger.DebugFormat("NFS enabled False (no Test-NaNfs response) on {0}", filer.ToString());
                return false;
            }

            PSObject psObject = result.First();
            bool? isEnabled = null;
            if (psObject.Properties["IsEnabled"] != null)
            {
                isEnabled = (bool?)psObject.Properties["IsEnabled"].Value;
            }
            filer.IsNfsEnabled = isEnabled ?? false;
            logger.DebugFormat("NFS enabled {1} on {0}", filer.ToString(), filer.IsNfsEnabled.ToString());
            return filer.IsNfsEnabled;

        }

        private bool GetIscsiEnabled(ElsatraFiler filer)
        {
            string script = "Test-NaIscsi -Controller $args[0]";
            object[] parameters = { filer.ConnectionInfo.PSObject };

            ICollection<PSObject> result = powerShellAccessor.InvokeScript(script, parameters);
            if (result == null || result.Count == 0)
            {
                filer.IsIscsiEnabled = false;
                logger.DebugFormat("iSCSI enabled False (no Test-NaIscsi response) on {0}", filer.ToString());
            }
            else
            {
                // The first row's BaseObject is read as a nullable bool, and null becomes false.
                filer.IsIscsiEnabled = (bool?)result.First().BaseObject ?? false;
                logger.DebugFormat("iSCSI enabled {1} on {0}", filer.ToString(), filer.IsIscsiEnabled.ToString());
            }
            return filer.IsIscsiEnabled;
        }

        private bool GetFcpEnabled(ElsatraFiler filer)
        {
            string script = "Test-NaFcp -Controller $args[0]";
            object[] parameters = { filer.ConnectionInfo.PSObject };

            ICollection<PSObject> result = powerShellAccessor.InvokeScript(script, parameters);
            if (result == null || result.Count == 0)
            {
                filer.IsFcpEnabled = false;
                logger.DebugFormat("FCP enabled False (no Test-NaFcp response) on {0}", filer.ToString());
            }
            else
            {
                // Same pattern as the iSCSI check: the BaseObject is read as a nullable bool, and
                // an empty result or null is stored as false.
                filer.IsFcpEnabled = (bool?)result.First().BaseObject ?? false;
                logger.DebugFormat("FCP enabled {1} on {0}", filer.ToString(), filer.IsFcpEnabled.ToString());
            }
            return filer.IsFcpEnabled;

        }

        /// <summary>
        /// NFS check for a data vserver via Test-NcNfs. An empty result stores false. Otherwise the
        /// first row's BaseObject is read as a nullable bool, with null stored as false.
        /// </summary>
        private bool GetNfsEnabled(ElsatraDataVServer dataVServer)
        {
            string script = "Test-NcNfs -Controller $args[0] -ZapiRetryCount 3";
            object[] parameters = { dataVServer.ConnectionInfo.PSObject };

            object conn = dataVServer.ConnectionInfo.PSObject;
                // The vserver name is read from the connection object by reflection and used only
                // in the log line.
                string vserver = (string)conn.GetType().GetProperty("Vserver").GetValue(conn, null);
            logger.DebugFormat("Calling Test-NcNfs on connectionInfo with IP {0} and vserver name {1}", dataVServer.ConnectionInfo.ConnectIpAddress, vserver);
            ICollection<PSObject> result = powerShellAccessor.InvokeScript(script, parameters);
            if (result == null || result.Count == 0)
            {
                dataVServer.IsNfsEnabled = false;
                logger.DebugFormat("NFS enabled False (no Test-NcNfs response) on {0}", dataVServer.ToString());
            }
            else
            {
                dataVServer.IsNfsEnabled = (bool?)result.First().BaseObject ?? false;
                logger.DebugFormat("NFS enabled {1} on {0}", dataVServer.ToString(), dataVServer.IsNfsEnabled.ToString());
            }
            return dataVServer.IsNfsEnabled;

        }
    }
}
