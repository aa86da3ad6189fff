/*
 * Lets the add-controller cmdlet take a hostname as well as an IP address. The address is resolved
 * first and written back into FilerIp. Then Username and Password are filled from a Credential
 * built with null, the configured timeout is applied, and control passes to onCommandStart. If the
 * address cannot be resolved, an error record is created and the command returns before any
 * credentials are read.
 */
using Quatero.Cmdlets;
using Quatero.Cmdlets.data;
using Quatero.Cmdlets.util;
using System.Management.Automation;
using XenAPI;
using Chronophasia.vcx;
using NetApp.Ontapi;
using NetApp.Ontapi.Filer;
using NetApp.Ontapi.Filer.Vfiler;

namespace Quatero.Cmdlets{
    [Cmdlet ( VerbsCommon.Add,"ControllerEx")]
    public class ControllerAddCmdletEx :ControllerAddCmdlet {
        
        public ControllerAddCmdletEx() : base() {}

        protected override void ProcessRecord() {
            banner ( "Add-ControllerEx" );


            click_vb();
            
            // A null result means GetIp has already created the error record, so the command only
            // needs to stop here.
            string ip_addr = GetIp();
            if ( ip_addr == null ) {
                // error handled in GetIp()
                return;
            }
            
            this.FilerIp = ip_addr;

            Credential cred = new Credential ( null );

            this.Username  = cred.Username();
            this.Password  =  cred.Password();

            apply_configured_timeout();
            onCommandStart();
        }

        /// <summary>
        /// Returns FilerIp unchanged when it is already a valid IP. Otherwise verifyHostname
        /// receives the name by ref, so it may rewrite it before getIP resolves it. A negative
        /// result logs the failure, records NO_MATCHING_IP and returns null.
        /// </summary>
        private string GetIp() {
            string ip_address;
            if  ( ! NetworkUtil.IsValidIP(FilerIp) ) {
                string hostname = FilerIp;
                if ( DnsUtil.verifyHostname ( ref hostname ) < 0 ) {
                    LOG.debug  ( "could not find ip from host: + ["  + hostname + "]" );
                    createErrorRecord ( 
                       ErrorCodes.NO_MATCHING_IP.getCode(),
                       "could not find ip from host: ["  + hostname + "]" );
                    return null;
                } else {
                    ip_address = NetworkUtil.getIP ( hostname );
                }
            } else {
                ip_address = FilerIp;
            }
            
            LOG.infoSync ( "using ip: " + ip_address );
            return ip_address;
        }
    }
}
