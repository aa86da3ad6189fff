/*
 * Looks up maximum volume sizes for a controller and aggregate from an XML table keyed by release
 * and storage platform. The static constructor loads that table once into a single shared
 * instance, and the public getters load it on demand if it is still missing. A getter maps the
 * controller to a major.minor release and a platform model, picks the 32-bit or the other
 * block-type limit, and converts that limit from gigabytes to bytes. Any controller, node or key
 * that cannot be resolved falls back to fixed defaults.
 */
using System;
using System.Collections.Generic;
using AlbeZo.data;
using System.IO;
using System.Xml;
using System.Linq;

namespace AlbeZo
{
	public class VolumeMaximums
	{
		public string FilePath { get; private set; }

		private static log4net.ILog logger = AlbeZoLogManager.GetLogger(typeof(VolumeMaximums));
		/// <summary>
		/// Replaced by the constructor with the map built during loading.
		/// </summary>
		private IDictionary<ReleasePlatform, VolSizes> sizeMap = new Dictionary<ReleasePlatform, VolSizes>();

		/// <summary>
		/// Dictionary key; equality and hashing both use the release and the platform, so a freshly
		/// built key finds a stored entry with the same strings.
		/// </summary>
		private class ReleasePlatform
		{
			public String ontapRelease;
			public String storagePlatform;
			public ReleasePlatform(String ontapRelease, String storagePlatform)
			{
				this.ontapRelease = ontapRelease;
				this.storagePlatform = storagePlatform;
			}

			/// <summary>
			/// Strings are compared by ordinal value, so a release or platform differing only in
			/// case does not match.
			/// </summary>
			public override bool Equals (object obj)
			{
				if (obj == null)
					return false;
				
				ReleasePlatform rp = obj as ReleasePlatform;
				if ((Object)rp == null)
					return false;

				return this.ontapRelease == rp.ontapRelease && this.storagePlatform == rp.storagePlatform;
			}

			public bool Equals (ReleasePlatform p)
			{
				if (p == null)
					return false;

				return this.ontapRelease == p.ontapRelease && this.storagePlatform == p.storagePlatform;
			}

			/// <summary>
			/// XOR of both string hashes, consistent with Equals; a null field, such as from a
			/// missing XML attribute, throws here when the key is added or looked up.
			/// </summary>
			public override int GetHashCode ()
			{
				return this.ontapRelease.GetHashCode () ^ this.storagePlatform.GetHashCode ();
			}
		}
		/// <summary>
		/// Limits are in gigabytes; the parameterless constructor leaves them at 0, so a limit
		/// element absent from the file stays 0 for that key.
		/// </summary>
		private class VolSizes
		{
			public double max32bitdensevol;
			public double max32bitdensesharedvol;
			public double max64bitdensevol;
			public double max64bitdensesharedvol;
			public VolSizes () { }
			public VolSizes(double max32bitdensevol, double max32bitdensesharedvol, double max64bitdensevol, double max64bitdensesharedvol)
			{
				this.max32bitdensevol = max32bitdensevol;
				this.max32bitdensesharedvol = max32bitdensesharedvol;
				this.max64bitdensevol = max64bitdensevol;
				this.max64bitdensesharedvol = max64bitdensesharedvol;
			}
		}

		/// <summary>
		/// Null means not loaded yet; once set, further load calls do nothing.
		/// </summary>
		private static VolumeMaximums instance = null;
		/// <summary>
		/// 14 TB for unshared and 32 TB for shared volumes, held in gigabytes like the file values.
		/// </summary>
		private static readonly VolSizes defaultVolSizes = new VolSizes(Sizes.Convert(14, Size.TERABYTE, Size.GIGABYTE),
			Sizes.Convert(32, Size.TERABYTE, Size.GIGABYTE), Sizes.Convert(14, Size.TERABYTE, Size.GIGABYTE),
			Sizes.Convert(32, Size.TERABYTE, Size.GIGABYTE));

		private VolumeMaximums(IDictionary<ReleasePlatform, VolSizes> SizeMap)
		{
			this.sizeMap = SizeMap;
		}

