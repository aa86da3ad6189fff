/*
 * Populates one controller on a thread-pool thread and signals a ManualResetEvent when it
 * finishes. A caller builds it with the controller, the shared controller dictionary and an event,
 * queues ThreadPoolCallback, then waits on the event and reads Controller. Controller is null if
 * population threw. The threadContext argument is ignored.
 */
namespace AlbeZo
{
    using log4net;
    using data;
    using System.Collections.Generic;
    using System.Threading;

    internal class ControllerBuilderThread
    {
        private ILog logger = AlbeZoLogManager.GetLogger(typeof(ControllerBuilderThread));

        private ControllerUtil controllerUtil;

        private IDictionary<string, ElsatraController> controllers;

        private ManualResetEvent manualResetEvent;

        public ElsatraController Controller { get; private set; }

        internal ControllerBuilderThread(ControllerUtil controllerUtil, ElsatraController controller,
            IDictionary<string, ElsatraController> controllers, ManualResetEvent manualResetEvent)
        {
            this.logger.DebugFormat("Created a controller builder thread for {0}", controller.Name);

            this.controllerUtil = controllerUtil;
            this.Controller = controller;
            this.controllers = controllers;
            this.manualResetEvent = manualResetEvent;
        }

        internal void ThreadPoolCallback(object threadContext)
        {
            try
            {
                this.logger.DebugFormat("Populating controller named {0}", this.Controller.Name);

                this.controllerUtil.PopulateController(this.Controller, this.controllers);
            }
            catch (System.Exception ex)
            {
                this.logger.Error("Failed to build a controller", ex);
                // Clearing Controller is the only way a failure reaches whoever waits on the
                // event, because the exception is caught and only logged here.
                this.Controller = null;
            }

            this.logger.Debug("Firing the manual reset event");
            // Set runs after the try/catch on both the success and the failure path, so a waiter
            // is released even when population failed.
            this.manualResetEvent.Set();
        }
    }
}
