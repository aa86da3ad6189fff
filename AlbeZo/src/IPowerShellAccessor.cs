/*
 * Declares one operation that runs a PowerShell script with arguments and returns the resulting
 * objects.
 */
using System.Management.Automation;
using System.Collections.Generic;

namespace AlbeZo
{
	public interface IPowerShellAccessor
	{
		ICollection<PSObject> InvokeScript(string script, params object[] args);
	}
}
