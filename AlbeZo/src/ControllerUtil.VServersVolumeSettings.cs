/*
 * Queries and configures storage controllers by building short PowerShell scripts and running them
 * through powerShellAccessor.InvokeScript, with the controller's connection PSObject passed as
 * $args[0]. Na-prefixed cmdlets are used for filers and Nc-prefixed ones for admin and data
 * vservers. The filer-side volume and snapshot writes, and the feature query, go through the
 * physical filer's connection when the target is a vfiler that has one. PopulateVServers lists
 * every vserver on an admin vserver and refreshes the admin's licenses, id and node vservers. It
 * then builds data vserver objects on cloned connections, purges data vservers no longer reported,
 * and hands each one to a pooled ControllerBuilderThread, waiting for all of them before merging
 * the results into the shared controllers dictionary. The remaining methods create volumes, set
 * volume options, snapshot reserve and autosize, and send EMS autosupport events without letting
 * the EMS call's failures escape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Text;
using System.Threading;
using AlbeZo.data;
using log4net;

namespace AlbeZo
{
	public partial class ControllerUtil
	{
		#region Workers (GetIscsiEnabled, GetFcpEnabled, GetLicenses, GetFeatureStatus, Populate, Initialize, GetId, GetModel)

		/// <summary>
		/// Get the iSCSI data vserver is enabled or not. Can't rely on the viablity of the connection info object that was provided
		/// in the middleware stub function, so construct the powershell script. Make sure to update DataVServer object.
		/// </summary>
		/// <param name="dataVServer">IsIscsiEnabled flag is a member of the ElsatraDataVserver class</param>
		/// <returns></returns>
		private bool GetIscsiEnabled(ElsatraDataVServer dataVServer)
		{
			// -ZapiRetryCount 3 lets the cmdlet retry its underlying call up to three times before
			// giving up.
			var scriptText = "Test-NcIscsi -Controller $args[0] -ZapiRetryCount 3";
			var arglist = new List<object>();
			arglist.Add(dataVServer.ConnectionInfo.PSObject);

			object psObject = dataVServer.ConnectionInfo.PSObject;
			// The vserver name is read by reflection from the PSObject's Vserver property and is
			// used only in the debug log below. The cast assumes that property exists and holds a
			// string.
			string vserver = (string)psObject.GetType().GetProperty("Vserver").GetValue(psObject, null);

			logger.DebugFormat("Calling Test-NcIscsi on connectionInfo with IP {0} and vserver name {1}", dataVServer.ConnectionInfo.ConnectIpAddress, vserver);

			var result = powerShellAccessor.InvokeScript(scriptText, arglist.ToArray());

			// A null or empty result counts as disabled, so the flag on dataVServer is written on
			// every path before returning.
			if (result == null || result.Count == 0)
			{
				dataVServer.IsIscsiEnabled = false;
				logger.DebugFormat("iSCSI enabled False (no Test-NcIscsi response) on {0}", dataVServer.ToString());
			}
			else
			{
				// The first result's BaseObject is cast to bool?, and a null there falls back to
				// false. Any later results are ignored.
				dataVServer.IsIscsiEnabled = (System.Nullable<bool>)result.First().BaseObject ?? false;
				logger.DebugFormat("iSCSI enabled {1} on {0}", dataVServer.ToString(), dataVServer.IsIscsiEnabled.ToString());
			}

			// The return value is the same value just stored on dataVServer, so callers can use
			// either.
			return dataVServer.IsIscsiEnabled;
		}

		/// <summary>
		/// Get the FCP data vserver is enabled or not. Can't rely on the viablity of the connection info object that was provided
		/// in the middleware stub function, so construct the powershell script. Make sure to update DataVServer object.
		/// </summary>
		/// <param name="dataVServer">IsFcpEnabled flag is a member of the ElsatraDataVserver class</param>
		/// <returns></returns>
		private bool GetFcpEnabled(ElsatraDataVServer dataVServer)
		{
			// This follows the same steps as GetIscsiEnabled, but runs Test-NcFcp and writes
			// IsFcpEnabled instead.
			var scriptText = "Test-NcFcp -Controller $args[0] -ZapiRetryCount 3";
			var arglist = new List<object>();
			arglist.Add(dataVServer.ConnectionInfo.PSObject);

			object psObject = dataVServer.ConnectionInfo.PSObject;
			string vserver = (string)psObject.GetType().GetProperty("Vserver").GetValue(psObject, null);

			logger.DebugFormat("Calling Test-NcFcp on connectionInfo with IP {0} and vserver name {1}", dataVServer.ConnectionInfo.ConnectIpAddress, vserver);

			var result = powerShellAccessor.InvokeScript(scriptText, arglist.ToArray());

			// A null result or no output means FCP is reported as disabled.
			if (result == null || result.Count == 0)
			{
				dataVServer.IsFcpEnabled = false;
				logger.DebugFormat("FCP enabled False (no Test-NcFcp response) on {0}", dataVServer.ToString());
			}
			else
			{
				// A null BaseObject in the first result maps to false.
				dataVServer.IsFcpEnabled = (System.Nullable<bool>)result.First().BaseObject ?? false;
				logger.DebugFormat("FCP enabled {1} on {0}", dataVServer.ToString(), dataVServer.IsFcpEnabled.ToString());
			}

			return dataVServer.IsFcpEnabled;
		}

		/// <summary>
		/// Get the licenses installed on the filer/admin vserver
		/// </summary>
		/// <returns></returns>
		internal HashSet<string> GetLicenses(ElsatraController controller)
		{
			var scriptText = new StringBuilder();

			// The cmdlet family is chosen by controller type. Any other type, a data vserver
			// included, throws before any script runs.
			if (controller is ElsatraFiler)
			{
				scriptText.Append("Get-NaLicense -Controller $args[0]");
			}
			else if (controller is ElsatraAdminVServer)
			{
				scriptText.Append("Get-NcLicense -Controller $args[0]");
			}
			else
			{
				throw new ArgumentException("Licenses can only be retrieved from filers and admin vservers");
			}

			var arglist = new List<object>();
			arglist.Add(controller.ConnectionInfo.PSObject);

			var result = powerShellAccessor.InvokeScript(scriptText.ToString(), arglist.ToArray());

			// A null result returns null and leaves the controller's Licenses unchanged. An empty
			// result carries on, giving a set that holds only feature-derived entries.
			if (result == null) return null;

			var licenses = new HashSet<string>();
			foreach (var licenseInfo in result)
			{
				// Each result must carry both a Service and an IsLicensed property; objects
				// missing either are skipped.
				var licensedKey = licenseInfo.Properties["Service"];
				var isLicensedVal = licenseInfo.Properties["IsLicensed"];

				if (licensedKey != null && isLicensedVal != null)
				{
					bool isLicensed = (bool)isLicensedVal.Value;
					if (isLicensed)
					{
						// Service names are lowercased, so the set only holds lowercase names; for
						// example, a Service of "NFS" is stored as "nfs".
						licenses.Add(licensedKey.Value.ToString().ToLower());
					}
				}
			}

			// Feature status can add entries that the license list lacks: "multistore" when the
			// multistore feature is on, and "a_sis" when dedupe is on. It is null for old ONTAPI
			// versions, and then only license results count.
			var features = GetFeatureStatus(controller);

			if (features != null)
			{
				// Feature names are matched ignoring case, but the Status value must equal the
				// exact string "on".
				var multistoreStatus = features.FirstOrDefault(feature => feature.Properties["FeatureName"].Value.ToString().Equals("multistore", StringComparison.OrdinalIgnoreCase));
				if (multistoreStatus != null && multistoreStatus.Properties["Status"].Value.Equals("on"))
				{
					licenses.Add("multistore");
				}
				var deduplicationStatus = features.FirstOrDefault(feature => feature.Properties["FeatureName"].Value.ToString().Equals("dedupe", StringComparison.OrdinalIgnoreCase));
				if (deduplicationStatus != null && deduplicationStatus.Properties["Status"].Value.Equals("on"))
				{
					licenses.Add("a_sis");
				}
			}

			// The computed set replaces the controller's Licenses. The type checks mirror those at
			// the top, so one of the two branches always applies here.
			if (controller is ElsatraFiler)
			{
				((ElsatraFiler)controller).Licenses = licenses;
			}
			else if (controller is ElsatraAdminVServer)
			{
				((ElsatraAdminVServer)controller).Licenses = licenses;
			}

			return licenses;
		}

		/// <summary>
		/// Get the feature status of the controller
		/// </summary>
		/// <returns></returns>
		private ICollection<PSObject> GetFeatureStatus(ElsatraController controller)
		{
			// A null controller yields null rather than an exception; GetLicenses treats null as
			// having no feature data.
			if (controller == null) return null;

			// HACK: this powershell command does not work in ontapi versions 1.19 and lower
			if (controller.OntapiMajorVersion < 1 || controller.OntapiMajorVersion == 1 && controller.OntapiMinorVersion <= 19) return null;

			string powershellCommand;

			// Filers, vfilers among them, get Get-NaFeatureStatus, and every other controller type
			// gets Get-NcFeatureStatus.
			if (controller is ElsatraFiler)
			{
				powershellCommand = "Get-NaFeatureStatus -Controller $args[0]";
			}
			else
			{
				powershellCommand = "Get-NcFeatureStatus -Controller $args[0]";
			}

			var elsatraController = controller;
			// A vfiler that has a physical filer is queried through that filer's connection;
			// otherwise the controller's own connection is used.
			if (controller is ElsatraVFiler && ((ElsatraVFiler)controller).PhysicalFiler != null)
			{
				elsatraController = ((ElsatraVFiler)controller).PhysicalFiler;
			}

			object[] arglist = { elsatraController.ConnectionInfo.PSObject };
			var result = powerShellAccessor.InvokeScript(powershellCommand, arglist);

			// The result is returned exactly as the accessor gave it, which may be null or empty.
			return result;
		}

		/// <summary>
		/// Populate the vservers and nodes. InitializeVServer calls out to the data backend to search for controllers, therefore
		/// we are unable to mock in testing. Seperating the initialization of the admin vserver @(see PopulateAdminVServer) from the
		/// initialization of the data vservers (this method)
		/// </summary>
		/// <param name="adminVServer">the admin vserver to enumerate</param>
		/// <param name="controllers">the controllers (one due to recursion) to which we add the currently enumerated vservers and nodes</param>
		internal void PopulateVServers(ElsatraAdminVServer adminVServer, IDictionary<string, ElsatraController> controllers)
		{
			// Set the data for this vserver
			InitializeVServer(adminVServer, controllers);
		}

		/// <summary>
		/// Get the vservers on the admin vserver object
		/// </summary>
		/// <returns></returns>
		private void InitializeVServer(ElsatraAdminVServer adminVServer, IDictionary<string, ElsatraController> controllers)
		{
			logger.Debug("InitializeVServer (start): " + adminVServer);

			// The serial number is logged before any vserver query runs.
			LogSerialNumber(adminVServer);

			// This connection object is both the query target and the source that each data
			// vserver's connection is cloned from below.
			var psobj = adminVServer.ConnectionInfo.PSObject;

			// The template limits Get-NcVserver to the listed attributes.
			// Initialize-NcObjectProperty adds an aggregate list, so each aggregate's name and
			// available size come back as well; every attribute read in the loop is among these.
			var scriptText = @"$template = Get-NcVserver -Template -Controller $args[0]
                              $template.VserverType = """"
                              $template.RootVolume = """"
                              $template.RootVolumeAggregate = """"
                              $template.SnapshotPolicy = """"
                              $template.Uuid = """"
                              $template.VserverName = """"
                              $template.AllowedProtocols = """"
                              $template.State = """"
                              Initialize-NcObjectProperty $template VserverAggrInfoList 1
                              Get-NcVserver -Attributes $template -Controller $args[0]";

			var arglist = new List<object>();
			arglist.Add(psobj);

			var results = powerShellAccessor.InvokeScript(scriptText, arglist.ToArray<object>());

			// When there are no results, adminVServer, its data vservers and the controllers
			// dictionary are all left untouched, and no stale entries are purged.
			if (results == null || results.Count == 0) return;

			// Collect the data vservers found so that stale (deleted) data vservers can be purged.
			var vservers = new HashSet<ElsatraDataVServer>();

			// Each result is one vserver in the cluster, whatever its type.
			foreach (var res in results)
			{
				// Collect the attributes from Automation
				string name = (string)res.Properties["VserverName"].Value ?? "";
				// Null attributes become "", so the type checks below never compare against null.
				string type = (string)res.Properties["VserverType"].Value ?? "";
				string id = (string)res.Properties["Uuid"].Value ?? "";

				// Cluster and data vservers become ElsatraDataVServer objects; the admin entry
				// updates adminVServer in place; node entries become node vservers keyed by Id.
				// Other types are ignored.
				if ("cluster".Equals(type) || "data".Equals(type))
				{
					string rootVolumeName = (string)res.Properties["RootVolume"].Value ?? "";
					string rootVolumeAggregateName = (string)res.Properties["RootVolumeAggregate"].Value ?? "";
					string snapshotPolicy = (string)res.Properties["SnapshotPolicy"].Value ?? "";
					// Enum.Parse ignores case here. A state string that matches no member, or a
					// null one, throws out of this method.
					var state = (ElsatraDataVServer.States)Enum.Parse(typeof(ElsatraDataVServer.States), (string)res.Properties["State"].Value, true);

					// CLONE the admin vserver connection info and set the name of the vserver to be passed to 
					// the data vserver.
					var psclone = psobj.GetType().GetMethod("GetMemberwiseClone").Invoke(psobj, null);
					// GetMemberwiseClone is called by reflection, so the data vserver's name is
					// set on a separate copy instead of on adminVServer's own connection object.
					psclone.GetType().GetProperty("Vserver").SetValue(psclone, name, null);

					// The new connection info starts from the admin's info, then has its PSObject
					// replaced by the scoped clone.
					var vserver = new ElsatraDataVServer(new ElsatraConnectionInfo(adminVServer.ConnectionInfo)
					{
						PSObject = psclone
					}, name, id, rootVolumeName, rootVolumeAggregateName, snapshotPolicy, state);

					// stub the authenticated flag
					vserver.Authenticated = adminVServer.Authenticated;

					if (res.Properties["AllowedProtocols"].Value != null)
					{
						// AllowedProtocols arrives as a string[] and is copied into a set, so
						// duplicate entries collapse.
						var allowedProtocols = new HashSet<String>((string[])res.Properties["AllowedProtocols"].Value);
						vserver.AllowedProtocols = allowedProtocols;
					}

					if (res.Properties["VserverAggrInfoList"].Value != null)
					{
						var vserverAggrInfoList = new List<object>((object[])res.Properties["VserverAggrInfoList"].Value);
						foreach (var vserverAggrInfo in vserverAggrInfoList)
						{
							// AggrName and AggrAvailsize are read by reflection, the size as a
							// long. A repeated aggregate name overwrites the earlier entry.
							var aggregateName = (string)vserverAggrInfo.GetType().GetProperty("AggrName").GetValue(vserverAggrInfo, null);
							var availableSize = (long)vserverAggrInfo.GetType().GetProperty("AggrAvailsize").GetValue(vserverAggrInfo, null);
							var aggregate = new ElsatraAggregate(aggregateName, availableSize);
							vserver.Aggregates[aggregateName] = aggregate;
						}
					}

					// The data-vserver overload of InitializeVServer returns at once for any
					// vserver that has AdminVServer set.
					vserver.AdminVServer = adminVServer;

					vservers.Add(vserver);
				}
				else if ("admin".Equals(type))
				{
					// update the admin vserver with the licenses, id and name
					GetLicenses(adminVServer);
					// GetId returns null when Get-NcCluster produces nothing, so the admin's Id
					// can be set to null here.
					adminVServer.Id = GetId(adminVServer);
					adminVServer.Name = name;
				}
				else if ("node".Equals(type))
				{
					// create the node vserver with name, id, model and version
					string model = GetModel(adminVServer, name);
					// Each node costs one extra Get-NcNodeInfo call. The node shares the admin's
					// connection info without cloning it.
					var node = new ElsatraNodeVServer(adminVServer.ConnectionInfo, name, id, model);
					node.Version = adminVServer.Version;
					node.Authenticated = adminVServer.Authenticated;
					// Nodes are keyed by UUID, so a repeated discovery overwrites existing entries
					// instead of adding duplicates.
					adminVServer.NodeVServers[node.Id] = node;
				}
			}

			// remove any deleted data vservers
			foreach (var name in adminVServer.DataVServers.Keys.ToList())
			{
				// A name left from an earlier run but missing from this listing is dropped from
				// controllers by its Id and from DataVServers by name. Taking ToList of the keys
				// above allows removal while looping.
				var vserver = vservers.FirstOrDefault(x => x.Name == name);
				if (vserver == null)
				{
					controllers.Remove(adminVServer.DataVServers[name].Id);
					adminVServer.DataVServers.Remove(name);
				}
			}

			// There is one event and one builder per discovered data vserver, and the two arrays
			// are index-aligned, so threads[i] signals threadEvents[i].
			var threadEvents = new ManualResetEvent[vservers.Count];
			var threads = new ControllerBuilderThread[vservers.Count];

			for (int i = 0; i < vservers.Count; i++)
			{
				var vserver = vservers.ElementAt(i);

				threadEvents[i] = new ManualResetEvent(false);
				threads[i] = new ControllerBuilderThread(this, vserver, controllers, threadEvents[i]);

				// Because the loop below blocks until every event is set, each
				// ControllerBuilderThread has to set its event, or this method never returns.
				ThreadPool.QueueUserWorkItem(threads[i].ThreadPoolCallback);
			}

			foreach (var waitHandle in threadEvents)
			{
				// The handles are waited on one at a time, so the loop ends only once the slowest
				// builder has finished.
				waitHandle.WaitOne();
			}

			// Merging happens on the calling thread after all builders are done. A builder whose
			// Controller is null leaves that vserver out of both maps for this pass.
			foreach (var thread in threads)
			{
				if (thread.Controller != null)
				{
					controllers[thread.Controller.Id] = thread.Controller;
					// Data vservers are keyed by Name in DataVServers but by Id in controllers.
					adminVServer.DataVServers[thread.Controller.Name] = (ElsatraDataVServer)thread.Controller;
				}
			}

			logger.Debug("InitializeVServer (end): " + adminVServer);
		}

		/// <summary>
		/// Refreshes one data vserver reached through its own connection. It overwrites the name,
		/// UUID, root volume, snapshot policy, state, protocols and aggregates from the first
		/// Get-NcVserver result, then registers the vserver in controllers under that UUID.
		/// </summary>
		private void InitializeVServer(ElsatraDataVServer dataVServer, IDictionary<string, ElsatraController> controllers)
		{
			// Data vservers discovered from an admin vserver cluster discovery will already have the admin vserver.
			// Skip them and avoid putting multiple instances of the same controller into the controllers collection
			if (dataVServer.AdminVServer != null)
			{
				logger.Debug("We already have this data vserver due to connecting to the cluster management LIF... returning.");
				return;
			}

			logger.Debug("InitializeVServer (start): " + dataVServer);

			// This uses the same attribute template as the admin query, without VserverType. Only
			// the first result is used.
			var scriptText = @"$template = Get-NcVserver -Template -Controller $args[0]
                              $template.RootVolume = """"
                              $template.RootVolumeAggregate = """"
                              $template.SnapshotPolicy = """"
                              $template.Uuid = """"
                              $template.VserverName = """"
                              $template.AllowedProtocols = """"
                              $template.State = """"
                              Initialize-NcObjectProperty $template VserverAggrInfoList 1
                              Get-NcVserver -Attributes $template -Controller $args[0]";

			var arglist = new List<object>();
			arglist.Add(dataVServer.ConnectionInfo.PSObject);

			var results = powerShellAccessor.InvokeScript(scriptText, arglist.ToArray<object>());

			// With no results, the object keeps its old values and is not added to controllers.
			if (results == null || results.Count == 0) return;

			var res = results.First();

            // These casts store null when an attribute is missing, whereas the admin path
            // substitutes "".
            dataVServer.Name = (string)res.Properties["VserverName"].Value;
            dataVServer.Id = (string)res.Properties["Uuid"].Value;
            dataVServer.RootVolumeName = (string)res.Properties["RootVolume"].Value;
            dataVServer.RootVolumeAggregateName = (string)res.Properties["RootVolumeAggregate"].Value;
            dataVServer.SnapshotPolicy = (string)res.Properties["SnapshotPolicy"].Value;
            dataVServer.State = (ElsatraDataVServer.States)Enum.Parse(typeof(ElsatraDataVServer.States), (string)res.Properties["State"].Value, true);

			if (res.Properties["AllowedProtocols"].Value != null)
			{
				var protocols = new HashSet<String>((string[])res.Properties["AllowedProtocols"].Value);
				dataVServer.AllowedProtocols = protocols;
			}

			if (res.Properties["VserverAggrInfoList"].Value != null)
			{
                // Aggregates are cleared only when a new list came back, so a missing list keeps
                // the entries that were already there.
                dataVServer.Aggregates.Clear();
				var vserverAggrInfoList = new List<object>((object[])res.Properties["VserverAggrInfoList"].Value);
				foreach (var vserverAggrInfo in vserverAggrInfoList)
				{
					var aggregateName = (string)vserverAggrInfo.GetType().GetProperty("AggrName").GetValue(vserverAggrInfo, null);
					var availableSize = (long)vserverAggrInfo.GetType().GetProperty("AggrAvailsize").GetValue(vserverAggrInfo, null);
					var aggregate = new ElsatraAggregate(aggregateName, availableSize);
					dataVServer.Aggregates[aggregateName] = aggregate;
				}
			}

			// The vserver is registered under the UUID just read, replacing any controller already
			// stored under that key.
			controllers[dataVServer.Id] = dataVServer;

            logger.Debug("InitializeVServer (end): " + dataVServer);
		}

		/// <summary>
		/// Returns the cluster UUID from Get-NcCluster: "" when the property is null, and null when
		/// the cmdlet returns nothing. -ErrorAction Stop turns a cmdlet error into a terminating
		/// one.
		/// </summary>
		private string GetId(ElsatraAdminVServer adminVServer)
		{
			var scriptText = @"Get-NcCluster -Controller $args[0] -ErrorAction Stop -ZapiRetryCount 3";

			var arglist = new List<object>();
			arglist.Add(adminVServer.ConnectionInfo.PSObject);

			var results = powerShellAccessor.InvokeScript(scriptText, arglist.ToArray<object>());

			if (results == null || results.Count == 0) return null;

			var res = results.First();
			var id = (string)res.Properties["ClusterUuid"].Value ?? "";

			return id;
		}

		/// <summary>
		/// Looks up one node's SystemModel by name, with the node name passed as $args[1]. Returns
		/// null when nothing comes back and "" when the property is null.
		/// </summary>
		private string GetModel(ElsatraAdminVServer adminVServer, string nodeName)
		{
			var scriptText = @"Get-NcNodeInfo -Controller $args[0] -Name $args[1] -ZapiRetryCount 3";

			var arglist = new List<object>();
			arglist.Add(adminVServer.ConnectionInfo.PSObject);
			arglist.Add(nodeName);

			var results = powerShellAccessor.InvokeScript(scriptText, arglist.ToArray<object>());

			if (results == null || results.Count == 0) return null;

			var res = results.First();
			string modelNumber = (string)res.Properties["SystemModel"].Value ?? "";

			return modelNumber;
		}

		#endregion

		#region Volumes

		/// <summary>
		/// Create a volume on the filer
		/// </summary>
		internal void CreateVolume(ElsatraFiler filer, string name, string aggregate, string size, string spaceReserve)
		{
			logger.DebugFormat("CreateVolume (filer) {0}, {1}, {2}, {3}", name, aggregate, size, spaceReserve);

			// Backing up a filer which has been modified by the VFiler wizard
			object psobj = filer.ConnectionInfo.PSObject;
			// For a vfiler that has a physical filer, the volume is created through the physical
			// filer's connection.
			if (filer is ElsatraVFiler && ((ElsatraVFiler)filer).PhysicalFiler != null)
			{
				var vFiler = (ElsatraVFiler)filer;
				psobj = vFiler.PhysicalFiler.ConnectionInfo.PSObject;
			}

			string scriptText = "New-NaVol -Controller $args[0] -Name $args[1] -Aggregate $args[2] -Size $args[3] -SpaceReserve $args[4] -ErrorAction Stop";

			// A null spaceReserve defaults to "volume". The size string is passed through
			// unchanged.
			object[] arglist = { psobj, name, aggregate, size, spaceReserve ?? "volume" };

			powerShellAccessor.InvokeScript(scriptText, arglist);

			// Set-NaQtree targets the new volume's root path, so it has to run after New-NaVol.
			scriptText = "Set-NaQtree -Controller $args[0] -Path $args[1] -SecurityStyle unix -ErrorAction Stop";

			// The path is "/vol/" plus the name; for example, volume "backup1" gives
			// "/vol/backup1", which is set to the unix security style.
			arglist = new object[] { psobj, "/vol/" + name };

			powerShellAccessor.InvokeScript(scriptText, arglist);
		}

		/// <summary>
		/// Create a volume on the vserver
		/// </summary>
		internal void CreateVolume(ElsatraDataVServer dataVServer, string name, string aggregate, string size, string spaceReserve)
		{
			logger.DebugFormat("CreateVolume (data vserver) {0}, {1}, {2}, {3}", name, aggregate, size, spaceReserve);

			// A single call sets the security style, junction path and snapshot policy, so no
			// separate qtree step is needed.
			var scriptText = "New-NcVol -Controller $args[0] -Name $args[1] -Aggregate $args[2] -Size $args[3] -SpaceReserve $args[4] -SecurityStyle unix -JunctionPath $args[5] -SnapshotPolicy $args[6] -ErrorAction Stop -ZapiRetryCount 3";

			// The junction path is "/" plus the name, so "backup1" is mounted at "/backup1". The
			// snapshot policy is fixed at "none", and a null spaceReserve defaults to "volume".
			object[] arglist = { dataVServer.ConnectionInfo.PSObject, name, aggregate, size, spaceReserve ?? "volume", "/" + name, "none" };

			powerShellAccessor.InvokeScript(scriptText, arglist);
		}

		#endregion

		#region Volume Options
		/// <summary>
		/// Logs the message locally at Info level, then sends an EMS autosupport event over the
		/// filer's own connection, with no vfiler redirect. Any exception from the EMS call is
		/// caught and discarded.
		/// </summary>
		internal void LogToEms(ElsatraFiler filer, string message, int emsLogLevel, string application, string version)
		{
			logger.InfoFormat("EMS {0}: {1}", emsLogLevel.ToString(), message);

			// "unknown" is sent when the host name can't be read; that failure is only logged as a
			// warning.
			var computerName = "unknown";
			try
			{
				computerName = System.Net.Dns.GetHostName();
			}
			catch (Exception ex)
			{
				logger.Warn("LogToEms: exception getting hostname", ex);
			}

			try
			{
				string scriptText = "Invoke-NaEmsAutosupportLog -EventId 0 -Controller $args[0] -ComputerName $args[1] -EventDescription $args[2] -AppVersion $args[3] -LogLevel $args[4] -EventSource $args[5] -Category $args[6] -ErrorAction Stop";

				// The event's log level is the constant 2, while emsLogLevel is sent as the
				// category text.
				object[] arglist = { filer.ConnectionInfo.PSObject, computerName, message, version, 2, application, emsLogLevel.ToString() };

				powerShellAccessor.InvokeScript(scriptText, arglist);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Works like the filer overload, but also names the home node through -Node. It passes
		/// emsLogLevel both as the log level and, as text, as the category, and it logs failures at
		/// error level.
		/// </summary>
		internal void LogToEms(ElsatraAdminVServer adminVServer, string message, int emsLogLevel, string application, string version, string homeNodeName)
		{
			logger.InfoFormat("EMS {0} {1}: {2}", homeNodeName, emsLogLevel.ToString(), message);

			var computerName = "unknown";
			try
			{
				computerName = System.Net.Dns.GetHostName();
			}
			catch (Exception ex)
			{
				logger.Warn("LogToEms: exception getting hostname", ex);
			}

			try
			{
				// while we do not want to throw if the ems call fails, we do want to log the occurance
				string scriptText = "Invoke-NcEmsAutosupportLog -EventId 0 -Controller $args[0] -ComputerName $args[1] -EventDescription $args[2] -AppVersion $args[3] -LogLevel $args[4] -EventSource $args[5] -Node $args[6] -Category $args[7] " +
					" -ErrorAction Stop -ZapiRetryCount 3";

				object[] arglist = { adminVServer.ConnectionInfo.PSObject, computerName, message, version, emsLogLevel, application, homeNodeName, emsLogLevel.ToString() };

				powerShellAccessor.InvokeScript(scriptText, arglist);
			}
			catch (Exception ex)
			{
				logger.Error("Failed to invoke ems autosupport log", ex);
			}
		}

		/// <summary>
		/// Makes one Set-NaVolOption call per entry, in the Hashtable's enumeration order. Keys
		/// must be strings or the foreach cast throws, and an empty table makes no calls.
		/// </summary>
		internal void SetVolumeOptions(ElsatraFiler filer, string volumeName, Hashtable volumeOptions)
		{
			logger.DebugFormat("SetVolumeOptions {0}", volumeName);

			// Backing up a filer which has been modified by the VFiler wizard
			object psobj = filer.ConnectionInfo.PSObject;
			// A vfiler that has a physical filer is configured through that filer's connection.
			if (filer is ElsatraVFiler && ((ElsatraVFiler)filer).PhysicalFiler != null)
			{
				var vFiler = (ElsatraVFiler)filer;
				psobj = vFiler.PhysicalFiler.ConnectionInfo.PSObject;
			}

			var scriptText = "Set-NaVolOption -Controller $args[0] -Name $args[1] -Key $args[2] -Value $args[3] -ErrorAction Stop";

			foreach (string key in volumeOptions.Keys)
			{
				// Option values are passed exactly as stored in the table, without conversion.
				object[] arglist = { psobj, volumeName, key, volumeOptions[key] };

				powerShellAccessor.InvokeScript(scriptText, arglist);
			}
		}

		/// <summary>
		/// Does the same work through Set-NcVolOption with retries, skipping the "nosnap" key.
		/// </summary>
		internal void SetVolumeOptions(ElsatraDataVServer dataVServer, string volumeName, Hashtable volumeOptions)
		{
			logger.DebugFormat("SetVolumeOptions {0}", volumeName);

			var scriptText = "Set-NcVolOption -Controller $args[0] -Name $args[1] -Key $args[2] -Value $args[3] -ErrorAction Stop -ZapiRetryCount 3";

			foreach (string key in volumeOptions.Keys)
			{
				// skip preset for 8.1 match
				if ("nosnap".Equals(key)) continue;

				object[] arglist = { dataVServer.ConnectionInfo.PSObject, volumeName, key, volumeOptions[key] };

				powerShellAccessor.InvokeScript(scriptText, arglist);
			}
		}
		#endregion

		#region Snapshot

		/// <summary>
		/// Sets the snapshot reserve percentage through -TargetName, using the physical filer's
		/// connection for a vfiler that has one.
		/// </summary>
		internal void SetVolumeSnapReserve(ElsatraFiler filer, string volumeName, int snapReserve)
		{
			logger.DebugFormat("SetVolumeSnapReserve {0}, {1}", volumeName, snapReserve);

			// Backing up a filer which has been modified by the VFiler wizard
			object psobj = filer.ConnectionInfo.PSObject;
			if (filer is ElsatraVFiler && ((ElsatraVFiler)filer).PhysicalFiler != null)
			{
				var vFiler = (ElsatraVFiler)filer;
				psobj = vFiler.PhysicalFiler.ConnectionInfo.PSObject;
			}

			var scriptText = "Set-NaSnapshotReserve -Controller $args[0] -TargetName $args[1] -Percentage $args[2] -ErrorAction Stop";

			object[] arglist = { psobj, volumeName, snapReserve };

			powerShellAccessor.InvokeScript(scriptText, arglist);
		}

		/// <summary>
		/// The NMSDK defines Snapshot Reserve on Volume in Set-NcSnapshotReserve (the name inherited from 7-Mode CLI syntax).
		/// </summary>
		internal void SetVolumeSnapReserve(ElsatraDataVServer dataVServer, string volumeName, int snapReserve)
		{
			logger.DebugFormat("SetVolumeSnapReserve {0}, {1}", volumeName, snapReserve);

			// The Nc cmdlet names the volume with -Volume instead of -TargetName.
			var scriptText = "Set-NcSnapshotReserve -Controller $args[0] -Volume $args[1] -Percentage $args[2] -ErrorAction Stop -ZapiRetryCount 3";

			object[] arglist = { dataVServer.ConnectionInfo.PSObject, volumeName, snapReserve };

			powerShellAccessor.InvokeScript(scriptText, arglist);
		}

		/// <summary>
		/// The -Enabled switch always turns autosize on. The increment and maximum sizes are passed
		/// as the strings given, and a vfiler that has a physical filer is reached through that
		/// filer.
		/// </summary>
		internal void SetVolumeAutosize(ElsatraFiler filer, string volumeName, string incrementSize, string maximumSize)
		{
			logger.DebugFormat("SetVolumeAutosize {0}, {1}, {2}", volumeName, incrementSize, maximumSize);

			// Backing up a filer which has been modified by the VFiler wizard
			object psobj = filer.ConnectionInfo.PSObject;
			if (filer is ElsatraVFiler && ((ElsatraVFiler)filer).PhysicalFiler != null)
			{
				var vFiler = (ElsatraVFiler)filer;
				psobj = vFiler.PhysicalFiler.ConnectionInfo.PSObject;
			}

			var scriptText = "Set-NaVolAutosize -Controller $args[0] -Name $args[1] -Enabled -IncrementSize $args[2] -MaximumSize $args[3] -ErrorAction Stop";

			object[] arglist = { psobj, volumeName, incrementSize, maximumSize };

			powerShellAccessor.InvokeScript(scriptText, arglist);
		}

		internal void SetVolumeAutosize(ElsatraDataVServer dataVServer, string volumeName, string incrementSize, string maximumSize)
		{
			logger.DebugFormat("SetVolumeAutosize {0}, {1}, {2}", volumeName, incrementSize, maximumSize);

			// Like the filer overload, this always enables autosize, and it adds three retries.
			var scriptText = "Set-NcVolAutosize -Controller $args[0] -Name $args[1] -Enabled -IncrementSize $args[2] -MaximumSize $args[3] -ErrorAction Stop -ZapiRetryCount 3";

			object[] arglist = { dataVServer.ConnectionInfo.PSObject, volumeName, incrementSize, maximumSize };

			powerShellAccessor.InvokeScript(scriptText, arglist);
		}
		#endregion
	}
}
