/*
 * Creates, mounts, clones, unmounts and destroys hypervisor storage repositories that sit on
 * volumes and LUNs of a storage controller. Controller work goes through the Invoker passthrough,
 * and hypervisor work goes through XenAPI static calls on one Session. CreateStorageRepository
 * logs the request and then takes one of two paths. The NFS path creates a volume, exports it and
 * calls SR.create with type nfs. The block path finds or creates an igroup, optionally creates a
 * wrapping volume, creates and maps a LUN, probes for its SCSIid and calls SR.create with
 * lvmoiscsi or lvmohba. Every volume or LUN created is appended to the undo list, so BailOut can
 * remove it before throwing a wrapped exception tagged with an error code. A
 * StorageRepositoryIpHash is kept on the instance to pick controller addresses and count NFS
 * mounts; BuildIpHash must run before MountStorageRepository or the iSCSI target lookup uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Collections;
using System.Net;
using System.IO;
using System.Xml;

using log4net;
using XenAPI;
using Chronophasia;
using Chronophasia.data;
using AlbeZo;
using AlbeZo.data;
using NetApp.Ontapi;
using NetApp.Ontapi.Filer;
using NetApp.Ontapi.Filer.C;
using Quatero.Cmdlets.data;
using Quatero.Cmdlets.spec;

using DataONTAP.PowerShell.SDK;

namespace Quatero.Cmdlets.util {
	/// <summary>
	/// Each instance is bound to one cmdlet, controller and session and keeps per-run state: the
	/// undo list, the cached ipHash and SR list, and HomeNodeName. What one call leaves behind
	/// therefore affects later calls on the same instance.
	/// </summary>
	class StorageRepositoryUtil {
		
		private static ILog logger = CmdletsLogManager.GetLogger(typeof(Quatero.Cmdlets.util.StorageRepositoryUtil));

		/// <summary>
		/// Passed with every EMS event along with Version; Version also opens the provisioning log
		/// line.
		/// </summary>
		public static String ApplicationName = "Virtual Storage Console for Citrix XenServer";
		public static String Version = "2.0.1";

		private PSCmdlet cmdlet;
		private AbstractController controller;
		private Session session;
		/// <summary>
		/// Handed unchanged to StorageRepositoryIpHash; it is null when either shorter constructor
		/// is used.
		/// </summary>
		private string[] preferredIPAddresses;

		/// <summary>
		/// Null until BuildIpHash runs. MountStorageRepository, GetNextBestIscsiIp and
		/// IsSafeToLimitSendTargets dereference it without building it.
		/// </summary>
		private StorageRepositoryIpHash ipHash;
		/// <summary>
		/// Filled only by the first BuildIpHash call on this instance; later calls return the same
		/// list without rescanning.
		/// </summary>
		private List<XenRef<SR>> nfsSrsOnController;

		/// <summary>
		/// Every controller operation in this class goes through this passthrough, which reaches
		/// PowerShell through the cmdlet given to the constructor.
		/// </summary>
		internal ControllerUtilPassthrough Invoker { get; private set; }
		/// <summary>
		/// Wraps the Hashtable given to the constructor, which may be null when the shorter
		/// overloads are used.
		/// </summary>
		internal Preferences preferences { get; private set; }

		/// <summary>
		/// Account name written into log lines, EMS events and the comment on each created LUN.
		/// </summary>
		private String user;

		/// <summary>
		/// Node that owns the aggregate or volume being worked on. It is sent with every EMS event
		/// and used to choose the NFS or iSCSI target address, so each path sets it before those
		/// calls.
		/// </summary>
		internal String HomeNodeName { get; set; }

		/// <summary>
		/// The shorter overloads forward null for the preferences Hashtable and for the preferred
		/// addresses.
		/// </summary>
		internal StorageRepositoryUtil(PSCmdlet cmdlet, AbstractController controller, Session session)
			: this(cmdlet, controller, session, null, null) {
		}

		internal StorageRepositoryUtil(PSCmdlet cmdlet, AbstractController controller, Session session, Hashtable preferences)
			: this(cmdlet, controller, session, preferences, null) {
		}

		/// <summary>
		/// Objects created on the controller during this run: ElsatraVolume and ElsatraLun, in order of
		/// creation. CleanUp walks this list when BailOut is called.
		/// </summary>
		private List<object> undo = new List<object>();

		/// <summary>
		/// The user name comes from session.Tag when that is a PSCredential. Otherwise the
		/// controller must be an NaServer whose Credentials are a NetworkCredential, or the casts
		/// throw.
		/// </summary>
		internal StorageRepositoryUtil(PSCmdlet cmdlet, AbstractController controller, Session session, Hashtable preferences, string[] preferredIPAddresses) {
			this.cmdlet = cmdlet;
			IPowerShellAccessor accessor = new PowerShellCmdletAccessor(cmdlet);
			Invoker = new ControllerUtilPassthrough(accessor);
			this.controller = controller;
			this.session = session;
			this.preferences = new Preferences(preferences);
			this.preferredIPAddresses = preferredIPAddresses;
			// UserName is read by reflection on the tag's runtime type.
			if (session.Tag != null && session.Tag is PSCredential) {
				user = (string)session.Tag.GetType().GetProperty("UserName").GetValue(session.Tag, null);
			} else {
				user = ((NetworkCredential)((NaServer)controller).Credentials).UserName;
			}
		}

		/// <summary>
		/// Uses the first entry of srSpec.Names, so Names must hold at least one name; the new SR
		/// is always mounted.
		/// </summary>
		internal String CreateStorageRepository(StorageRepositorySpec srSpec) {
			return CreateStorageRepository(srSpec.Names[0], srSpec, true);
		}

		/// <summary>
		/// Builds one log line describing the request, sends it to the log and best-effort to EMS,
		/// and then hands off to the NFS or block path. Any protocol other than NFS takes the block
		/// path.
		/// </summary>
		internal String CreateStorageRepository(String srName, StorageRepositorySpec srSpec, bool mount) {
			logger.DebugFormat("CreateStorageRepository {0} {1} {2}", srName, srSpec, mount);

			String newSrName = srName;

			// Log this request
			string hostRef = session.this_host;
			// The product_version and build_number entries of this dictionary are copied into the
			// log line.
			Dictionary<string, string> version = Host.get_software_version(session, hostRef);

			StringBuilder logMessage = new StringBuilder();

			logMessage.Append("Virtual Storage Console version " + Version);
			logMessage.Append(" Create Storage Repository: ");
			logMessage.Append(" userId: " + user);
			logMessage.Append(" XenServer version: " + version["product_version"] ?? "unknown");
			logMessage.Append(" Build: " + version["build_number"] ?? "unknown");
			logMessage.Append(" storage repository name: " + newSrName);
			logMessage.Append(" storage repository size: " + srSpec.Size);
			if (srSpec.AutoGrow) {
				logMessage.Append(" auto grow: " + srSpec.AutoGrow);
				logMessage.Append(" grow increment: " + srSpec.IncrementSize);
				logMessage.Append(" max grow size: " + srSpec.MaximumSize);
			}
			logMessage.Append(" space reserve: " + srSpec.SpaceReserve);
			logger.Info(logMessage.ToString());

			// EMS logging is best effort: any failure here, including resolving the home node, is
			// caught and logged so provisioning still goes ahead. The home node is looked up from
			// the aggregate only when nothing has set it yet.
			try {
				if (String.IsNullOrEmpty(HomeNodeName)) {
					HomeNodeName = Invoker.GetHomeNodeNameFromAggr(controller, srSpec.Container);
				}
				Invoker.LogToEms(controller, logMessage.ToString(), (int)EmsSeverity.notice, ApplicationName, Version, HomeNodeName);
			} catch (Exception e) {
				logger.Error("Failed to log to EMS", e);
			}

			// The block path further separates ISCSI from every other protocol, which it treats as
			// Fibre Channel.
			if (srSpec.Protocol == SrProtocols.NFS) {
				return CreateNfsStorageRepository(newSrName, srSpec, mount);
			} else {
				return CreateBlockStorageRepository(newSrName, srSpec);
			}
		}

		/// <summary>
		/// Creates and configures a volume named after the SR inside the aggregate
		/// srSpec.Container, records it in undo, and optionally mounts it. Any exception goes to
		/// BailOut, which destroys what undo holds and always throws. With mount set, the result is
		/// the label XenAPI reports for the new SR; otherwise it is the volume name.
		/// </summary>
		private String CreateNfsStorageRepository(String newSrName, StorageRepositorySpec srSpec, bool mount) {
			logger.DebugFormat("CreateNfsStorageRepository");
			try {
				// Resolved again here, even if CreateStorageRepository already set it, so the
				// address choice matches the aggregate's node.
				HomeNodeName = Invoker.GetHomeNodeNameFromAggr(controller, srSpec.Container);
				logger.DebugFormat("homeNodeName {0}", HomeNodeName);

				// MountStorageRepository needs the hash to pick an address, so it is built here if
				// this instance has not built it yet.
				if (ipHash == null) {
					BuildIpHash();
				}

				// Steps run in order: create, set options, enable dedupe when preferred, set
				// snapshot reserve, set autosize when AutoGrow is on, then assign to the vfiler
				// when one is set.
				Invoker.CreateVolume(controller, newSrName, srSpec.Container, srSpec.Size, srSpec.SpaceReserve);
				Invoker.SetVolumeOptions(controller, newSrName, srSpec.VolOptions.ToHashtable());
				if (preferences.EnableVolumeSis) {
					Invoker.EnableSis(controller, newSrName);
				}
				Invoker.SetVolumeSnapReserve(controller, newSrName, preferences.VolumeSnapReserve);
				if (srSpec.AutoGrow) {
					logger.Debug("AutoGrow is set");
					Invoker.SetVolumeAutosize(controller, newSrName, srSpec.IncrementSize, srSpec.MaximumSize);
				}
				if (controller is NaController) {
					NaController naController = (NaController)controller;
					if (!String.IsNullOrEmpty(naController.Vfiler)) {
						logger.Debug("Controller is NaController and vfiler is set");
						Invoker.AddToVFiler(naController, naController.Vfiler, newSrName);
					}
				}
				// The volume is recorded in undo only once it can be fetched. CleanUp later
				// destroys it by name if mounting fails.
				ElsatraVolume volume = Invoker.GetVolume(controller, newSrName, false); // avoid lun fetch
				undo.Add(volume);

				if (mount) {
					// Exports the volume, creates the nfs SR named after it and bumps the mount
					// count for the address it chose.
					XenRef<SR> srRef = MountStorageRepository(newSrName);
					logger.DebugFormat("Mounted new SR - opaque ref {0}", srRef != null ? srRef.opaque_ref : "null");

					String newSrLabel = SR.get_name_label(session, srRef);
					logger.DebugFormat("Returning new mounted SR name {0}", newSrLabel);
					return newSrLabel;
				} else {
					logger.DebugFormat("Returning new SR name {0}", newSrName);
					return newSrName;
				}
			} catch (Exception e) {
				BailOut(e.Message, e);
			}
			return null;
		}

		/// <summary>
		/// Gets or creates an igroup for the hosts' initiators, optionally creates a wrapping
		/// volume, then creates and maps the LUN. It probes for the LUN's SCSIid and creates a
		/// shared lvmoiscsi or lvmohba SR named newSrName. Volume and LUN go into undo as they are
		/// created, and any exception ends in BailOut.
		/// </summary>
		private String CreateBlockStorageRepository(String newSrName, StorageRepositorySpec srSpec) {
			logger.DebugFormat("CreateBlockStorageRepository");

			try {
				// Create igroup
				string igroupName = null;
				// iSCSI uses the hosts' initiator names. The igroup asks for ALUA only when the
				// controller is an NcController, whereas Fibre Channel always asks for ALUA.
				if (srSpec.Protocol == SrProtocols.ISCSI) {
					if (ipHash == null) {
						BuildIpHash();
					}
					HashSet<string> initiators = HostUtil.GetHostIscsiInitiators(session);

					if (controller is NcController) {
						igroupName = GetOrCreateIGroup(controller, initiators, srSpec.Protocol, true);
					} else {
						igroupName = GetOrCreateIGroup(controller, initiators, srSpec.Protocol, false);
					}

					// Limit send targets on array to enabled XenServer iSCSI interfaces
					if (IsSafeToLimitSendTargets(initiators)) {
						Invoker.AddInterfacesToIscsiInitiators(controller, initiators, ipHash.GetUsableIscsiNetworkDevices());
					}
				} else {
					// World wide port names are lowercased before being compared with igroup
					// initiator lists.
					HashSet<string> portNames = new HashSet<string>(srSpec.WorldWidePortNames.Select(x => x.ToLower()).ToArray());
					igroupName = GetOrCreateIGroup(controller, portNames, srSpec.Protocol, true);
				}

				// BailOut always throws, so the code below never runs with a null igroup name.
				if (igroupName == null) {
					BailOut("Error finding or creating an iGroup");
				}

				string containingObjectName = newSrName;
				// With a wrapper, a new volume named after the SR holds the LUN and its node comes
				// from the aggregate. Without one, srSpec.Container names an existing volume that
				// holds the LUN, and the node is read from that volume.
				if (srSpec.IsCreateVolumeWrapper) {

					HomeNodeName = Invoker.GetHomeNodeNameFromAggr(controller, srSpec.Container);

					// Create Volume
					long lunSize = NaControllerCmdletUtils.ParseDataSize(srSpec.Size) + preferences.VolumeWrapperBuffer;
					if (lunSize <= 0) {
						lunSize = NaControllerCmdletUtils.ParseDataSize(srSpec.Size) + preferences.MinimumVolumeWrapperBuffer;
					}
					// The volume gets the "volume" space guarantee unless
					// SpaceReserveVolumeWrapper is off, in which case it gets "none".
					string volSpaceGuarentee = ElsatraVolume.SpaceGuarantees.VOLUME.ToString().ToLower();
					if (!preferences.SpaceReserveVolumeWrapper) {
						volSpaceGuarentee = ElsatraVolume.SpaceGuarantees.NONE.ToString().ToLower();
					}
					Invoker.CreateVolume(controller, containingObjectName, srSpec.Container, lunSize.ToString(), volSpaceGuarentee);
					Invoker.SetVolumeOptions(controller, containingObjectName, srSpec.VolOptions.ToHashtable());
					if (preferences.EnableVolumeSis) {
						Invoker.EnableSis(controller, containingObjectName);
					}
					Invoker.SetVolumeSnapReserve(controller, containingObjectName, preferences.VolumeSnapReserve);

					if (srSpec.AutoGrow) {
						logger.Debug("AutoGrow is set");
						Invoker.SetVolumeAutosize(controller, containingObjectName, srSpec.IncrementSize, srSpec.MaximumSize);
					} else {
						//These numbers are arbitrary, to cover us in 99.9% of cases and prevent
						//runaway growth/relevent cluster space when we do not have an explicit limit.

						Int64 incrementSize = (Int64)(lunSize * (preferences.VolumeWrapperAutoGrowIncrementPercentage * .01));

						// Without AutoGrow the wrapper still autosizes. For example, lunSize 1000
						// with an increment percentage of 10 gives 1000 * 0.10 = 100 per step, and
						// a max multiplier of 3 caps growth at 3000.
						Int64 maximumSize = lunSize * preferences.VolumeWrapperAutoGrowMaxMultiplier;
						Invoker.SetVolumeAutosize(controller, containingObjectName, incrementSize.ToString(), maximumSize.ToString());
					}

					if (controller is NaController) {
						NaController naController = (NaController)controller;
						if (!String.IsNullOrEmpty(naController.Vfiler)) {
							logger.Debug("Controller is NaController and vfiler is set");
							Invoker.AddToVFiler(naController, naController.Vfiler, containingObjectName);
						}
					}
					// The wrapping volume enters undo before the LUN, so CleanUp visits it first.
					ElsatraVolume volume = Invoker.GetVolume(controller, containingObjectName, false); // avoid lun fetch
					undo.Add(volume);
				} else {
					HomeNodeName = Invoker.GetHomeNodeNameFromVolume(controller, srSpec.Container);
					containingObjectName = srSpec.Container;
				}

				// For example, containing volume vol1 and SR name sr1 give /vol/vol1/sr1.
				String lunPath = string.Format("/vol/{0}/{1}", containingObjectName, newSrName);

				// Create LUN
				ElsatraLun lun = Invoker.CreateLun(controller, lunPath, srSpec.Size, srSpec.SpaceReserve, "xen", "The Virtual Storage Console for Citrix XenServer created this LUN at the request of " + user);
				// Recorded right after creation so a failed mapping or SR creation removes the
				// LUN. The LUN is created with the "xen" type and a comment naming the requesting
				// user.
				undo.Add(lun);

				// Map LUN
				Invoker.MapLun(controller, lunPath, igroupName);

				// Create SR
				if (srSpec.Protocol == SrProtocols.ISCSI) {
					Dictionary<string, string> device_config = new Dictionary<string, string>();

					// The target address is chosen for HomeNodeName; null means no usable network
					// was found. The coded exception thrown then goes to BailOut like any other.
					String iscsiTargetInterface = ipHash.GetNextBestIscsiIp(HomeNodeName);
					if (iscsiTargetInterface == null) {
						throw new Exception("Cannot create iSCSI storage repository - could not determine the best IP address to use for mounting. This could be because there is no matching networks between the controller and the XenServer hosts or in the case of Cluster Mode to prevent indirect data access.") {
							Data = { { "code", ErrorCodes.NO_MATCHING_IP } }
						};
					}

					string iscsiTargetIqn = Invoker.GetIscsiNodeName(controller);

					device_config["target"] = iscsiTargetInterface;
					device_config["targetIQN"] = iscsiTargetIqn;

					// Probing the target with no SCSIid makes the backend fail with
					// SR_BACKEND_FAILURE_107, whose last description element is XML listing the
					// visible LUNs. GetIscsiId picks the SCSIid of the LUN whose serial matches.
					// Any other Failure is rethrown to the outer catch.
					string scsiId = null;
					XenAPI.Failure failure = null;
					try {
						XenRef<Host> hostRef = Host.get_all(session).First();
						SR.probe(session, hostRef, device_config, "lvmoiscsi", null);
					} catch (Exception e) {
						if (e is XenAPI.Failure) {
							failure = e as XenAPI.Failure;
							if (failure.ErrorDescription[0] == "SR_BACKEND_FAILURE_107") {
								scsiId = GetIscsiId(failure.ErrorDescription.Last(), lun.SerialNumber);
							} else {
								throw failure;
							}
						}
					}
					// A 107 failure whose XML held no matching serial is rethrown as the original
					// failure.
					if ((scsiId == null) && (failure != null)) {
						throw failure;
					}

					// A fresh config adds SCSIid and serial to the target and IQN. The serial is
					// what GetSrSerialNumber later reads back when destroying the SR.
					device_config = new Dictionary<string, string>();
					device_config["target"] = iscsiTargetInterface;
					device_config["targetIQN"] = iscsiTargetIqn;
					device_config["SCSIid"] = scsiId;
					device_config["serial"] = lun.SerialNumber;

					String description = String.Format("iSCSI SR [{0} ({1})] Created by {2} Virtual Storage Console", iscsiTargetInterface, iscsiTargetIqn, "IBM N series");
					logger.InfoFormat("Invoking Xen request to create iSCSI SR with description: {0}", description);
					// The SR is created with no host, physical size 0 and shared set to true.
					SR.create(session,
						null /*hostRef*/,
						device_config,
						0, /*physical size*/
						newSrName, /*SR name*/
						description, /*SR description*/
						"lvmoiscsi",
						null, /*additional config*/
						true,
						null);

					// Stores the SCSIid-to-serial pairing on every host. DestroyStorageRepository
					// deletes it again by SCSIid.
					foreach (XenHost host in HostUtil.GetXenHosts(session).Values) {
						LunUtil.GetLunUtil(host).SaveLunInfo(scsiId, lun.SerialNumber);
					}

				} else {
					// The Fibre Channel path probes with no config and no target. The SCSIid again
					// comes from a 107 failure's XML, matched on the serial.
					Dictionary<string, string> device_config = new Dictionary<string, string>();
					string scsiId = null;
					XenAPI.Failure failure = null;
					try {
						List<XenRef<Host>> hostRefs = Host.get_all(session);
						// We are only interested in the first error, so make the calls synchronously in a loop
						for (int count = 1; count < hostRefs.Count; ++count) {
							try {
								SR.probe(session,
									hostRefs[count],
									null,
									"lvmohba",
									null);
							} catch (Exception) {
								// Ignore additional exceptions
							}
						}
						// Make the last call (we need the exception from the first call)
						SR.probe(session,
							hostRefs[0],
							null,
							"lvmohba",
							null);
					} catch (Exception e) {
						if (e is XenAPI.Failure) {
							failure = e as XenAPI.Failure;
							if (failure.ErrorDescription[0] == "SR_BACKEND_FAILURE_107") {
								// GetFcId expects each SCSIid element to come before its serial,
								// the reverse of the iSCSI order.
								scsiId = GetFcId(failure.ErrorDescription.Last(), lun.SerialNumber);
							} else {
								throw failure;
							}
						}
					}
					if ((scsiId == null) && (failure != null)) {
						throw failure;
					}

					device_config = new Dictionary<string, string>();
					device_config["SCSIid"] = scsiId;
					device_config["serial"] = lun.SerialNumber;
					// Get controller name        
					String controllerName = ((NaServer)controller).Name ?? ((NaServer)controller).Address.ToString();
					String description = String.Format("FC SR [On Controller {0}] Created by {1} Virtual Storage Console", controllerName, "IBM N series");
					logger.InfoFormat("Invoking Xen request to create FC SR with description: {0}", description);
					SR.create(session,
						null /*hostRef*/,
						device_config,
						0, /*physical size*/
						newSrName, /*SR name*/
						description, /*SR description*/
						"lvmohba",
						null, /*additional config*/
						true,
						null);
				}
				// Returns the requested name rather than a label read back from XenAPI, unlike the
				// mounted NFS case.
				return newSrName;
			} catch (Exception e) {
				logger.Debug("Caught exception while provisioning block storage repository", e);
				BailOut(e.Message, e);
			}
			return null;
		}

		/// <summary>
		/// Walks each serial element in document order. On the first one equal to serialNumber, it
		/// returns the text of the next SCSIid element after it. For example, serial S followed by
		/// SCSIid X gives X when S matches. Only newline, tab and carriage return are trimmed, not
		/// spaces. It returns null when no serial matches.
		/// </summary>
		private String GetIscsiId(String scsiXml, String serialNumber) {
			String scsiId = null;
			using (XmlReader xmlReader = XmlReader.Create(new StringReader(scsiXml))) {
				while (xmlReader.ReadToFollowing("serial")) {
					String name = xmlReader.
						ReadElementContentAsString().Trim(new char[] { '\n', '\t', '\r' });
					if (serialNumber.Equals(name)) {
						xmlReader.ReadToFollowing("SCSIid");
						scsiId = xmlReader.
							ReadElementContentAsString().Trim(new char[] { '\n', '\t', '\r' });
						return scsiId;
					}
				}
			}
			return scsiId;
		}

		/// <summary>
		/// Reads each SCSIid, then the serial element that follows it, and returns that SCSIid when
		/// the serial equals serialNumber. It returns null if no pair matches.
		/// </summary>
		private String GetFcId(String scsiXml, String serialNumber) {
			String scsiId = null;
			using (XmlReader xmlReader = XmlReader.Create(new StringReader(scsiXml))) {
				while (xmlReader.ReadToFollowing("SCSIid")) {
					String scsi = xmlReader.
						ReadElementContentAsString().Trim(new char[] { '\n', '\t', '\r' });

					xmlReader.ReadToFollowing("serial");
					String name = xmlReader.
						ReadElementContentAsString().Trim(new char[] { '\n', '\t', '\r' });
					if (serialNumber.Equals(name)) {
						scsiId = scsi;
						return scsiId;
					}
				}
			}
			return scsiId;
		}

		/// <summary>
		/// Finds the backing volume (nfs) or LUN (lvmoiscsi, lvmohba) and asks for confirmation. It
		/// then destroys the SR's VMs, removes leftover VDIs and stored LUN info, unplugs and
		/// destroys the SR (or forgets it if that fails), and finally offlines or deletes the
		/// backing object as preferences say. Other SR types, and SRs whose backing object is not
		/// found on this controller, end in BailOut, which throws.
		/// </summary>
		internal void DestroyStorageRepository(XenRef<SR> sr) {
			String srName = SR.get_name_label(session, sr);
			String volumeName = null;
			ElsatraLun lun = null;
			String srType = SR.get_type(session, sr);
			// A null volume name also means the SR's server address is not one of this
			// controller's interfaces.
			if ("nfs" == srType) {
				volumeName = GetSRVolumeName(sr);
				if (volumeName == null) {
					logger.Error("Got null volume name");
					BailOut("Storage repository does not exist on the specified controller or is detached");
					return;
				} else {
					logger.InfoFormat("Found volume name: {0}", volumeName);
					logger.DebugFormat("DestroyStorageRepository {0}, {1}", sr, volumeName);
					HomeNodeName = Invoker.GetHomeNodeNameFromVolume(controller, volumeName);
					Invoker.LogToEms(controller, "User " + user + " requested the storage repository named " + srName + " be destroyed (volume name = " + volumeName + ").", (int)EmsSeverity.notice, ApplicationName, Version, HomeNodeName);
				}
			} else if (("lvmoiscsi" == srType) || ("lvmohba" == srType)) {
				// The LUN is found by the serial stored in the SR's device config when it was
				// created.
				string serialNumber = GetSrSerialNumber(sr);
				lun = Invoker.GetLunFromSerialNumber(controller, serialNumber);
				if (lun == null) {
					logger.Error("Got null volume name");
					BailOut("Storage repository does not exist on the specified controller or is detached");
					return;
				} else {
					logger.InfoFormat("Found lun with path: {0}", lun.Path);
					logger.DebugFormat("DestroyStorageRepository {0}, {1}", sr, lun.Path);
					HomeNodeName = Invoker.GetHomeNodeNameFromVolume(controller, lun.VolumeName);
					Invoker.LogToEms(controller, "User " + user + " requested the storage repository named " + srName + " be destroyed (lun path = " + lun.Path + ").", (int)EmsSeverity.notice, ApplicationName, Version, HomeNodeName);
				}
			} else {
				BailOut("Storage repository type is not one that we support.  Type = " + srType);
				return;
			}

			// The VM list is gathered before confirmation so the prompt can name every VM that
			// will be destroyed.
			List<VirtualMachine> vms = Chronophasia.StorageRepositoryUtil.FindVMsInStorageRepository(session, sr);

			StringBuilder confirmationMessage = new StringBuilder();
			if (vms.Count > 0) {
				confirmationMessage.AppendLine("The following VMs will be destroyed:");
				confirmationMessage.AppendLine();
				foreach (VirtualMachine vm in vms) {
					confirmationMessage.Append("\t");
					confirmationMessage.Append(vm.Name);
					confirmationMessage.AppendLine();
				}
				confirmationMessage.AppendLine();
				confirmationMessage.AppendLine("Are you sure you want to destroy these VMs, the SR, and remove its underlying volume/LUN?");
			} else {
				confirmationMessage.AppendLine("Are you sure you want to destroy the SR and remove its underlying volume/LUN?");
			}

			// ShouldProcess applies -WhatIf and -Confirm; when it returns false nothing is shut
			// down or removed.
			if (cmdlet.ShouldProcess("Removing all virtual machines, the storage repository, and its underlying volume/LUN", confirmationMessage.ToString(), "Destroy storage repository")) {
				foreach (VirtualMachine vm in vms) {
					vm_power_state state = VM.get_power_state(session, vm.XenRef);
					// Running, paused and suspended VMs are hard-shut-down first; every VM then
					// has its VBDs and itself destroyed.
					if ((state == vm_power_state.Running) || (state == vm_power_state.Paused)
						 || (state == vm_power_state.Suspended)) {
						logger.DebugFormat("Shutting down VM {0}", vm != null ? vm.Name : "null");
						VM.hard_shutdown(session, vm.XenRef);
					}

					List<XenRef<VBD>> vbds = VM.get_VBDs(session, vm.XenRef);
					foreach (XenRef<VBD> vbd in vbds) {
						logger.DebugFormat("Destroying its VBD {0}", VBD.get_userdevice(session, vbd) ?? "null");
						VBD.destroy(session, vbd);
					}

					logger.DebugFormat("Destroying VM {0}", vm != null ? vm.Name : "null");
					VM.destroy(session, vm.XenRef);
				}

				// The scan refreshes the SR's VDI list so disks left after VM removal are seen.
				// Each stray VBD or VDI that fails to go is only warned about.
				SR.scan(session, sr);

				// Clean up VDI strays
				List<XenRef<VDI>> vdis = SR.get_VDIs(session, sr);
				logger.DebugFormat("Found {0} stray VDI(s)", vdis != null ? vdis.Count.ToString() : "null");
				foreach (XenRef<VDI> vdi in vdis) {
					List<XenRef<VBD>> vbds = VDI.get_VBDs(session, vdi);
					foreach (XenRef<VBD> vbd in vbds) {
						try {
							logger.DebugFormat("Destroying stray VBD {0}", VBD.get_uuid(session, vbd) ?? "null");
							VBD.destroy(session, vbd);
						} catch (Exception e) {
							logger.Warn("Failed to destroy stray VBD", e);
						}
					}
					try {
						logger.DebugFormat("Destroying stray VDI {0}", VDI.get_name_label(session, vdi) ?? "null");
						VDI.destroy(session, vdi);
					} catch (Exception e) {
						logger.Warn("Failed to destroy stray VDI", e);
					}
				}

				Invoker.LogToEms(controller, "Removing SR " + srName, (int)EmsSeverity.notice, ApplicationName, Version, HomeNodeName);

				// PBDs are read before any unplug. Only block SRs carry SCSIid in their device
				// config, so NFS PBDs skip the LUN info cleanup.
				List<XenRef<PBD>> pbds = SR.get_PBDs(session, sr);
				// clean up lunInfo immediately after un-mapping lun
				foreach (XenRef<PBD> pbdRef in pbds) {
					Dictionary<String, String> configuration = PBD.get_device_config(session, pbdRef);
					String scsiId;
					if (configuration.TryGetValue("SCSIid", out scsiId)) {
						foreach (XenHost host in HostUtil.GetXenHosts(session).Values) {
							LunUtil.GetLunUtil(host).DeleteLunInfo(scsiId);
						}
					}
				}

				// If any unplug or the destroy throws, every PBD is unplugged again and the SR is
				// forgotten, which drops its record without removing its data.
				try {
					foreach (XenRef<PBD> pbd in pbds) {
						logger.DebugFormat("(Destroy) Unplugging PBD uuid={0} from SR", PBD.get_uuid(session, pbd) ?? "null");
						PBD.unplug(session, pbd);
					}
					logger.Debug("Destroying SR");
					SR.destroy(session, sr);
				} catch (Exception e) {
					logger.Error("Failed to unplug PBDs and destroy SR.  Attempting to forget.", e);

					foreach (XenRef<PBD> pbd in pbds) {
						logger.DebugFormat("(Forget) Unplugging PBD uuid={0} from SR", PBD.get_uuid(session, pbd) ?? "null");
						PBD.unplug(session, pbd);
					}
					logger.Debug("Forgetting SR");
					SR.forget(session, sr);
				}

				// lun is set only on the block path; otherwise volumeName holds the NFS volume.
				if (lun != null) {
					Invoker.LogToEms(controller, "Offline and destroy LUN.", (int)EmsSeverity.notice, ApplicationName, Version, HomeNodeName);
					// OnlyOffline takes the LUN offline and keeps it; otherwise it is destroyed.
					if (preferences.OnlyOffline) {
						Invoker.OfflineLun(controller, lun.Path);
					} else {
						logger.Debug("Removing the underlying LUN");
						Invoker.DestroyLun(controller, lun.Path);

						// After the LUN is gone, the containing volume is destroyed only if no
						// remaining LUN reports the same volume name. This holds whether or not a
						// wrapper created that volume.
						if (preferences.DestroyVolumeIfLastLun) {
							IDictionary<string, ElsatraLun> theseLuns = Invoker.GetLuns(controller);
							ElsatraLun dependantLun = theseLuns.Values.FirstOrDefault(x => x.VolumeName == lun.VolumeName);
							if (dependantLun == null) {
								Invoker.DestroyVolume(controller, lun.VolumeName, preferences.DestroyParentIfLastClone);
							}
						}
					}
				} else {
					Invoker.LogToEms(controller, "Offline and destroy volume.", (int)EmsSeverity.notice, ApplicationName, Version, HomeNodeName);
					if (preferences.OnlyOffline) {
						Invoker.OfflineVolume(controller, volumeName);
					} else {
						logger.Debug("Removing the underlying volume");
						Invoker.DestroyVolume(controller, volumeName, preferences.DestroyParentIfLastClone);
					}
				}
			}
		}

		/// <summary>
		/// Maps an nfs SR to a volume on this controller. Its server address must be one of the
		/// controller's interfaces, otherwise it returns null. serverPath is translated through the
		/// export table when an entry exists, and the leading path is stripped. The device config
		/// must hold server and serverPath keys.
		/// </summary>
		internal String GetSRVolumeName(XenRef<SR> sr) {
			logger.DebugFormat("GetSRVolumeName {0}", sr != null ? sr.opaque_ref : "null");
			Dictionary<String, String> deviceConfig = Chronophasia.StorageRepositoryUtil.GetSRDeviceConfig(session, sr);
			if (deviceConfig == null) {
				logger.Debug("deviceConfig == null, returning null volume name");
				return null;
			}

			String ont_server_ip = deviceConfig["server"];
			String ont_server_path = deviceConfig["serverPath"];
			logger.DebugFormat("server {0}, serverPath {1}", ont_server_ip, ont_server_path);

			String volumeName = null;
			if (!String.IsNullOrEmpty(ont_server_path) && !String.IsNullOrEmpty(ont_server_ip)) {
				IDictionary<String, ElsatraInterface> controllerInterfaces;
				// Reuses the interfaces cached in the hash, and queries the controller only when
				// no hash exists.
				if (ipHash != null) {
					controllerInterfaces = ipHash.ControllerInterfaces;
				} else {
					controllerInterfaces = Invoker.GetInterfaces(controller);
				}

				ElsatraInterface iface = controllerInterfaces.ContainsKey(ont_server_ip) ? controllerInterfaces[ont_server_ip] : null;
				if (iface == null) {
					logger.Debug("Could not find interface");
					return null;
				} else {
					logger.DebugFormat("Found interface: {0}", iface.ToString());
				}

				IDictionary<String, String> exports = Invoker.GetExports(controller);

				// An empty export table skips translation; a matching entry replaces the mounted
				// path with the actual one.
				if (exports.Count == 0) {
					logger.Debug("Skipping export check");
				} else if (exports.ContainsKey(ont_server_path)) {
					ont_server_path = exports[ont_server_path];
					logger.DebugFormat("Found actual path {0}", ont_server_path);
				} else {
					logger.Debug("Could not find actual path, keeping serverPath");
				}
				// Paths start with /vol/ on an NaController and with / otherwise, and an optional
				// trailing slash is dropped. The group is greedy, so /vol/a/b gives a/b and a
				// qtree suffix stays in the name.
				string volNameRegex;
				if (controller is NaController) {
					if (ont_server_path.EndsWith("/")) {
						volNameRegex = "^/vol/(.*)/$";
					} else {
						volNameRegex = "^/vol/(.*)$";
					}
				} else {
					if (ont_server_path.EndsWith("/")) {
						volNameRegex = "^/(.*)/$";
					} else {
						volNameRegex = "^/(.*)$";
					}
				}
				logger.DebugFormat("volNameRegex = {0}", volNameRegex);
				Regex exportRegex = new Regex(volNameRegex);
				Match match = exportRegex.Match(ont_server_path);
				if (match.Success) {
					volumeName = match.Groups[1].Value;
					logger.DebugFormat("Found volumeName {0}", volumeName);
				} else {
					logger.DebugFormat("Unable to find volume or qtree info from {0} mounted on {1}", ont_server_path, ont_server_ip);
				}
			}
			return volumeName;
		}

		/// <summary>
		/// Reads the serial that the block path put in the device config; a config without that key
		/// throws.
		/// </summary>
		internal string GetSrSerialNumber(XenRef<SR> sr) {
			Dictionary<String, String> deviceConfig = Chronophasia.StorageRepositoryUtil.GetSRDeviceConfig(session, sr);
			if (deviceConfig == null) {
				logger.Debug("deviceConfig == null, returning null volume name");
				return null;
			}

			string serialNumber = deviceConfig["serial"];

			return serialNumber;
		}

		/// <summary>
		/// Builds a new hash from the controller's interfaces, the hosts' interface addresses and
		/// the network preferences. On the first call only, it counts each existing nfs SR that
		/// resolves to this controller against its server address, so the next-best choice spreads
		/// load. It returns the list of those SRs.
		/// </summary>
		internal List<XenRef<SR>> BuildIpHash() {

			IDictionary<String, ElsatraInterface> controllerInterfaces = Invoker.GetInterfaces(controller);
			IDictionary<String, Quatero.Cmdlets.data.Interface> xenInterfaces = BuildXenInterfaces(session);

			ipHash = new StorageRepositoryIpHash(controller, controllerInterfaces, xenInterfaces, preferences.NfsMountNetworks, preferences.RestrictedNfsMountNetworks, preferences.IscsiMountNetworks, preferences.RestrictedIscsiMountNetworks, preferredIPAddresses);

			//Populate with currently assigned next best ips
			if (nfsSrsOnController == null) {
				nfsSrsOnController = new List<XenRef<SR>>();
				foreach (XenRef<SR> srRef in SR.get_all(session)) {
					String srType = SR.get_type(session, srRef);
					// A non-null volume name confirms that the SR's server address belongs to this
					// controller.
					if ("nfs" == srType && GetSRVolumeName(srRef) != null) {
						Dictionary<String, String> deviceConfig = Chronophasia.StorageRepositoryUtil.GetSRDeviceConfig(session, srRef);
						ipHash.IncrementNfsMount(deviceConfig["server"]);

						nfsSrsOnController.Add(srRef);
					}
				}
			}

			return nfsSrsOnController;
		}

		/// <summary>
		/// Collects every host network interface that has an address, keyed by address with its
		/// netmask. A later interface with the same address replaces the earlier one.
		/// </summary>
		private Dictionary<String, Quatero.Cmdlets.data.Interface> BuildXenInterfaces(Session session) {
			Dictionary<String, Quatero.Cmdlets.data.Interface> result = new Dictionary<string, Quatero.Cmdlets.data.Interface>();

			List<XenRef<PIF>> pifs = PIF.get_all(session);
			foreach (XenRef<PIF> pifRef in pifs) {
				String ip = PIF.get_IP(session, pifRef.opaque_ref);
				if (!String.IsNullOrEmpty(ip)) {
					String netmask = PIF.get_netmask(session, pifRef.opaque_ref);
					result[ip] = new Quatero.Cmdlets.data.Interface(ip, netmask);
				}
			}

			logger.DebugFormat("BuildXenInterfaces returning {0} interfaces", result.Count);
			return result;
		}

		/// <summary>
		/// Snapshots the parent volume and clones it once per new name. CreateSnapshot returns the
		/// snapshot name to use; when it returns null, no clones are made and nothing is thrown.
		/// </summary>
		internal void CloneStorageRepository(String parentName, String snapshotName, List<String> newSrNames, String spaceReserve) {
			Invoker.LogToEms(controller, "User " + user + " requested clone(s) of " + parentName, (int)EmsSeverity.notice, ApplicationName, Version, HomeNodeName);
			snapshotName = Invoker.CreateSnapshot(controller, parentName, snapshotName);
			if (snapshotName != null) {
				Invoker.CreateVolumeClones(controller, parentName, snapshotName, spaceReserve, newSrNames);
			}
		}

		/// <summary>
		/// Needs ipHash to be built first. It picks the next best NFS address for HomeNodeName,
		/// then exports the volume in one of three ways: to every host address, to host subnets, or
		/// to individual host addresses. Next it sets up root access and the default policy and
		/// creates the nfs SR, retrying up to five times. On success it counts the mount against
		/// the chosen address.
		/// </summary>
		internal XenRef<SR> MountStorageRepository(String volumeName) {
			Invoker.LogToEms(controller, "User " + user + " requested mount of " + volumeName, (int)EmsSeverity.notice, ApplicationName, Version, HomeNodeName);
			logger.InfoFormat("Mounting storage repository {0}", volumeName);

			String ontIp = ipHash.GetNextBestNfsIp(HomeNodeName);
			if (ontIp == null) {
				throw new Exception("Cannot create NFS storage repository - could not determine the best IP address to use for mounting. This could be because there is no matching networks between the controller and the XenServer hosts or in the case of Cluster Mode to prevent indirect data access.") {
					Data = { { "code", ErrorCodes.NO_MATCHING_IP } }
				};
			}

			if (preferences.ExportToAllXenNics) {
				//export with all of the host ips.
				Invoker.ExportVolume(controller, volumeName, ipHash.HostInterfaces.Keys.ToArray());
			} else {
				// When NfsMountNetworks is set, the export uses the host networks listed there.
				// Otherwise it uses only host networks equal to the chosen controller interface's
				// network, and an empty result throws NO_EXPORTS_FOUND.
				if (preferences.ExportToSubnet) {
					HashSet<string> hostInterfaces = new HashSet<string>();

					if (ipHash.NfsMountNetworks.Count != 0) {
						logger.Debug("Use the networks in preferences");
						foreach (Quatero.Cmdlets.data.Interface hostInterface in ipHash.HostInterfaces.Values) {
							if (ipHash.NfsMountNetworks.Contains(hostInterface.Network)) {
								hostInterfaces.Add(string.Format("{0}/{1}", hostInterface.Network, GetPrefix(hostInterface.Netmask)));
							}
						}
					} else {
						logger.Debug("Use only matching networks");
						ElsatraInterface controllerInterface = ipHash.ControllerInterfaces[ontIp];
						foreach (Quatero.Cmdlets.data.Interface hostInterface in ipHash.HostInterfaces.Values) {
							if (controllerInterface.Network.Equals(hostInterface.Network)) {
								hostInterfaces.Add(string.Format("{0}/{1}", hostInterface.Network, GetPrefix(hostInterface.Netmask)));
							}
						}
					}

					if (hostInterfaces.Count == 0) {
						throw new Exception("Cannot create NFS storage repository - the list of host addresses to export to is empty.  This could be because there is no matching networks between the controller and the XenServer hosts or in the case of Cluster Mode to prevent indirect data access.") {
							Data = { { "code", ErrorCodes.NO_EXPORTS_FOUND } }
						};
					} else {
						logger.Debug("Exporting volume to " + string.Join(",", hostInterfaces.ToArray<string>()));
						Invoker.ExportVolume(controller, volumeName, hostInterfaces.ToArray<string>());
					}
				} else {
					HashSet<string> hostInterfaces = new HashSet<string>();

					if (ipHash.NfsMountNetworks.Count != 0) {
						logger.Debug("Use the networks in preferences");
						foreach (Quatero.Cmdlets.data.Interface hostInterface in ipHash.HostInterfaces.Values) {
							if (ipHash.NfsMountNetworks.Contains(hostInterface.Network)) {
								// This branch exports to single host addresses instead of subnets,
								// with the same network selection and empty-list rule.
								hostInterfaces.Add(hostInterface.IpAddress);
							}
						}
					} else {
						logger.Debug("Use only matching networks");
						ElsatraInterface controllerInterface = ipHash.ControllerInterfaces[ontIp];
						foreach (Quatero.Cmdlets.data.Interface hostInterface in ipHash.HostInterfaces.Values) {
							if (controllerInterface.Network.Equals(hostInterface.Network)) {
								hostInterfaces.Add(hostInterface.IpAddress);
							}
						}
					}

					if (hostInterfaces.Count == 0) {
						throw new Exception("Cannot create NFS storage repository - the list of host addresses to export to is empty.  This could be because there is no matching networks between the controller and the XenServer hosts or in the case of Cluster Mode to prevent indirect data access.") {
							Data = { { "code", ErrorCodes.NO_EXPORTS_FOUND } }
						};
					} else {
						logger.Debug("Exporting volume to " + string.Join(",", hostInterfaces.ToArray<string>()));
						Invoker.ExportVolume(controller, volumeName, hostInterfaces.ToArray<string>());
					}
				}
			}

			// ensure root access
			ConfigureRootUser();
			// Both calls act only on an NcController and run after the export exists.
			ConfigureDefaultExportPolicy();

			Dictionary<String, String> deviceConfig = new Dictionary<String, String>();

			// With MountUsingHostname, the address is replaced by the DNS host name resolved for
			// it, and that name is what the SR stores.
			if (preferences.MountUsingHostname)
			{
				ontIp = Dns.GetHostEntry(ontIp).HostName;
			}

			deviceConfig["server"] = ontIp;
			// This matches the two path forms that GetSRVolumeName expects when reading the SR
			// back.
			deviceConfig["serverpath"] = controller is NaController ? "/vol/" + volumeName : "/" + volumeName;

			String description = String.Format("NFS SR [{0}:{1}] Created by {2} Virtual Storage Console", deviceConfig["server"], deviceConfig["serverpath"], "IBM N series");
			logger.InfoFormat("Invoking Xen request to create SR with description: {0}", description);
			bool okayToContinue = false;
			int count = 0;
			Exception lastException = null;
			XenRef<SR> srRef = null;
			// SR.create is tried up to five times, with a 5-second sleep after each failure,
			// including the fifth. If all attempts fail, the last exception is thrown; the NFS
			// path's catch then sends it to BailOut, which removes the new volume.
			while (!okayToContinue && (count < 5)) {
				try {
					srRef = SR.create(session,
										null /*hostRef*/,
										deviceConfig,
										0 /*physical size*/,
										volumeName /*SR name*/,
										description /*SR description*/,
										"nfs",
										null, /*additional config*/
										true,
										null);
					okayToContinue = true;
				} catch (Exception e) {
					// The volume is likely not ready to mount yet.
					logger.Error("Failed to create a new SR", e);
					lastException = e;
					try {
						System.Threading.Thread.Sleep(5 * 1000);
					} catch (Exception) { }

				}
				count++;
			}
			if (!okayToContinue) {
				logger.Error("Volume is still not mounted after 5 tries.  Throwing exception.");
				throw lastException;
			} else {
				//update counter
				ipHash.IncrementNfsMount(ontIp);
				return srRef;
			}
		}	

		private int GetPrefix(string netmask) {
			System.Collections.BitArray bits = new System.Collections.BitArray(IPAddress.Parse(netmask).GetAddressBytes());
			int bitCount = 0;

			foreach (bool bit in bits) {
				if (bit) {
					bitCount ++;
				}
			}
			return bitCount;		
		}

		/// <summary>
		/// Unplugs every PBD and forgets the SR; the controller's volume or LUN is left untouched.
		/// </summary>
		internal void UnMount(XenRef<SR> sr) {
			logger.InfoFormat("UnMount SR opaque_ref={0}", sr != null ? sr.opaque_ref : "null");

			List<XenRef<PBD>> pbds = SR.get_PBDs(session, sr);
			foreach (XenRef<PBD> pbd in pbds) {
				PBD.unplug(session, pbd);
			}
			SR.forget(session, sr);
		}

		/// <summary>
		/// Only for an NcController: makes sure a unix user root exists and that its primary group
		/// id exists. If root is missing, it is created with the lowest free user id in group vscx,
		/// which is created with the lowest free group id unless vscx already exists. If root's
		/// group id matches no group, a new group is created with the lowest free id and name; root
		/// itself is not changed.
		/// </summary>
		private void ConfigureRootUser() {
			logger.Info("ConfigureRootUser");
			if (controller is NcController) {
				Boolean foundRoot = false;

				// see if the users and groups are defined
				Dictionary<String, ElsatraUnixGroup> unixGroups = Invoker.GetUnixGroups(controller);
				Dictionary<String, ElsatraUnixUser> unixUsers = Invoker.GetUnixUsers(controller);

				// see if root exists
				if (!foundRoot) {
					foundRoot = unixUsers.ContainsKey("root");
				}

				long groupId;
				if (!foundRoot) {
					// root doesn't exist, we need to create it and do that means creating the group
					logger.Debug("No root user; creating new one");
					groupId = GetNextAvailableGroupId(unixGroups);
					if (!unixGroups.ContainsKey("vscx")) {
						Invoker.CreateUnixGroup(controller, "vscx", groupId);
					} else {
						// It seems okay to assume that vscx is what we should use here.
						groupId = unixGroups["vscx"].Id;
					}
					Invoker.CreateUnixUser(controller, "root", GetNextAvailableUserId(unixUsers), groupId);
				}
				// We can have a root that doesn't have a group.. when this happens, the root will have
				// a group that is on another system... so don't assume
				else {
					logger.Debug("Found root user");
					ElsatraUnixUser root = unixUsers["root"];
					ElsatraUnixGroup rootPrimary = null;
					foreach (ElsatraUnixGroup group in unixGroups.Values) {
						if (group.Id == root.GroupId) {
							rootPrimary = group;
							break;
						}
					}
					// no group define, so create one and add it to the group.
					if (rootPrimary == null) {
						logger.Debug("Creating group");
						long newGroupId = GetNextAvailableGroupId(unixGroups);
						String groupName = GetNextAvailableGroupName(unixGroups, "vscx");
						Invoker.CreateUnixGroup(controller, groupName, newGroupId);
						//We don't add the user to this group for group permission, we mainly want to create a valid group with a valid id
					} else {
						logger.Debug("It already has a group");
					}
				}
			}
		}


		/// <summary>
		/// Returns the lowest non-negative id not in use: ids {0, 1, 3} give 2, and no groups gives
		/// 0.
		/// </summary>
		private long GetNextAvailableGroupId(Dictionary<String, ElsatraUnixGroup> groups) {
			if (groups.Count == 0) {
				return 0;
			}

			HashSet<long> gids = new HashSet<long>();
			foreach (ElsatraUnixGroup group in groups.Values) {
				gids.Add(group.Id);
			}
			long currentGid = 0;
			while (gids.Contains(currentGid)) {
				currentGid++;
			}
			logger.DebugFormat("GetNextAvailableGroupId returning {0}", currentGid);
			return currentGid;
		}

		/// <summary>
		/// Appends a growing counter until the name is unused: with vscx and vscx1 taken, it
		/// returns vscx2.
		/// </summary>
		private String GetNextAvailableGroupName(Dictionary<String, ElsatraUnixGroup> groups, String baseName) {
			int count = 1;
			String currentGroupName = baseName;
			while (groups.ContainsKey(currentGroupName)) {
				currentGroupName = String.Format("{0}{1}", baseName, count++);
			}
			logger.DebugFormat("GetNextAvailableGroupName returning {0}", currentGroupName);
			return currentGroupName;
		}

		/// <summary>
		/// Same rule as group ids, applied to user ids: ids {0, 2} give 1.
		/// </summary>
		private long GetNextAvailableUserId(Dictionary<String, ElsatraUnixUser> users) {
			if (users.Count == 0) {
				return 0;
			}

			HashSet<long> uids = new HashSet<long>();
			foreach (ElsatraUnixUser user in users.Values) {
				uids.Add(user.UserId);
			}
			long currentGid = 0;
			while (uids.Contains(currentGid)) {
				currentGid++;
			}
			logger.DebugFormat("GetNextAvailableUserId returning {0}", currentGid);
			return currentGid;
		}

		private void ConfigureDefaultExportPolicy() {
			if (controller is NcController) {
				NcController ncController = (NcController)controller;
				// Check for existing export rule
				Boolean foundRule = false;
				HashSet<ElsatraExportRule> exportRules = Invoker.GetExportRules(controller);
				foreach (ElsatraExportRule rule in exportRules) {
					if ("default".Equals(rule.PolicyName)) {
						foundRule = true;
						break;
					}
				}
				// Create the a default export policy rule if we do not have one.
				if (!foundRule) {
					logger.Debug("ConfigureDefaultExportPolicy: default export rule not configured, creating it");
					Invoker.CreateDefaultExportRule(controller, "default", "any", "0.0.0.0/0", "any", "never", "none", true, true);
				}
			}
		}

		/// <summary>
		/// First reuses any XEN igroup whose initiator set equals the given one, whatever its ALUA
		/// flag. Next it searches with the ALUA flag required. Failing both, it creates an igroup
		/// from the vscx_generated base name (CreateIGroup returns the real name) and adds each
		/// initiator. A null result from creation ends in BailOut, which throws.
		/// </summary>
		private String GetOrCreateIGroup(AbstractController controller, HashSet<String> initiators, SrProtocols protocol, Boolean isAlua) {
			String igroupName = FindMatchingIGroup(controller, initiators);

			if (igroupName != null) {
				logger.Debug("Found an existing iGroup regardless of ALUA settings; re-using it to avoid a mismatch");
				return igroupName;
			}

			igroupName = FindMatchingIGroup(controller, initiators, isAlua);

			if (igroupName == null) {
				igroupName = Invoker.CreateIGroup(controller, "vscx_generated", protocol.ToString().ToLower(), "xen", isAlua);

				if (igroupName == null) {
					BailOut("Failed to create iGroup");
				} else {
					foreach (string initiator in initiators) {
						Invoker.AddToIGroup(controller, igroupName, initiator);
					}
				}
			}

			logger.Debug("Exiting GetOrCreateIGroup with " + igroupName);
			return igroupName;
		}

		/// <summary>
		/// A match needs the XEN OS type, the same count and containment both ways, which means the
		/// same set. The first match in dictionary order wins.
		/// </summary>
		private String FindMatchingIGroup(AbstractController controller, HashSet<string> initiators) {
			String igroupName = null;
			IDictionary<String, ElsatraIGroup> iGroups = Invoker.GetIGroups(controller);
			foreach (ElsatraIGroup group in iGroups.Values) {
				if ((group.OperatingSystem == ElsatraIGroup.OperatingSystems.XEN) && (group.Initiators.Count == initiators.Count) && group.Initiators.All(x => initiators.Contains(x)) && initiators.All(x => group.Initiators.Contains(x))) {
					igroupName = group.Name;
					break;
				}
			}
			return igroupName;
		}

		/// <summary>
		/// Same set-equality match, with the igroup's ALUA flag also required to equal isAlua.
		/// </summary>
		private String FindMatchingIGroup(AbstractController controller, HashSet<string> initiators, Boolean isAlua) {
			String igroupName = null;
			IDictionary<String, ElsatraIGroup> iGroups = Invoker.GetIGroups(controller);
			foreach (ElsatraIGroup group in iGroups.Values) {
				if ((group.OperatingSystem == ElsatraIGroup.OperatingSystems.XEN) && (group.Initiators.Count == initiators.Count) && (group.IsAluaEnabled == isAlua) && group.Initiators.All(x => initiators.Contains(x)) && initiators.All(x => group.Initiators.Contains(x))) {
					igroupName = group.Name;
					break;
				}
			}
			return igroupName;
		}

		/// <summary>
		/// Returns false as soon as any existing session of one of these initiators has a
		/// connection on an interface outside the usable iSCSI set. With no such sessions it
		/// returns true.
		/// </summary>
		private Boolean IsSafeToLimitSendTargets(HashSet<String> initiators) {
			HashSet<String> xenNics = ipHash.GetUsableIscsiNetworkDevices();
			List<ElsatraIscsiSession> iscsiSessions = Invoker.GetIscsiSessions(controller);

			foreach (String initiator in initiators) {
				foreach (ElsatraIscsiSession iscsiSession in iscsiSessions) {
					// Check if this session is for the one we are looking at
					if (initiator == iscsiSession.InitiatorNodename) {
						// Check if all of the connections are for NICs on the host that we know about
						foreach (ElsatraIscsiConnection connection in iscsiSession.Connections) {
							if (!xenNics.Contains(connection.InterfaceName)) {
								// Found an ISCSI connection to an unknown XEN nic.  
								// It would be a bad idea to remove any of this initiator's send_targets
								return false;
							}
						}
					}
				}
			}
			return true;
		}

		private void BailOut(String error) {
			this.BailOut(error, null);
		}

		/// <summary>
		/// Always throws. If undo holds anything, it logs an EMS notice naming the first created
		/// object and destroys all of them. It then logs the error as a warning and wraps it with a
		/// code. Failure messages about NFS mounting map to NFS_MOUNT_ERROR and a bad SCSIid maps
		/// to SCSI_ID_UNAVAILABLE. A RuntimeException caused by controller authentication or API
		/// failure maps to ZAPI_FAILED, and anything else gets no code.
		/// </summary>
		private void BailOut(String error, Exception ex) {
			if (undo.Count > 0) {
				Invoker.LogToEms(controller, "User " + user + " requested " + undo[0] + " but there was a problem.  We will clean up the unused volume/LUN", (int)EmsSeverity.notice, ApplicationName, Version, HomeNodeName);
				this.CleanUp();
			}
			Invoker.LogToEms(controller, error, (int)EmsSeverity.warning, ApplicationName, Version, HomeNodeName);
			logger.Error("BailOut: " + error, ex);
			Exception exception = new Exception(error, ex);
			if (ex is XenAPI.Failure) {
				if (error.Contains("error while attempting to mount the NFS share") ||	error.Contains("Unable to detect an NFS service on this target")) {
					exception.Data.Add("code", ErrorCodes.NFS_MOUNT_ERROR);
				} else if (error.Contains("The SCSIid parameter is missing or incorrect")) {
					exception.Data.Add("code", ErrorCodes.SCSI_ID_UNAVAILABLE);
				}
			} else if (ex is RuntimeException) {
				RuntimeException runtimeException = (RuntimeException)ex;
				if (runtimeException.ErrorRecord.Exception is NaAuthException || runtimeException.ErrorRecord.Exception is NaApiFailedException) {
					exception.Data.Add("code", ErrorCodes.ZAPI_FAILED);
				}
			}
			throw exception;
		}

		/// <summary>
		/// Walks undo in creation order and destroys volumes by name and LUNs by path. Each failure
		/// is logged, and the loop moves on to the next object.
		/// </summary>
		private void CleanUp() {
			foreach (Object o in undo) {
				if (o is ElsatraVolume) {
					ElsatraVolume volume = o as ElsatraVolume;
					try {
						Invoker.DestroyVolume(controller, volume.Name);
					} catch (Exception ex) {
						logger.Error("Failed to clean up volume " + volume.Name, ex);
					}
				}
				if (o is ElsatraLun) {
					ElsatraLun lun = o as ElsatraLun;
					try {
						Invoker.DestroyLun(controller, lun.Path);
					} catch (Exception ex) {
						logger.Error("Failed to clean up LUN " + lun.Path, ex);
					}
				}
			}
		}
	}
}
