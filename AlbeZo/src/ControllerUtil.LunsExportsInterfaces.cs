/*
 * Refreshes cached storage-controller state by running PowerShell cmdlets through
 * powerShellAccessor and copying the returned properties onto the filer, vserver and volume
 * objects passed in. Each method builds a command string with $args[n] placeholders, fills them in
 * order from an argument array, and passes the controller's ConnectionInfo.PSObject as the
 * -Controller value. LUNs are stored by path in Luns, exports by path in Exports, and interfaces
 * by IP address in both Interfaces and UsableInterfaces. PopulateInterfaces may call GetLicenses
 * and BuildUsingGetNaNetwork, then removes any stored interface whose IP was not seen in that
 * pass. The smaller private helpers fill single volume fields or convert raw date values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using log4net;

namespace AlbeZo
{
	public partial class ControllerUtil
	{
		/// <summary>
		/// Populates the luns in a given physical filer.
		/// </summary>
		/// <param name="filer">Filer object to populate.</param>
		/// <param name="lunPath">
		/// If specified, it will return information on only the single LUN
		/// with the given path.
		/// </param>
		/// <param name="ignoreGeometry">
		/// If true, ignore any geometry info about the LUN, which is more expensive to get.
		/// </param>
		internal void PopulateLuns(data.ElsatraFiler filer, string lunPath = null, bool ignoreGeometry = true) {
            logger.Debug("PopulateLuns (start): " + filer);

            // The query grows from this base. $args[0] is always the controller connection, and "
            // -Path $args[1]" is added only together with the lunPath argument, so placeholder
            // numbers stay in step with the args list order.
            StringBuilder query = new StringBuilder("Get-NaLun -Controller $args[0]");
            List<Object> args = new List<object>();

            args.Add(filer.ConnectionInfo.PSObject);

            if (lunPath != null) {
            	query.Append(" -Path $args[1]");
            	args.Add(lunPath);
            }

            // A null result returns before the clear below, so a failed call leaves the LUNs
            // already cached on the filer in place.
            ICollection<PSObject> powerShellResults = powerShellAccessor.InvokeScript(query.ToString(), args.ToArray());
            if (powerShellResults == null) {
            	return;
            }
            
            // Remove all of the old luns if repopulating whole filer.
            if (lunPath == null) {
            	// Clearing happens only after a non-null result. A single-path refresh keeps every
            	// other cached LUN and just replaces the entry at that path.
            	filer.Luns.Clear();
            }
            
            foreach (PSObject o in powerShellResults) {
                string path = (string)o.Properties["Path"].Value;
                logger.Debug("Processing LUN with path " + path);

                // The qtree pattern is tried first; its groups 1, 2 and 3 give volume, qtree and
                // LUN name. If it fails, the volume-only pattern supplies groups 1 and 2 as volume
                // and LUN name, and qtreeName stays "unknown".
                Match m = regexLunWithVolAndQtree.Match(path);
                string volumeName = "unknown", qtreeName = "unknown", lunName = "unknown";

                if (m.Success) {
                    logger.Debug("Found LUN in a qtree: " + m.Groups[2].Value);
                    volumeName = m.Groups[1].Value;
                    qtreeName = m.Groups[2].Value;
                    lunName = m.Groups[3].Value;
                } else {
                    m = regexLunWithVolOnly.Match(path);

                    if (m.Success) {
                        logger.Debug("Found LUN in a volume: " + m.Groups[1].Value);
                        volumeName = m.Groups[1].Value;
                        lunName = m.Groups[2].Value;
                    } else {
                        // The LUN is still built below with its names left as "unknown", so one
                        // unmatched path does not stop the remaining rows from loading.
                        logger.Error("Unable to find volume or qtree info from " + path);
                    }
                }

                if (path != null) {
                    // Enum.Parse is called with ignoreCase true, so the MultiprotocolType text
                    // matches an enum member whatever its casing.
                    data.ElsatraLun.MultiProtocolTypes protocolType =
                        (data.ElsatraLun.MultiProtocolTypes)Enum.Parse(typeof(data.ElsatraLun.MultiProtocolTypes), 
                                (string)o.Properties["MultiprotocolType"].Value, true);
                    string serialNumber = (string)o.Properties["SerialNumber"].Value;
                    // Each nullable read falls back when the property is null: false for the flags
                    // and 0 for the sizes. Sizes arrive as decimal and are cast down to long.
                    bool isSpaceReservationEnabled = (bool?)o.Properties["IsSpaceReservationEnabled"].Value ?? false;
                    long sizeUsed = (long)((decimal?)o.Properties["SizeUsed"].Value ?? 0);
                    long totalSize = (long)((decimal?)o.Properties["TotalSize"].Value ?? 0);
                    // Free space is derived, not read: TotalSize 1000 and SizeUsed 250 give 750.
                    // With both sizes missing, it is 0.
                    long freeSpace = totalSize - sizeUsed;
                    bool isOnline = (bool?)o.Properties["Online"].Value ?? false;

                    // Parse out geometry info
                    long maxResize = -1;
                    // Geometry costs one extra cmdlet call per LUN, so it runs only when
                    // ignoreGeometry is false; otherwise maxResize keeps -1.
                    if (!ignoreGeometry) {
	                    query = new StringBuilder("Get-NaLunGeometry -Controller $args[0] -Path $args[1]");
	                    // The query and args from the list call are reused, so args is emptied
	                    // before the controller and this LUN's path go back in as $args[0] and
	                    // $args[1].
	                    args.Clear();
	                    args.Add(filer.ConnectionInfo.PSObject);
	                    args.Add(path);
	                    ICollection<PSObject> geometryResults = powerShellAccessor.InvokeScript(query.ToString(), args.ToArray());
	                    if (geometryResults != null && geometryResults.Count > 0)
	                    {             
	                        // Like the data-vserver overload, the Count check guards First()
	                        // against an empty geometry result. When no row comes back,
	                        // maxResize stays -1.
	                        PSObject geoObject = geometryResults.First();
	                        // A null MaxResizeSize also falls back to -1, so -1 covers both "not
	                        // fetched" and "not reported".
	                        maxResize = (long?)geoObject.Properties["MaxResizeSize"].Value ?? -1;
	                    }
                    }
                    
                    data.ElsatraLun newLun = new data.ElsatraLun(lunName, volumeName, qtreeName, path,
                                                           serialNumber, protocolType, isSpaceReservationEnabled,
                                                           totalSize, sizeUsed, freeSpace, maxResize, isOnline);
                    // The LUN is timestamped and then stored under its full path, overwriting any
                    // earlier entry for that path.
                    newLun.LastUpdatedNow();
                    filer.Luns[path] = newLun;
                }
            }

            logger.Debug("PopulateLuns (end): " + filer);
		}

		/// <summary>
		/// Populates the luns in a given virtual  filer.
		/// </summary>
		/// <param name="dataVServer">Filer object to populate.</param>
		/// <param name="lunPath">
		/// If specified, it will return information on only the single LUN
		/// with the given path.
		/// </param>
		/// <param name="ignoreGeometry">
		/// If true, ignore any geometry info about the LUN, which is more expensive to get.
		/// </param>
		internal void PopulateLuns(data.ElsatraDataVServer dataVServer, string lunPath = null, bool ignoreGeometry = true) {
            logger.Debug("PopulateLuns (start): " + dataVServer);

            string query = "Get-NcLun -Controller $args[0] -Path $args[1]";
            List<Object> args = new List<object>();

            args.Add(dataVServer.ConnectionInfo.PSObject);

            if (lunPath != null) {
            	args.Add(lunPath);
            }

            // As in the physical-filer overload, a null result returns before any clearing and
            // leaves the cached LUNs untouched.
            ICollection<PSObject> powerShellResults = powerShellAccessor.InvokeScript(query, args.ToArray());
            if (powerShellResults == null) {
            	return;
            }
            
            // Remove all of the old luns if repopulating whole filer.
            if (lunPath == null) {
            	dataVServer.Luns.Clear();
            }
            
            foreach (PSObject o in powerShellResults) {
                string path = (string)o.Properties["Path"].Value;
                logger.Debug("Processing LUN with path " + path);

                // Path splitting uses the same two regex fields as the physical-filer overload, so
                // changing either pattern affects both LUN sources.
                Match m = regexLunWithVolAndQtree.Match(path);
                string volumeName = "unknown", qtreeName = "unknown", lunName = "unknown";

                if (m.Success) {
                    logger.Debug("Found LUN in a qtree: " + m.Groups[2].Value);
                    volumeName = m.Groups[1].Value;
                    qtreeName = m.Groups[2].Value;
                    lunName = m.Groups[3].Value;
                } else {
                    m = regexLunWithVolOnly.Match(path);

                    if (m.Success) {
                        logger.Debug("Found LUN in a volume: " + m.Groups[1].Value);
                        volumeName = m.Groups[1].Value;
                        lunName = m.Groups[2].Value;
                    } else {
                        logger.Error("Unable to find volume or qtree info from " + path);
                    }
                }

                if (path != null) {
                    data.ElsatraLun.MultiProtocolTypes protocolType =
                        (data.ElsatraLun.MultiProtocolTypes)Enum.Parse(typeof(data.ElsatraLun.MultiProtocolTypes), 
                                (string)o.Properties["MultiprotocolType"].Value, true);
                    string serialNumber = (string)o.Properties["SerialNumber"].Value;
                    bool isSpaceReservationEnabled = (bool?)o.Properties["IsSpaceReservationEnabled"].Value ?? false;
                    long sizeUsed = (long)((decimal?)o.Properties["SizeUsed"].Value ?? 0);
                    // This cmdlet's total size is read from the Size property rather than
                    // TotalSize. The other field reads and their defaults match the physical-filer
                    // overload.
                    long totalSize = (long)((decimal?)o.Properties["Size"].Value ?? 0);
                    bool isOnline = (bool?)o.Properties["Online"].Value ?? false;
                    long freeSpace = totalSize - sizeUsed;

                                        // Parse out geometry info
                    long maxResize = -1;
                    if (!ignoreGeometry) {
	                    // Here query is a plain string, so it is simply reassigned. args is again
	                    // emptied and refilled so the geometry call gets the controller and this
	                    // LUN's path.
	                    query = "Get-NcLunGeometry -Controller $args[0] -Path $args[1]";
	                    args.Clear();
	                    args.Add(dataVServer.ConnectionInfo.PSObject);
	                    args.Add(path);
	                    ICollection<PSObject> geometryResults = powerShellAccessor.InvokeScript(query.ToString(), args.ToArray());
	                    // maxResize remains -1 whenever the geometry call returns nothing or
	                    // MaxResizeSize is null.
	                    if (geometryResults != null && geometryResults.Count > 0)
	                    {             
	                        PSObject geoObject = geometryResults.First();
	                        maxResize = (long?)geoObject.Properties["MaxResizeSize"].Value ?? -1;
	                    }
                    }
                    
                    data.ElsatraLun newLun = new data.ElsatraLun(lunName, volumeName, qtreeName, path,
                                                           serialNumber, protocolType, isSpaceReservationEnabled,
                                                           totalSize, sizeUsed, freeSpace, maxResize, isOnline);
                    newLun.LastUpdatedNow();
                    // Entries are keyed by full LUN path, so a single-path refresh replaces only
                    // that one entry on the vserver.
                    dataVServer.Luns[path] = newLun;
                }
            }

            logger.Debug("PopulateLuns (end): " + dataVServer);
		}

        /// <summary>
        /// Returns a volume's snapshot figure in bytes by running a df command through
        /// Invoke-NaSystemApi and reading a number from its text output. It returns 0 for an empty
        /// result, for a status other than "passed", and for a response with no matching row.
        /// </summary>
        private long GetSnapshotSize(data.ElsatraController controller, string volumeName)
        {
            StringBuilder query = new StringBuilder("Invoke-NaSystemApi -Controller $args[0]");
            List<Object> args = new List<object>();

            // C-mode only feature, always apply query commands to the physical filer
            if (controller is data.ElsatraVFiler && ((data.ElsatraVFiler)controller).PhysicalFiler != null)
            {
                args.Add(((data.ElsatraVFiler)controller).PhysicalFiler.ConnectionInfo.PSObject);
            }
            else
            {
                // A vfiler with no PhysicalFiler set, or any other controller type, is queried
                // over its own connection.
                args.Add(controller.ConnectionInfo.PSObject);
            }

            //<system-cli><arg>df</arg></system-cli>
            StringBuilder command = new StringBuilder();
            // The request is written as XML into the command StringBuilder: a system-cli element
            // with priv set to admin, and an args element holding one arg per CLI word.
            XmlWriter writer = new XmlTextWriter(new StringWriter(command));
            writer.WriteStartElement("system-cli");
            writer.WriteElementString("priv", "admin");
            writer.WriteStartElement("args");
            if (controller is data.ElsatraVFiler && ((data.ElsatraVFiler)controller).PhysicalFiler != null)
            {
                // For a vfiler the words become "vfiler run <name> df <volume>", so the physical
                // filer runs df in that vfiler's context; otherwise they are just "df <volume>".
                writer.WriteElementString("arg", "vfiler");
                writer.WriteElementString("arg", "run");
                writer.WriteElementString("arg", ((data.ElsatraVFiler)controller).Name);
            }
            writer.WriteElementString("arg", "df");
            writer.WriteElementString("arg", volumeName);
            writer.WriteEndElement();
            writer.WriteEndElement();

            query.Append(" -Request $args[1]");
            // The serialized XML becomes $args[1], which the query passes to -Request.
            args.Add(command.ToString());

            ICollection<PSObject> results = powerShellAccessor.InvokeScript(query.ToString(), args.ToArray());

            if (results == null || results.Count == 0)
            {
                return 0;
            }

            // The first result's BaseObject is cast to XmlDocument. Its root must carry status
            // "passed" and have a child, and that child's inner text holds the CLI output.
            XmlDocument res = (XmlDocument)results.First().BaseObject;

            if (res.DocumentElement.Attributes["status"] != null &&
                res.DocumentElement.Attributes["status"].Value == "passed" &&
                res.DocumentElement.HasChildNodes)
            {
                string responseText = res.DocumentElement.FirstChild.InnerText;

                //volulnx11_nas1_vol/.snapshot              0 1122279760   408697592   713582168  36% /vol/volulnx11_nas1_vol/.snapshot
                Regex pattern = new Regex(@"/vol/" + volumeName + @"/\.snapshot\s+\d+\s+(\d+)");
                // The pattern finds this volume's .snapshot row, skips the first number and
                // captures the second. For a row "/vol/v1/.snapshot   0   2048 ..." the capture is
                // 2048, and the method returns 2048 * 1024 = 2097152.
                Match m = pattern.Match(responseText);
                if (m.Success)
                {
                    //x 1024 to get byte value
                    return long.Parse(m.Groups[1].Value) * 1024;
                }
            }

            return 0;
        }

        /// <summary>
        /// Sets the volume's IsSnapMirrorSource and IsSnapMirrorDestination flags from
        /// Test-NaSnapmirrorVolume. The volume name is $args[0] and the controller is $args[1], the
        /// reverse of most queries here.
        /// </summary>
        private void GetSnapmirrorSourceDest(data.ElsatraFiler filer, data.ElsatraVolume vol)
        {
            string query = "Test-NaSnapmirrorVolume -Volume $args[0] -Controller $args[1]";
            List<Object> args = new List<object>();
            args.Add(vol.Name);
            args.Add(filer.ConnectionInfo.PSObject);
            ICollection<PSObject> results = powerShellAccessor.InvokeScript(query, args.ToArray());

            // A null or empty result counts as neither source nor destination, so both flags are
            // overwritten on this path as well.
            if (results == null || results.Count == 0)
            {
                vol.IsSnapMirrorSource = false;
                vol.IsSnapMirrorDestination = false;
                return;
            }

            // Only the first result row is read, and a null property counts as false.
            PSObject thisResult = results.First();
            vol.IsSnapMirrorSource = (bool?)thisResult.Properties["IsSource"].Value ?? false;
            vol.IsSnapMirrorDestination = (bool?)thisResult.Properties["IsDestination"].Value ?? false;
        }

        /// <summary>
        /// Converts a text date to DateTime after cutting out its second-to-last space-separated
        /// token. Returns null when neither accepted layout matches.
        /// </summary>
        private DateTime? ParseZAPIDate(string zapiDate)
        {
            zapiDate = zapiDate.Trim();
            // index1 is the last space and index2 the space before it, and the text between them
            // is dropped. For "A B C D E F", index1 precedes F and index2 precedes E, giving "A B
            // C D F", the five fields the formats below expect.
            int index1 = zapiDate.LastIndexOf(' ');
            int index2 = zapiDate.LastIndexOf(' ', index1 - 1);
            zapiDate = zapiDate.Substring(0, index2) + zapiDate.Substring(index1);

            DateTime zapiDateTimeParsed;
            // The two-digit day format is tried first. A single-digit day padded with two spaces
            // falls through to the second format. Parsing uses InvariantCulture, so English day
            // and month abbreviations match whatever the host culture is.
            if (DateTime.TryParseExact(zapiDate, "ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out zapiDateTimeParsed))
            {
                return zapiDateTimeParsed;
            }
            else if (DateTime.TryParseExact(zapiDate, "ddd MMM  d HH:mm:ss yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out zapiDateTimeParsed))
            {
                return zapiDateTimeParsed;
            }
            else
            {
                // Null, not an exception, marks a value that matched neither format, so callers
                // must handle a missing date.
                return null;
            }
        }

        private DateTime ConvertFromUnixTimestamp(long secondsSinceUnixEpoch)
        {
            // The given seconds are counted forward from the Unix epoch built here: 0 returns the
            // epoch itself, and 86400 returns exactly one day after it.
            DateTime dtDateTimeUTC = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
            return dtDateTimeUTC.AddSeconds(secondsSinceUnixEpoch);
        }

        /// <summary>
        /// Reads the Get-NcSis result for one volume, asking the cmdlet for up to 3 ZAPI retries,
        /// and copies its state, status and last operation times onto the volume.
        /// </summary>
        private void GetSisDetails(data.ElsatraDataVServer dataVServer, data.ElsatraVolume volume)
        {
            string query = "Get-NcSis -Name $args[0] -Controller $args[1] -ZapiRetryCount 3";
            List<Object> args = new List<object>();
            args.Add(volume.Name);
            args.Add(dataVServer.ConnectionInfo.PSObject);
            ICollection<PSObject> results = powerShellAccessor.InvokeScript(query, args.ToArray());
            // A null result and an empty one both leave every SIS field on the volume unchanged.
            if (results != null)
            {
                if (results.Count == 0)
                {
                    return; // something went wrong...
                }
                PSObject thisResult = results.First();

                // IsSisEnabled is true only when State equals "enabled" exactly, an ordinal and
                // case-sensitive match. A null State becomes "disabled" and so gives false.
                volume.IsSisEnabled = "enabled".Equals((string)thisResult.Properties["State"].Value ?? "disabled");
                // Status is parsed ignoring case, with a null Status treated as "idle".
                volume.SisStatus = (data.ElsatraVolume.SisStatuses)Enum.Parse(typeof(data.ElsatraVolume.SisStatuses), (string)thisResult.Properties["Status"].Value ?? "idle", true);
                // Timestamps arrive as decimal seconds. A missing value becomes 0, which converts
                // to the epoch itself rather than to no date.
                volume.LastSisBeginDate = ConvertFromUnixTimestamp((long)((decimal?)thisResult.Properties["LastOpBeginTimestamp"].Value ?? 0));
                volume.LastSisEndDate = ConvertFromUnixTimestamp((long)((decimal?)thisResult.Properties["LastOpEndTimestamp"].Value ?? 0));
            }
        }

        /// <summary>
        /// Records each export reported by Get-NaNfsExport in filer.Exports, mapping its Pathname
        /// to its ActualPathname.
        /// </summary>
        internal void PopulateExports(data.ElsatraFiler filer)
        {
            logger.DebugFormat("PopulateExports on {0}", filer.ToString());

            //<cli-result>
            //<Get-NaNfsExport>
            //    <Pathname>/vol/volulnx11_nas1_vol</Pathname>
            //    <ActualPathname>/vol/volulnx11_nas1_vol</ActualPathname>
            //    <AnonGid>-2</AnonGid>
            //    <AnonGidDisplay>4294967294</AnonGidDisplay>
            //    <AnonUid>-2</AnonUid>
            //    <AnonUidDisplay>4294967294</AnonUidDisplay>
            //    <Exportoptions>
            //        <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.ExportOption>
            //            <ExportAccess>rw,nosuid,actual=/vol/volulnx11_nas1_vol</ExportAccess>
            //            <HostType>IP</HostType>
            //            <HostnameList>
            //                <string>*</string>
            //            </HostnameList>
            //        </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.ExportOption>
            //    </Exportoptions>
            //    <IsActive>true</IsActive>
            //    <Negate>false</Negate>
            //    <PathType>FILER</PathType>
            //</Get-NaNfsExport>
            //<Get-NaNfsExport>
            string query = "Get-NaNfsExport -Controller $args[0]";
            List<Object> args = new List<object>();
            args.Add(filer.ConnectionInfo.PSObject);
            ICollection<PSObject> results = powerShellAccessor.InvokeScript(query, args.ToArray());
            // With no results the method returns at once. It only adds or overwrites keys in
            // Exports and never removes any.
            if (results == null || results.Count == 0)
            {
                return;
            }
            foreach (PSObject p in results)
            {
                string pathName = (string)p.Properties["Pathname"].Value;
                string actualPathName = (string)p.Properties["ActualPathname"].Value;
                // When ActualPathname is null or empty, the export maps to itself: Pathname
                // "/vol/a" with no actual path is stored as "/vol/a" -> "/vol/a".
                if (!string.IsNullOrEmpty(actualPathName))
                {
                    filer.Exports[pathName] = actualPathName;
                }
                else
                {
                    filer.Exports[pathName] = pathName;
                }
            }
        }

		/// <summary>
		/// Rebuilds the filer's interface maps, keyed by IP. A vfiler reads its vfnets from
		/// Get-NaVfiler. A physical filer reads vfiler0's vfnets when multistore is licensed, and
		/// uses BuildUsingGetNaNetwork when it is not or when that call throws. Every IP gathered
		/// goes into allInterfaceIPs, which drives the removal pass at the end.
		/// </summary>
		internal void PopulateInterfaces(data.ElsatraFiler filer) {
			logger.DebugFormat("PopulateInterface on {0}", filer.ToString());

            // Interfaces with these names are skipped case-insensitively. Because their IPs never
            // reach allInterfaceIPs, any stored entry for them is removed by the final cleanup.
            // BuildUsingGetNaNetwork holds its own copy of this list, and the two are kept in step
            // by hand.
            string[] ignoreInterfaces = new string[] { "e0m", "lo", "losk", "e0p", "c0a", "c0b" };
            List<String> allInterfaceIPs = new List<String>();
			
			//<cli-result>
            //<Get-NaVfiler>
            //    <Vfnets>
            //        <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.AllVfnets>
            //            <DefaultVfnet>false</DefaultVfnet>
            //            <Interface>vif01010</Interface>
            //            <IpVersion>V4</IpVersion>
            //            <Ipaddress>10.69.190.161</Ipaddress>
            //            <IsAlias>false</IsAlias>
            //            <IsLegacy>false</IsLegacy>
            //            <IsPortFailover>false</IsPortFailover>
            //            <Netmask>255.255.255.192</Netmask>
            //            <PartnerInterface />
            //            <Status>online</Status>
            //            <Vfiler>
            //                <Id>0</Id>
            //                <Name>vfiler0</Name>
            //                <PartnerInterface>e0</PartnerInterface>
            //                <Storage>
            //                    <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.StorageInfo>
            //                        <IpspaceName>Default</IpspaceName>
            //                        <ProtocolType>cifs,ip,nfs</ProtocolType>
            //                    </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.StorageInfo>
            //                </Storage>
            //                <Uuid>24d9a65f-1aaa-11e2-a34e-123478563412</Uuid>
            //            </Vfiler>
            //        </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.AllVfnets>
            //    </Vfnets>
            //</Get-NaVfiler>
            if (filer is data.ElsatraVFiler) {
				// Only the first result row is read, and its Vfnets property is cast to an object
				// array.
				string query = "Get-NaVfiler -controller $args[0]";
				object[] args = { filer.ConnectionInfo.PSObject }; 
				ICollection<PSObject> results = powerShellAccessor.InvokeScript(query, args);
				
				PSObject firstResult = results.First();
				object[] vfnets = (object[])firstResult.Properties["Vfnets"].Value;
				
				foreach (object vfnet in vfnets) {
                    // Vfnet entries are read by reflection with GetProperty and GetValue rather
                    // than through PSObject properties, so a renamed field fails at run time, not
                    // at compile time.
                    string intfName = (string)vfnet.GetType().GetProperty("Interface").GetValue(vfnet, null);
                    if (ignoreInterfaces.Any(x => intfName.Equals(x, StringComparison.OrdinalIgnoreCase)))
                    {
                        logger.Debug("Ignoring interface " + intfName);
                        continue;
                    }

                    string ip = (string)vfnet.GetType().GetProperty("Ipaddress").GetValue(vfnet, null);
                    // The IP is recorded before the netmask check, so an interface skipped for a
                    // missing netmask still keeps its stored entry from an earlier refresh through
                    // the cleanup pass.
                    allInterfaceIPs.Add(ip);
					string netmask = (string)vfnet.GetType().GetProperty("Netmask").GetValue(vfnet, null);
					if (string.IsNullOrEmpty(netmask)) {
						logger.WarnFormat("Netmask associated with IP {0} on vfiler {1} was null or empty... skipping interface.", ip, filer.Name);
						continue;
					}
					
					data.ElsatraInterface newIntf = new data.ElsatraInterface(intfName, ip, netmask);
					newIntf.LastUpdatedNow();
					// UsableInterfaces gets an entry only for an IP new to Interfaces. For an IP
					// already present, Interfaces is updated but UsableInterfaces is left as it
					// is, so an earlier removal from UsableInterfaces is not undone.
					if (!filer.Interfaces.ContainsKey(ip)) {
						filer.UsableInterfaces[ip] = newIntf;
					}
					filer.Interfaces[ip] = newIntf;
					logger.DebugFormat("Add new interface {0}", newIntf);
				}
			} else {
				// GetLicenses is called on every physical-filer refresh, before the multistore
				// license test.
				this.GetLicenses(filer);

                // if the physical filer is licensed to use vfiler, then one may be defined and we need to get interfaces from it
                if (filer.IsLicensed("multistore"))
                {

                    //<cli-result>
                    //<Get-NaVfiler>
                    //    <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.AllVfiler>
                    //        <Id>0</Id>
                    //        <IpAddresses>
                    //            <Address>10.160.40.1</Address>
                    //        </IpAddresses>
                    //        <Name>vfiler0</Name>
                    //        <PartnerInterface>e0</PartnerInterface>
                    //        <Storage>
                    //            <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.StorageInfo>
                    //                <IpspaceName />
                    //                <ProtocolType>ip,nfs,cifs</ProtocolType>
                    //            </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.StorageInfo>
                    //        </Storage>
                    //        <Uuid>d55f9ab9-2c05-11e2-84fe-123478563412</Uuid>
                    //        <Vfnets>
                    //            <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.AllVfnets>
                    //                <DefaultVfnet>false</DefaultVfnet>
                    //                <Interface>e0</Interface>
                    //                <IpVersion>V4</IpVersion>
                    //                <Ipaddress>10.160.40.1</Ipaddress>
                    //                <IsAlias>false</IsAlias>
                    //                <IsLegacy>false</IsLegacy>
                    //                <IsPortFailover>false</IsPortFailover>
                    //                <Netmask>255.255.254.0</Netmask>
                    //                <PartnerInterface>e0</PartnerInterface>
                    //                <Status>online</Status>
                    //            </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.AllVfnets>
                    //        </Vfnets>
                    //    </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.AllVfiler>
                    //</Get-NaVfiler>

                    string query = "Get-NaVfiler -controller $args[0] -ErrorAction Stop";
                    object[] args = { filer.ConnectionInfo.PSObject };
                    try
                    {
                        // The -ErrorAction Stop in the query makes cmdlet errors throw, which
                        // sends control to the catch below and switches to BuildUsingGetNaNetwork.
                        ICollection<PSObject> results = powerShellAccessor.InvokeScript(query, args);

                        foreach (PSObject r in results)
                        {
                            string name = (string)r.Properties["Name"].Value;
                            // Only vfiler0's vfnets are taken; rows for any other vfiler name are
                            // passed over.
                            if (name == "vfiler0")
                            {
                                object[] vfnets = (object[])r.Properties["Vfnets"].Value;

                                foreach (object vfnet in vfnets)
                                {
                                    string intfName = (string)vfnet.GetType().GetProperty("Interface").GetValue(vfnet, null);
                                    if (ignoreInterfaces.Any(x => intfName.Equals(x, StringComparison.OrdinalIgnoreCase)))
                                    {
                                        logger.Debug("Ignoring interface " + intfName);
                                        continue;
                                    }

                                    string ip = (string)vfnet.GetType().GetProperty("Ipaddress").GetValue(vfnet, null);
                                    allInterfaceIPs.Add(ip);
                                    string netmask = (string)vfnet.GetType().GetProperty("Netmask").GetValue(vfnet, null);
                                    if (netmask == null || netmask == "")
                                    {
                                        logger.WarnFormat("Netmask associated with IP {0} on vfiler {1} was null or empty... skipping interface.", ip, filer.Name);
                                        continue;
                                    }

                                    try
                                    { //guard against bad number formats in ZAPI data for MultiStore interfaces
                                        data.ElsatraInterface newIntf = new data.ElsatraInterface(intfName, ip, netmask);
                                        newIntf.LastUpdatedNow();
                                        if (!filer.Interfaces.ContainsKey(ip))
                                        {
                                            filer.UsableInterfaces[ip] = newIntf;
                                        }
                                        filer.Interfaces[ip] = newIntf;
                                        logger.DebugFormat("Add new interface {0}", newIntf);
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Debug("Failed to build interface", ex);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // If the failure comes after some vfnets were processed, their IPs stay in
                        // allInterfaceIPs and the network-interface IPs are appended, so both sets
                        // survive cleanup.
                        logger.Warn("perhaps multistore is licensed but an exception is still thrown", e);
                        List<String> networkInterfaceIPs = this.BuildUsingGetNaNetwork(filer);
                        allInterfaceIPs.AddRange(networkInterfaceIPs);
                    }
                }
                else
                {
                    // Without multistore, interfaces come only from Get-NaNetInterface. The helper
                    // writes into the filer's maps itself and returns the IPs the cleanup pass
                    // must keep.
                    List<String> networkInterfaceIPs = this.BuildUsingGetNaNetwork(filer);
                    allInterfaceIPs.AddRange(networkInterfaceIPs);
                }
			}

			// Clean up any interfaces on the filer that no longer exist
			foreach (String ipKey in filer.Interfaces.Keys.Where(x => !allInterfaceIPs.Contains(x)).ToList())
			{
				// The keys are copied with ToList() before removal, because changing a dictionary
				// while enumerating its Keys throws. Each stale IP is removed from both maps.
				filer.Interfaces.Remove(ipKey);
				if (filer.UsableInterfaces.ContainsKey(ipKey)) {
					filer.UsableInterfaces.Remove(ipKey);
				}
			}
		}

        /// <summary>
        /// Reads interfaces from Get-NaNetInterface and stores each primary address and alias in
        /// the filer's maps, keyed by IP. Returns the IPs it stored so that PopulateInterfaces
        /// keeps them during cleanup. A null or empty result returns an empty list.
        /// </summary>
        private List<String> BuildUsingGetNaNetwork(data.ElsatraFiler filer)
        {
            //<Get-NaNetInterface>
            //    <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.NetInterface>
            //        <Ifgrp i:nil="true" />
            //        <InterfaceName>e0m</InterfaceName>
            //        <LinkStatus>up</LinkStatus>
            //        <MediaTypeV1>100tx-fd</MediaTypeV1>
            //        <MediaTypeV2>auto-1000t-fd-up</MediaTypeV2>
            //        <MediaTypeV3>auto-100-fd</MediaTypeV3>
            //        <Metric>
            //            <Rx>
            //                <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.DataUnit>
            //                    <Bytes>54332352655</Bytes>
            //                    <Packets>451631856</Packets>
            //                </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.DataUnit>
            //            </Rx>
            //            <Tx>
            //                <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.DataUnit>
            //                    <Bytes>54332352655</Bytes>
            //                    <Packets>451631856</Packets>
            //                </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.DataUnit>
            //            </Tx>
            //        </Metric>
            //        <Mtu>1500</Mtu>
            //        <V6Addresses i:nil="true" />
            //        <V6EnabledAddresses />
            //        <V6GlobalAddresses i:nil="true" />
            //        <V6LinkAddresses i:nil="true" />
            //        <V6Ndp i:nil="true" />
            //        <V6PrimaryAddress i:nil="true" />
            //        <V6PseudoAddress>
            //            <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.V6PseudoAddress>
            //                <AddressInfo>
            //                    <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.V6AddressPrefix>
            //                        <Address>
            //                            <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.V6Address>
            //                                <Address>fe80::212:79ff:fe9d:b252</Address>
            //                                <Family>ipv6</Family>
            //                            </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.V6Address>
            //                        </Address>
            //                        <NetmaskOrPrefix>
            //                            <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.V6Prefix>
            //                                <Prefix>64</Prefix>
            //                            </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.V6Prefix>
            //                        </NetmaskOrPrefix>
            //                    </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.V6AddressPrefix>
            //                </AddressInfo>
            //                <IfIndex>294913</IfIndex>
            //                <NumOutstandingMulticastRecords i:nil="true" />
            //                <ScopeId>0</ScopeId>
            //            </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.V6PseudoAddress>
            //        </V6PseudoAddress>
            //        <V4PrimaryAddress>
            //            <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.V4PrimaryAddress>
            //                <AddressInfo>
            //                    <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.V4AddressNetmask>
            //                        <Address>
            //                            <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.V4Address>
            //                                <Address>192.168.201.231</Address>
            //                            </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.V4Address>
            //                        </Address>
            //                        <NetmaskOrPrefix>
            //                            <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.V4Netmask>
            //                                <Netmask>255.255.255.0</Netmask>
            //                            </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.V4Netmask>
            //                        </NetmaskOrPrefix>
            //                    </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.V4AddressNetmask>
            //                </AddressInfo>
            //                <BroadcastFlag>AllOnes</BroadcastFlag>
            //                <IfIndex>294913</IfIndex>
            //                <ReasmMax>65535</ReasmMax>
            //                <TtlInbound>64</TtlInbound>
            //                <TtlOutbound>64</TtlOutbound>
            //            </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.NcResult.V4PrimaryAddress>
            //        </V4PrimaryAddress>
            //    </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.NetInterface>
            //    <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.NetInterface>
            //        <Ifgrp i:nil="true" />
            //        <InterfaceName>e0a</InterfaceName>
            //        <LinkStatus>up</LinkStatus>
            //        <MediaTypeV1>
            //        </MediaTypeV1>
            //        <MediaTypeV2>auto-unknown-cfg_down</MediaTypeV2>
            //        <MediaTypeV3>
            //        </MediaTypeV3>
            //        <Metric>
            //            <Rx>
            //                <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.DataUnit>
            //                    <Bytes>0</Bytes>
            //                    <Packets>0</Packets>
            //                </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.DataUnit>
            //            </Rx>
            //            <Tx>
            //                <Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.DataUnit>
            //                    <Bytes>0</Bytes>
            //                    <Packets>0</Packets>
            //                </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.DataUnit>
            //            </Tx>
            //        </Metric>
            //        <Mtu>1500</Mtu>
            //        <V6Addresses i:nil="true" />
            //        <V6EnabledAddresses />
            //        <V6GlobalAddresses i:nil="true" />
            //        <V6LinkAddresses i:nil="true" />
            //        <V6Ndp i:nil="true" />
            //        <V6PrimaryAddress i:nil="true" />
            //        <V6PseudoAddress i:nil="true" />
            //        <V4PrimaryAddress i:nil="true" />
            //    </Com.NetApp.Management.Proxies.Contrib.Commandline.Dfm.Result.NetInterface>
            //</Get-NaNetInterface>

            string query = "Get-NaNetInterface -Controller $args[0]";
            List<Object> args = new List<object>();
            args.Add(filer.ConnectionInfo.PSObject);
            ICollection<PSObject> results = powerShellAccessor.InvokeScript(query, args.ToArray());
            if (results == null || results.Count == 0)
            {
                return new List<String>();
            }

            // This list matches the one in PopulateInterfaces and is applied the same way,
            // ignoring case.
            string[] ignoreInterfaces = new string[] { "e0m", "lo", "losk", "e0p", "c0a", "c0b" };
            List<String> allInterfaceIPs = new List<String>();

            foreach (PSObject x in results)
            {
                string interfaceName = (string)x.Properties["InterfaceName"].Value;
                // A row without a name is only logged, and nothing is stored for it.
                if (interfaceName == null)
                {
                    logger.Warn("Interface without name");
                }
                else if (ignoreInterfaces.Any(s => s.Equals(interfaceName, StringComparison.OrdinalIgnoreCase)))
                {
                    logger.Debug("Ignoring interface " + interfaceName);
                }
                else
                {
                    try
                    {
                        //get primary address info
                        var primary = x.Properties["V4PrimaryAddress"].Value ?? x.Properties["V6PrimaryAddress"].Value;
                        // The IPv4 primary address is preferred, and the IPv6 one is used only
                        // when it is null. With neither, the interface is skipped without a log
                        // entry.
                        if (primary != null)
                        {
                            // The values are reached by reflection: AddressInfo, then
                            // Address.Address for the IP and NetmaskOrPrefix.Netmask for the mask.
                            // If any property is absent, GetProperty returns null and the next
                            // call throws NullReferenceException, which the outer catch logs as a
                            // warning for this interface alone.
                            var primaryAddressInfo = primary.GetType().GetProperty("AddressInfo").GetValue(primary, null);
                            var primaryAddress = primaryAddressInfo.GetType().GetProperty("Address").GetValue(primaryAddressInfo, null);
                            var primaryNetmask = primaryAddressInfo.GetType().GetProperty("NetmaskOrPrefix").GetValue(primaryAddressInfo, null);
                            //get ip/netmask
                            string ipAddress = (string)primaryAddress.GetType().GetProperty("Address").GetValue(primaryAddress, null);
                            string netmask = (string)primaryNetmask.GetType().GetProperty("Netmask").GetValue(primaryNetmask, null);
                            if (ipAddress != null && netmask != null)
                            {
                                data.ElsatraInterface newIntf = new data.ElsatraInterface(interfaceName, ipAddress, netmask);
                                newIntf.LastUpdatedNow();
                                // The IP joins the returned list only after both values were read.
                                // An interface that fails to parse is therefore left out, and the
                                // caller's cleanup drops any stored entry for it.
                                allInterfaceIPs.Add(ipAddress);
                                if (!filer.Interfaces.ContainsKey(ipAddress))
                                {
                                    filer.UsableInterfaces[ipAddress] = newIntf;
                                }
                                filer.Interfaces[ipAddress] = newIntf;
                                logger.DebugFormat("Found interface {0}", newIntf);

                                //get any aliases
                                object[] aliases = (object[])x.Properties["Aliases"].Value;
                                // Each alias is stored as its own entry under the parent
                                // interface's name, inside its own try, so one malformed alias
                                // does not stop the rest.
                                if (aliases != null)
                                {
                                    foreach (object alias in aliases)
                                    {
                                        try
                                        {
                                            // The alias object plays the role AddressInfo has for
                                            // the primary, but its IP sits one level deeper, at
                                            // alias.Address.Address.Address. Its mask is read from
                                            // alias.NetmaskOrPrefix.Netmask.
                                            var aliasInfo = alias.GetType().GetProperty("Address").GetValue(alias, null);
                                            var aliasAddress = aliasInfo.GetType().GetProperty("Address").GetValue(aliasInfo, null);
                                            var aliasNetmask = alias.GetType().GetProperty("NetmaskOrPrefix").GetValue(alias, null);
                                            //get ip/netmask
                                            string aliasIpAddress = (string)aliasAddress.GetType().GetProperty("Address").GetValue(aliasAddress, null);
                                            string aliasNetmaskValue = (string)aliasNetmask.GetType().GetProperty("Netmask").GetValue(aliasNetmask, null);
                                            //create new ElsatraInterface
                                            data.ElsatraInterface aliasIntf = new data.ElsatraInterface(interfaceName, aliasIpAddress, aliasNetmaskValue);
                                            aliasIntf.LastUpdatedNow();
                                            allInterfaceIPs.Add(aliasIpAddress);
                                            if (!filer.Interfaces.ContainsKey(aliasIpAddress))
                                            {
                                                filer.UsableInterfaces[aliasIpAddress] = aliasIntf;
                                            }
                                            filer.Interfaces[aliasIpAddress] = aliasIntf;
                                            logger.DebugFormat("Interface {0} alias added: {1}", interfaceName, aliasIpAddress);
                                        }
                                        catch (NullReferenceException exp)
                                        {
                                            logger.Debug("Interface " + interfaceName + " error parsing alias", exp);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A null IP or netmask is turned into the same exception type the
                                // reflection chain can throw, so both cases share the one warning
                                // path below.
                                throw new NullReferenceException("ipAddress or netmask null");
                            }

                        }



                    }
                    catch (NullReferenceException exp)
                    {
                        logger.Warn("Error reading data from " + interfaceName, exp);
                    }
                }
            }

            // An IP can appear more than once if an alias repeats it, which is harmless because
            // the caller only tests membership.
            return allInterfaceIPs;
        }
	}
}
