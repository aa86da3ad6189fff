/*
 * Builds PowerShell scripts from storage controller cmdlets, runs them through a replaceable
 * accessor, and copies the returned objects into the application's controller model. Discovery
 * runs a Find-NaController scan and then a Find-NcController scan over the same address range or
 * mask, and merges the addresses they return. PopulateController picks a branch by the
 * controller's runtime type and refreshes version, aggregates and other data in a fixed order,
 * storing filers and admin vservers in the caller's dictionary by Id. Every query passes its
 * values as positional $args rather than splicing them into the script text, and a null result
 * from the accessor makes the calling method return early without changing the model.
 */
using AlbeZo.data;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Security;
using System.Text;

namespace AlbeZo
{
    public partial class ControllerUtil
    {
        private readonly OfftapPreferences preferences;
        /// <summary>
        /// Runs every script in this class; it is set only by the factory through an object
        /// initializer, so it is non-null once CreateControllerUtil returns.
        /// </summary>
        private IPowerShellAccessor powerShellAccessor;

        /// <summary>
        /// Private, so instances come only from CreateControllerUtil, which also assigns the
        /// accessor.
        /// </summary>
        private ControllerUtil(OfftapPreferences preferences)
        {
            this.preferences = preferences;
        }

        /// <summary>
        /// Passes a null accessor, which makes the factory use the default pipeline accessor.
        /// </summary>
        internal static ControllerUtil CreateControllerUtil(OfftapPreferences preferences)
        {
            return CreateControllerUtil(preferences, null);
        }

        public static ControllerUtil CreateControllerUtil(OfftapPreferences preferences, IPowerShellAccessor powerShellAccessor)
        {

            // A null accessor selects a new PowerShellPipelineAccessor; any other instance is used
            // as given, and its runtime type is logged.
            if (powerShellAccessor == null)
            {
                logger.Debug("Creating a ControllerUtil with a pipeline accessor");
                return new ControllerUtil(preferences)
                {
                    powerShellAccessor = new PowerShellPipelineAccessor()
                };
            }
            else
            {
                logger.DebugFormat("Creating a ControllerUtil with a {0} accessor", powerShellAccessor.GetType());
                return new ControllerUtil(preferences)
                {
                    powerShellAccessor = powerShellAccessor
                };
            }
        }

        /// <summary>
        /// Calls Powershell methods to find a collection of controllers. The invocation of Find-NaController
        /// may take a while. Blocking is probably ok since this executes in a separate thread from the UI.
        /// </summary>
        internal List<ElsatraConnectionInfo> DiscoverControllers(string start, string end, bool isMask, int timeout)
        {
            if (isMask)
            {
                logger.DebugFormat("Discovering controllers in {0} mask {1}", start, end);
            }
            else
            {
                logger.DebugFormat("Discovering controllers from {0} to {1}", start, end);
            }
            StringBuilder sb = new StringBuilder();
            List<Object> paramList = new List<Object>();

            // With isMask, start is the base address and end the mask; otherwise they are the
            // first and last addresses of a range. -ErrorAction Stop turns cmdlet errors into
            // terminating errors instead of letting them pass as non-terminating ones.
            if (isMask)
             {
                sb.Append("Find-NaController -Address $args[0] -Mask $args[1] -Timeout $args[2] -ErrorAction Stop");
            }
            else
            {
                sb.Append("Find-NaController -StartAddress $args[0] -EndAddress $args[1] -Timeout $args[2] -ErrorAction Stop");
            }

            // The same three arguments, in this order, feed $args[0] to $args[2] of both the Na
            // and Nc scripts, so this list is built once and reused for the second scan.
            paramList.Add(start);
            paramList.Add(end);
            paramList.Add(timeout);

            // The script text and the argument array are handed over separately, and the array
            // elements become $args inside the script.
            ICollection<PSObject> pso = powerShellAccessor.InvokeScript(sb.ToString(), paramList.ToArray());
            // A null result ends discovery with null rather than an empty list, so callers must
            // tell a failed query apart from a scan that found no controllers.
            if (pso == null)
            {
                return null;
            }

            List<ElsatraConnectionInfo> connectionInfos = new List<ElsatraConnectionInfo>();

            foreach (PSObject o in pso)
            {
                // Only results whose Address property holds an IPAddress are kept, stored in
                // string form; any other result is skipped without a log entry.
                IPAddress addr = o.Properties["Address"].Value as IPAddress;
                if (addr != null)
                {
                    connectionInfos.Add(new ElsatraConnectionInfo(addr.ToString()));
                }
            }

            //now include cluster-mode controllers
            sb = new StringBuilder();
            if (isMask)
             {
                sb.Append("Find-NcController -Address $args[0] -Mask $args[1] -Timeout $args[2] -ErrorAction Stop");
            }
            else
            {
                sb.Append("Find-NcController -StartAddress $args[0] -EndAddress $args[1] -Timeout $args[2] -ErrorAction Stop");
            }
            // Second scan over the same range; its results are appended after the first scan's, so
            // an address reported by both scans appears twice.
            pso = powerShellAccessor.InvokeScript(sb.ToString(), paramList.ToArray());
            // A null here returns null and discards the addresses already collected from the first
            // scan.
            if (pso == null)
            {
                return null;
            }

            foreach (PSObject o in pso)
            {
                IPAddress addr = o.Properties["Address"].Value as IPAddress;
                if (addr != null)
                {
                    connectionInfos.Add(new ElsatraConnectionInfo(addr.ToString()));
                }
            }

            logger.DebugFormat("Discovered IPs: {0}", String.Join(",", connectionInfos.Select(x => x.ConnectIpAddress).ToArray()));

            return connectionInfos;
        }

