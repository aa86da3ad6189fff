/*
 * Keeps the in-memory set of controllers and their connection infos, loads both from a
 * ControllerPersistor at construction, and writes changes back to it. Discovery and connection
 * work go through ControllerUtil. AddConnections queues each pending connection on the thread
 * pool, and each worker verifies connectivity, populates the controller and persists it, reporting
 * progress and failures through AddEvent. Most update methods first check ownership, then dispatch
 * on the controller's runtime type to a ControllerUtil call. The remove methods keep memory and
 * the persistor in step and raise RemoveEvent.
 */
namespace AlbeZo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using log4net;
    using data;

    /// <summary>
    /// Holds controllers keyed by Id and connection infos keyed by connect IP address, mirrored to
    /// the persistor. The dictionaries are plain Dictionary instances; AddConnections writes to
    /// them from thread-pool threads, one at a time under a lock on the controllers.
    /// </summary>
    public class ControllerManager
    {
        /// <summary>
        /// Comes in one of two shapes. A progress report has ActionsDone of TotalActions and Data
        /// null. A failure has Data holding the exception and both counts left at zero. Handlers
        /// receive it as plain EventArgs and must cast it.
        /// </summary>
        public class AddEventData : EventArgs
        {
            public int ActionsDone { get; set; }

            public int TotalActions { get; set; }

            public Object Data { get; set; }

            public AddEventData(int actionsDone, int totalActions)
            {
                this.ActionsDone = actionsDone;
                this.TotalActions = totalActions;
            }

            public AddEventData(Object data)
            {
                this.Data = data;
            }
        }

        /// <summary>
        /// Raised only from the private AddConnection, on thread-pool threads when driven by
        /// AddConnections; that method decides which shape of AddEventData is sent.
        /// </summary>
        public event EventHandler AddEvent;

        /// <summary>
        /// Raised with EventArgs.Empty after a connection info or a controller has been removed.
        /// </summary>
        public event EventHandler RemoveEvent;

        private ILog logger = AlbeZoLogManager.GetLogger(typeof(ControllerManager));

        private readonly ControllerUtil controllerUtil;

        /// <summary>
        /// Keyed by controller Id; the ControllerUtil populate calls receive this dictionary
        /// itself, not a copy.
        /// </summary>
        private readonly IDictionary<string, ElsatraController> controllers = new Dictionary<string, ElsatraController>();

        /// <summary>
        /// Keyed by ConnectIpAddress, so a second info for the same IP replaces the first wherever
        /// the indexer is used.
        /// </summary>
        private readonly IDictionary<string, ElsatraConnectionInfo> connectionInfos = new Dictionary<string, ElsatraConnectionInfo>();

        private readonly ControllerPersistor persistor;

        /// <summary>
        /// Exposed so callers can test connectivity directly; AddConnection also goes through this
        /// checker.
        /// </summary>
        public ControllerConnectivityChecker ConnectivityChecker { get; private set; }

        public ControllerManager(
            ControllerUtil controllerUtil,
            ControllerPersistor persistor,
            ControllerConnectivityChecker connectivityChecker)
        {
            this.logger.Debug("Creating a new ControllerManager");

            this.controllerUtil = controllerUtil;
            this.persistor = persistor;

            this.ConnectivityChecker = connectivityChecker;

            this.logger.Debug("Loading persisted controllers");
            // Populate from persisted data
            foreach (ElsatraController controller in persistor.PersistedControllers)
            {
                // Dictionary.Add throws ArgumentException on a duplicate key. Persisted data with
                // two controllers sharing an Id, or two infos sharing an IP, therefore makes
                // construction fail.
                this.controllers.Add(controller.Id, controller);
            }

            this.logger.Debug("Loading persisted connection infos");
            foreach (ElsatraConnectionInfo connectionInfo in persistor.PersistedConnectionInfos)
            {
                this.connectionInfos.Add(connectionInfo.ConnectIpAddress, connectionInfo);
            }
        }

        // Controllers

        public ElsatraController GetController(string controllerId)
        {
            // The null check is needed because ContainsKey throws ArgumentNullException on a null
            // key; unknown and null IDs both give null.
            if (controllerId == null || !this.controllers.ContainsKey(controllerId))
            {
                return null;
            }

            return this.controllers[controllerId];
        }

        public ICollection<ElsatraController> GetControllers()
        {
            // Returns the dictionary's live Values view, not a snapshot, so later adds and
            // removals show through it.
            return this.controllers.Values;
        }

        // Connection Infos

        public ElsatraConnectionInfo GetConnectionInfoByIp(string ip)
        {
            // Same guard as GetController: ContainsKey would throw on a null IP.
            if (ip == null)
            {
                return null;
            }

            if (!this.connectionInfos.ContainsKey(ip))
            {
                return null;
            }

            return this.connectionInfos[ip];
        }

        public ICollection<ElsatraConnectionInfo> GetConnectionInfos()
        {
            // Live Values view, like GetControllers.
            return this.connectionInfos.Values;
        }

        // Logic stuffs

        /// <summary>
        /// Discover controllers based on the given parameters.
        /// </summary>
        /// <param name="start">The starting IP (or subnet pre-mask)</param>
        /// <param name="end">The ending IP (or subnet post-mask)</param>
        /// <param name="isMask">Whether start/end is a subnet</param>
        /// <param name="timeout">The number of seconds to test reachability</param>
        public List<ElsatraConnectionInfo> DiscoverControllers(string start, string end, bool isMask, int timeout)
        {
            this.logger.Debug("DiscoverControllers (start)");
            this.logger.DebugFormat("Discovering: start({0}) end({1}) isMask({2}) timeout({3})",
                start, end, isMask, timeout);
            
            // Discovery is done by ControllerUtil. Each result is then stored under its IP,
            // overwriting any info already held for that address, and the whole list is persisted.
            // Nothing is connected or populated at this stage.
            List<ElsatraConnectionInfo> newConnectionInfos = this.controllerUtil.DiscoverControllers(start, end, isMask, timeout);
            foreach (ElsatraConnectionInfo connectionInfo in newConnectionInfos)
            {
                this.connectionInfos[connectionInfo.ConnectIpAddress] = connectionInfo;
            }

            this.persistor.AddConnectionInfos(newConnectionInfos);

            this.logger.Debug("DiscoverControllers (end)");

            return newConnectionInfos;
        }

        /// <summary>
        /// Clears all connection infos
        /// </summary>
        public void ClearAllConnectionInfos()
        {
            // Controllers are left in place. HasController needs the IP in connectionInfos,
            // however, so it returns false for every address until infos are added again.
            this.connectionInfos.Clear();
            this.persistor.ClearAllConnectionInfos();
        }

        /// <summary>
        /// Add connections to the set of controllers.
        /// 
        /// Continues to add as many connections as it can before failing.
        /// </summary>
        /// <param name="cis">The connections to connect</param>
        /// <param name="reAddKnownConnections">Whether to rebuild connections (but not delete) that we already know</param>
        public int AddConnections(List<ElsatraConnectionInfo> cis, bool reAddKnownConnections)
        {
            // The first pass picks what to connect. When reAddKnownConnections is false, any info
            // whose IP HasController already recognises is skipped. For example, three infos with
            // one already known leave two pending.
            List<ElsatraConnectionInfo> pendingInfos = new List<ElsatraConnectionInfo>(cis.Count);
            foreach (ElsatraConnectionInfo connectionInfo in cis)
            {
                if (reAddKnownConnections || !this.HasController(connectionInfo.ConnectIpAddress))
                {
                    pendingInfos.Add(connectionInfo);
                }
            }

            // Shared by every queued callback. The lambda captures it, so each ref argument refers
            // to the same closure field, and Interlocked.Increment gives each completion a
            // distinct count.
            int doneCounter = 0;
            foreach (ElsatraConnectionInfo connectionInfo in pendingInfos)
            {
                WaitCallback bg = (x) =>
                    {
                        this.AddConnection((ElsatraConnectionInfo) x, ref doneCounter, pendingInfos.Count);
                    };
                // QueueUserWorkItem returns at once, so this method finishes before any connection
                // is made. Callers learn the outcomes only through AddEvent.
                ThreadPool.QueueUserWorkItem(bg, connectionInfo);
            }

            // This is the number of connections queued, not the number that succeeded.
            return pendingInfos.Count;
        }

        public bool HasController(string ipAddress)
        {
            // True only when the IP has a stored connection info and some controller either holds
            // that same info, compared with ==, or has an interface whose IpAddress equals the IP.
            // An IP reached only through an interface but missing from connectionInfos gives
            // false.
            return this.connectionInfos.ContainsKey(ipAddress) && this.controllers.Values.Any(
                x => x.ConnectionInfo == this.connectionInfos[ipAddress]
                || x.Interfaces.Values.Any(y => y.IpAddress == ipAddress));
        }

        /// <summary>
        /// Try to add a connection to the set of controllers.
        /// </summary>
        /// <param name="connectionInfo">The connection to connect</param>
        /// <returns>The newly added controller</returns>
        public ElsatraController AddConnection(ElsatraConnectionInfo connectionInfo)
        {
            // A standalone counter and a total of 1 mean any progress event from this synchronous
            // call reports 1 of 1.
            int i = 0;
            return this.AddConnection(connectionInfo, ref i, 1);
        }

        private ElsatraController AddConnection(ElsatraConnectionInfo connectionInfo, ref int doneCounter, int totalActions)
        {
            try
            {
                // A null result means nothing is stored or persisted. The method then returns null
                // but still reports progress from the finally block.
                var controller = this.ConnectivityChecker.verifyConnectivity(connectionInfo);
                
                if (controller != null)
                {
                    // Authenticated is what ControllerIsOurs(ElsatraController) checks, so it must be
                    // set before any later update will act on this controller.
                    controller.Authenticated = true;
                    // The order inside the lock is: store and persist the info, populate, then
                    // persist every controller. Persisting last means the saved controllers
                    // reflect the dictionary as PopulateController left it.
                    lock (this.controllers)
                    {
                        this.connectionInfos[connectionInfo.ConnectIpAddress] = connectionInfo;
                        this.persistor.AddConnectionInfo(connectionInfo, false);
                        this.controllerUtil.PopulateController(controller, this.controllers);
                        this.persistor.AddControllers(this.controllers.Values);
                    }
                    this.logger.Debug("Finished adding connection to a controller with ID: " + controller.Id);
                }

                return controller;
            }
            catch (Exception ex)
            {
                this.logger.Error("Failed to add the connection", ex);
                // The handler is copied to a local before the null check, so an unsubscribe
                // between the check and the call cannot leave a null delegate to invoke. On
                // failure, subscribers get this event with Data set and then the progress event
                // from finally.
                EventHandler eh = this.AddEvent;
                if (eh != null)
                {
                    eh(this, new AddEventData(ex));
                }

                return null;
            }
            finally
            {
                EventHandler eh = this.AddEvent;
                if (eh != null)
                {
                    // The counter advances only when a handler is subscribed. With three pending
                    // infos, completions report 1/3, 2/3 and 3/3 in whatever order the workers
                    // finish, failures included.
                    int myself = Interlocked.Increment(ref doneCounter);
                    eh(this, new AddEventData(myself, totalActions));
                }
            }
        }

        public bool RemoveConnectionInfo(ElsatraConnectionInfo connectionInfo)
        {
            if (connectionInfo == null)
            {
                // Both null cases throw NullReferenceException explicitly, before the persistor or
                // the dictionary is touched.
                throw new System.NullReferenceException("RemoveConnectionInfo: connectionInfo should not be null");
            }
            else if (connectionInfo.ConnectIpAddress == null)
            {
                throw new System.NullReferenceException("RemoveConnectionInfo: connectionInfo IP address should not be null");
            }

            // The persistor is updated and RemoveEvent is raised before the in-memory removal, so
            // a handler can still find this info through GetConnectionInfoByIp. The return value
            // says whether the IP was present in connectionInfos.
            this.persistor.RemoveConnectionInfo(connectionInfo, true);

            EventHandler eh = this.RemoveEvent;
            if (eh != null)
            {
                eh(this, EventArgs.Empty);
            }

            return this.connectionInfos.Remove(connectionInfo.ConnectIpAddress);
        }

        public bool RemoveController(ElsatraController controller)
        {
            if (controller == null)
            {
                throw new System.NullReferenceException("RemoveController: controller should not be null");
            }
            else if (controller.ConnectionInfo.ConnectIpAddress == null)
            {
                throw new System.NullReferenceException("RemoveController: controller IP address should not be null");
            }
            else if (controller.Id == null)
            {
                throw new System.NullReferenceException("RemoveController: controller ID should not be null");
            }

            this.persistor.RemoveController(controller);

            // Iterates a ToList snapshot because removing from a Dictionary while enumerating it
            // throws. Only direct children go: vFilers whose PhysicalFiler equals the controller
            // and data vServers whose AdminVServer does.
            foreach (ElsatraController child in this.controllers.Values.ToList())
            {
                if (child is ElsatraVFiler)
                {
                    ElsatraVFiler vFiler = (ElsatraVFiler)child;
                    if (controller.Equals(vFiler.PhysicalFiler))
                    {
                        this.controllers.Remove(child.Id);
                        this.persistor.RemoveController(vFiler);
                    }
                }
                else if (child is ElsatraDataVServer)
                {
                    ElsatraDataVServer vServer = (ElsatraDataVServer)child;
                    if (controller.Equals(vServer.AdminVServer))
                    {
                        this.controllers.Remove(child.Id);
                        this.persistor.RemoveController(vServer);
                    }
                }
            }

            // Unlike RemoveConnectionInfo, memory is cleared before RemoveEvent fires, so handlers
            // see the controller and its connection info already gone.
            this.controllers.Remove(controller.Id);
            this.connectionInfos.Remove(controller.ConnectionInfo.ConnectIpAddress);
            
            // This persistor overload takes the IP string rather than the info object.
            this.persistor.RemoveConnectionInfo(controller.ConnectionInfo.ConnectIpAddress, true);

            EventHandler eh = this.RemoveEvent;
            if (eh != null)
            {
                eh(this, EventArgs.Empty);
            }

            // The result is false on every path.
            return false;
        }

        public void ClearAllControllers()
        {
            // Connection infos survive this. With no controllers left, though, HasController
            // returns false for every IP.
            this.controllers.Clear();
            this.persistor.ClearAllControllers();
        }

        #region Updates

        private bool ControllerIsOurs(string controllerId)
        {
            // Throws instead of returning false, so the if in each string-ID caller only ever sees
            // true. An unknown ID gives ArgumentException, and a null ID gives
            // ArgumentNullException from ContainsKey.
            if (!this.controllers.ContainsKey(controllerId))
            {
                throw new System.ArgumentException("Controller not owned by this ControllerManager");
            }

            return true;
        }

        private bool ControllerIsOurs(ElsatraController c)
        {
            // A null controller throws NullReferenceException here. When Authenticated is false,
            // the calling method does nothing and returns normally.
            return c.Authenticated;
        }

        /// <summary>
        /// Updates this controller's information.
        /// </summary>
        /// <param name="controllerId">The ID of the controller in this ControllerManager to update.</param>
        public void UpdateController(string controllerId)
        {
            if (ControllerIsOurs(controllerId))
            {
                // Resolves the ID, then the object overload checks Authenticated as a second gate.
                UpdateController(this.controllers[controllerId]);
            }
        }

        /// <summary>
        /// Updates this controller's information.
        /// </summary>
        /// <param name="controller">A controller in this ControllerManager to update.</param>
        public void UpdateController(ElsatraController controller)
        {
            this.logger.Debug("UpdateController: start");

            if (ControllerIsOurs(controller))
            {
                // Populates in place, then persists every controller in the dictionary, not only
                // this one.
                this.controllerUtil.PopulateController(controller, this.controllers);
                this.persistor.AddControllers(this.controllers.Values);
            }

            this.logger.Debug("UpdateController: finish");
        }

        public void UpdateAggregates(string controllerId)
        {
            if (ControllerIsOurs(controllerId))
            {
                // The cast throws InvalidCastException if the stored controller is not an
                // ElsatraDataController.
                UpdateAggregates((ElsatraDataController)this.controllers[controllerId]);
            }
        }

        public void UpdateAggregates(ElsatraDataController controller)
        {
            this.logger.Debug("UpdateAggregates: start");

            if (ControllerIsOurs(controller))
            {
                if (controller is ElsatraFiler)
                {
                    // A null name means all aggregates. Anything not an ElsatraFiler is cast to
                    // ElsatraDataVServer.
                    this.controllerUtil.PopulateAggregates((ElsatraFiler)controller, null);
                }
                else
                {
                    this.controllerUtil.PopulateAggregates((ElsatraDataVServer)controller, null);
                }
            }

            this.logger.Debug("UpdateAggregates: finish");
        }

        /// <summary>
        /// Populates all of a filer/vfiler's adminvserver or a physical filer's vfilers
        /// </summary>
        public void UpdateChildren(ElsatraController controller)
        {
            // Children are populated only for physical filers licensed for multistore and for
            // admin vServers; any other type is a no-op. Unlike the string overload, this one does
            // not call Save.
            if (ControllerIsOurs(controller))
            {
                if (controller is ElsatraPhysicalFiler)
                {
                    ElsatraPhysicalFiler pf = (ElsatraPhysicalFiler)controller;
                    if (pf.IsLicensed("multistore"))
                    {
                        this.controllerUtil.PopulateVFilers((ElsatraPhysicalFiler)controller, this.controllers);
                    }
                }
                else if (controller is ElsatraAdminVServer)
                {
                    this.controllerUtil.PopulateVServers((ElsatraAdminVServer)controller, this.controllers);
                }
            }
        }

        /// <summary>
        /// Populates all of a filer/vfiler's adminvserver or a physical filer's vfilers
        /// </summary>
        public void UpdateChildren(string controllerId)
        {
            if (ControllerIsOurs(controllerId))
            {
                ElsatraController c = this.controllers[controllerId];
                if (c is ElsatraPhysicalFiler)
                {
                    ElsatraPhysicalFiler pf = (ElsatraPhysicalFiler)c;
                    if (pf.IsLicensed("multistore"))
                    {
                        this.controllerUtil.PopulateVFilers((ElsatraPhysicalFiler)c, this.controllers);
                    }
                }
                else if (c is ElsatraAdminVServer)
                {
                    this.controllerUtil.PopulateVServers((ElsatraAdminVServer)c, this.controllers);
                }

                // Save replaces the persisted controllers with the whole dictionary, so what the
                // populate calls left there is written out.
                this.Save();
            }
        }

        public void UpdateInterfaces(string controllerId)
        {
            if (ControllerIsOurs(controllerId))
            {
                UpdateInterfaces((ElsatraDataController)this.controllers[controllerId]);
            }
        }

        /// <summary>
        /// Nothing is written to the persistor here; the refreshed interfaces are saved only by a
        /// later UpdateController or Save.
        /// </summary>
        public void UpdateInterfaces(ElsatraDataController controller)
        {
            this.logger.Debug("UpdateInterfaces: start");

            if (ControllerIsOurs(controller))
            {
                if (controller is ElsatraFiler)
                {
                    this.controllerUtil.PopulateInterfaces((ElsatraFiler)controller);
                }
                else
                {
                    this.controllerUtil.PopulateInterfaces((ElsatraDataVServer)controller);
                }
            }

            this.logger.Debug("UpdateInterfaces: finish");
        }

        public void UpdateAggregate(string controllerId, string aggrName)
        {
            if (ControllerIsOurs(controllerId))
            {
                // aggrName selects a single aggregate, whereas UpdateAggregates passes null for
                // all of them.
                UpdateAggregate((ElsatraDataController)this.controllers[controllerId], aggrName);
            }
        }

        public void UpdateAggregate(ElsatraDataController controller, string aggrName)
        {
            this.logger.Debug("UpdateAggregate: " + aggrName);

            if (ControllerIsOurs(controller))
            {
                if (controller is ElsatraFiler)
                {
                    this.controllerUtil.PopulateAggregates((ElsatraFiler)controller, aggrName);
                }
                else
                {
                    this.controllerUtil.PopulateAggregates((ElsatraDataVServer)controller, aggrName);
                }
            }

            this.logger.Debug("UpdateAggregate: finish");
        }

        public void UpdateVolumes(string controllerId)
        {
            if (ControllerIsOurs(controllerId))
            {
                // Passes deep as false explicitly, which matches the object overload's default.
                UpdateVolumes((ElsatraDataController)this.controllers[controllerId], false);
            }
        }

        /// <summary>
        /// deep defaults to false and is forwarded unchanged. The name slot gets null here, where
        /// UpdateVolume passes a specific volumeName.
        /// </summary>
        public void UpdateVolumes(ElsatraDataController controller, bool deep = false)
        {
            this.logger.Debug("UpdateVolumes: start");

            if (ControllerIsOurs(controller))
            {
                if (controller is ElsatraFiler)
                {
                    this.controllerUtil.PopulateVolumes((ElsatraFiler)controller, null, deep);
                }
                else
                {
                    this.controllerUtil.PopulateVolumes((ElsatraDataVServer)controller, null, deep);
                }
            }

            this.logger.Debug("UpdateVolumes: finish");
        }

        public void UpdateVolume(string controllerId, string volumeName, bool deep = false)
        {
            if (ControllerIsOurs(controllerId))
            {
                UpdateVolume((ElsatraDataController)this.controllers[controllerId], volumeName, deep);
            }
        }

        public void UpdateVolume(ElsatraDataController controller, string volumeName, bool deep = false)
        {
            this.logger.Debug("UpdateVolume: " + volumeName);

            if (ControllerIsOurs(controller))
            {
                if (controller is ElsatraFiler)
                {
                    this.controllerUtil.PopulateVolumes((ElsatraFiler)controller, volumeName, deep);
                }
                else
                {
                    this.controllerUtil.PopulateVolumes((ElsatraDataVServer)controller, volumeName, deep);
                }
            }

            this.logger.Debug("UpdateVolume: finish");
        }

        public void UpdateLuns(string controllerId)
        {
            if (ControllerIsOurs(controllerId))
            {
                UpdateLuns((ElsatraDataController)this.controllers[controllerId]);
            }
        }

        public void UpdateLuns(ElsatraDataController controller)
        {
            this.logger.Debug("UpdateLuns: start");

            if (ControllerIsOurs(controller))
            {
                if (controller is ElsatraFiler)
                {
                    // The third argument sits where UpdateLun passes ignoreGeometry, so this full
                    // refresh always passes true there.
                    this.controllerUtil.PopulateLuns((ElsatraFiler)controller, null, true);
                }
                else
                {
                    this.controllerUtil.PopulateLuns((ElsatraDataVServer)controller, null, true);
                }
            }

            this.logger.Debug("UpdateLuns: finish");
        }

        public void UpdateLicenses(string controllerId)
        {
            if (ControllerIsOurs(controllerId))
            {
                // This pair takes ElsatraController, so the string overload needs no cast to
                // ElsatraDataController.
                UpdateLicenses(this.controllers[controllerId]);
            }
        }

        public void UpdateLicenses(ElsatraController controller)
        {
            this.logger.Debug("UpdateLicenses: start");

            if (ControllerIsOurs(controller))
            {
                // A data vServer's licenses are fetched from its AdminVServer; if it has none,
                // nothing is fetched. Every other controller type is queried directly.
                if (controller is ElsatraDataVServer)
                {
                    ElsatraDataVServer vServer = (ElsatraDataVServer)controller;
                    if (vServer.AdminVServer != null)
                        this.controllerUtil.GetLicenses(vServer.AdminVServer);
                }
                else
                {
                    this.controllerUtil.GetLicenses(controller);
                }
            }

            this.logger.Debug("UpdateLicenses: start");
        }

        /// <summary>
        /// Has no string-ID overload, so callers must already hold the controller object;
        /// ignoreGeometry defaults to true, matching UpdateLuns.
        /// </summary>
        public void UpdateLun(ElsatraDataController controller, string lunPath, bool ignoreGeometry=true)
        {
            this.logger.Debug("UpdateLun: " + lunPath);

            if (ControllerIsOurs(controller))
            {
                if (controller is ElsatraFiler)
                {
                    this.controllerUtil.PopulateLuns((ElsatraFiler)controller, lunPath, ignoreGeometry);
                }
                else
                {
                    this.controllerUtil.PopulateLuns((ElsatraDataVServer)controller, lunPath, ignoreGeometry);
                }
            }

            this.logger.Debug("UpdateLun: finish");
        }

        public void UpdateServices(string controllerId)
        {
            if (ControllerIsOurs(controllerId))
            {
                UpdateServices((ElsatraDataController)this.controllers[controllerId]);
            }
        }
        public void UpdateServices(ElsatraDataController controller)
        {
            this.logger.Debug("UpdateServices: start");

            if (ControllerIsOurs(controller))
            {
                if (controller is ElsatraFiler)
                {
                    this.controllerUtil.PopulateServices((ElsatraFiler)controller);
                }
                else
                {
                    this.controllerUtil.PopulateServices((ElsatraDataVServer)controller);
                }
            }

            this.logger.Debug("UpdateServices: end");
        }

        public string InvokeSsh(string address, string username, string password, string command)
        {
            // Passes straight through to ControllerUtil with no ownership check, so the address is
            // not matched against any managed controller.
            return this.controllerUtil.InvokeSsh(address, username, password, command);
        }

        /// <summary>
        /// Gets the first LUN on a controller with the given serial number.
        /// </summary>
        public ElsatraLun GetLunFromSerialNumber(ElsatraDataController dataController, string serial)
        {
            // Dispatches on runtime type; the casts select the typed overloads below rather than
            // recursing into this one. Any other ElsatraDataController, and null, give null
            // without calling ControllerUtil.
            if (dataController is ElsatraFiler)
            {
                return GetLunFromSerialNumber((ElsatraFiler)dataController, serial);
            }
            else if (dataController is ElsatraDataVServer)
            {
                return GetLunFromSerialNumber((ElsatraDataVServer)dataController, serial);
            }

            return null;
        }

        /// <summary>
        /// Gets the first LUN on a controller with the given serial number.
        /// </summary>
        public ElsatraLun GetLunFromSerialNumber(ElsatraFiler filer, string serial)
        {
            return this.controllerUtil.GetLunFromSerialNumber(filer, serial);
        }

        /// <summary>
        /// Gets the first LUN on a controller with the given serial number.
        /// </summary>
        public ElsatraLun GetLunFromSerialNumber(ElsatraDataVServer dataVServer, string serial)
        {
            return this.controllerUtil.GetLunFromSerialNumber(dataVServer, serial);
        }

        public void ResizeLun(string controllerId, string lunPath, long newSize)
        {
            if (ControllerIsOurs(controllerId))
            {
                ResizeLun((ElsatraDataController)this.controllers[controllerId], lunPath, newSize);
            }
        }
        /// <summary>
        /// Changes the LUN through ControllerUtil but neither refreshes nor persists the controller
        /// afterwards; an unauthenticated controller is ignored without error.
        /// </summary>
        public void ResizeLun(ElsatraDataController controller, string lunPath, long newSize)
        {
            this.logger.Debug("ResizeLun: start");

            if (ControllerIsOurs(controller))
            {
                if (controller is ElsatraFiler)
                {
                    this.controllerUtil.ResizeLun((ElsatraFiler)controller, lunPath, newSize);
                }
                else
                {
                    this.controllerUtil.ResizeLun((ElsatraDataVServer)controller, lunPath, newSize);
                }
            }

            this.logger.Debug("ResizeLun: end");
        }

        /// <summary>
        /// Only an object overload exists. An unauthenticated controller is ignored without error,
        /// and nothing is persisted afterwards.
        /// </summary>
        public void CreateSnapshot(ElsatraDataController controller, string targetName, string snapshotName)
        {
            this.logger.Debug("CreateSnapshot: start");

            if (ControllerIsOurs(controller))
            {
                if (controller is ElsatraFiler)
                {
                    this.controllerUtil.CreateSnapshot((ElsatraFiler)controller, targetName, snapshotName);
                }
                else
                {
                    this.controllerUtil.CreateSnapshot((ElsatraDataVServer)controller, targetName, snapshotName);
                }
            }

            this.logger.Debug("CreateSnapshot: end");
        }

        #endregion

        /// <summary>
        /// Save this manager's state.
        /// </summary>
        public void Save()
        {
            // Clears before adding, so the persisted controllers become exactly the current
            // dictionary values.
            this.persistor.ClearAllControllers();
            this.persistor.AddControllers(this.controllers.Values);
        }
    }
}
