/*
 * Registers a PowerShell provider with no extra capabilities. It exposes a single default drive
 * named NetAppVolumeDedupe, rooted at "/". Any non-empty path is reported as a container, while
 * ItemExists returns false for every path.
 */
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Provider;
using Chronophasia.vcx;
using Quatero.Cmdlets.data;
using Quatero.Cmdlets.provider;
using Quatero.Cmdlets.util.vi;
using NetApp.Ontapi;

namespace Quatero.Cmdlets
{
    [CmdletProvider ( DedupeConfigurationProvider.PSPROVIDER_NAME , ProviderCapabilities.None)]
    public class DedupeConfigurationProvider : SystemProviderBase {

        public const string PSPROVIDER_NAME = "NetAppVolumeDedupe";        
        public const string PSDRIVE_NAME = "NetAppVolumeDedupe";
        /// <summary>
        /// The drive name joined with PathHelper.DriveDeclarationDelimiter.
        /// </summary>
        public const string PSDRIVE_ROOT = PSDRIVE_NAME + PathHelper.DriveDeclarationDelimiter;


        protected override Collection<PSDriveInfo> InitializeDefaultDrives ( ){
            Collection<PSDriveInfo> defaultDrives = new Collection<PSDriveInfo>();
            // The arguments are name, provider, root "/", description and a null credential.
            PSDriveInfo drive = new PSDriveInfo ( DedupeConfigurationProvider.PSDRIVE_NAME , this.ProviderInfo , "/" , "NetApp Dedupe Configuration Drive" , null );
            defaultDrives.Add ( drive );
            return defaultDrives;
        }

        protected override bool IsItemContainer ( string path ) {
            // A null or empty path is the only case that is not treated as a container.
            if ( string.IsNullOrEmpty( path ) ) {
                return false;
            }
            return true;
        }

        protected override bool ItemExists ( string path ) {
            bool ret = false;
            return ret;
        }
    }


}
