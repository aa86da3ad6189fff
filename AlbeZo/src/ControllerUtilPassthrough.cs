/*
 * Exposes storage operations (volumes, LUNs, igroups, iSCSI, SIS, files and directories, exports,
 * unix users and groups, EMS logging) to callers that hold a toolkit controller as a plain object.
 * Each public operation that takes a controller first converts it with GetElsatraController into a
 * newly built ElsatraDataController. It then checks whether that model is an ElsatraFiler and
 * casts to either ElsatraFiler or ElsatraDataVServer to pick the matching ControllerUtil overload.
 * No model is kept between calls, so query methods populate the fresh model and read the
 * collection back from it. The only shared state is the ControllerUtil built in the constructor.
 * Some operations exist on one side only; on the other side they throw, do nothing, or return an
 * empty result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlbeZo.data;
using log4net;

namespace AlbeZo
{
	/// <summary>
	/// Adapts toolkit controller objects, passed as plain objects and read by reflection, to the
	/// ElsatraDataController model. Each call then dispatches to the classic (ElsatraFiler) or clustered
	/// (ElsatraDataVServer) overload of ControllerUtil.
	/// </summary>
	public class ControllerUtilPassthrough
	{
		/// <summary>
		/// Single ControllerUtil used by every call on this instance; it carries the preferences
		/// and PowerShell accessor fixed at construction.
		/// </summary>
		private readonly ControllerUtil controllerUtil;
		/// <summary>
		/// Static logger, used only for debug traces in the two home-node lookups and in SisClone.
		/// </summary>
		private static readonly ILog logger = AlbeZoLogManager.GetLogger(typeof(ControllerUtilPassthrough));

		/// <summary>
		/// The accessor goes straight to ControllerUtil.CreateControllerUtil together with a new
		/// OfftapPreferences, so each passthrough instance gets its own preferences object.
		/// </summary>
		public ControllerUtilPassthrough(IPowerShellAccessor powerShellAccessor)
		{
			controllerUtil = ControllerUtil.CreateControllerUtil(new OfftapPreferences(), powerShellAccessor);
		}

		/// <summary>
		/// Finds a volume's home node in two lookups. It loads the named volume shallowly
		/// (deep=false) to learn its containing aggregate, then loads that aggregate and reads its
		/// HomeNodeName. For example, volume vol1 in aggregate aggr2 homed on node n1 yields "n1".
		/// Returns null when the model is not an ElsatraDataVServer, when the volume is absent
		/// after population, or when its aggregate is absent.
		/// </summary>
		public string GetHomeNodeNameFromVolume(object controller, string volumeName)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			// Only clustered models are looked up here; filers and a null model fall through to
			// the null return.
			if (elsatraController is ElsatraDataVServer)
			{
				var elsatraDataVServer = (ElsatraDataVServer) elsatraController;

				// Population fills Volumes on this freshly built model, and the ContainsKey check
				// below turns an unknown name into a null result instead of a failed lookup.
				controllerUtil.PopulateVolumes(elsatraDataVServer, volumeName, false);

				if (elsatraDataVServer.Volumes.ContainsKey(volumeName))
				{
					ElsatraVolume elsatraVolume = elsatraDataVServer.Volumes[volumeName];
					string aggregateName = elsatraVolume.ContainingAggregateName;

					// The aggregate name comes from the volume just loaded, so this step depends
					// on the volume population above.
					controllerUtil.PopulateAggregates(elsatraDataVServer, aggregateName);

					if (elsatraDataVServer.Aggregates.ContainsKey(aggregateName))
					{
						ElsatraAggregate elsatraAggregate = elsatraDataVServer.Aggregates[aggregateName];
						// The volume is logged through its own ToString, not by name.
						logger.DebugFormat("GetHomeNodeName {0} returning {1}", elsatraVolume, elsatraAggregate.HomeNodeName);
						return elsatraAggregate.HomeNodeName;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same as the second half of GetHomeNodeNameFromVolume, starting from a known aggregate
		/// name; returns null for non-clustered models or an aggregate that population did not add.
		/// </summary>
		public string GetHomeNodeNameFromAggr(object controller, string aggrName)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraDataVServer)
			{
				var elsatraDataVServer = (ElsatraDataVServer)elsatraController;
				controllerUtil.PopulateAggregates(elsatraDataVServer, aggrName);
				if (elsatraDataVServer.Aggregates.ContainsKey(aggrName))
				{
					ElsatraAggregate elsatraAggregate = elsatraDataVServer.Aggregates[aggrName];
					logger.DebugFormat("GetHomeNodeName {0} returning {1}", aggrName, elsatraAggregate.HomeNodeName);
					return elsatraAggregate.HomeNodeName;
				}
			}
			return null;
		}

		/// <summary>
		/// Logs with no node name.
		/// </summary>
		public void LogToEms(object controller, string message, int emsLogLevel, string application, string version)
		{
			LogToEms(controller, message, emsLogLevel, application, version, null);
		}

		/// <summary>
		/// Filers log through ControllerUtil directly, and nodeName is not forwarded on that path.
		/// Clustered models log through their AdminVServer, which GetElsatraController sets only
		/// for VSERVER_TUNNEL connections; when AdminVServer is null the message is dropped without
		/// error.
		/// </summary>
		public void LogToEms(object controller, string message, int emsLogLevel, string application, string version, string nodeName)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.LogToEms((ElsatraFiler)elsatraController, message, emsLogLevel, application, version);
			}
			else
			{
				// Any non-ElsatraFiler is cast to ElsatraDataVServer here. If GetElsatraController returned
				// null, this cast yields null and the next line throws NullReferenceException.
				var elsatraDataVServer = (ElsatraDataVServer)elsatraController;
				if (elsatraDataVServer.AdminVServer != null)
					controllerUtil.LogToEms(elsatraDataVServer.AdminVServer, message, emsLogLevel, application, version, nodeName);
			}
		}

		/// <summary>
		/// Dispatch shape shared by most operations below: anything that is not an ElsatraFiler
		/// goes to the ElsatraDataVServer overload. That includes a null model from
		/// GetElsatraController, which the cast passes on as null.
		/// </summary>
		public void CreateVolume(object controller, string name, string aggregate, string size, string spaceReserve)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.CreateVolume((ElsatraFiler)elsatraController, name, aggregate, size, spaceReserve);
			}
			else
			{
				controllerUtil.CreateVolume((ElsatraDataVServer)elsatraController, name, aggregate, size, spaceReserve);
			}
		}

		public void SetVolumeOptions(object controller, string volumeName, Hashtable volumeOptions)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.SetVolumeOptions((ElsatraFiler) elsatraController, volumeName, volumeOptions);
			}
			else
			{
				controllerUtil.SetVolumeOptions((ElsatraDataVServer) elsatraController, volumeName, volumeOptions);
			}
		}

		public void SetVolumeSnapReserve(object controller, string volumeName, int snapReserve)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.SetVolumeSnapReserve((ElsatraFiler)elsatraController, volumeName, snapReserve);
			}
			else
			{
				controllerUtil.SetVolumeSnapReserve((ElsatraDataVServer)elsatraController, volumeName, snapReserve);
			}
		}

		public void SetVolumeAutosize(object controller, string volumeName, string incrementSize, string maximumSize)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.SetVolumeAutosize((ElsatraFiler)elsatraController, volumeName, incrementSize, maximumSize);
			}
			else
			{
				controllerUtil.SetVolumeAutosize((ElsatraDataVServer)elsatraController, volumeName, incrementSize, maximumSize);
			}
		}

		/// <summary>
		/// Filer-only. Clustered models, and a null model, raise NotSupportedException before
		/// anything is sent.
		/// </summary>
		public void AddToVFiler(object controller, string vfilerName, string volumeName)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.AddToVFiler((ElsatraFiler)elsatraController, vfilerName, volumeName);
			}
			else
			{
				throw new NotSupportedException("Cannot add to vfiler for cluster-mode");
			}
		}

		/// <summary>
		/// Returns the string produced by whichever ControllerUtil overload handles the new
		/// snapshot.
		/// </summary>
		public string CreateSnapshot(object controller, string parentVolumeName, string snapshotName)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				return controllerUtil.CreateSnapshot((ElsatraFiler)elsatraController, parentVolumeName, snapshotName);
			}
			return controllerUtil.CreateSnapshot((ElsatraDataVServer)elsatraController, parentVolumeName, snapshotName);
		}

		public void CreateVolumeClones(object controller, string parentVolumeName, string snapshotName, string spaceReserve, List<string> cloneNames)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.CreateVolumeClones((ElsatraFiler) elsatraController, parentVolumeName, snapshotName, spaceReserve, cloneNames);
			}
			else
			{
				controllerUtil.CreateVolumeClones((ElsatraDataVServer) elsatraController, parentVolumeName, snapshotName, spaceReserve, cloneNames);
			}
		}

		public void ExportVolume(object controller, string volumeName, string[] hosts)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.ExportVolume((ElsatraFiler)elsatraController, volumeName, hosts);
			}
			else
			{
				controllerUtil.ExportVolume((ElsatraDataVServer)elsatraController, volumeName, hosts);
			}
		}

		public void OfflineVolume(object controller, string volumeName)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.OfflineVolume((ElsatraFiler)elsatraController, volumeName);
			}
			else
			{
				controllerUtil.OfflineVolume((ElsatraDataVServer)elsatraController, volumeName);
			}
		}

		/// <summary>
		/// Keeps the parent volume: destroyParentIfLastClone is false.
		/// </summary>
		public void DestroyVolume(object controller, string volumeName)
		{
			DestroyVolume(controller, volumeName, false);
		}

		public void DestroyVolume(object controller, string volumeName, bool destroyParentIfLastClone)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.DestroyVolume((ElsatraFiler)elsatraController, volumeName, destroyParentIfLastClone);
			}
			else
			{
				controllerUtil.DestroyVolume((ElsatraDataVServer)elsatraController, volumeName, destroyParentIfLastClone);
			}
		}

		/// <summary>
		/// Populates LUNs with the same arguments on both paths (null filter, true) and returns the
		/// fresh model's Luns. Each call therefore queries the controller again rather than reading
		/// cached data.
		/// </summary>
		public IDictionary<string, ElsatraLun> GetLuns(object controller)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.PopulateLuns((ElsatraFiler)elsatraController, null, true);
				return elsatraController.Luns;
			}
			controllerUtil.PopulateLuns((ElsatraDataVServer)elsatraController, null, true);
			return elsatraController.Luns;
		}

		public void OfflineLun(object controller, string lunPath)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.OfflineLun((ElsatraFiler) elsatraController, lunPath);
			}
			else
			{
				controllerUtil.OfflineLun((ElsatraDataVServer) elsatraController, lunPath);
			}
		}

		public void DestroyLun(object controller, string lunPath)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.DestroyLun((ElsatraFiler) elsatraController, lunPath);
			}
			else
			{
				controllerUtil.DestroyLun((ElsatraDataVServer) elsatraController, lunPath);
			}
		}

		/// <summary>
		/// Both branches only populate; the Interfaces collection is read once after the if/else
		/// from whichever model was filled.
		/// </summary>
		public IDictionary<string, ElsatraInterface> GetInterfaces(object controller)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.PopulateInterfaces((ElsatraFiler) elsatraController);
			}
			else
			{
				controllerUtil.PopulateInterfaces((ElsatraDataVServer) elsatraController);
			}
			return elsatraController.Interfaces;
		}

		/// <summary>
		/// Clustered-only query; any other model, including null, throws NotImplementedException.
		/// </summary>
		public Dictionary<string, ElsatraUnixGroup> GetUnixGroups(object controller)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraDataVServer)
			{
				return controllerUtil.GetUnixGroups((ElsatraDataVServer) elsatraController);
			}
			throw new NotImplementedException("Getting unix groups is not supported on 7-mode");
		}

		/// <summary>
		/// Clustered-only, like GetUnixGroups; other models throw.
		/// </summary>
		public Dictionary<string, ElsatraUnixUser> GetUnixUsers(object controller)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraDataVServer)
			{
				return controllerUtil.GetUnixUsers((ElsatraDataVServer)elsatraController);
			}
			throw new NotImplementedException("Getting unix users is not supported on 7-mode");
		}

		/// <summary>
		/// Clustered-only. On any other model the call returns without doing anything and without
		/// an exception, unlike the Get methods, which throw.
		/// </summary>
		public void CreateUnixGroup(object controller, string name, long groupId)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraDataVServer)
			{
				controllerUtil.CreateUnixGroup((ElsatraDataVServer)elsatraController, name, groupId);
			}
		}
		/// <summary>
		/// Same rule as CreateUnixGroup: a no-op unless the model is an ElsatraDataVServer.
		/// </summary>
		public void CreateUnixUser(object controller, string name, long userId, long groupId)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraDataVServer)
			{
				controllerUtil.CreateUnixUser((ElsatraDataVServer)elsatraController, name, userId, groupId);
			}
		}


		/// <summary>
		/// Clustered-only query returning ControllerUtil's set; other models throw
		/// NotImplementedException.
		/// </summary>
		public HashSet<ElsatraExportRule> GetExportRules(object controller)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraDataVServer)
			{
				return controllerUtil.GetExportRules((ElsatraDataVServer)elsatraController);
			}
			throw new NotImplementedException("Getting export rules is not supported on 7-mode");
		}
		/// <summary>
		/// Clustered-only; all rule settings are forwarded unchanged, and any other model throws
		/// NotImplementedException.
		/// </summary>
		public void CreateDefaultExportRule(object controller, string policyName, string protocol, string clientMatch, string roRule, string rwRule, string superUserSecurity, bool allowSetUid, bool allowDeviceCreation)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraDataVServer)
			{
				controllerUtil.CreateDefaultExportRule((ElsatraDataVServer)elsatraController, policyName, protocol, clientMatch, roRule, rwRule, superUserSecurity, allowSetUid, allowDeviceCreation);
			}
			else
			{
				throw new NotImplementedException("Getting export rules is not supported on 7-mode");
			}
		}


		/// <summary>
		/// Filer-only: populates and returns the filer's Exports map. Clustered models, and
		/// unrecognised controller types (null model), get a new empty dictionary instead of an
		/// exception.
		/// </summary>
		public IDictionary<string, string> GetExports(object controller)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				var elsatraFiler = (ElsatraFiler)elsatraController;
				controllerUtil.PopulateExports(elsatraFiler);
				return elsatraFiler.Exports;
			}
			return new Dictionary<string, string>();
		}

		public void CreateDirectory(object controller, string path)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.CreateDirectory((ElsatraFiler) elsatraController, path);
			}
			else
			{
				controllerUtil.CreateDirectory((ElsatraDataVServer) elsatraController, path);
			}
		}

		/// <summary>
		/// Leaves contents in place: includeContents is false.
		/// </summary>
		public void DeleteDirectory(object controller, string path)
		{
			DeleteDirectory(controller, path, false);
		}

		public void DeleteDirectory(object controller, string path, bool includeContents)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.DeleteDirectory((ElsatraFiler)elsatraController, path, includeContents);
			}
			else
			{
				controllerUtil.DeleteDirectory((ElsatraDataVServer)elsatraController, path, includeContents);
			}
		}

		public void DeleteFile(object controller, string filePath)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.DeleteFile((ElsatraFiler)elsatraController, filePath);
			}
			else
			{
				controllerUtil.DeleteFile((ElsatraDataVServer)elsatraController, filePath);
			}
		}

		public void MoveFile(object controller, string sourcePath, string destinationPath)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.MoveFile((ElsatraFiler)elsatraController, sourcePath, destinationPath);
			}
			else
			{
				controllerUtil.MoveFile((ElsatraDataVServer)elsatraController, sourcePath, destinationPath);
			}
		}

		/// <summary>
		/// The filer overload gets snapshotFirst plus two fixed extra arguments (false, 0). The
		/// clustered overload gets only the two paths, so snapshotFirst has no effect there. The
		/// debug line runs before the controller is resolved, so it is written even when resolution
		/// throws.
		/// </summary>
		public long SisClone(object controller, string sourcePath, string destinationPath, bool snapshotFirst)
		{
			logger.DebugFormat("SisClone {0}, {1}, {2}", sourcePath, destinationPath, snapshotFirst);
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				return controllerUtil.SisClone((ElsatraFiler)elsatraController, sourcePath, destinationPath, snapshotFirst, false, 0);
			}
			return controllerUtil.SisClone((ElsatraDataVServer)elsatraController, sourcePath, destinationPath);
		}

		/// <summary>
		/// Uses an empty restricted-network set.
		/// </summary>
		public void NdmpCopy(object controller, string sourcePath, string destinationPath)
		{
			NdmpCopy(controller, sourcePath, destinationPath, new HashSet<string>());
		}

		/// <summary>
		/// restrictedNetworks is forwarded only on the clustered path; the filer overload takes the
		/// two paths alone.
		/// </summary>
		public void NdmpCopy(object controller, string sourcePath, string destinationPath, HashSet<string> restrictedNetworks)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.NdmpCopy((ElsatraFiler) elsatraController, sourcePath, destinationPath);
			}
			else
			{
				controllerUtil.NdmpCopy((ElsatraDataVServer) elsatraController, sourcePath, destinationPath, restrictedNetworks);
			}
		}

		/// <summary>
		/// Populates the named volume, deep when asked, then reads Volumes by index. There is no
		/// ContainsKey guard here, so a name that population did not add reaches the Volumes
		/// indexer as a missing key.
		/// </summary>
		public ElsatraVolume GetVolume(object controller, string volumeName, bool deep=false)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.PopulateVolumes((ElsatraFiler)elsatraController, volumeName, deep);
			}
			else
			{
				controllerUtil.PopulateVolumes((ElsatraDataVServer)elsatraController, volumeName, deep);
			}
			return elsatraController.Volumes[volumeName];
		}

		public void EnableSis(object controller, string volumeName)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.EnableSis((ElsatraFiler) elsatraController, volumeName);
			}
			else
			{
				controllerUtil.EnableSis((ElsatraDataVServer) elsatraController, volumeName);
			}

		}

		public void DisableSis(object controller, string volumeName)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.DisableSis((ElsatraFiler)elsatraController, volumeName);
			}
			else
			{
				controllerUtil.DisableSis((ElsatraDataVServer) elsatraController, volumeName);
			}

		}

		/// <summary>
		/// Starts without a scan.
		/// </summary>
		public void StartSis(object controller, string volumeName)
		{
			StartSis(controller, volumeName, false);
		}

		public void StartSis(object controller, string volumeName, bool scan)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.StartSis((ElsatraFiler) elsatraController, volumeName, scan);
			}
			else
			{
				controllerUtil.StartSis((ElsatraDataVServer) elsatraController, volumeName, scan);
			}

		}

		public void StopSis(object controller, string volumeName)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.StopSis((ElsatraFiler) elsatraController, volumeName);
			}
			else
			{
				controllerUtil.StopSis((ElsatraDataVServer) elsatraController, volumeName);
			}

		}

		public void ResizeVolume(object controller, string volumeName, string size)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.ResizeVolume((ElsatraFiler) elsatraController, volumeName, size);
			}
			else
			{
				controllerUtil.ResizeVolume((ElsatraDataVServer) elsatraController, volumeName, size);
			}
		}

		public void ResizeLun(object controller, string lunPath, string size)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				var elsatraFiler = (ElsatraFiler)elsatraController;
				controllerUtil.ResizeLun(elsatraFiler, lunPath, size);
			}
			else
			{
				var elsatraDataVServer = (ElsatraDataVServer)elsatraController;
				controllerUtil.ResizeLun(elsatraDataVServer, lunPath, size);
			}
		}

		/// <summary>
		/// Converts the number with long.ToString (no group separators) and reuses the string
		/// overload; for example 1073741824 becomes "1073741824".
		/// </summary>
		public void ResizeLun(object controller, string lunPath, long size)
		{
			ResizeLun(controller, lunPath, size.ToString());
		}

		/// <summary>
		/// Returns the ElsatraLun built by the chosen ControllerUtil overload.
		/// </summary>
		public ElsatraLun CreateLun(object controller, string lunPath, string size, string spaceReserve, string type, string comment)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				return controllerUtil.CreateLun((ElsatraFiler) elsatraController, lunPath, size, spaceReserve, type, comment);
			}
			return controllerUtil.CreateLun((ElsatraDataVServer) elsatraController, lunPath, size, spaceReserve, type, comment);
		}

		public void MapLun(object controller, string lunPath, string iGroupName)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.MapLun((ElsatraFiler) elsatraController, lunPath, iGroupName);
			}
			else
			{
				controllerUtil.MapLun((ElsatraDataVServer) elsatraController, lunPath, iGroupName);
			}
		}

		public Dictionary<string, ElsatraIGroup> GetIGroups(object controller)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				return controllerUtil.GetIGroups((ElsatraFiler) elsatraController);
			}
			return controllerUtil.GetIGroups((ElsatraDataVServer) elsatraController);
		}

		/// <summary>
		/// Returns ControllerUtil's string result for the new igroup on either path.
		/// </summary>
		public string CreateIGroup(object controller, string iGroupName, string protocol, string osType, bool useAlua)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				return controllerUtil.CreateIGroup((ElsatraFiler) elsatraController, iGroupName, protocol, osType, useAlua);
			}
			return controllerUtil.CreateIGroup((ElsatraDataVServer) elsatraController, iGroupName, protocol, osType, useAlua);
		}

		public void AddToIGroup(object controller, string iGroupName, string initiator)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				controllerUtil.AddToIGroup((ElsatraFiler) elsatraController, iGroupName, initiator);
			}
			else
			{
				controllerUtil.AddToIGroup((ElsatraDataVServer) elsatraController, iGroupName, initiator);
			}

		}

		public string GetIscsiNodeName(object controller)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				return controllerUtil.GetIscsiNodeName((ElsatraFiler) elsatraController);
			}
			return controllerUtil.GetIscsiNodeName((ElsatraDataVServer) elsatraController);
		}

		public ElsatraLun GetLunFromSerialNumber(object controller, string serial)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				return controllerUtil.GetLunFromSerialNumber((ElsatraFiler)elsatraController, serial);
			}
			return controllerUtil.GetLunFromSerialNumber((ElsatraDataVServer)elsatraController, serial);
		}

		public List<ElsatraIscsiSession> GetIscsiSessions(object controller)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if (elsatraController is ElsatraFiler)
			{
				return controllerUtil.GetIscsiSessions((ElsatraFiler)elsatraController);
			}
			return controllerUtil.GetIscsiSessions((ElsatraDataVServer)elsatraController);
		}

		public void AddInterfacesToIscsiInitiators(object controller, HashSet<string> initiators, HashSet<string> interfaceNames)
		{
			ElsatraDataController elsatraController = GetElsatraController(controller);
			if(elsatraController is ElsatraFiler)
			{
				controllerUtil.AddInterfacesToIscsiInitiators((ElsatraFiler) elsatraController, initiators, interfaceNames);
			}
			else
			{
				controllerUtil.AddInterfacesToIscsiInitiators((ElsatraDataVServer) elsatraController, initiators, interfaceNames);
			}
		}

		/// <summary>
		/// Builds a fresh ElsatraDataController for each call by reflecting over the toolkit object.
		/// It needs Name, Version, GetConnectionType and, for tunnelled connections, Vserver or
		/// Vfiler plus GetMemberwiseClone. It returns null for any type other than NcController or
		/// NaController.
		/// </summary>
		private ElsatraDataController GetElsatraController(object controller)
		{
			// Name and Version are read by reflection and cast to string, and a null value becomes
			// "". A null controller throws at the first GetType. A type without the property makes
			// GetProperty return null, so GetValue throws NullReferenceException.
			string serverName = (string) controller.GetType().GetProperty("Name").GetValue(controller, null) ?? "";
			string version = (string) controller.GetType().GetProperty("Version").GetValue(controller, null) ?? "";

			// Dispatch keys on the runtime type's simple name only, so any class named
			// NcController or NaController takes these branches regardless of namespace.
			string controllerType = controller.GetType().Name;
			// The result of GetConnectionType is turned into text with ToString and compared
			// against fixed names. An unmatched name for a recognised controller type throws
			// NotImplementedException.
			string connectionType = controller.GetType().GetMethod("GetConnectionType").Invoke(controller, null).ToString();

			if (controllerType == "NcController")
			{
				if (connectionType == "CLUSTER")
				{
					// Cluster-admin connections are rejected. Only vserver-scoped connections map
					// to ElsatraDataVServer.
					throw new NotImplementedException("Unsupported connection type");
				}
				if (connectionType == "VSERVER_DIRECT")
				{
					// Direct vserver connection: the controller itself is the data connection,
					// Name names the vserver, and no AdminVServer is set.
					var connectionInfo = new ElsatraConnectionInfo(controller);
					return new ElsatraDataVServer(connectionInfo, serverName, version);
				}
				if (connectionType == "VSERVER_TUNNEL")
				{
					// Tunnelled connection: the data model is named after the Vserver property,
					// while the admin side uses the controller's Name. The target connection info
					// is built from the caller's controller before the clone is made.
					string vserverName = (string) controller.GetType().GetProperty("Vserver").GetValue(controller, null);
					var connectionInfoTarget = new ElsatraConnectionInfo(controller);
					var dataVServer = new ElsatraDataVServer(connectionInfoTarget, vserverName, version);
					// Found by GetMethod without binding flags, so the controller type must expose
					// GetMemberwiseClone publicly. Only the clone has its Vserver set to "".
					object adminController = controller.GetType().GetMethod("GetMemberwiseClone").Invoke(controller, null);
					adminController.GetType().GetProperty("Vserver").SetValue(adminController, "", null);
					var connectionInfoAdmin = new ElsatraConnectionInfo(adminController);
					dataVServer.AdminVServer = new ElsatraAdminVServer(connectionInfoAdmin, serverName, version);
					return dataVServer;
				}
				throw new NotImplementedException("Unknown connection type: " + connectionType);
			}
			if (controllerType == "NaController")
			{
				if (connectionType == "PFILER")
				{
					// Physical filer connection: maps to ElsatraPhysicalFiler with no parent
					// filer.
					var connectionInfo = new ElsatraConnectionInfo(controller);
					return new ElsatraPhysicalFiler(connectionInfo, serverName, version);
				}

				if (connectionType == "VFILER_DIRECT")
				{
					var connectionInfo = new ElsatraConnectionInfo(controller);
					return new ElsatraVFiler(connectionInfo, serverName, version);
				}
				if (connectionType == "VFILER_TUNNEL")
				{
					// Same split as VSERVER_TUNNEL: the vfiler model takes the Vfiler property as
					// its name, and a clone with Vfiler cleared becomes its PhysicalFiler under
					// the controller's Name.
					string vfilerName = (string) controller.GetType().GetProperty("Vfiler").GetValue(controller, null);
					var connectionInfoTarget = new ElsatraConnectionInfo(controller);
					var vFiler = new ElsatraVFiler(connectionInfoTarget, vfilerName, version);
					object pfilerController = controller.GetType().GetMethod("GetMemberwiseClone").Invoke(controller, null);
					pfilerController.GetType().GetProperty("Vfiler").SetValue(pfilerController, "", null);
					var connectionInfoAdmin = new ElsatraConnectionInfo(pfilerController);
					vFiler.PhysicalFiler = new ElsatraPhysicalFiler(connectionInfoAdmin, serverName, version);
					return vFiler;
				}
				throw new NotImplementedException("Unknown connection type: " + connectionType);
			}
			// Any other controller type yields null. Callers that cast rather than type-check pass
			// this null on to the ElsatraDataVServer overloads.
			return null;
		}

		/// <summary>
		/// Delegates straight to ControllerUtil.InvokeSsh; no controller object is involved.
		/// </summary>
		public string InvokeSSH(string address, string username, string password, string command)
		{
			return controllerUtil.InvokeSsh(address, username, password, command);
		}
	}
}