        /// <summary>
        /// Once we have a connection with the ElsatraController, get the full set of data describing
        /// the controller.
        /// </summary>
        internal void PopulateController(ElsatraController controller, IDictionary<string, ElsatraController> controllers)
        {
            logger.DebugFormat("Populating controller {0}", controller);
            // The type tests run in order, so a controller matching ElsatraFiler never reaches the
            // vserver branches; a controller matching none of the three still gets LastUpdate set.
            if (controller is ElsatraFiler)
            {
                ElsatraFiler filer = (ElsatraFiler)controller;
                InitializeFiler(filer, controllers);

                PopulateVersion(filer);

                PopulateAggregates(filer);
                PopulateVolumes(filer, null, false);
                PopulateLuns(filer, null, true);
                PopulateExports(filer);

                // Cluster information is fetched only for the physical filer subtype.
                if (filer is ElsatraPhysicalFiler)
                {
                    PopulateClusterInfo((ElsatraPhysicalFiler)filer);
                }
                // Written only after every population step has finished, replacing any existing
                // entry with the same Id.
                controllers[filer.Id] = filer;

            }
            else if (controller is ElsatraAdminVServer)
            {
                ElsatraAdminVServer vserver = (ElsatraAdminVServer)controller;
                InitializeVServer(vserver, controllers);

                PopulateVersion(vserver);

                // Admin vservers get only their version before being stored by Id.
                controllers[vserver.Id] = vserver;

            }
            else if (controller is ElsatraDataVServer)
            {
                // Data vservers get aggregates, volumes, LUNs, interfaces and services, but this
                // branch does not write them into controllers.
                ElsatraDataVServer vserver = (ElsatraDataVServer)controller;
                InitializeVServer(vserver, controllers);

                PopulateVersion(vserver);

                // This overload queries through the vserver's admin vserver, and if none is set it
                // only initializes the vserver and fetches nothing.
                PopulateAggregates(vserver);
                PopulateVolumes(vserver, null, false);
                PopulateLuns(vserver, null, true);
                PopulateInterfaces(vserver);
                PopulateServices(vserver);

            }
            // Set to local time after all steps; an exception from any earlier step leaves
            // LastUpdate unchanged.
            controller.LastUpdate = DateTime.Now;
            logger.Debug("PopulateController: end");
        }

        /// <summary>
        /// Fill in version attributes, get them from powershell client.
        /// </summary>
        internal void PopulateVersion(ElsatraFiler filer)
        {
            // Filers use the Na cmdlet, while both vserver kinds go through
            // GetClusterControllerVersion and its Nc cmdlet.
            StringBuilder sb = new StringBuilder("Get-NaSystemVersion -Controller $args[0]");
            List<Object> paramList = new List<Object>();
            paramList.Add(filer.ConnectionInfo.PSObject);

            ICollection<PSObject> pso = powerShellAccessor.InvokeScript(sb.ToString(), paramList.ToArray());
            if (pso == null)
            {
                logger.DebugFormat("Could not retrieve version for controller {0}", filer.Name);
                return;
            }

            // The version is the string form of the first returned object; an empty but non-null
            // result makes First throw InvalidOperationException.
            filer.Version = pso.First().ToString();
        }

