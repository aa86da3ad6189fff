using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Text.RegularExpressions;
using VSC.Wizard.Common;
using VSC.Wizard.Controller;
using log4net;
using AlbeZo.data;

namespace VSC.RBAC
{
    class Role
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Role));

        /// <summary>
        /// These values double as dictionary keys for access levels, both in the required tables
        /// and in the levels read back from the cluster. They must match the AccessLevel text that
        /// the role query returns.
        /// </summary>
        public static String RO = "readonly";
        public static String RW = "readwrite";
        /// <summary>
        /// "all" and "none" are access levels as the cluster reports them. "none" marks a command
        /// the role is explicitly denied.
        /// </summary>
        private static String ALL = "all";
        private static String NONE = "none";
        /// <summary>
        /// A connection as this user name skips every filer capability query and passes. The
        /// comparison ignores case.
        /// </summary>
        private static String ROOT = "root";
        /// <summary>
        /// A role holding this command directory at level "all" is treated as having every command.
        /// </summary>
        private static String DEFAULT = "DEFAULT";
        private static String SECURITY_LOGIN_SHOW = "security login show";
        private static String SECURITY_LOGIN_ROLE_SHOW = "security login role show";

        public static List<String> sevenModeCreateClones;
        public static List<String> sevenModeCreateStorage;
        public static List<String> sevenModeModifyStorage;
        public static List<String> sevenModeDestroyStorage;
        public static List<String> sevenModeCreateClones82;
        public static List<String> sevenModeCreateStorage82;
        public static List<String> sevenModeModifyStorage82;
        public static List<String> sevenModeDestroyStorage82;

        public static Dictionary<String, List<String>> clusterModeCreateClones;
        public static Dictionary<String, List<String>> clusterModeCreateStorage;
        public static Dictionary<String, List<String>> clusterModeModifyStorage;
        public static Dictionary<String, List<String>> clusterModeDestroyStorage;

        /// <summary>
        /// Builds the required-capability tables once per process. Each resource string holds one
        /// name per line. Names are trimmed and sorted, so later lookups and logs see a stable
        /// order.
        /// </summary>
        static Role()
        {
            sevenModeCreateClones = new List<String>();
            sevenModeCreateStorage = new List<String>();
            sevenModeModifyStorage = new List<String>();
            sevenModeDestroyStorage = new List<String>();
            sevenModeCreateClones82 = new List<String>();
            sevenModeCreateStorage82 = new List<String>();
            sevenModeModifyStorage82 = new List<String>();
            sevenModeDestroyStorage82 = new List<String>();

            clusterModeCreateClones = new Dictionary<String, List<String>>();
            clusterModeCreateStorage = new Dictionary<String, List<String>>();
            clusterModeModifyStorage = new Dictionary<String, List<String>>();
            clusterModeDestroyStorage = new Dictionary<String, List<String>>();

            // Splits only on Environment.NewLine, which is "\r\n" on Windows. Resource text that
            // uses a bare "\n" stays as one long entry. RemoveEmptyEntries drops blank lines
            // between names.
            String[] delimiter = new String[] { Environment.NewLine };

            foreach (String api in SevenModeRoles.CreateClones.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
            {
                sevenModeCreateClones.Add(api.Trim());
            }
            sevenModeCreateClones.Sort();
            foreach (String api in SevenModeRoles.CreateStorage.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
            {
                sevenModeCreateStorage.Add(api.Trim());
            }
            sevenModeCreateStorage.Sort();
            foreach (String api in SevenModeRoles.ModifyStorage.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
            {
                sevenModeModifyStorage.Add(api.Trim());
            }
            sevenModeModifyStorage.Sort();
            foreach (String api in SevenModeRoles.DestroyStorage.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
            {
                sevenModeDestroyStorage.Add(api.Trim());
            }
            sevenModeDestroyStorage.Sort();

            // The "82" lists apply to filers that report ONTAPI 1.20 or later. The unsuffixed
            // lists apply to older ones. The version test in each filer check chooses between
            // them.
            foreach (String api in SevenModeRoles.CreateClones82.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
            {
                sevenModeCreateClones82.Add(api.Trim());
            }
            sevenModeCreateClones82.Sort();
            foreach (String api in SevenModeRoles.CreateStorage82.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
            {
                sevenModeCreateStorage82.Add(api.Trim());
            }
            sevenModeCreateStorage82.Sort();
            foreach (String api in SevenModeRoles.ModifyStorage82.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
            {
                sevenModeModifyStorage82.Add(api.Trim());
            }
            sevenModeModifyStorage82.Sort();
            foreach (String api in SevenModeRoles.DestroyStorage82.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
            {
                sevenModeDestroyStorage82.Add(api.Trim());
            }
            sevenModeDestroyStorage82.Sort();

            // Cluster requirements are keyed by access level. Create-clone and create-storage need
            // both a readonly and a readwrite set. GetMissingRoles checks each key under its own
            // rule.
            clusterModeCreateClones[RO] = new List<String>();
            foreach (String api in ClusterModeRoles.CreateClonesReadOnly.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
            {
                clusterModeCreateClones[RO].Add(api.Trim());
            }
            clusterModeCreateClones[RO].Sort();
            clusterModeCreateClones[RW] = new List<String>();
            foreach (String api in ClusterModeRoles.CreateClonesReadWrite.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
            {
                clusterModeCreateClones[RW].Add(api.Trim());
            }
            clusterModeCreateClones[RW].Sort();
            clusterModeCreateStorage[RO] = new List<String>();
            foreach (String api in ClusterModeRoles.CreateStorageReadOnly.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
            {
                clusterModeCreateStorage[RO].Add(api.Trim());
            }
            clusterModeCreateStorage[RO].Sort();
            clusterModeCreateStorage[RW] = new List<String>();
            foreach (String api in ClusterModeRoles.CreateStorageReadWrite.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
            {
                clusterModeCreateStorage[RW].Add(api.Trim());
            }
            clusterModeCreateStorage[RW].Sort();
            // Modify and destroy only need readwrite commands, so only the RW key is filled. The
            // readonly needs come from the create checks, which these checks chain into.
            clusterModeModifyStorage[RW] = new List<String>();
            foreach (String api in ClusterModeRoles.ModifyStorageReadWrite.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
            {
                clusterModeModifyStorage[RW].Add(api.Trim());
            }
            clusterModeModifyStorage[RW].Sort();
            clusterModeDestroyStorage[RW] = new List<String>();
            foreach (String api in ClusterModeRoles.DestroyStorageReadWrite.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
            {
                clusterModeDestroyStorage[RW].Add(api.Trim());
            }
            clusterModeDestroyStorage[RW].Sort();
        }

        /// <summary>
        /// Checks the connected user roles on the appliance for the proper capabilities to execute CreateClones
        /// </summary>
        /// <param name="controller">ElsatraController object</param>
        /// <returns>true/false if the user has the capabilities to CreateClones</returns>
        public static bool CanCreateClones(ElsatraController controller)
        {
            // Both out variables exist only to satisfy the typed overloads. Callers of this
            // overload get only the boolean.
            List<string> missingPrivs;
            Dictionary<string, List<string>> missingRoles;

            if (controller is ElsatraFiler)
            {
                return CanCreateClones((ElsatraFiler)controller, out missingPrivs);
            }
            else if (controller is ElsatraAdminVServer)
            {
                return CanCreateClones((ElsatraAdminVServer)controller, out missingRoles);
            }
            else if (controller is ElsatraDataVServer)
            {
                return CanCreateClones((ElsatraDataVServer)controller, out missingRoles);
            }
            // A controller that is none of the three handled types is reported as lacking the
            // capability. No query is made.
            return false;
        }

        /// <summary>
        /// Checks the connected user roles on the appliance for the proper capabilities to execute CreateStorage
        /// </summary>
        /// <param name="controller">ElsatraController object</param>
        /// <returns>true/false if the user has the capabilities to CreateStorage</returns>
        public static bool CanCreateStorage(ElsatraController controller)
        {
            List<string> missingPrivs;
            Dictionary<string, List<string>> missingRoles;

            if (controller is ElsatraFiler)
            {
                return CanCreateStorage((ElsatraFiler)controller, out missingPrivs);
            }
            else if (controller is ElsatraAdminVServer)
            {
                return CanCreateStorage((ElsatraAdminVServer)controller, out missingRoles);
            }
            else if (controller is ElsatraDataVServer)
            {
                return CanCreateStorage((ElsatraDataVServer)controller, out missingRoles);
            }
            return false;
        }

         /// <summary>
        /// Checks the connected user roles on the appliance for the proper capabilities to execute ModifyStorage
        /// </summary>
        /// <param name="controller">ElsatraController object</param>
        /// <returns>true/false if the user has the capabilities to ModifyStorage</returns>
        public static bool CanModifyStorage(ElsatraController controller)
        {
            List<string> missingPrivs;
            Dictionary<string, List<string>> missingRoles;

            if (controller is ElsatraFiler)
            {
                return CanModifyStorage((ElsatraFiler)controller, out missingPrivs);
            }
            else if (controller is ElsatraAdminVServer)
            {
                return CanModifyStorage((ElsatraAdminVServer)controller, out missingRoles);
            }
            else if (controller is ElsatraDataVServer)
            {
                return CanModifyStorage((ElsatraDataVServer)controller, out missingRoles);
            }
            return false;
        }

        /// <summary>
        /// Checks the connected user roles on the appliance for the proper capabilities to execute DestroyStorage
        /// </summary>
        /// <param name="controller">ElsatraController object</param>
        /// <returns>true/false if the user has the capabilities to DestroyStorage</returns>
        public static bool CanDestroyStorage(ElsatraController controller)
        {
            List<string> missingPrivs;
            Dictionary<string, List<string>> missingRoles;

            if (controller is ElsatraFiler)
            {
                return CanDestroyStorage((ElsatraFiler)controller, out missingPrivs);
            }
            else if (controller is ElsatraAdminVServer)
            {
                return CanDestroyStorage((ElsatraAdminVServer)controller, out missingRoles);
            }
            else if (controller is ElsatraDataVServer)
            {
                return CanDestroyStorage((ElsatraDataVServer)controller, out missingRoles);
            }
            return false;
        }

        /// <summary>
        /// Checks the filer for the user and if the API requirements are met. If not returns a list of the missing
        /// missing API's that appear to be needed to execute the commands.
        /// </summary>
        /// <param name="filer">The ElsatraFiler or ElsatraVFiler to check for proper user capabilities</param>
        /// <param name="missingPrivs">An out list of the API's that the user is missing to allow CreateClones to execute properly</param>
        /// <param name="availablePrivs">An optional list of the available capabilities so if you need to check multiple
        ///                              API requirements you may avoid hitting the filer multiple times</param>
        /// <returns>true/false if the user has the capabilities to CreateClones</returns>
        public static bool CanCreateClones(ElsatraFiler filer, out List<String> missingPrivs, List<String> availablePrivs = null)
        {
            // A vFiler's capabilities are read through its hosting physical filer's connection and
            // version. A plain filer is cast directly, so any other ElsatraFiler subtype throws
            // InvalidCastException here.
            ElsatraPhysicalFiler controller;
            if (filer is ElsatraVFiler)
            {
                controller = (ElsatraPhysicalFiler)((ElsatraVFiler)filer).PhysicalFiler;
            }
            else
            {
                controller = (ElsatraPhysicalFiler)filer;
            }
            
            // For a vFiler with no hosting filer set, this throws a plain Exception rather than
            // reporting missing privileges.
            if (controller == null)
            {
                log.Error("Filer is null.");
                throw new Exception("Filer is null");
            }
            // The root account is taken to have everything. The out list is empty, and the filer
            // is never queried.
            if (controller.ConnectionInfo.ConnectUserName.Equals(ROOT, StringComparison.CurrentCultureIgnoreCase))
            {
                missingPrivs = new List<String>();
                return true;
            }
            // Passing availablePrivs lets chained checks share one Get-NaUser call. Each check
            // below does this for the one it calls.
            if (availablePrivs == null)
            {
                availablePrivs = GetFilerCapabilities(controller.ConnectionInfo);
            }

            // Below ONTAPI 1.20 the older API list applies. For example, 1.19 and 0.x use the
            // older lists, while 1.20 and 2.0 use the "82" lists.
            if (controller.OntapiMajorVersion < 1 ||
                (controller.OntapiMajorVersion == 1 && controller.OntapiMinorVersion < 20))
            {
                missingPrivs = GetMissingPrivs(sevenModeCreateClones, availablePrivs);
            }
            else
            {
                missingPrivs = GetMissingPrivs(sevenModeCreateClones82, availablePrivs);
            }

            // True only when every required API matched, either through a wildcard grant or by
            // exact name.
            return missingPrivs.Count == 0;
        }

        /// <summary>
        /// Checks the filer for the user and if the API requirements are met. If not returns a list of the missing
        /// missing API's that appear to be needed to execute the commands.
        /// </summary>
        /// <param name="filer">The ElsatraFiler or ElsatraVFiler to check for proper user capabilities</param>
        /// <param name="missingPrivs">An out list of the API's that the user is missing to allow CreateStorage to execute properly</param>
        /// <param name="availablePrivs">An optional list of the available capabilities so if you need to check multiple
        ///                              API requirements you may avoid hitting the filer multiple times</param>
        /// <returns>true/false if the user has the capabilities to CreateStorage</returns>
        public static bool CanCreateStorage(ElsatraFiler filer, out List<String> missingPrivs, List<String> availablePrivs = null)
        {
            ElsatraPhysicalFiler controller;
            if (filer is ElsatraVFiler)
            {
                controller = (ElsatraPhysicalFiler)((ElsatraVFiler)filer).PhysicalFiler;
            }
            else
            {
                controller = (ElsatraPhysicalFiler)filer;
            }
            
            if (controller == null)
            {
                log.Error("Filer is null.");
                throw new Exception("Filer is null");
            }
            if (filer.ConnectionInfo.ConnectUserName.Equals(ROOT, StringComparison.CurrentCultureIgnoreCase))
            {
                missingPrivs = new List<String>();
                return true;
            }
            if (availablePrivs == null)
            {
                availablePrivs = GetFilerCapabilities(controller.ConnectionInfo);
            }
            // Storage creation also needs everything clone creation needs. The clone check fills
            // missingPrivs first, and the storage gaps are added to it.
            bool canCreateClones = CanCreateClones(controller, out missingPrivs, availablePrivs);

            if (controller.OntapiMajorVersion < 1 || 
                (controller.OntapiMajorVersion == 1 && controller.OntapiMinorVersion < 20))
            { 
                // Union drops names that appear in both requirement sets. Each missing API is then
                // listed once, for example {a,b} ∪ {b,c} = {a,b,c}.
                missingPrivs = missingPrivs.Union(GetMissingPrivs(sevenModeCreateStorage, availablePrivs)).ToList();
            }
            else
            {
                missingPrivs = missingPrivs.Union(GetMissingPrivs(sevenModeCreateStorage82, availablePrivs)).ToList();
            }
            // canCreateClones is already implied by an empty combined list. It is kept as an
            // explicit second condition.
            return canCreateClones && missingPrivs.Count == 0;
        }
 
        /// <summary>
        /// Checks the filer for the user and if the API requirements are met. If not returns a list of the missing
        /// missing API's that appear to be needed to execute the commands.
        /// </summary>
        /// <param name="filer">The ElsatraFiler or ElsatraVFiler to check for proper user capabilities</param>
        /// <param name="missingPrivs">An out list of the API's that the user is missing to allow ModifyStorage to execute properly</param>
        /// <param name="availablePrivs">An optional list of the available capabilities so if you need to check multiple
        ///                              API requirements you may avoid hitting the filer multiple times</param>
        /// <returns>true/false if the user has the capabilities to ModifyStorage</returns>
        public static bool CanModifyStorage(ElsatraFiler filer, out List<String> missingPrivs, List<String> availablePrivs = null)
        {
            ElsatraPhysicalFiler controller;
            if (filer is ElsatraVFiler)
            {
                controller = (ElsatraPhysicalFiler)((ElsatraVFiler)filer).PhysicalFiler;
            }
            else
            {
                controller = (ElsatraPhysicalFiler)filer;
            }
            
            if (controller == null)
            {
                log.Error("Filer is null.");
                throw new Exception("Filer is null");
            }
            if (controller.ConnectionInfo.ConnectUserName.Equals(ROOT, StringComparison.CurrentCultureIgnoreCase))
            {
                missingPrivs = new List<String>();
                return true;
            }
            if (availablePrivs == null)
            {
                availablePrivs = GetFilerCapabilities(controller.ConnectionInfo);
            }
            // The chain is Destroy → Modify → Create storage → Create clones. The final list holds
            // every missing API from all levels that apply.
            bool canCreateStorage = CanCreateStorage(controller, out missingPrivs, availablePrivs);

            if (controller.OntapiMajorVersion < 1 || 
                (controller.OntapiMajorVersion == 1 && controller.OntapiMinorVersion < 20))
            { 
                missingPrivs = missingPrivs.Union(GetMissingPrivs(sevenModeModifyStorage, availablePrivs)).ToList();
            }
            else
            {
                missingPrivs = missingPrivs.Union(GetMissingPrivs(sevenModeModifyStorage82, availablePrivs)).ToList();
            }
            return canCreateStorage && missingPrivs.Count == 0;
        }

        /// <summary>
        /// Checks the filer for the user and if the API requirements are met. If not returns a list of the missing
        /// missing API's that appear to be needed to execute the commands.
        /// </summary>
        /// <param name="filer">The ElsatraFiler or ElsatraVFiler to check for proper user capabilities</param>
        /// <param name="missingPrivs">An out list of the API's that the user is missing to allow DestroyStorage to execute properly</param>
        /// <param name="availablePrivs">An optional list of the available capabilities so if you need to check multiple
        ///                              API requirements you may avoid hitting the filer multiple times</param>
        /// <returns>true/false if the user has the capabilities to DestroyStorage</returns>
        public static bool CanDestroyStorage(ElsatraFiler filer, out List<String> missingPrivs, List<String> availablePrivs = null)
        {
            ElsatraPhysicalFiler controller;
            if (filer is ElsatraVFiler)
            {
                controller = (ElsatraPhysicalFiler)((ElsatraVFiler)filer).PhysicalFiler;
            }
            else
            {
                controller = (ElsatraPhysicalFiler)filer;
            }
            
            if (controller == null)
            {
                log.Error("Filer is null.");
                throw new Exception("Filer is null");
            }
            if (controller.ConnectionInfo.ConnectUserName.Equals(ROOT, StringComparison.CurrentCultureIgnoreCase))
            {
                missingPrivs = new List<String>();
                return true;
            }
            if (availablePrivs == null)
            {
                availablePrivs = GetFilerCapabilities(controller.ConnectionInfo);
            }
            // The physical filer is passed on, not the original vFiler. Lower levels therefore
            // re-resolve to the same controller.
            bool canModifyStorage = CanModifyStorage(controller, out missingPrivs, availablePrivs);

            if (controller.OntapiMajorVersion < 1 || 
                (controller.OntapiMajorVersion == 1 && controller.OntapiMinorVersion < 20))
            { 
                missingPrivs = missingPrivs.Union(GetMissingPrivs(sevenModeDestroyStorage, availablePrivs)).ToList();
            }
            else
            {
                missingPrivs = missingPrivs.Union(GetMissingPrivs(sevenModeDestroyStorage82, availablePrivs)).ToList();
            }
            return canModifyStorage && missingPrivs.Count == 0;
        }

        /// <summary>
        /// Checks the vserver for the user and if the API requirements are met. If not returns the missing CLI commands
        /// that appear to be needed to execute the commands.
        /// </summary>
        /// <param name="vserver">The ElsatraDataVServer to check for proper user capabilities</param>
        /// <param name="missingCmds">An out Dictionary of the CLI commands that the user is missing to allow CreateClones to execute properly</param>
        /// <param name="availableCmds">An optional Dictionary of the available roles so if you need to check multiple
        ///                             api requirements you may avoid hitting the cluster multiple times</param>
        /// <returns>true/false if the user has the capabilities to CreateClones</returns>
        public static bool CanCreateClones(ElsatraDataVServer vserver, out Dictionary<String, List<String>> missingCmds, Dictionary<String, List<String>> availableCmds = null)
        {
            // For a direct-connect vserver, the check passes without any query and returns an
            // empty dictionary.
            if (vserver.isDirectConnectVServer())
            {
                missingCmds = new Dictionary<String, List<String>>();
                return true;
            }
            // Other data vservers are checked through their admin vserver's connection and role.
            return CanCreateClones(vserver.AdminVServer, out missingCmds, availableCmds);
        }

        /// <summary>
        /// Checks the cluster for the user and if the CLI command requirements are met. If not returns a dictionary of the missing commands
        /// that appear to be needed to execute the commands.
        /// </summary>
        /// <param name="cluster">The ElsatraAdminVServer to check for proper user capabilities</param>
        /// <param name="missingCmds">An out Dictionary of the CLI commands that the user is missing to allow CreateClones to execute properly</param>
        /// <param name="availableCmds">An optional Dictionary of the available roles so if you need to check multiple
        ///                             api requirements you may avoid hitting the cluster multiple times</param>
        /// <returns>true/false if the user has the capabilities to CreateClones</returns>
        public static bool CanCreateClones(ElsatraAdminVServer cluster, out Dictionary<String, List<String>> missingCmds, Dictionary<String, List<String>> availableCmds = null)
        {
            // Any failure while reading the role or its commands turns into a single readonly
            // entry holding the exception text. The check then reports false, because the count is
            // 1.
            try
            {
                if (availableCmds == null)
                {
                    // The role name is looked up first, because Get-NcRole needs it. A null role
                    // makes GetRoleCapabilities throw, which lands in the catch below.
                    String clusterRole = GetClusterRole(cluster.ConnectionInfo);
                    availableCmds = GetRoleCapabilities(cluster.ConnectionInfo, clusterRole);
                }
                missingCmds = GetMissingRoles(clusterModeCreateClones, availableCmds);
            }
            catch (Exception e)
            {
                HandleMissingPrivs(out missingCmds, RO, e.Message);
            }
            return missingCmds.Count == 0;
        }

        /// <summary>
        /// Checks the vserver for the user and if the API requirements are met. If not returns a dictionary of the missing api commands
        /// that appear to be needed to execute the commands.
        /// </summary>
        /// <param name="vserver">The ElsatraDataVServer to check for proper user capabilities</param>
        /// <param name="missingCmds">An out Dictionary of the CLI commands that the user is missing to allow CreateStorage to execute properly</param>
        /// <param name="availableCmds">An optional Dictionary of the available roles so if you need to check multiple
        ///                             api requirements you may avoid hitting the cluster multiple times</param>
        /// <returns>true/false if the user has the capabilities to CreateStorage</returns>
        public static bool CanCreateStorage(ElsatraDataVServer vserver, out Dictionary<String, List<String>> missingCmds, Dictionary<String, List<String>> availableCmds = null)
        {
            if (vserver.isDirectConnectVServer())
            {
                missingCmds = new Dictionary<String, List<String>>();
                return true;
            }
            return CanCreateStorage(vserver.AdminVServer, out missingCmds, availableCmds);
        }
        /// <summary>
        /// Checks the cluster for the user and if the API requirements are met. If not returns a dictionary of the missing api commands
        /// that appear to be needed to execute the commands.
        /// </summary>
        /// <param name="cluster">The ElsatraAdminVServer to check for proper user capabilities</param>
        /// <param name="missingCmds">An out Dictionary of the CLI commands that the user is missing to allow CreateStorage to execute properly</param>
        /// <param name="availableCmds">An optional Dictionary of the available roles so if you need to check multiple
        ///                             api requirements you may avoid hitting the cluster multiple times</param>
        /// <returns>true/false if the user has the capabilities to CreateStorage</returns>
        public static bool CanCreateStorage(ElsatraAdminVServer cluster, out Dictionary<String, List<String>> missingCmds, Dictionary<String, List<String>> availableCmds = null)
        {
            // Starts false, so the exception path returns false even though missingCmds is
            // replaced.
            Boolean retval = false;
            try
            {
                if (availableCmds == null)
                {
                    String clusterRole = GetClusterRole(cluster.ConnectionInfo);
                    availableCmds = GetRoleCapabilities(cluster.ConnectionInfo, clusterRole);
                }
                // The clone check runs first on the same command table. Its missing commands are
                // merged with the storage gaps per access level.
                retval = CanCreateClones(cluster, out missingCmds, availableCmds);
                missingCmds = Join(missingCmds, GetMissingRoles(clusterModeCreateStorage, availableCmds));
            }
            catch (Exception e)
            {
                HandleMissingPrivs(out missingCmds, RO, e.Message);
            }
            // Both the chained result and an empty merged dictionary are required.
            return retval && missingCmds.Count == 0;
        }

        /// <summary>
        /// Checks the vserver for the user and if the API requirements are met. If not returns a dictionary of the missing api commands
        /// that appear to be needed to execute the commands.
        /// </summary>
        /// <param name="vserver">The ElsatraDataVServer to check for proper user capabilities</param>
        /// <param name="missingCmds">An out Dictionary of the CLI commands that the user is missing to allow ModifyStorage to execute properly</param>
        /// <param name="availableCmds">An optional Dictionary of the available roles so if you need to check multiple
        ///                             api requirements you may avoid hitting the cluster multiple times</param>
        /// <returns>true/false if the user has the capabilities to ModifyStorage</returns>
        public static bool CanModifyStorage(ElsatraDataVServer vserver, out Dictionary<String, List<String>> missingCmds, Dictionary<String, List<String>> availableCmds = null)
        {
            if (vserver.isDirectConnectVServer())
            {
                missingCmds = new Dictionary<String, List<String>>();
                return true;
            }
            return CanModifyStorage(vserver.AdminVServer, out missingCmds, availableCmds);
        }
        /// <summary>
        /// Checks the cluster for the user and if the API requirements are met. If not returns a dictionary of the missing api commands
        /// that appear to be needed to execute the commands.
        /// </summary>
        /// <param name="cluster">The ElsatraAdminVServer to check for proper user capabilities</param>
        /// <param name="missingCmds">An out Dictionary of the CLI commands that the user is missing to allow ModifyStorage to execute properly</param>
        /// <param name="availableCmds">An optional Dictionary of the available roles so if you need to check multiple
        ///                             api requirements you may avoid hitting the cluster multiple times</param>
        /// <returns>true/false if the user has the capabilities to ModifyStorage</returns>
        public static bool CanModifyStorage(ElsatraAdminVServer cluster, out Dictionary<String, List<String>> missingCmds, Dictionary<String, List<String>> availableCmds = null)
        {
            Boolean retval = false;
            try
            {
                if (availableCmds == null)
                {
                    String clusterRole = GetClusterRole(cluster.ConnectionInfo);
                    availableCmds = GetRoleCapabilities(cluster.ConnectionInfo, clusterRole);
                }
                // Modify builds on create storage, which already includes create clones.
                retval = CanCreateStorage(cluster, out missingCmds, availableCmds);
                missingCmds = Join(missingCmds, GetMissingRoles(clusterModeModifyStorage, availableCmds));
            }
            catch (Exception e)
            {
                HandleMissingPrivs(out missingCmds, RO, e.Message);
            }
            return retval && missingCmds.Count == 0;
        }

        /// <summary>
        /// Checks the vserver for the user and if the API requirements are met. If not returns a dictionary of the missing api commands
        /// that appear to be needed to execute the commands.
        /// </summary>
        /// <param name="vserver">The ElsatraDataVServer to check for proper user capabilities</param>
        /// <param name="missingCmds">An out Dictionary of the CLI commands that the user is missing to allow DestroyStorage to execute properly</param>
        /// <param name="availableCmds">An optional Dictionary of the available roles so if you need to check multiple
        ///                             api requirements you may avoid hitting the cluster multiple times</param>
        /// <returns>true/false if the user has the capabilities to DestroyStorage</returns> 
        public static bool CanDestroyStorage(ElsatraDataVServer vserver, out Dictionary<String, List<String>> missingCmds, Dictionary<String, List<String>> availableCmds = null)
        {
            if (vserver.isDirectConnectVServer())
            {
                missingCmds = new Dictionary<String, List<String>>();
                return true;
            }
            return CanDestroyStorage(vserver.AdminVServer, out missingCmds, availableCmds);
        }
        /// <summary>
        /// Checks the cluster for the user and if the API requirements are met. If not returns a dictionary of the missing api commands
        /// that appear to be needed to execute the commands.
        /// </summary>
        /// <param name="cluster">The ElsatraAdminVServer to check for proper user capabilities</param>
        /// <param name="missingCmds">An out Dictionary of the CLI commands that the user is missing to allow DestroyStorage to execute properly</param>
        /// <param name="availableCmds">An optional Dictionary of the available roles so if you need to check multiple
        ///                             api requirements you may avoid hitting the cluster multiple times</param>
        /// <returns>true/false if the user has the capabilities to DestroyStorage</returns>
        public static bool CanDestroyStorage(ElsatraAdminVServer cluster, out Dictionary<String, List<String>> missingCmds, Dictionary<String, List<String>> availableCmds = null)
        {
            Boolean retval = false;
            try
            {
                if (availableCmds == null)
                {
                    String clusterRole = GetClusterRole(cluster.ConnectionInfo);
                    availableCmds = GetRoleCapabilities(cluster.ConnectionInfo, clusterRole);
                }
                // Destroy builds on modify, so the final dictionary holds the gaps of all four
                // levels.
                retval = CanModifyStorage(cluster, out missingCmds, availableCmds);
                missingCmds = Join(missingCmds, GetMissingRoles(clusterModeDestroyStorage, availableCmds));
            }
            catch (Exception e)
            {
                HandleMissingPrivs(out missingCmds, RO, e.Message);
            }
            return retval && missingCmds.Count == 0;
        }

        /// <summary>
        /// Compares the required list of capabilities against the list of available capabilities and returns a list of 
        /// required capabilities that the user doesn't have. Filer level api's support wildcards '*'.
        /// </summary>
        /// <param name="required">Required List to complare against available list</param>
        /// <param name="available">Available list of api's compare the required list against</param>
        /// <returns>List of missing api's</returns>
        private static List<String> GetMissingPrivs(ICollection<String> required, ICollection<String> available)
        {
            IList<Regex> availableWildcards = new List<Regex>();
            List<String> missing = new List<string>();
            String requirement;
            Boolean found = false;
            // Available names are scanned before the required ones, so each requirement is tested
            // against every wildcard grant.
            foreach (String priv in available)
            {
                if (priv.Contains("*"))
                {
                    availableWildcards.Add(new Regex(priv.Replace("*", ".*")));
                }
            }
            foreach (String priv in required)
            {
                // The requirement is trimmed before matching. The stored lists are already
                // trimmed.
                requirement = priv.Trim();
                found = false;
                foreach (Regex regexStr in availableWildcards)
                {
                    // The first matching wildcard is enough, and the rest are not tried.
                    if (regexStr.IsMatch(requirement))
                    {
                        found = true;
                        log.Debug(String.Format("Checking for {0}; user has {1}. Pass.", requirement, regexStr.ToString()));
                        break;
                    }
                }
                // If no wildcard matches, an exact name match is needed. That match uses the
                // collection's own Contains, which for a List is ordinal and case-sensitive.
                if (!found && !available.Contains(requirement))
                {
                    log.Debug(String.Format("The user does not have required API {0}. Fail.", requirement));
                    missing.Add(requirement);
                }
            }
            // An empty result means every requirement is met. Duplicates in required are reported
            // once per occurrence.
            return missing;
        }

        /// <summary>
        /// Compares the required list of capabilities against the list of available capabilities based on access level
        /// See ONTAP8.0 RBAC Pilot Deployment Guide Section 3.4 Examples of Access Levels and Command Directories for 
        /// more information on how capabilities work within the cluster level.
        /// </summary>
        /// <param name="required">Required List to complare against available list</param>
        /// <param name="available">Available list of api's compare the required list against</param>
        /// <returns>List of missing api's</returns>
        private static Dictionary<String, List<String>> GetMissingRoles(Dictionary<String, List<String>> required, Dictionary<String, List<String>> available)
        {
            Dictionary<String, List<String>> missing = new Dictionary<String, List<String>>();
            // A role granted "DEFAULT" at level "all" covers every command directory. The result
            // is an empty dictionary, and nothing else is checked.
            if (available.ContainsKey(ALL) && available[ALL].Contains(DEFAULT))
            {
                return missing;
            }
            RoleComparer myComparer = new RoleComparer();
            foreach (String accessLevel in required.Keys)
            {
                foreach (String role in required[accessLevel])
                { 
                    // An explicit "none" grant wins over any other level. The command is listed
                    // under "none", whatever level was required, and no further checks are made
                    // for it.
                    if (available.ContainsKey(NONE) && available[NONE].Contains(role, myComparer))
                    {
                        if (!missing.ContainsKey(NONE))
                        {
                            missing[NONE] = new List<String>();
                        }
                        missing[NONE].Add(role);
                        log.DebugFormat("Checking for {0} with permission {1}. Fail.", role, accessLevel);
                        continue;
                    }
                    // Readonly is met by a grant at readonly, readwrite or all. For example, a
                    // command needed readonly but granted readwrite passes.
                    if (accessLevel.Equals(RO))
                    {
                        if (!((available.ContainsKey(RO) && available[RO].Contains(role, myComparer)) || 
                              (available.ContainsKey(RW) && available[RW].Contains(role, myComparer)) || 
                              (available.ContainsKey(ALL) && available[ALL].Contains(role, myComparer))))
                        {
                            if (!missing.ContainsKey(RO))
                            {
                                missing[RO] = new List<string>();
                            }
                            missing[RO].Add(role);
                            log.DebugFormat("Checking for {0} with permission {1}. Fail.", role, accessLevel);
                        }
                    }
                    else if (accessLevel.Equals(RW))
                    {
                        if (!((available.ContainsKey(RW) && available[RW].Contains(role, myComparer)) ||
                              (available.ContainsKey(ALL) && available[ALL].Contains(role, myComparer))))
                        {
                            if (!missing.ContainsKey(RW))
                            {
                                missing[RW] = new List<string>();
                            }
                            missing[RW].Add(role);
                            log.DebugFormat("Checking for {0} with permission {1}. Fail.", role, accessLevel);
                        }
                    }
                    else
                    {
                        // Any required level other than readonly or readwrite is never checked and
                        // always passes.
                        log.DebugFormat("Checking for {0} with permission {1}. Pass.", role, accessLevel);
                    }
                }
            }
            // Keys appear only for levels that have at least one missing command. An empty
            // dictionary means success.
            return missing;
        }

        /// <summary>
        /// Attempts to get the allowed capabilities from the given filer.
        /// Only applicable to the Filer level APIs.
        /// </summary>
        /// <param name="connectionInfo">ElsatraConnectionInfo built from the ElsatraController outlining the user name and filer to connect as to check
        ///                              for capabilities</param>
        /// <returns>A list of the allowed capabilities</returns>
        private static List<String> GetFilerCapabilities(ElsatraConnectionInfo connectionInfo)
        {
            // Uses the shared runspace from Program, so the controller object passed as a
            // parameter must belong to that runspace's session.
            using (PowerShell powerShellInstance = PowerShell.Create())
            {
                powerShellInstance.Runspace = Program.RUN_SPACE;
                powerShellInstance.Commands.Clear();
                powerShellInstance.AddCommand("Get-NaUser");
                powerShellInstance.AddParameter("User", connectionInfo.ConnectUserName);
                powerShellInstance.AddParameter("GetCapabilities");
                powerShellInstance.AddParameter("Controller", connectionInfo.PSObject);
                log.Debug("Get-NaUser");
                log.Debug("User: " + connectionInfo.ConnectUserName);
                log.Debug("GetCapabilities: " + true);
                log.Debug("Controller: " + connectionInfo.PSObject);
                WizardPowerShellInvoker.WizardPowerShellResult results = WizardPowerShellInvoker.Invoke(powerShellInstance);
                // Errors are only logged here. The method goes on and returns whatever output
                // arrived, possibly an empty list, in which case every requirement shows as
                // missing.
                if (results.HadErrors())
                {
                    log.Error(results.GetErrorMessage());
                }
                List<String> allowedCapabilites = new List<String>();
                foreach (PSObject user in results.Output)
                {
                    // AllowedCapabilities is read as an object array. Each element's Name is read
                    // by reflection, so any element type with a string Name property works.
                    Object[] capabilities = (Object[])user.Properties["AllowedCapabilities"].Value;
                    foreach (Object permission in capabilities)
                    {
                        allowedCapabilites.Add((String)permission.GetType().GetProperty("Name").GetValue(permission, null));
                    }
                }
                return allowedCapabilites;
            }
        }

        /// <summary>
        /// For an admin vserver mgmt interface connection get the users role from the filer
        /// Only applicable for cluster level APIs
        /// </summary>
        /// <param name="connectionInfo">ElsatraConnectionInfo built from the ElsatraController outlining the user name and filer to connect as to check
        ///                              for user profile role</param>
        /// <returns>String representing the role of the currently logged in user at the cluster level</returns>
        private static String GetClusterRole(ElsatraConnectionInfo connectionInfo)
        {
            // Returns the role of the connected user for the "ontapi" application. Null means no
            // matching user was found.
            using (PowerShell powerShellInstance = PowerShell.Create())
            {
                powerShellInstance.Runspace = Program.RUN_SPACE;
                powerShellInstance.Commands.Clear();
                powerShellInstance.AddCommand("Get-NcUser");
                powerShellInstance.AddParameter("Controller", connectionInfo.PSObject);
                powerShellInstance.AddParameter("Name", connectionInfo.ConnectUserName);
                powerShellInstance.AddParameter("Application", "ontapi");
                // The Vserver parameter is only added when a name could be found. Without it, the
                // lookup is made at the connection's default scope.
                String vserver = GetConnectedVserver(connectionInfo);
                if (!String.IsNullOrEmpty(vserver))
                {
                    powerShellInstance.AddParameter("Vserver", vserver);
                }
                log.Debug("Get-NcUser");
                log.Debug("Controller: " + connectionInfo.PSObject);
                log.Debug("Name: " + connectionInfo.ConnectUserName);
                log.Debug("Vserver: " + vserver);
                WizardPowerShellInvoker.WizardPowerShellResult results = WizardPowerShellInvoker.Invoke(powerShellInstance);
                // The thrown message is the CLI command name. The cluster checks' catch shows it
                // to the user as the missing readonly command.
                if (results.HadErrors())
                {
                    log.Error(results.GetErrorMessage());
                    throw new Exception(Role.SECURITY_LOGIN_SHOW);
                }
                // Only the first returned user entry is used.
                PSObject user = results.Output.FirstOrDefault();
                if (user != null)
                {
                    return user.Properties["RoleName"].Value.ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the cluster vserver for a mgmt interface connection
        /// </summary>
        /// <param name="connectionInfo">ElsatraConnectionInfo built from the ElsatraController outlining the user name and filer to connect as to check
        ///                              for user vserver</param>
        /// <returns>String representing the vserver name</returns>
        private static String GetConnectedVserver(ElsatraConnectionInfo connectionInfo)
        {
            // First tries a Vserver property on the controller object by reflection. A null or
            // empty value falls back to a lookup by management address.
            String vserverName = null;
            var controller = connectionInfo.PSObject;
            Type controllerType = controller.GetType();
            PropertyInfo property = controllerType.GetProperty("Vserver");
            if (property != null)
            {
                var value = property.GetValue(controller, null);
                vserverName = (value != null) ? value.ToString() : null;
            }
            if (!String.IsNullOrEmpty(vserverName))
            {
                return vserverName;
            }
            // Asks for an empty interface template, sets its Address to the connected IP, and uses
            // it as a query. The matching interface's vserver is the answer.
            using (PowerShell powerShellInstance = PowerShell.Create())
            {
                powerShellInstance.Runspace = Program.RUN_SPACE;
                powerShellInstance.Commands.Clear();
                powerShellInstance.AddCommand("Get-NcNetInterface");
                powerShellInstance.AddParameter("Controller", connectionInfo.PSObject);
                powerShellInstance.AddParameter("Template");
                WizardPowerShellInvoker.WizardPowerShellResult templateResults = WizardPowerShellInvoker.Invoke(powerShellInstance);
                // Any failure in the address lookup gives null rather than an exception, so
                // callers simply omit the Vserver parameter.
                if (templateResults.HadErrors())
                {
                    return null;
                }
                PSObject interfaceObject = templateResults.Output.FirstOrDefault();
                if (interfaceObject == null)
                {
                    return null;
                }
                var settedInterface = interfaceObject.BaseObject;
                // Address is set by reflection on the template object. This relies on the template
                // type exposing a writable Address property.
                settedInterface.GetType().GetProperty("Address").SetValue(settedInterface, connectionInfo.ConnectIpAddress, null);

                powerShellInstance.Commands.Clear();
                powerShellInstance.AddCommand("Get-NcNetInterface");
                powerShellInstance.AddParameter("Controller", connectionInfo.PSObject);
                powerShellInstance.AddParameter("Query", settedInterface);
                WizardPowerShellInvoker.WizardPowerShellResult queryResults = WizardPowerShellInvoker.Invoke(powerShellInstance);
                if (queryResults.HadErrors())
                {
                    return null;
                }
                PSObject queriedInterfaceObject = queryResults.Output.FirstOrDefault();
                if (queriedInterfaceObject == null)
                {
                    return null;
                }
                var queriedInterface = queriedInterfaceObject.BaseObject;
                // If several interfaces match the address, the first one's vserver is used.
                vserverName = queriedInterface.GetType().GetProperty("Vserver").GetValue(queriedInterface, null).ToString();
                return vserverName;
            }
        }

        /// <summary>
        /// Gets a dictionary of the requested roles and their capabilities based on what the user is allowed to do at their current role level.
        /// Only applicable to cluster level commands.
        /// </summary>
        /// <param name="connectionInfo">ElsatraConnectionInfo built from the ElsatraController outlining the user name and filer to connect as to check
        ///                              for user profile role</param>
        /// <param name="role">String representing the role of the currently logged in user to determine the list of required roles</param>
        /// <returns>Dictionary of the roles that have been checked and what specific access level they exist within</returns>
        private static Dictionary<String, List<String>> GetRoleCapabilities(ElsatraConnectionInfo connectionInfo, String role)
        {
            Dictionary<String, List<String>> allowedCapabilites = new Dictionary<string, List<string>>();
            // A null role is treated as a failed login lookup. The message matches the one
            // GetClusterRole throws, so both read the same to the user.
            if (role != null)
            {
                using (PowerShell powerShellInstance = PowerShell.Create())
                {
                    powerShellInstance.Runspace = Program.RUN_SPACE;
                    powerShellInstance.Commands.Clear();
                    powerShellInstance.AddCommand("Get-NcRole");
                    powerShellInstance.AddParameter("Controller", connectionInfo.PSObject);
                    powerShellInstance.AddParameter("Role", role);
                    // The vserver is looked up again here with the same connection, which can mean
                    // a second round of interface queries.
                    String vserver = GetConnectedVserver(connectionInfo);
                    if (!String.IsNullOrEmpty(vserver))
                    {
                        powerShellInstance.AddParameter("Vserver", vserver);
                    }
                    log.Debug("Get-NcRole");
                    log.Debug("Controller: " + connectionInfo.PSObject);
                    log.Debug("Role: " + role);
                    log.Debug("Vserver: " + vserver);
                    WizardPowerShellInvoker.WizardPowerShellResult results = WizardPowerShellInvoker.Invoke(powerShellInstance);
                    if (results.HadErrors())
                    {
                        log.Error(results.GetErrorMessage());
                        throw new Exception(Role.SECURITY_LOGIN_ROLE_SHOW);
                    }
                    // Each output row is one command directory with its access level. Rows are
                    // grouped by the level text exactly as returned, and a directory may appear
                    // under several levels.
                    foreach (PSObject line in results.Output)
                    {
                        String command = (String)line.Properties["CommandDirectoryName"].Value;
                        String accessLevel = (String)line.Properties["AccessLevel"].Value;
                        if (!allowedCapabilites.ContainsKey(accessLevel))
                        {
                            allowedCapabilites[accessLevel] = new List<string>();
                        }
                        allowedCapabilites[accessLevel].Add(command);
                    }
                }
            }
            else
            {
                log.Error("Role given was null. Unable to continue.");
                throw new Exception(Role.SECURITY_LOGIN_SHOW);
            }
            return allowedCapabilites;
        }

        /// <summary>
        /// Joins two dictionaries of <String, List<String>> together. Dictionaries with only unique elements are returned. I.E.
        /// duplicate keys with overlapping data are not duplicated.
        /// </summary>
        /// <param name="target1">Target dictionary to be combined with target2</param>
        /// <param name="target2">Target dictionary to be combined with target1</param>
        /// <returns>Combined data sets of the target1 and target 2 dictionaries in which each element is unique per key</returns>
        private static Dictionary<String, List<String>> Join(Dictionary<String, List<String>> target1, Dictionary<String, List<String>> target2)
        {
            // A new dictionary is built from target1. Each key's list is replaced by a fresh
            // Union, so neither input's lists are changed. For example, {readonly:[a]} joined with
            // {readonly:[a,b], readwrite:[c]} gives {readonly:[a,b], readwrite:[c]}.
            Dictionary<String, List<String>> joinedTarget = new Dictionary<String, List<String>>(target1);
            foreach (String key in target2.Keys)
            {
                if (!joinedTarget.ContainsKey(key))
                {
                    joinedTarget[key] = new List<String>();
                }
                // Union keeps first-seen order and drops duplicates within the key.
                joinedTarget[key] = joinedTarget[key].Union(target2[key]).ToList();
            }
            return joinedTarget;
        }

        /// <summary>
        /// Builds a standard data object representing the missing capability and returns it in an out dictionary
        /// </summary>
        /// <param name="missingCmds">Out dictionary of the missing the RBAC roles</param>
        /// <param name="accessLevel">The required access level for the capability. ONTAP CLI capabilities only have Read-Only and Read-Write levels.</param>
        /// <param name="cmd">The missing CLI command</param>
        private static void HandleMissingPrivs(out Dictionary<String, List<String>> missingCmds, String accessLevel, String cmd)
        {
            // Always builds a fresh dictionary with exactly one level and one entry. Anything
            // collected before the failure is discarded.
            missingCmds = new Dictionary<string, List<String>>();
            missingCmds[accessLevel] = new List<String>();
            missingCmds[accessLevel].Add(cmd);
        }

    }
}
