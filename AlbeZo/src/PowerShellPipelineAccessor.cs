/*
 * Runs PowerShell scripts on a runspace pool that each instance opens once, with two modules from
 * folders beside this assembly imported into every runspace in the pool. The constructor sets the
 * process execution policy variable, builds the initial session state and opens the pool.
 * InvokeScript then attaches a new PowerShell object to that pool for each call, waits for it to
 * finish and returns its output, logging error records rather than throwing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using log4net;

namespace AlbeZo
{
    class PowerShellPipelineAccessor : IPowerShellAccessor
    {
        private RunspacePool runSpacePool;

        // The runspace was apparently taking a while to shut down (they were not clearing up behind themselves) and was
        // having trouble then renewing the connection to the controller.  The only way I could see to get this to work
        // was to keep them open.
        private static ILog logger = AlbeZoLogManager.GetLogger(typeof(PowerShellPipelineAccessor));

        internal PowerShellPipelineAccessor()
        {
            logger.Debug("Building a PowerShellPipelineAccessor");
            // Set for the whole process before the pool opens, so that execution policy does not
            // block the module imports below.
            Environment.SetEnvironmentVariable("PSExecutionPolicyPreference", "Unrestricted");

            string assemblyPath = MethodBase.GetCurrentMethod().DeclaringType.Assembly.Location;
            // Keeps everything up to and including the last backslash; for example,
            // C:\x\AlbeZo.dll becomes C:\x\.
            string assemblyDirectory = assemblyPath.Remove(assemblyPath.LastIndexOf('\\') + 1);
            
            InitialSessionState initSessionState = InitialSessionState.CreateDefault();
            initSessionState.ImportPSModule(new String[] 
            {
                Path.Combine(assemblyDirectory, @"DataONTAP\DataONTAP.psd1"),
                Path.Combine(assemblyDirectory, @"DataONTAP.Quatero\DataONTAP.Quatero.psm1")
            });
            initSessionState.Variables.Add(new SessionStateVariableEntry("DataONTAP_SkipEmsReport", 1, String.Empty));

            runSpacePool = RunspaceFactory.CreateRunspacePool(initSessionState);
            // Pipelines run on the thread that invokes them rather than on a thread of their own.
            runSpacePool.ThreadOptions = PSThreadOptions.UseCurrentThread;
            runSpacePool.Open();
        }

        public ICollection<PSObject> InvokeScript(string script, params object[] args)
        {
            PowerShell powerShell = PowerShell.Create();
            powerShell.RunspacePool = runSpacePool;
            powerShell.AddScript(script);
            foreach (object arg in args)
            {
                powerShell.AddArgument(arg);
            }

            // EndInvoke is called straight after BeginInvoke and blocks until the script ends, so
            // each call is synchronous.
            IAsyncResult asyncResult = powerShell.BeginInvoke();
            ICollection<PSObject> results = powerShell.EndInvoke(asyncResult);
            // Non-terminating errors do not throw, so they are only logged and any results
            // produced are still returned.
            if (powerShell.Streams.Error.Count > 0)
            {
                foreach (var error in powerShell.Streams.Error)
                {
                    logger.Warn("Error details: " + error.ErrorDetails);                    
                    logger.Warn("Exception in pipeline stream", error.Exception);
                }
            }
            return results;
        }
    }
}