		/// <summary>
		/// Runs before the class is first used, so an exception here, such as a missing file, makes
		/// the type fail to initialize.
		/// </summary>
		static VolumeMaximums()
		{
			// Attempt to load the volumemaximums.xml file.  The file is stored in the same location as the Albezo executable.
			String filePath = System.Reflection.MethodBase.GetCurrentMethod()
				.DeclaringType.Assembly.Location;
			// Keeps everything up to and including the last backslash, e.g. C:\apps\AlbeZo.exe
			// gives C:\apps\.
			String dir = filePath.Remove(filePath.LastIndexOf('\\')+1);
			LoadVolumeMaximums(Path.Combine(dir, "volumemaximums.xml"));
		}

		/// <summary>
		/// The default argument is relative to the current working directory.
		/// </summary>
		public static void LoadVolumeMaximums(string filePath = "volumemaximums.xml")
		{
			if (VolumeMaximums.instance == null)
			{
				VolumeMaximums.logger.Debug("Loading volume maximums from file: " + filePath);

				IDictionary<ReleasePlatform, VolSizes> sizeMap = new Dictionary<ReleasePlatform, VolSizes>();

				// A null XmlResolver stops the reader from resolving external resources.
				using (XmlReader reader = new XmlTextReader(new FileStream(filePath, FileMode.Open, FileAccess.Read)) { XmlResolver = null })
				{
					// Tracks the current key: an ontap element replaces only the release and a
					// storage element replaces only the platform, so the two combine across
					// elements.
					ReleasePlatform rel = new ReleasePlatform("", "");
					VolSizes sizes = null;
					// ReadElementContentAsDouble already moves the reader past the end tag, so the
					// loop must skip Read once or it would pass over the next node, e.g. a sibling
					// limit element.
					bool advanced = false;
					while (advanced || reader.Read())
					{
						advanced = false;
						if (reader.NodeType == XmlNodeType.Element)
						{
							if (reader.Name == "ontap")
							{
								var currRel = reader.GetAttribute("release");
								System.Console.WriteLine("Found ontap release "+currRel);
								rel = new ReleasePlatform(currRel, rel.storagePlatform);
								// Cleared so the next limit element starts a new entry under the
								// new key.
								sizes = null;
							}
							else if (reader.Name == "storage")
							{
								var currPlat = reader.GetAttribute("platform");
								System.Console.WriteLine("Found storage platform "+currPlat);
								rel = new ReleasePlatform(rel.ontapRelease, currPlat);
								sizes = null;
							}
							else if (reader.Name == "max32bitdensevol" ||
								reader.Name == "max32bitdensesharedvol" ||
								reader.Name == "max64bitdensevol" || 
								reader.Name == "max64bitdensesharedvol")
							{
								// The first limit element after a key change creates and registers
								// the entry; a release and platform pair that appears twice makes
								// Add throw.
								if (sizes == null)
								{
									sizes = new VolSizes();
									sizeMap.Add(rel, sizes);
								}
								if (reader.Name == "max32bitdensevol")
								{
									// Throws if the element content is not a number.
									sizes.max32bitdensevol = reader.ReadElementContentAsDouble();
								}
								else if (reader.Name == "max32bitdensesharedvol")
								{
									sizes.max32bitdensesharedvol = reader.ReadElementContentAsDouble();
								}
								else if (reader.Name == "max64bitdensevol")
								{
									sizes.max64bitdensevol = reader.ReadElementContentAsDouble();
								}
								else if (reader.Name == "max64bitdensesharedvol")
								{
									sizes.max64bitdensesharedvol = reader.ReadElementContentAsDouble();
								}
								advanced = true;
							}
						}
					}
				}

				// Set only after the whole file parses; a failure before this leaves instance
				// null.
				VolumeMaximums.instance = new VolumeMaximums(sizeMap);
			}
		}

		public static double GetMaxDenseVolSize(ElsatraController controller, ElsatraAggregate aggr)
		{
			if (VolumeMaximums.instance == null)
			{
				VolumeMaximums.logger.Warn("GetMaxDenseVolSize called without loading volume maximums; attempting to load from default file path");
				VolumeMaximums.LoadVolumeMaximums();
			}

			VolSizes sizes = GetVolSizes(controller, aggr);
			double size;
			// Any block type other than 32-bit uses the 64-bit limit.
			if (aggr.BlockType == ElsatraAggregate.BlockTypes.BLOCK_TYPE_32_BIT)
			{
				size = sizes.max32bitdensevol;
			}
			else
			{
				size = sizes.max64bitdensevol;
			}
			logger.Debug("GetMaxDenseVolSize of controller "+controller+", aggr "+aggr+" = "+size+" GB");
			return Sizes.Convert (size, Size.GIGABYTE, Size.BYTE);
		}

