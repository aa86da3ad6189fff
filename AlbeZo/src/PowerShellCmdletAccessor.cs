/*
 * Runs script text inside the hosting cmdlet's own session, passing extra arguments through, for
 * code that reaches PowerShell through IPowerShellAccessor.
 */
using System.Management.Automation;

namespace AlbeZo
{
    public class PowerShellCmdletAccessor : IPowerShellAccessor
    {
        private System.Management.Automation.PSCmdlet cmdlet;

        public PowerShellCmdletAccessor(System.Management.Automation.PSCmdlet cmdlet)
        {
            this.cmdlet = cmdlet;
        }

        public System.Collections.Generic.ICollection<System.Management.Automation.PSObject> InvokeScript(string script, params object[] args)
        {
            // false means no new scope, so the script shares the cmdlet's scope; output is
            // returned to the caller, not written to the pipeline.
            return cmdlet.InvokeCommand.InvokeScript(script, false, System.Management.Automation.Runspaces.PipelineResultTypes.None, null, args);
        }
    }
}
