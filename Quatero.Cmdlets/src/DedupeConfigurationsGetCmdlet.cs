/*
 * Writes the controller object returned by getNaServer to the pipeline unchanged. The cmdlet takes
 * no parameters and reads no dedupe data itself.
 */
using System.Management.Automation;
using Quatero.Cmdlets.data;
using Quatero.Cmdlets.provider;
using Quatero.Cmdlets.util.vi;
using NetApp.Ontapi;

namespace Quatero.Cmdlets
{
    [Cmdlet ( VerbsCommon.Get,"DedupeConfiguration" )]
    public class DedupeConfigurationsGetCmdlet : PSCmdlet {

        protected override void ProcessRecord() {
            this.banner();
            var ontapi = this.getNaServer();
            WriteObject ( ontapi );
            return;
            
        }
        
    }
}
