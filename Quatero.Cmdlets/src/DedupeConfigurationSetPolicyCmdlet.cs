/*
 * Sets the dedupe policy of one volume on the controller returned by getNaServer. When -Manual is
 * given, a scan of the volume runs first. Both steps dispatch on the runtime type name of the
 * dynamic device: NaFiler and NaVFiler each go to their own helper, and any other type throws
 * NotImplementedException naming the type and this command. Each step writes the device to the
 * pipeline, so with -Manual the same device is emitted twice.
 */
using System;
using System.Management.Automation;
using Quatero.Cmdlets.data;
using Quatero.Cmdlets.provider;
using Quatero.Cmdlets.util.vi;
using NetApp.Ontapi;

namespace Quatero.Cmdlets
{
    [Cmdlet ( VerbsCommon.Set,"DedupeConfigurationPolicy")]
    public class DedupeConfigurationSetPolicyCmdlet : PSCmdlet {

        [Parameter(Mandatory = true)]
        [ValidateNotNullOrEmpty()]
        [Alias ( "VolumePath", "VolPath" )]
        public string Path { get; set; }

        [Parameter]
        public SwitchParameter Manual { get; set; }

        void ScanVol(dynamic device , dynamic volPath ){
           
            // The match uses Type.Name exactly, so a subclass of NaFiler falls through to the
            // exception branch.
            string strDeviceType = device.GetType().Name;
            
            if (strDeviceType == "NaFiler") {
                NaFilerDedupeHelper.Scan ( device , volPath );

            } else if (strDeviceType == "NaVFiler")  {
                NaVFilerDedupeHelper.Scan ( device , volPath );
                
            } else {
                throw new NotImplementedException ( "Type " +  strDeviceType + " Not supported for " + MyInvocation.MyCommand.Name );
            }

            WriteObject ( device );
        }

        void SetVolPolicy ( dynamic device, dynamic volPath ) {
            
            string strDeviceType = device.GetType().Name;

            if (strDeviceType == "NaFiler") {
                NaFilerDedupeHelper.SetVolPolicy( device, volPath );
            } else if (strDeviceType == "NaVFiler")  {
                NaVFilerDedupeHelper.SetVolPolicy ( device , volPath );
            } else {
                throw new NotImplementedException ( "Type " +  strDeviceType + " Not supported for " + MyInvocation.MyCommand.Name );
            }
            
            WriteObject ( device );
        }

        protected override void ProcessRecord() {
            this.banner ();
            var ontapi = this.getNaServer();

            // The scan runs before the policy change, so if the scan throws, SetVolPolicy is never
            // reached.
            if ( Manual.IsPresent ) {
                ScanVol ( ontapi , Path );
            }
            
            SetVolPolicy ( ontapi , Path );            
        }
        
    }
}