		public static double GetMaxDenseSharedVolSize(ElsatraController controller, ElsatraAggregate aggr)
		{
			if (VolumeMaximums.instance == null)
			{
				// Message text names GetMaxDenseVolSize although this is the shared-volume getter.
				VolumeMaximums.logger.Warn("GetMaxDenseVolSize called without loading volume maximums; attempting to load from default file path");
				VolumeMaximums.LoadVolumeMaximums();
			}

			VolSizes sizes = GetVolSizes(controller, aggr);
			double size;
			if (aggr.BlockType == ElsatraAggregate.BlockTypes.BLOCK_TYPE_32_BIT)
			{
				size = sizes.max32bitdensesharedvol;
			}
			else
			{
				size = sizes.max64bitdensesharedvol;
			}
			logger.Debug("GetMaxDenseSharedVolSize of controller "+controller+", aggr "+aggr+" = "+size+" GB");
			return Sizes.Convert (size, Size.GIGABYTE, Size.BYTE);
		}

		/// <summary>
		/// Chooses the platform model by controller type: a filer or node uses its own model, and
		/// admin and data vservers use the node whose name matches the aggregate's home node. A
		/// missing admin vserver, a missing node or an unknown type gives the defaults.
		/// </summary>
		private static VolSizes GetVolSizes(ElsatraController controller, ElsatraAggregate aggr)
		{
			String ontap = controller.GetMajorMinorVersion();
			if (controller is ElsatraFiler)
			{
				ElsatraFiler filer = (ElsatraFiler)controller;
				return GetVolSizes(ontap, filer.Model);
			}
			else if (controller is ElsatraAdminVServer)
			{
				ElsatraAdminVServer vserver = (ElsatraAdminVServer)controller;
				// FirstOrDefault takes the first node with that name, or null if none has it.
				ElsatraNodeVServer node = vserver.NodeVServers.Values.FirstOrDefault(x => x.Name == aggr.HomeNodeName);
				if (node == null)
				{
					logger.Debug("Could not find Node Vserver for aggr home node "+aggr.HomeNodeName);
					return defaultVolSizes;
				}
				return GetVolSizes(ontap, node.Model);
			}
			else if (controller is ElsatraNodeVServer)
			{
				ElsatraNodeVServer node = (ElsatraNodeVServer)controller;
				return GetVolSizes (ontap, node.Model);
			} 
			else if (controller is ElsatraDataVServer)
			{
				ElsatraDataVServer data = (ElsatraDataVServer)controller;
				if (data.AdminVServer == null)
				{
					return defaultVolSizes;
				}
				ElsatraAdminVServer vserver = data.AdminVServer;
				ElsatraNodeVServer node = vserver.NodeVServers.Values.FirstOrDefault(x => x.Name == aggr.HomeNodeName);
				if (node == null)
				{
					logger.Debug("Could not find Node Vserver for aggr home node "+aggr.HomeNodeName);
					return defaultVolSizes;
				}
				return GetVolSizes(ontap, node.Model);
			}
			logger.Warn("GetVolSizes unable to recognize controller type "+controller+", returning defaults");
			return defaultVolSizes;
		}

		/// <summary>
		/// Expects instance to be set, which both public getters ensure first.
		/// </summary>
		private static VolSizes GetVolSizes(String ontapRelease, String storagePlatform)
		{
			ReleasePlatform rp = new ReleasePlatform(ontapRelease, storagePlatform);
			if (instance.sizeMap.ContainsKey(rp))
			{
				return instance.sizeMap[rp];
			}
			else
			{
				logger.Warn("Could not find volume maximum for release "+ontapRelease+" platform "+storagePlatform+"; returning defaults");
				return defaultVolSizes;
			}
		}
	}
}
