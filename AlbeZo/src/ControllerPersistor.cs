/*
 * Keeps two in-memory tables between application runs: controllers keyed by Id and connection
 * infos keyed by ConnectIpAddress. Each is stored in one file as two BinaryFormatter objects
 * inside a Rijndael-encrypted stream. The public constructor loads the file once. Each add, remove
 * or clear changes a table under that table's lock and then rewrites the whole file, unless told
 * not to save. Loading and saving retry up to ten times with growing pauses. Loading also upgrades
 * controllers that were stored without fields that newer data models have.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading;
using AlbeZo.data;
using log4net;

namespace AlbeZo
{
	/// <summary>
	/// Persists the ElsatraController information to be stored between application runs.
	/// </summary>
	public class ControllerPersistor
	{
		public string FileName { get; private set; }

		/// <summary>
		/// Keyed by controller Id; the same lock guards every read and write of this table,
		/// including serialization.
		/// </summary>
		private readonly IDictionary<string, ElsatraController> persistedControllers = new Dictionary<string, ElsatraController>();
		/// <summary>
		/// Keyed by ConnectIpAddress, so a second info for the same address replaces the first.
		/// </summary>
		private readonly IDictionary<string, ElsatraConnectionInfo> persistedConnectionInfos = new Dictionary<string, ElsatraConnectionInfo>();
		private static readonly ILog logger = AlbeZoLogManager.GetLogger(typeof(ControllerPersistor));

		/// <summary>
		/// Creates an empty persistor with no file name and does not read any file.
		/// </summary>
		protected ControllerPersistor()
		{
			this.FileName = null;
		}

		public ControllerPersistor(string fileName)
		{
			this.FileName = fileName;
			// Fills both tables from disk before any caller can add to them, which TryLoadFile
			// depends on because it inserts with Add.
			this.LoadFile();
		}

		#region Controllers

		internal ICollection<ElsatraController> PersistedControllers
		{
			// Returns a read-only copy of the values, so later adds or removes do not show up in a
			// list already handed out.
			get { return this.persistedControllers.Values.ToList().AsReadOnly(); }
		}

		public void AddController(ElsatraController controller, bool saveFile = true)
		{
			logger.Debug("AddController: " + controller);

			lock (this.persistedControllers)
			{
				//setting through the indexer replaces the entry if the key already exists (so you can update it)
				this.persistedControllers[controller.Id] = controller;
			}
			// Passing false lets batch callers change many entries and then write the file only
			// once.
			if (saveFile)
			{
				this.SaveFile();
			}
		}

		public void AddControllers(IEnumerable<ElsatraController> controllers)
		{
			logger.Debug("AddControllers");
			// ToList evaluates the sequence once before any changes, and one SaveFile follows the
			// whole batch instead of one per controller.
			foreach (ElsatraController controller in controllers.ToList())
			{
				this.AddController(controller, false);
			}
			this.SaveFile();
		}

		public bool RemoveController(ElsatraController controller)
		{
			logger.Debug("RemoveController: " + controller);
			var result = false;
			lock (this.persistedControllers)
			{
				result = this.persistedControllers.Remove(controller.Id);
			}

			// The file is rewritten only when an entry was actually removed.
			if (result)
			{
				this.SaveFile();
			}

			return result;
		}

		public void ClearAllControllers()
		{
			logger.Debug("ClearAllControllers");
			lock (this.persistedControllers)
			{
				this.persistedControllers.Clear();
			}

			// Unlike the remove methods, this rewrites the file even when the table was already
			// empty.
			this.SaveFile();
		}

		#endregion

		#region ConnectionInfos

		internal ICollection<ElsatraConnectionInfo> PersistedConnectionInfos 
		{
			get { return this.persistedConnectionInfos.Values.ToList().AsReadOnly(); }
		}

		public void AddConnectionInfo(ElsatraConnectionInfo connectionInfo, bool saveFile = true)
		{
			logger.Debug("AddConnectionInfo: " + connectionInfo);

			lock (this.persistedConnectionInfos)
			{
				//setting through the indexer replaces the entry if the key already exists (so you can update it)
				this.persistedConnectionInfos[connectionInfo.ConnectIpAddress] = connectionInfo;
			}
			if (saveFile)
			{
				this.SaveFile();
			}
		}

		public void AddConnectionInfos(IEnumerable<ElsatraConnectionInfo> connectionInfos)
		{
			logger.Debug("AddConnectionInfos");
			foreach (ElsatraConnectionInfo connectionInfo in connectionInfos.ToList())
			{
				this.AddConnectionInfo(connectionInfo, false);
			}
			this.SaveFile();
		}

		public bool RemoveConnectionInfo(ElsatraConnectionInfo connectionInfo, bool saveFile = true)
		{
			return this.RemoveConnectionInfo(connectionInfo.ConnectIpAddress, saveFile);
		}

		/// <summary>
		/// Saves only when something was removed and saveFile is true, so the file can go stale if
		/// callers pass false and never save.
		/// </summary>
		public bool RemoveConnectionInfo(string ConnectIpAddress, bool saveFile = true)
		{
			logger.Debug("RemoveConnectionInfo: " + ConnectIpAddress);
			var result = false;
			lock (this.persistedConnectionInfos)
			{
				result = this.persistedConnectionInfos.Remove(ConnectIpAddress);
			}

			if (result)
			{
				if (saveFile)
				{
					this.SaveFile();
				}
			}

			return result;
		}

		public void ClearAllConnectionInfos()
		{
			logger.Debug("ClearAllConnectionInfos");
			lock (this.persistedConnectionInfos)
			{
				this.persistedConnectionInfos.Clear();
			}

			this.SaveFile();
		}

		#endregion

		internal virtual void LoadFile()
		{
			logger.Debug("Loading controllers from " + FileName);

			var loaded = false;
			var count = 0;
			// Makes up to ten attempts, sleeping count cubed milliseconds after each failure (1,
			// 8, 27 and so on up to 1000), for about 3 s of waiting in the worst case.
			while (count < 10 && !(loaded = this.TryLoadFile()))
			{
				count++;
				Thread.Sleep(count*count*count); //wait longer and longer
			}

			if (!loaded)
			{
				// Failure is only logged, so the persistor carries on with whatever the tables
				// hold.
				logger.Error("Could not load persisted controllers from disk. Previously discovered controllers will need to be rediscovered.");
			}
		}

		/// <summary>
		/// Returns false only when opening, decrypting or deserializing throws, which lets LoadFile
		/// retry; a missing file counts as success.
		/// </summary>
		private bool TryLoadFile()
		{
			IDictionary<string, ElsatraController> elsatraControllers = null;
			IDictionary<string, ElsatraConnectionInfo> elsatraConnectionInfos = null;

			//lock during loading
			lock (this.FileName)
			{
				//do not do anything if file does not exist yet
				if (!File.Exists(FileName))
				{
					logger.Debug("File not found: " + FileName + " - loading nothing");
					return true;
				}

				try
				{
					using (var fileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read))
					{
						Rijndael rijAlg = Rijndael.Create();
						// Key and IV come from the runtime type's name, so a file can only be read
						// back by an instance of the same type that wrote it.
						var pwdb = new Rfc2898DeriveBytes(this.GetType().Name, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });

						// Set key and IV.
						rijAlg.Key = pwdb.GetBytes(rijAlg.KeySize/8);
						rijAlg.IV = pwdb.GetBytes(rijAlg.BlockSize/8);
						rijAlg.Padding = PaddingMode.PKCS7;

						var cryptoStream = new CryptoStream(fileStream, rijAlg.CreateDecryptor(), CryptoStreamMode.Read);
						var binaryFormatter = new BinaryFormatter(null,
						                                          new StreamingContext(StreamingContextStates.File));
						//next objects must be read in same order they were serialized
						logger.Debug("Reading data...");
						// The controllers table must be read first and the connection infos
						// second, matching the order TrySaveFile writes them.
						elsatraControllers =
							(IDictionary<string, ElsatraController>)binaryFormatter.Deserialize(cryptoStream);
						elsatraConnectionInfos =
							(IDictionary<string, ElsatraConnectionInfo>)binaryFormatter.Deserialize(cryptoStream);
						logger.Debug("Done reading");
						cryptoStream.Close();
					}
				}
				catch (Exception e)
				{
					logger.Debug("Exception in TryLoadFile", e);
					return false;
				}
			}

			//important to lock here so nothing else changes pc while we are loading
			if (elsatraControllers != null)
			{
				// The tables are filled only after both objects have deserialized, so a failed
				// attempt leaves them unchanged for the next retry.
				lock (this.persistedControllers)
				{
					foreach (var controller in elsatraControllers.Values)
					{
						logger.Debug("Controller: " + controller.ToString());
						// Data controllers stored without a LUN table get an empty one, and filers
						// stored without usable volumes get a copy of their full volume table.
						if (controller is ElsatraDataController)
						{
							var dataController = (ElsatraDataController) controller;
							if (dataController.Luns == null)
							{
								//v2.x introduced this in data model
								logger.Debug("Updating " + controller.Name + " to 2.x format to include empty LUN list.");
								dataController.Luns = new Dictionary<string, ElsatraLun>();
							}
							if (dataController is ElsatraFiler)
							{
								var filer = (ElsatraFiler) dataController;
								if (filer.UsableVolumes == null)
								{
									//v2.x introduced this in data model
									logger.Debug("Updating " + controller.Name +
									             " to 2.x format to include empty usable volumes list.");
									// This is a new dictionary holding the same volume objects, so
									// later adds or removes in one table do not affect the other.
									filer.UsableVolumes = new Dictionary<string, ElsatraVolume>(filer.Volumes);
								}

							}
						}
						else if (controller is ElsatraAdminVServer)
						{
							//v2.x introduced this in data model
							logger.Debug("Updating " + controller.Name +
							             " to 2.x format. Vservers are authenticated if the cluster is.");
							// Unlike the null checks above, this runs on every load and copies the
							// cluster's Authenticated flag onto each of its data vservers.
							var vserver = (ElsatraAdminVServer) controller;
							foreach (var dataVserver in vserver.DataVServers.Values)
							{
								dataVserver.Authenticated = vserver.Authenticated;
							}
						}
						// Add throws on a duplicate key, unlike the indexer in AddController; that
						// exception would escape the retry loop because it is thrown outside the
						// try.
						this.persistedControllers.Add(controller.Id, controller);
					}
				}
			}
			if (elsatraConnectionInfos != null)
			{
				lock (this.persistedConnectionInfos)
				{
					foreach (var connectionInfo in elsatraConnectionInfos.Values)
					{
						logger.Debug("Connection info: " + connectionInfo.ToString());
						this.persistedConnectionInfos.Add(connectionInfo.ConnectIpAddress, connectionInfo);
					}
				}
			}
			return true;
		}

		internal virtual void SaveFile()
		{
			logger.Debug("Persisting controllers to " + FileName);

			var saved = false;
			var count = 0;
			// Uses the same retry schedule as LoadFile, with ten attempts and up to about 3 s of
			// sleeping.
			while (count < 10 && !(saved = this.TrySaveFile()))
			{
				count++;
				Thread.Sleep(count * count * count); //wait longer and longer
			}

			if (!saved)
			{
				logger.Error("Could not save controllers. Please ensure the controllers data file is not locked or in use.");
			}
		}

		private bool TrySaveFile()
		{
			logger.Debug("TrySaveFile");
			// A bare file name gives an empty directory, and the creation step below is skipped
			// for it.
			string pathOnly = Path.GetDirectoryName(FileName);
			lock (this.FileName)
			{
				if (!string.IsNullOrEmpty(pathOnly) && !Directory.Exists(pathOnly))
				{
					try
					{
						Directory.CreateDirectory(pathOnly);
					}
					catch (Exception e)
					{
						logger.InfoFormat("Could not create data directory {0}", pathOnly);
						logger.Debug("Exception creating directory", e);
						return false;
					}
				}

				try
				{
					// FileMode.Create truncates an existing file, so every save replaces the whole
					// contents.
					using (var fileStream = new FileStream(FileName, FileMode.Create, FileAccess.Write))
					{
						Rijndael rijAlg = Rijndael.Create();
						var pwdb = new Rfc2898DeriveBytes(this.GetType().Name, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });

						// Set key and IV.
						rijAlg.Key = pwdb.GetBytes(rijAlg.KeySize/8);
						rijAlg.IV = pwdb.GetBytes(rijAlg.BlockSize/8);
						rijAlg.Padding = PaddingMode.PKCS7;

						var cryptoStream = new CryptoStream(fileStream, rijAlg.CreateEncryptor(), CryptoStreamMode.Write);
						var binaryFormatter = new BinaryFormatter(null,
						                                          new StreamingContext(StreamingContextStates.File));
						logger.Debug("Serializing " + persistedControllers.Count + " controllers");
						// Serializing under the table's lock stops a concurrent add or remove from
						// changing the dictionary while it is being written.
						lock (this.persistedControllers)
						{
							binaryFormatter.Serialize(cryptoStream, persistedControllers);
						}

						logger.Debug("Serializing " + this.persistedConnectionInfos.Count + " connection infos");
						lock (this.persistedConnectionInfos)
						{
							binaryFormatter.Serialize(cryptoStream, persistedConnectionInfos);
						}

						logger.Debug("Closing");
						// Closing the crypto stream writes the final PKCS7-padded block; without
						// it the file could not be decrypted.
						cryptoStream.Close();
					}
				}
				catch (Exception e)
				{
					logger.Debug("Exception in TrySaveFile", e);
					return false;
				}
			}
			return true;
		}

		internal virtual void DeleteFile()
		{
			lock (this.FileName)
			{
				// The deleted file is reached only through FileName, so later saves recreate it
				// from the tables still in memory.
				var fileInfo = new FileInfo(FileName);
				//retry delete in case still being read
				for (var i = 0; i < 10; i++)
				{
					try
					{
						fileInfo.Delete();
						break;
					}
					catch (Exception)
					{
						// Makes up to ten attempts, sleeping 0, 1, 4 and so on up to 81 ms after
						// each failure; if the last attempt fails, the method gives up without
						// reporting it.
						Thread.Sleep(i*i);
					}
				}
			}
		}
	}
}
