/*
 * Passes this cmdlet to the shared module initializer. When -Verbose is bound, it appends a
 * "Modules Loaded: " label to the returned module's description and trims trailing commas and
 * spaces.
 */
using System;
using System.Management.Automation;
using Quatero.Cmdlets.util.vi;
using Quatero.Cmdlets.util;
using Quatero.Cmdlets;
using Quatero.Cmdlets.dutil;

namespace Quatero.Cmdlets
{
    /// <summary>
    /// Initialize the controller modules.
    /// </summary>
    [Cmdlet ( VerbsData.Initialize, "Controller" )]
    public class InitController : VIScmdlet
    {
        
        public InitController():base(){}
        
        protected override void ProcessRecord(){
            banner ( "Initializing-Controller") ;
            custom_init_modules();
        }
                 
        private void custom_init_modules(){
            System.Management.Automation.PSModuleInfo modinfo = 
                VSCX.Cmdlets.data.ModuleInitializer.InitModules(  this );
                
            // The label is added only when verbose was bound for this invocation.
            if ( this.MyInvocation.BoundParameters.ContainsKey( "verbose" ) ) {
                modinfo.Description += Environment.NewLine + "Modules Loaded: ";
                // TrimEnd runs straight after the label is added, so it also strips the label's
                // own trailing space: a description "X" becomes "X", a newline, then "Modules
                // Loaded:".
                modinfo.Description = modinfo.Description.TrimEnd(',' , ' ');
            }
                
        }
    }
}