        /// <summary>
        /// Fill in version attributes, get them from powershell client.
        /// </summary>
        internal void PopulateVersion(ElsatraAdminVServer adminVserver)
        {
            // A null version leaves the existing Version untouched.
            String version = GetClusterControllerVersion(adminVserver.ConnectionInfo);
            if (version != null)
            {
                adminVserver.Version = version;
            }
        }

        /// <summary>
        /// Fill in version attributes, get them from powershell client.
        /// </summary>
        internal void PopulateVersion(ElsatraDataVServer dataVserver)
        {
            // Same Nc query as for the admin vserver, but it uses the data vserver's own
            // connection.
            String version = GetClusterControllerVersion(dataVserver.ConnectionInfo);
            if (version != null)
            {
                dataVserver.Version = version;
            }
        }

        /// <summary>
        /// Runs Get-NcSystemVersion against the given connection and returns the first result's
        /// Value property, or null when the accessor returns null; the cast requires that property
        /// to hold a string.
        /// </summary>
        private String GetClusterControllerVersion(ElsatraConnectionInfo connectionInfo)
        {
            StringBuilder sb = new StringBuilder("Get-NcSystemVersion -Controller $args[0]");
            List<Object> paramList = new List<Object>();
            paramList.Add(connectionInfo.PSObject);

            ICollection<PSObject> pso = powerShellAccessor.InvokeScript(sb.ToString(), paramList.ToArray());
            if (pso == null)
            {
                logger.DebugFormat("Could not retrieve version for controller {0}", connectionInfo.ConnectIpAddress);
                return null;
            }

            return (String)pso.First().Properties["Value"].Value;
        }

