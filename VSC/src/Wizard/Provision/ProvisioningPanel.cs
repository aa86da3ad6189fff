/*
 * Provides a base wizard panel whose findController maps a XenAPI storage repository to its
 * storage controller and checks, step by step, that it can be used. It locates the controller by
 * SR UUID and verifies connectivity, setting Authenticated. It then refreshes the controller's
 * services and checks the protocol the SR type needs, resolves and refreshes the backing volume,
 * and requires it online. Block SRs also get a LUN online check, and every PBD must be attached.
 * Each failure throws an Exception whose message is a numeric code, a "|" and the localized text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XenAPI;
using AlbeZo;
using AlbeZo.data;
using log4net;

namespace VSC.Wizard.Provision {
    
    public class ProvisioningPanel : WizardPanel {

        /// <summary>
        /// Shared, program-wide controller manager used for lookups, refreshes and saving.
        /// </summary>
        protected ControllerManager controllerManager = Program.CONTROLLER_MANAGER;
        private static readonly ILog log = LogManager.GetLogger(typeof(ProvisioningPanel));

        public ProvisioningPanel() {

        }

        /// <summary>
        /// On success, returns the controller with Authenticated set and its services and volume
        /// data refreshed.
        /// </summary>
        protected ElsatraDataController findController(Session session, XenRef<XenAPI.SR> xenRef, XenAPI.SR sr) {
            ElsatraDataController controller = SRControllerFinder.GetController(controllerManager, session, sr.uuid);

            if (controller == null) {
                log.Error("Could not find controller with SR UUID " + sr.uuid);
                string article = "an";
                throw new Exception("1119|" + String.Format(Properties.Resources.ERR1119, article, "IBM N series"));
            }

            // Chooses which connection to test: a vFiler uses its physical filer's, a data vserver
            // uses its admin vserver's when it has one, and anything else uses its own.
            // Authenticated is true when verifyConnectivity returns non-null.
            if (controller is ElsatraVFiler) {
                ElsatraFiler filer = ((ElsatraVFiler)controller).PhysicalFiler;
                controller.Authenticated = controllerManager.ConnectivityChecker.verifyConnectivity(filer.ConnectionInfo) != null;
            } else if (controller is ElsatraDataVServer) {
                ElsatraDataVServer vserver = (ElsatraDataVServer)controller;
                if (vserver.AdminVServer != null) {
                    controller.Authenticated = controllerManager.ConnectivityChecker.verifyConnectivity(vserver.AdminVServer.ConnectionInfo) != null;
                } else {
                    controller.Authenticated = controllerManager.ConnectivityChecker.verifyConnectivity(vserver.ConnectionInfo) != null;
                }
            } else {
                controller.Authenticated = controllerManager.ConnectivityChecker.verifyConnectivity(controller.ConnectionInfo) != null;
            }

            if (!controller.Authenticated) {
                log.Error("Invalid credentials!");
                throw new Exception("1123|" + String.Format(Properties.Resources.ERR1123, "IBM N series"));
            }

            // Services are refreshed first so the NFS, iSCSI and FCP flags read below are current.
            controllerManager.UpdateServices(controller);
            if ("nfs".Equals(sr.type) && !controller.IsNfsEnabled) {
                log.Error("NFS is not enabled on " + controller.Name);
                throw new Exception("1114|" + Properties.Resources.ERR1114);
            }
            if (VSC.Properties.Resources.lvmoiscsi.Equals(sr.type) && !controller.IsIscsiEnabled) {
                log.Error("iSCSI is not enabled on " + controller.Name);
                throw new Exception("1132|" + Properties.Resources.ERR1132);
            } 
            if (VSC.Properties.Resources.lvmohba.Equals(sr.type) && !controller.IsFcpEnabled) {
                log.Error("FCP is not enabled on " + controller.Name);
                throw new Exception("1133|" + Properties.Resources.ERR1133);
            }

            log.Debug("Checking device config");
            // The device config is only logged; nothing below depends on it.
            IDictionary<string, string> deviceConfig = SRControllerFinder.GetDeviceConfig(controllerManager, session, sr.uuid, false);
            foreach (string key in deviceConfig.Keys) {
                log.DebugFormat("  {0} : {1}", key, deviceConfig[key]);
            }

            bool apiVolumeBased;
            string volumeName = SRControllerFinder.GetVolumeName(controllerManager, controller, session, sr.uuid, out apiVolumeBased);

            ElsatraVolume volume = null;
            if (volumeName != null) {
                // When the volume name did not come from the API, that volume is refreshed by name
                // and the manager saved before the lookup.
                if (!apiVolumeBased) {
                    controllerManager.UpdateVolume(controller, volumeName, false);
                    controllerManager.Save();
                }
                // A name missing from the controller's Volumes counts as no volume and leads to
                // error 1120.
                volume = controller.Volumes.ContainsKey(volumeName) ? controller.Volumes[volumeName] : null;
            }

            if (volume == null) {
                log.Error(sr.name_label + " does not exist in " + controller.Name);
                string msg = "1120|" + VSC.Properties.Resources.ERR1120.Replace("$1", controller.Name);
                throw new Exception(msg);
            }
            // Offline and restricted volumes raise 1118 naming the state. Any other non-online
            // state throws with the NA resource text and no code prefix.
            if (volume.State != ElsatraVolume.States.ONLINE) {
                String msg2 = VSC.Properties.Resources.NA;
                switch (volume.State) {
                    case ElsatraVolume.States.OFFLINE:
                        msg2 = "1118|" + String.Format(Properties.Resources.ERR1118, volume.Name, VSC.Properties.Resources.Offline.ToLower());
                        break;
                    case ElsatraVolume.States.RESTRICTED:
                        msg2 = "1118|" + String.Format(Properties.Resources.ERR1118, volume.Name, VSC.Properties.Resources.Restricted.ToLower());
                        break;
                }
                throw new Exception(msg2);
            }
            // Only the iSCSI and FC types are LUN-backed; NFS repositories skip this check.
            if (sr.type.Equals(VSC.Properties.Resources.lvmohba) || sr.type.Equals(VSC.Properties.Resources.lvmoiscsi)) {
                bool lunApiBased;
                string lunPath = SRControllerFinder.GetLunPath(controllerManager, controller, session, sr.uuid, out lunApiBased);
                if (lunPath != null) {
                    if (!lunApiBased) {
                        controllerManager.UpdateLun(controller, lunPath, true);
                    }

                    ElsatraLun lun = controller.Luns.ContainsKey(lunPath) ? controller.Luns[lunPath] : null;
                    // A LUN path absent from the controller's Luns raises nothing; only a known,
                    // offline LUN fails.
                    if (lun != null && !lun.Online) {
                        string msg3 = "1136|" + String.Format(Properties.Resources.ERR1136, lun.Path, VSC.Properties.Resources.Offline.ToLower());
                        throw new Exception(msg3);
                    }
                }            
            }

            // Any one PBD not currently attached fails the whole check, reported as the volume
            // being offline.
            foreach (XenRef<PBD> pbdRef in sr.PBDs) {
                if (!PBD.get_currently_attached(session, pbdRef)) {
                    string msg = "1118|" + String.Format(Properties.Resources.ERR1118, volume.Name, VSC.Properties.Resources.Offline.ToLower());
                    throw new Exception(msg);
                }
            }

            return controller;
        }

        /// <summary>
        /// Returns the path after the prefix, with one trailing slash removed, or null when the
        /// prefix doesn't match. A filer maps "/vol/vol1/" to "vol1", while another controller maps
        /// "/vol1" to "vol1" and "/vol/x" to "vol/x". The greedy group keeps inner slashes, so
        /// "/vol/a/b" gives "a/b" for a filer.
        /// </summary>
        private string GetMountName(ElsatraDataController controller, string mountPath) {

            string regex;
            if (controller is ElsatraFiler) {
                if (mountPath.EndsWith("/")) {
                    regex = "^/vol/(.*)/$";
                } else {
                    regex = "^/vol/(.*)$";
                }
            } else {
                if (mountPath.EndsWith("/")) {
                    regex = "^/(.*)/$";
                } else {
                    regex = "^/(.*)$";
                }
            }

            Regex expr = new Regex(regex);
            Match match = expr.Match(mountPath);
            if (match.Success) {
                return match.Groups[1].Value;
            }

            return null;
        }
    }
}
