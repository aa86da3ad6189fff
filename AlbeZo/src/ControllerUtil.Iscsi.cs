/*
 * Wraps storage-controller PowerShell cmdlets for iSCSI work: adding initiators to igroups,
 * reading node names and sessions, granting interface access, finding LUNs by serial number,
 * resizing LUNs and running SSH commands. Most operations have two overloads. One takes an
 * ElsatraFiler and issues Na-prefixed cmdlets; the other takes an ElsatraDataVServer and issues
 * Nc-prefixed cmdlets, most of them with -ZapiRetryCount 3. Every call builds a script string that
 * refers to its inputs only as $args[n], and passes that script to the shared powerShellAccessor
 * with an object array holding the connection and the values. The returned PSObjects are mapped
 * into ElsatraIscsiSession, ElsatraIscsiConnection and ElsatraLun objects.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using AlbeZo.data;
using log4net;
using log4net.Core;

namespace AlbeZo
{
    public partial class ControllerUtil
    {
        /// <summary>
        /// One static logger is shared by every ControllerUtil instance, across all parts of the
        /// partial class.
        /// </summary>
        private static ILog logger = AlbeZoLogManager.GetLogger(typeof(ControllerUtil));

        /// <summary>
        /// Captures the first path segment after /vol/, so "/vol/vol1/lun0" yields "vol1"; the
        /// [^/]+ class stops at the next slash.
        /// </summary>
        private static readonly Regex regexVolumeName = new Regex("^/vol/([^/]+)");
        /// <summary>
        /// Both groups are greedy, so the last slash splits them: "/vol/v1/lun0" gives "v1" and
        /// "lun0", while "/vol/v1/q1/lun0" also matches and gives "v1/q1" and "lun0".
        /// </summary>
        private static readonly Regex regexLunWithVolOnly = new Regex("^/vol/(.*)/(.*)");
        /// <summary>
        /// For "/vol/v1/q1/lun0" the groups are "v1", "q1" and "lun0", and deeper paths push extra
        /// segments into the greedy first group. A path with only a volume and a LUN, such as
        /// "/vol/v1/lun0", does not match.
        /// </summary>
        private static readonly Regex regexLunWithVolAndQtree = new Regex("^/vol/(.*)/(.*)/(.*)");

        internal void AddToIGroup(ElsatraFiler filer, string iGroupName, string initiator)
        {
            logger.DebugFormat("AddToIGroup: igroup - {0}, initiator - {1}", iGroupName, initiator);

            // The igroup and initiator go in as script arguments rather than being spliced into
            // the script text. -ErrorAction Stop turns a cmdlet error into a terminating error
            // instead of a record on the error stream.
            var command = "Add-NaIgroupInitiator -Controller $args[0] -Igroup $args[1] -Initiator $args[2] -ErrorAction Stop";
            var args = new object[] { filer.ConnectionInfo.PSObject, iGroupName, initiator };
            logger.Debug("Invoking Add-NaIgroupInitiator");
            powerShellAccessor.InvokeScript(command, args);
        }

        internal void AddToIGroup(ElsatraDataVServer dataVServer, string iGroupName, string initiator)
        {
            logger.DebugFormat("AddToIGroup: igroup - {0}, initiator - {1}", iGroupName, initiator);

            // Matches the filer overload, except that the Nc cmdlet names the igroup with -Name
            // rather than -Igroup.
            var command = "Add-NcIgroupInitiator -Controller $args[0] -Name $args[1] -Initiator $args[2] -ErrorAction Stop -ZapiRetryCount 3";
            var args = new object[] { dataVServer.ConnectionInfo.PSObject, iGroupName, initiator };
            logger.Debug("Invoking Add-NcIgroupInitiator");
            powerShellAccessor.InvokeScript(command, args);
        }

        internal string GetIscsiNodeName(ElsatraFiler filer) {
            logger.DebugFormat("GetIscsiNodeName: {0}", filer);

            var command = "Get-NaIscsiNodeName -Controller $args[0] -ErrorAction Stop";
            var args = new object[] { filer.ConnectionInfo.PSObject };
            logger.Debug("Invoking Get-NaIscsiNodeName");
            var names = powerShellAccessor.InvokeScript(command, args);

            // A null result yields an empty string; otherwise the first returned object's
            // underlying value is taken as the node name.
            if (names == null) return "";

            return (string) names.First().BaseObject;
        }

        internal string GetIscsiNodeName(ElsatraDataVServer dataVServer) {
            logger.DebugFormat("GetIscsiNodeName: {0}", dataVServer);

            var command = "Get-NcIscsiNodeName -Controller $args[0] -ErrorAction Stop -ZapiRetryCount 3";
            var args = new object[] { dataVServer.ConnectionInfo.PSObject };
            logger.Debug("Invoking Get-NcIscsiNodeName");
            var names = powerShellAccessor.InvokeScript(command, args);

            if (names == null) return "";

            // Unlike the filer overload, the returned object is not itself a string, so the node
            // name is read from its Name property.
            var nodeNamePsObject = names.First();
            return (string) nodeNamePsObject.Properties["Name"].Value;
        }

        /// <summary>
        /// Returns one ElsatraIscsiSession per returned object, in pipeline order. Unlike the other
        /// calls here, no -ErrorAction Stop is passed.
        /// </summary>
        internal List<ElsatraIscsiSession> GetIscsiSessions(ElsatraFiler filer)
        {
            logger.Debug("GetIscsiSessions (start): " + filer);

            var command = new StringBuilder("Get-NaIscsiSession -Controller $args[0]");
            var args = new List<object> { filer.ConnectionInfo.PSObject };

            var sessions = new List<ElsatraIscsiSession>();

            var psObjects = powerShellAccessor.InvokeScript(command.ToString(), args.ToArray());
            foreach (PSObject psObject in psObjects)
            {
                string nodename = (string) psObject.Properties["InitiatorNodename"].Value;
                string aliasname = (string) psObject.Properties["InitiatorAliasname"].Value;
                // A null TargetSessionId becomes 0. The long is converted through decimal, and
                // decimal.ToInt32 throws OverflowException for values outside the Int32 range.
                int targetSessionId = decimal.ToInt32((long?) psObject.Properties["TargetSessionId"].Value ?? 0);
                List<ElsatraIscsiConnection> conns = new List<ElsatraIscsiConnection>();
                // The connection entries are plain .NET objects rather than PSObjects, so the loop
                // below reads their fields by reflection, by property name.
                var connections = (object[]) psObject.Properties["IscsiSessionConnectionListEntries"].Value;
                foreach (var connection in connections)
                {
                    string local_ip = (string) connection.GetType().GetProperty("LocalIpAddress").GetValue(connection, null);
                    // Null ports become 0, the same way as the session id above.
                    int local_port = decimal.ToInt32((long?) connection.GetType().GetProperty("LocalIpPort").GetValue(connection, null) ?? 0);
                    string remote_ip = (string) connection.GetType().GetProperty("RemoteIpAddress").GetValue(connection, null);
                    int remote_port = decimal.ToInt32((long?) connection.GetType().GetProperty("RemoteIpPort").GetValue(connection, null) ?? 0);
                    string interfaceName = (string) connection.GetType().GetProperty("InterfaceName").GetValue(connection, null);

                    conns.Add(new ElsatraIscsiConnection(local_ip, local_port, remote_ip, remote_port, interfaceName));
                }
                // Each session gets its own connection list, which is empty when the entry array
                // is empty.
                sessions.Add(new ElsatraIscsiSession(targetSessionId, nodename, aliasname, conns));
            }

            logger.Debug("GetIscsiSessions (end): " + filer);

            return sessions;
        }

        internal List<ElsatraIscsiSession> GetIscsiSessions(ElsatraDataVServer dataVServer) {
            logger.Debug("GetIscsiSessions (start): " + dataVServer);

            var command = new StringBuilder("Get-NcIscsiSession -Controller $args[0]");
            var args = new List<object> { dataVServer.ConnectionInfo.PSObject };

            var sessions = new List<ElsatraIscsiSession>();

            var psObjects = powerShellAccessor.InvokeScript(command.ToString(), args.ToArray());
            foreach (PSObject psObject in psObjects) {
                string nodename = (string) psObject.Properties["InitiatorNodename"].Value;
                string aliasname = (string) psObject.Properties["InitiatorAliasname"].Value;
                // The vserver cmdlet's numeric fields are read here as int?, where the filer
                // overload reads long?; null still becomes 0.
                int targetSessionId = decimal.ToInt32((int?) psObject.Properties["TargetSessionId"].Value ?? 0);
                List<ElsatraIscsiConnection> conns = new List<ElsatraIscsiConnection>();
                var connections = (object[]) psObject.Properties["IscsiSessionConnectionListEntries"].Value;
                foreach (var connection in connections) {
                    string local_ip = (string) connection.GetType().GetProperty("LocalIpAddress").GetValue(connection, null);
                    int local_port = decimal.ToInt32((int?) connection.GetType().GetProperty("LocalIpPort").GetValue(connection, null) ?? 0);
                    string remote_ip = (string) connection.GetType().GetProperty("RemoteIpAddress").GetValue(connection, null);
                    int remote_port = decimal.ToInt32((int?) connection.GetType().GetProperty("RemoteIpPort").GetValue(connection, null) ?? 0);
                    string interfaceName = (string) connection.GetType().GetProperty("InterfaceName").GetValue(connection, null);

                    conns.Add(new ElsatraIscsiConnection(local_ip, local_port, remote_ip, remote_port, interfaceName));
                }
                sessions.Add(new ElsatraIscsiSession(targetSessionId, nodename, aliasname, conns));
            }

            logger.Debug("GetIscsiSessions (end): " + dataVServer);

            return sessions;
        }

        internal void AddInterfacesToIscsiInitiators(ElsatraFiler filer, HashSet<string> initiators, HashSet<string> interfaceNames)
        {
            logger.Debug("AddInterfacesToIscsiInitiators (start): " + filer);

            // Makes one Invoke-NaSystemApi call per initiator, each adding every given interface
            // for that initiator. An empty initiator set makes no calls. An empty interface set
            // still sends the command, with no interface arguments.
            foreach (string initiator in initiators)
            {
                var command = new StringBuilder("Invoke-NaSystemApi -Controller $args[0]");
                var args = new List<object>();

                var controllerObject = filer.ConnectionInfo.PSObject;
                // A vFiler with a known physical filer is reached through the physical filer's
                // connection, and its CLI is wrapped with "vfiler run" below. Any other filer uses
                // its own connection.
                if (filer is ElsatraVFiler && ((ElsatraVFiler) filer).PhysicalFiler != null)
                {
                    var vFiler = (ElsatraVFiler) filer;
                    controllerObject = vFiler.PhysicalFiler.ConnectionInfo.PSObject;
                }

                args.Add(controllerObject);

                // Builds a system-cli XML request at admin privilege. For vFiler vf1, initiator
                // iqn.a and interfaces e0a and e0b, the args read: vfiler run vf1 iscsi interface
                // accesslist add -f iqn.a e0a e0b. Interfaces appear in the HashSet's enumeration
                // order.
                var requestBuilder = new StringBuilder();
                var xmlWriter = new XmlTextWriter(new StringWriter(requestBuilder));
                xmlWriter.WriteStartElement("system-cli");
                xmlWriter.WriteElementString("priv", "admin");
                xmlWriter.WriteStartElement("args");
                if (filer is ElsatraVFiler && ((ElsatraVFiler) filer).PhysicalFiler != null)
                {
                    xmlWriter.WriteElementString("arg", "vfiler");
                    xmlWriter.WriteElementString("arg", "run");
                    xmlWriter.WriteElementString("arg", ((ElsatraVFiler) filer).Name);
                }
                xmlWriter.WriteElementString("arg", "iscsi");
                xmlWriter.WriteElementString("arg", "interface");
                xmlWriter.WriteElementString("arg", "accesslist");
                xmlWriter.WriteElementString("arg", "add");
                xmlWriter.WriteElementString("arg", "-f");
                xmlWriter.WriteElementString("arg", initiator);
                foreach (string interfaceName in interfaceNames)
                {
                    xmlWriter.WriteElementString("arg", interfaceName);
                }
                // The first call closes args and the second closes system-cli.
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                // The finished XML text becomes the second script argument.
                command.Append(" -Request $args[1]");
                args.Add(requestBuilder.ToString());

                powerShellAccessor.InvokeScript(command.ToString(), args.ToArray());
            }

            logger.Debug("AddInterfacesToIscsiInitiators (end): " + filer);

        }

        internal void AddInterfacesToIscsiInitiators(ElsatraDataVServer dataVServer, HashSet<string> initiators, HashSet<string> interfaceNames) {
            logger.Debug("AddInterfacesToIscsiInitiators (start): " + dataVServer);

            // Makes one Add-NcIscsiInterfaceAccess call per initiator-and-interface pair. Two
            // initiators and three interfaces make six calls, and an empty set on either side
            // makes none.
            foreach (string initiator in initiators) {
                foreach (string interfaceName in interfaceNames)
                {
                    var command = "Add-NcIscsiInterfaceAccess -Controller $args[0] -Initiator $args[1] -Interface $args[2] -ErrorAction Stop -ZapiRetryCount 3";
                    var args = new object[] { dataVServer.ConnectionInfo.PSObject, initiator, interfaceName };
                    logger.Debug("Invoking Add-NcIscsiInterfaceAccess");
                    powerShellAccessor.InvokeScript(command, args);
                }
            }
            logger.Debug("AddInterfacesToIscsiInitiators (end): " + dataVServer);
        }

        internal ElsatraLun GetLunFromSerialNumber(ElsatraFiler filer, string serial)
        {
            // PopulateLuns runs first so that filer.Luns is filled before the search. The first
            // LUN whose SerialNumber equals serial by ordinal string comparison is returned, or
            // null when none matches.
            PopulateLuns(filer, null, true);
            return filer.Luns.Values.FirstOrDefault(x => x.SerialNumber == serial);
        }

        internal ElsatraLun GetLunFromSerialNumber(ElsatraDataVServer dataVServer, string serial) {
            // The same lookup, run against the vserver's Luns.
            PopulateLuns(dataVServer, null, true);
            return dataVServer.Luns.Values.FirstOrDefault(x => x.SerialNumber == serial);
        }

        internal string InvokeSsh(string address, string username, string password, string command)
        {
            // The plain password is copied character by character into a SecureString because
            // PSCredential takes its password only in that form.
            var sPassword = new System.Security.SecureString();
            password.ToList().ForEach(c => sPassword.AppendChar(c));
            var credential = new PSCredential(username, sPassword);
            // Unlike the other calls, this one targets a host name with a credential rather than a
            // controller connection object.
            var sshCommand = "Invoke-NaSsh -Name $args[0] -Credential $args[1] -Command $args[2]";
            var args = new List<object>();
            args.Add(address);
            args.Add(credential);
            args.Add(command);

            var psObjects = powerShellAccessor.InvokeScript(sshCommand.ToString(), args.ToArray());
            // Returns null when the command yields no objects. Otherwise it returns the first
            // object's value as a string, and any further objects are ignored.
            if (psObjects == null || psObjects.Count == 0)
                return null;

            var contents = (string) psObjects.First().BaseObject;
            return contents;
        }

        internal void ResizeLun(ElsatraFiler filer, string lunPath, string newSize)
        {
            logger.DebugFormat("ResizeLun: filer - {0}, lunPath - {1}, newSize - {2}", filer.Name, lunPath, newSize);

            // -NewSize is passed through as text, and both long overloads funnel into these string
            // overloads.
            var command = "Set-NaLunSize -Controller $args[0] -Path $args[1] -NewSize $args[2] -ErrorAction Stop";
            var args = new object[] { filer.ConnectionInfo.PSObject, lunPath, newSize };
            logger.Debug("Invoking Set-NaLunSize");
            powerShellAccessor.InvokeScript(command, args);
        }
        internal void ResizeLun(ElsatraFiler filer, string lunPath, long newSize)
        {
            // long.ToString formats the number as plain digits, so 10737418240 is sent as
            // "10737418240".
            ResizeLun(filer, lunPath, newSize.ToString());
        }

        internal void ResizeLun(ElsatraDataVServer dataVServer, string lunPath, string newSize) {
            logger.DebugFormat("ResizeLun: vserver - {0}, lunPath - {1}, newSize - {2}", dataVServer.Name, lunPath, newSize);

            // Matches the filer overload but targets the vserver's connection with the Nc cmdlet.
            var command = "Set-NcLunSize -Controller $args[0] -Path $args[1] -NewSize $args[2] -ErrorAction Stop -ZapiRetryCount 3";
            var args = new object[] { dataVServer.ConnectionInfo.PSObject, lunPath, newSize };
            logger.Debug("Invoking Set-NcLunSize");
            powerShellAccessor.InvokeScript(command, args);
        }
        internal void ResizeLun(ElsatraDataVServer dataVServer, string lunPath, long newSize) {
            // Delegates to the string overload, with the number formatted the same way as in the
            // filer overload.
            ResizeLun(dataVServer, lunPath, newSize.ToString());
        }
    }
}