        /// <summary>
        /// Refreshes filer.Aggregates from Get-NaAggr. With aggrName null this is a full refresh
        /// that also removes aggregates no longer reported; with a name it updates only that entry
        /// and removes nothing.
        /// </summary>
        internal void PopulateAggregates(ElsatraFiler filer, string aggrName = null)
        {
            StringBuilder sb = new StringBuilder("Get-NaAggr -Controller $args[0]");
            List<Object> paramList = new List<Object>();
            paramList.Add(filer.ConnectionInfo.PSObject);
            if (aggrName != null)
            {
                sb.Append(" -Names $args[1]");
                paramList.Add(aggrName);
            }

            ICollection<PSObject> pso = powerShellAccessor.InvokeScript(sb.ToString(), paramList.ToArray());
            if (pso == null)
            {
                return;
            }

            // Records every returned name so that the full refresh below can find stale entries.
            List<string> allAggrNames = new List<string>(pso.Count);
            foreach (PSObject o in pso)
            {
                string name = (string)o.Properties["Name"].Value;
                logger.Debug("Processing aggregate named " + name);
                allAggrNames.Add(name);
                string uuid = (string)o.Properties["Uuid"].Value;
                // Enum.Parse ignores case here; a Type value with no matching member throws
                // ArgumentException and aborts the rest of the refresh.
                ElsatraAggregate.Types type = (ElsatraAggregate.Types)Enum.Parse(typeof(ElsatraAggregate.Types), (string)o.Properties["Type"].Value, true);
                // A null State falls back to the name of UNKNOWN, so Parse never receives null.
                ElsatraAggregate.States state = (ElsatraAggregate.States)Enum.Parse(typeof(ElsatraAggregate.States), (string)o.Properties["State"].Value ?? Enum.GetName(typeof(ElsatraAggregate.States), ElsatraAggregate.States.UNKNOWN), true);
                // Sizes arrive as nullable decimals; null becomes 0, and decimal.ToInt64 drops any
                // fractional part.
                long sizeUsed = decimal.ToInt64((decimal?)o.Properties["SizeUsed"].Value ?? 0);
                long sizeTotal = decimal.ToInt64((decimal?)o.Properties["SizeTotal"].Value ?? 0);
                long sizeAvailable = decimal.ToInt64((decimal?)o.Properties["SizeAvailable"].Value ?? 0);
                // The value is prefixed to match the enum names: "32_bit" becomes
                // "BLOCK_TYPE_32_bit", which parses case-insensitively to BLOCK_TYPE_32_BIT, and a
                // null value is treated as "32_BIT".
                ElsatraAggregate.BlockTypes blockType = (ElsatraAggregate.BlockTypes)Enum.Parse(typeof(ElsatraAggregate.BlockTypes), "BLOCK_TYPE_" + ((string)o.Properties["BlockType"].Value ?? "32_BIT"), true);
                int? volumeCount = (int?)o.Properties["VolumeCount"].Value;
                HashSet<string> volumeNames = new HashSet<string>();
                // Volume names are read only when VolumeCount is non-null; each element of Volumes
                // is read by reflection through its Name property, and the set drops duplicate
                // names.
                if (volumeCount != null)
                {
                    object[] volumes = (object[])o.Properties["Volumes"].Value;
                    for (int i = 0; i < volumes.Length; i++)
                    {
                        string volName = (string)volumes[i].GetType().GetProperty("Name").GetValue(volumes[i], null);
                        volumeNames.Add(volName);
                    }
                }

                ElsatraAggregate aggregate = new ElsatraAggregate(name, uuid, type, state, sizeUsed, sizeTotal, sizeAvailable, blockType)
                {
                    VolumeNames = volumeNames
                };

                // Only the exact text "striped" marks the aggregate as striped; a null value
                // becomes "unknown" and counts as not striped.
                string striped = (o.Properties["Striping"].Value ?? "unknown").ToString();
                aggregate.IsStriped = striped == "striped";

                aggregate.LastUpdatedNow();

                // An aggregate seen for the first time is added to UsableAggregates; one already
                // known is replaced there only if it is still listed, so an earlier removal from
                // UsableAggregates survives later refreshes.
                if (!filer.Aggregates.ContainsKey(name))
                {
                    //this is a new aggregate
                    filer.UsableAggregates[name] = aggregate;
                }
                filer.Aggregates[name] = aggregate;
                if (filer.UsableAggregates.ContainsKey(name))
                {
                    //this is a used aggregate
                    filer.UsableAggregates[name] = aggregate;
                }
            }

            //delete aggregates that no longer exist
            if (aggrName == null)
            {
                // ToList copies the stale keys first, because the loop removes entries from the
                // same dictionary whose Keys it would otherwise be enumerating.
                foreach (string aggregateName in filer.Aggregates.Keys.Where(x => !allAggrNames.Contains(x)).ToList())
                {
                    filer.Aggregates.Remove(aggregateName);
                    if (filer.UsableAggregates.ContainsKey(aggregateName))
                    {
                        filer.UsableAggregates.Remove(aggregateName);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes a data vserver's aggregates with Get-NcAggr over its admin vserver's
        /// connection. Unlike the filer overload it can only refresh aggregates already listed,
        /// does not touch UsableAggregates, and gives every aggregate the type AGGR.
        /// </summary>
        internal void PopulateAggregates(ElsatraDataVServer dataVServer, string aggrName = null)
        {
            // Without an admin vserver there is no connection to query, so the vserver is
            // initialized against a new empty dictionary and the method returns without fetching
            // aggregates.
            if (dataVServer.AdminVServer == null)
            {
                //if we don't have the admin VServer yet, it doesn't make sense to populate the data VServer yet
                InitializeVServer(dataVServer, new Dictionary<string, ElsatraController>());
                return;
            }

            logger.Debug("PopulateAggregates (start): " + dataVServer);
            // The template's listed fields are set to empty strings and its nested attribute
            // objects are created with Initialize-NcObjectProperty, then it is passed as
            // -Attributes so the query asks for those fields; $args[0] is the connection and
            // $args[1] the name or names.
            string script = @"$template = Get-NcAggr -Template -Controller $args[0]
                              $template.AggregateName = """"
                              $template.AggregateUuid = """"
                              $template.StripingType = """"
                              Initialize-NcObjectProperty $template AggrOwnershipAttributes 1
                              $template.AggrOwnershipAttributes.HomeName = """"
                              Initialize-NcObjectProperty $template AggrRaidAttributes 1
                              $template.AggrRaidAttributes.State = """"
                              Initialize-NcObjectProperty $template AggrFsAttributes 1
                              $template.AggrFsAttributes.BlockType = """"
                              Initialize-NcObjectProperty $template AggrSpaceAttributes 1
                              Get-NcAggr -Attributes $template -Controller $args[0] -Name $args[1]";

            List<Object> paramList = new List<Object>();
            paramList.Add(dataVServer.AdminVServer.ConnectionInfo.PSObject);
            if (aggrName != null)
            {
                paramList.Add(aggrName);
            }
            else
            {
                // With no known aggregates and no name there is nothing to ask for, so the method
                // returns and leaves the empty collection as it is.
                if (dataVServer.Aggregates.Count == 0)
                {
                    return;
                }
                // All known aggregate names are passed as one array argument, so a
                // refresh returns only aggregates this vserver already lists and never discovers
                // new ones.
                paramList.Add(dataVServer.Aggregates.Keys.ToArray());
            }

            ICollection<PSObject> pso = powerShellAccessor.InvokeScript(script, paramList.ToArray());
            if (pso == null)
            {
                return;
            }

            // The clear happens only after a non-null result, so a failed query keeps the old
            // entries, while on a full refresh any known aggregate missing from the result is
            // dropped.
            if (aggrName == null)
            {
                dataVServer.Aggregates.Clear();
            }

            foreach (PSObject o in pso)
            {
                // A missing name becomes the empty string, which is then also the dictionary key
                // used below.
                string name = (string)o.Properties["AggregateName"].Value ?? "";
                logger.Debug("Processing aggregate named " + name);
                string uuid = (string)o.Properties["AggregateUuid"].Value ?? "";
                string stripingType = (o.Properties["StripingType"].Value ?? "unknown").ToString();
                // Each nested attribute object may be null; in that case the state stays UNKNOWN,
                // the block type stays 32-bit, the sizes stay 0 and the home node stays null.
                ElsatraAggregate.States state = ElsatraAggregate.States.UNKNOWN;
                if (o.Properties["AggrRaidAttributes"].Value != null)
                {
                    object raidAttributes = o.Properties["AggrRaidAttributes"].Value;
                    // Nested values are read by reflection; a null State string becomes "unknown"
                    // and is parsed case-insensitively, as in the filer overload.
                    string stateStr = (string)raidAttributes.GetType().GetProperty("State").GetValue(raidAttributes, null) ?? "unknown";
                    state = (ElsatraAggregate.States)Enum.Parse(typeof(ElsatraAggregate.States), stateStr, true);
                }
                ElsatraAggregate.BlockTypes blockType = ElsatraAggregate.BlockTypes.BLOCK_TYPE_32_BIT;
                if (o.Properties["AggrFsAttributes"].Value != null)
                {
                    object fsAttributes = o.Properties["AggrFsAttributes"].Value;
                    string blockTypeStr = (string)fsAttributes.GetType().GetProperty("BlockType").GetValue(fsAttributes, null) ?? "32_bit";
                    // A null BlockType becomes "32_bit", which gives "BLOCK_TYPE_32_bit" and so
                    // BLOCK_TYPE_32_BIT.
                    blockType = (ElsatraAggregate.BlockTypes)Enum.Parse(typeof(ElsatraAggregate.BlockTypes), "BLOCK_TYPE_" + blockTypeStr ?? "32_BIT", true);
                }
                long sizeUsed = 0;
                long sizeTotal = 0;
                long sizeAvailable = 0;
                if (o.Properties["AggrSpaceAttributes"].Value != null)
                {
                    object spaceAttributes = o.Properties["AggrSpaceAttributes"].Value;
                    // As in the filer overload, null sizes become 0 and fractional parts are
                    // truncated.
                    sizeUsed = decimal.ToInt64((decimal?)spaceAttributes.GetType().GetProperty("SizeUsed").GetValue(spaceAttributes, null) ?? 0);
                    sizeTotal = decimal.ToInt64((decimal?)spaceAttributes.GetType().GetProperty("SizeTotal").GetValue(spaceAttributes, null) ?? 0);
                    sizeAvailable = decimal.ToInt64((decimal?)spaceAttributes.GetType().GetProperty("SizeAvailable").GetValue(spaceAttributes, null) ?? 0);
                }
                string homeNodeName = null;
                if (o.Properties["AggrOwnershipAttributes"].Value != null)
                {
                    object ownershipAttributes = o.Properties["AggrOwnershipAttributes"].Value;
                    homeNodeName = (string)ownershipAttributes.GetType().GetProperty("HomeName").GetValue(ownershipAttributes, null);
                }

                ElsatraAggregate aggregate = new ElsatraAggregate(name, uuid, ElsatraAggregate.Types.AGGR, state, sizeUsed, sizeTotal, sizeAvailable, blockType);
                aggregate.HomeNodeName = homeNodeName;
                aggregate.LastUpdatedNow();

                // Entries are keyed by name; with a single aggrName this adds or replaces just
                // that entry and leaves the rest of the dictionary as it was.
                dataVServer.Aggregates[name] = aggregate;
            }
            logger.Debug("PopulateAggregates (end): " + dataVServer);
        }
    }
}
