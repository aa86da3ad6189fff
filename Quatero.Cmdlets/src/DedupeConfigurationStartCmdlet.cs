/*
 * Enables dedupe on one volume of the controller returned by getNaServer. The device's runtime
 * type name selects the NaFiler or NaVFiler helper, and any other type throws
 * NotImplementedException. The helper's result is cast to int, a console line names the branch
 * taken, and the device is written to the pipeline.
 */
using System;
using System.Management.Automation;
using Quatero.Cmdlets.data;
using Quatero.Cmdlets.provider;
using Quatero.Cmdlets.util.vi;
using NetApp.Ontapi;

namespace Quatero.Cmdlets
{
    [Cmdlet ( VerbsLifecycle.Start,"DedupeConfiguration")]
    public class DedupeConfigurationStartCmdlet : PSCmdlet {

        [Parameter(Mandatory = true)]
        [ValidateNotNullOrEmpty()]
        [Alias ( "VolumePath", "VolPath" )]
        public string Path { get; set; }

        void Start( dynamic device ,dynamic volPath ) {
            
            int status;
            string strDeviceType = device.GetType().Name;
            
            if (strDeviceType == "NaFiler") {
                status = ( int ) NaFilerDedupeHelper.EnableDedup ( device , volPath);
                // Console.WriteLine writes to the process console directly, not to the PowerShell
                // host's output streams.
                Console.WriteLine("I RAN A FILER COMMAND");
            } else if (strDeviceType == "NaVFiler")  {
                status = ( int ) NaVFilerDedupeHelper.EnableDedup ( device , volPath );
                Console.WriteLine("I RAN A VFILER COMMAND");
            } else {
                throw new NotImplementedException ( "Type " +  strDeviceType + " Not supported for " + MyInvocation.MyCommand.Name );
            }

            WriteObject ( device );
        }

        /// <summary>
        /// PowerShell has already checked that Path is present and non-empty before this method
        /// runs.
        /// </summary>
        protected override void ProcessRecord() {
            this.banner ();
            var ontapi = this.getNaServer();
            Start ( ontapi , Path );
        }
        
    }
}
