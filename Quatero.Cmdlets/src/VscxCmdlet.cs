using System.Management.Automation;
using XenAPI;
using log4net;
using NetApp.Ontapi;
using System.Security.Cryptography.X509Certificates;

namespace Quatero.Cmdlets
{
    /// <summary>
    /// A Vscx cmdlet. This class contains common fields and parameters found in a number of cmdlets.
    /// </summary>
    public abstract class VscxCmdlet : PSCmdlet
    {
        /// <summary>
        /// The storage controller to use. Required.
        /// </summary>
        [Parameter(Mandatory = true), Alias("Filer")]
        public AbstractController Controller
        { get; set; }

        /// <summary>
        /// The authenticated XenSession object. Required.
        /// </summary>
        [Parameter(Mandatory = true)]
        [Alias("Session", "Xen")]
        public Session XenSession
        { get; set; }
    }
}
