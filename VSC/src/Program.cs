using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Ionic.Zip;
using XenAPI;
using VSC.Properties;
using System.Reflection;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using log4net;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;

namespace VSC
{
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class vsc
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal vsc()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("VSC.vsc", typeof(vsc).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string clone_wizard_description
        {
            get
            {
                return ResourceManager.GetString("clone-wizard.description", resourceCulture);
            }
        }

        internal static string clone_wizard_label
        {
            get
            {
                return ResourceManager.GetString("clone-wizard.label", resourceCulture);
            }
        }

        internal static string vsc_copyright
        {
            get
            {
                return ResourceManager.GetString("vsc.copyright", resourceCulture);
            }
        }

        internal static string vsc_description
        {
            get
            {
                return ResourceManager.GetString("vsc.description", resourceCulture);
            }
        }

        internal static string vsc_link
        {
            get
            {
                return ResourceManager.GetString("vsc.link", resourceCulture);
            }
        }
    }

    public static class Program
    {

        public class ParameterSet
        {
            public String ServerURL = "";
            public String SessionRef = "";
            public String SelectedObjectClass = "";
            public String SelectedObjectUuid = "";

            public ParameterSet(String ServerURL, String SessionRef, String SelectedObjectClass,
                String SelectedObjectUuid)
            {
                this.ServerURL = ServerURL;
                this.SessionRef = SessionRef;
                this.SelectedObjectClass = SelectedObjectClass;
                this.SelectedObjectUuid = SelectedObjectUuid;
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(String.Format("ServerURL: {0}, ", ServerURL));
                sb.Append(String.Format("SessionRef: {0}, ", SessionRef));
                sb.Append(String.Format("SelectedObjectClass: {0}, ", SelectedObjectClass));
                sb.Append(String.Format("SelectedObjectUUID: {0}", SelectedObjectUuid));

                return sb.ToString();
            }
        }

        private static ILog log = LogManager.GetLogger(typeof(Program));
        public static AlbeZo.ControllerManager CONTROLLER_MANAGER = new AlbeZo.OfftapFactory
            (new AlbeZo.OfftapPreferences(), null).ControllerManager;

        public static Runspace RUN_SPACE;

        public static ParameterSet parameters
        {
			get;
			set;
        }

        public enum Control
        {
            Preferences,
            Controllers,
            Audit,
            Ziplogs,
            Clone,
            CreateStorageRepository,
            ResizeStorageRepository,
            DedupeStorageRepository,
            DestroyStorageRepository

        };

        public static void InitializePowershell()
        {
            // Sets this environment variable so any powershell script can be run. The user
            // is not allowed to change this and the installer calls this after removing its own
            // environment variable.
            System.Environment.SetEnvironmentVariable("PSExecutionPolicyPreference", "Unrestricted");

            // Initializes a new runspace, assumes VSCX to be in the same directory as vsc
            String executingAssemblyLocation =
                MethodInfo.GetCurrentMethod().DeclaringType.Assembly.Location;

            int pathEnd = executingAssemblyLocation.LastIndexOf(@"\") + 1;
            String path = executingAssemblyLocation.Remove(pathEnd);

            InitialSessionState iss = InitialSessionState.CreateDefault();
            iss.ImportPSModule(new String[] { Path.Combine(path, "VSCX.psd1") });
            RUN_SPACE = RunspaceFactory.CreateRunspace(iss);
            RUN_SPACE.Open();
        }

        [STAThread]
        static void Main(string[] args)
        {
            InitializePowershell();

            // Installs a SSL Certificate handler
            ServicePointManager.ServerCertificateValidationCallback =
                new RemoteCertificateValidationCallback(ValidateServerCertificate);

            Session session = null;
            // This is a dictionary since we'll need to pass multiple sessions to the controller manager
            IDictionary<String, Session> sessions = new Dictionary<String, Session>();

            // Uopgrade the user's settings
            if (Settings.Default.upgrade_settings)
            {
                Settings.Default.Upgrade();
                Settings.Default.upgrade_settings = false;
            }

            String command;

            string[] remainingargs = args;
            String target = "sevenModeNFS";
            String targetUUID = "f1798dca-146a-6b44-2c74-4d45bbd4ffb6";
            String targetClass = "sr";

            try
            {
                if (args.Length == 0)
                {
                    command = Control.ResizeStorageRepository.ToString();

                    session = new Session("203.0.113.152", 443);
                    session.login_with_password("root", "<password>", API_Version.LATEST);
                    sessions.Add(@"https://203.0.113.152:443/", session);
                }
                else
                {
                    // Configure the parameters
                    command = args[0];
                    // If more arguments are passed than just the selected command extract the object parameters
                    if (args.Length > 1)
                    {
                        remainingargs = new String[args.Length - 1];
                        Array.Copy(args, 1, remainingargs, 0, remainingargs.Length);
                    }

                    // Check for a multiple of 4 arguments
                    if (remainingargs.Length % 4 != 0)
                    {
                        log.Debug("Exiting program: invalid number of arguments passed.");
                        log.Debug("Number of arguments passed: " + remainingargs.Length);
                        MessageBox.Show(Properties.Resources.ERR1000, Properties.Resources.Error + " 1100",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    List<ParameterSet> parameterSets;

                    SeparateParams(remainingargs, out parameterSets);

                    parameters = parameterSets[0];

                    targetUUID = parameters.SelectedObjectUuid;
                    targetClass = (parameters.SelectedObjectClass).ToLowerInvariant();

                    // Create a session for each group and add them to the dictionary of sessions
                    foreach (ParameterSet ps in parameterSets)
                    {
                        sessions.Add(ps.ServerURL, new Session(ps.ServerURL, ps.SessionRef));
                    }

                    session = sessions[parameters.ServerURL];

                    switch (parameters.SelectedObjectClass.ToLowerInvariant())
                    {
                        case "pool":
                            target = Pool.get_record(session, Pool.get_by_uuid(session, targetUUID)).name_label;
                            break;
                        case "vm":
                            target = VM.get_record(session, VM.get_by_uuid(session, targetUUID)).name_label;
                            break;
                        case "host":
                            target = Host.get_record(session, Host.get_by_uuid(session, targetUUID)).name_label;
                            break;
                        case "sr":
                            target = SR.get_record(session, SR.get_by_uuid(session, targetUUID)).name_label;
                            break;
                        case "network":
                            target = Network.get_record(session, Network.get_by_uuid(session, targetUUID)).name_label;
                            break;
                        case "vdi":
                            target = VDI.get_record(session, VDI.get_by_uuid(session, targetUUID)).name_label;
                            break;
                        case "blank":
                            target = "XenCenter";
                            break;
                        default:
                            target = "an unknown object";
                            break;
                    }
                    log.Debug("Target is: " + target);
                }

                foreach (Session s in sessions.Values)
                {
                    log.DebugFormat("Plugin loaded with session {0}", s.Url);
                }

                LogZipper.SaveSystemDetails(session);

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                if (command.Equals(Control.Clone.ToString()))
                {
                    if (!"vm".Equals(targetClass))
                    {
                        String message = String.Format(Properties.Resources.ERR1125, targetClass,
                            target, Properties.Resources.Clone_Virtual_Machine);
                        MessageBox.Show(message, Properties.Resources.Error + " 1125",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        VM vm = VM.get_record(session, VM.get_by_uuid(session, targetUUID));
                        if (vm.power_state == vm_power_state.Running)
                        {
                            MessageBox.Show(Resources.ERR1101, Resources.Error + " 1101", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                        else if (checkForControllers(sessions))
                        {
                            // Create the Clone Wizard					
                            Wizard.Clone.CloneWizard cw = new Wizard.Clone.CloneWizard(session, target, targetUUID);
                            cw.show();
                        }
                    }
                }
                else if (command.Equals(Control.Controllers.ToString()))
                {
                    View.StorageControllers v = new VSC.View.StorageControllers(sessions);
                    v.ShowDialog();
                }
                else if (command.Equals(Control.Preferences.ToString()))
                {
                    View.Preferences p = new VSC.View.Preferences();
                    p.ShowDialog();
                }
                else if (command.Equals(Control.DestroyStorageRepository.ToString()))
                {
                    if (!"sr".Equals(targetClass))
                    {
                        String message = String.Format(Properties.Resources.ERR1125, targetClass,
                            target, Properties.Resources.Destroy_Panel_Title);
                        MessageBox.Show(message, Properties.Resources.Error + " 1125",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else if (checkForControllers(sessions))
                    {
                        Wizard.Provision.DestroyDatastoreWizard ddw = new Wizard.Provision.DestroyDatastoreWizard(session, target, targetUUID);
                        ddw.show();
                    }
                }
                else if (command.Equals(Control.ResizeStorageRepository.ToString()))
                {
                    if (!"sr".Equals(targetClass))
                    {
                        String message = String.Format(Properties.Resources.ERR1125, targetClass,
                            target, Properties.Resources.Resize_Panel_Title);
                        MessageBox.Show(message, Properties.Resources.Error + " 1125",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    XenRef<SR> passedSR = SR.get_by_uuid(session, targetUUID);
                    String type = SR.get_type(session, passedSR).ToLower();

                    if (!type.Equals(Properties.Resources.nfs.ToLower()))
                    {
                        MessageBox.Show(Properties.Resources.ERR1144, Properties.Resources.Error + " 1144",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
          
                    if (checkForControllers(sessions))
                    {
                        Wizard.Provision.ResizeStorageRepositoryWizard resizeWizard = new Wizard.Provision.ResizeStorageRepositoryWizard(session, target, targetUUID);
                        resizeWizard.show();
                    }
                }
                else if (command.Equals(Control.DedupeStorageRepository.ToString()))
                {
                    if (!"sr".Equals(targetClass))
                    {
                        String message = String.Format(Properties.Resources.ERR1125, targetClass,
                            target, Properties.Resources.Dedupe_Panel_Title);
                        MessageBox.Show(message, Properties.Resources.Error + " 1125",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else if (checkForControllers(sessions))
                    {
                        Wizard.Provision.DeduplicationWizard deduplicationWizard = new Wizard.Provision.DeduplicationWizard(session, target, targetUUID);
                        deduplicationWizard.show();
                    }
                }
                else if (command.Equals(Control.CreateStorageRepository.ToString()))
                {
                    if (!"pool".Equals(targetClass) && !"host".Equals(targetClass))
                    {
                        // Error: trying to call on invalid object type
                        String message = String.Format(Properties.Resources.ERR1125, targetClass,
                            target, Properties.Resources.Provision_Storage_Repository);
                        MessageBox.Show(message, Properties.Resources.Error + " 1125",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else if (checkForControllers(sessions))
                    {
                        // Create the New Storage Repository Wizard UI
                        Wizard.Provision.CreateStorageRepositoryWizard provisionWizard = new Wizard.Provision.CreateStorageRepositoryWizard(session, targetUUID);
                        provisionWizard.show();
                    }
                }
                else if (command.Equals(Control.Audit.ToString()))
                {
                    View.Audit v = new View.Audit();
                    v.ShowDialog();
                }
                else if (command.Equals(Control.Ziplogs.ToString()))
                {
                    LogZipper.ZipTheLogs();
                }
                else
                {
                    throw new Exception("Unknown option: " + command);
                }
            }
            catch (Exception e) // Really general catch, but we don't want unintended crashes
            {
                MessageBox.Show(e.Message, Resources.Error, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                log.Error(e.Message, e);
            }
        }

        private static bool checkForControllers(IDictionary<String, Session> sessions)
        {
            if (CONTROLLER_MANAGER.GetControllers().Count == 0)
            {
                String vendor = "IBM N series";
                DialogResult result = MessageBox.Show(
                    String.Format(Properties.Resources.Confirm_Add_Controllers,vendor), Properties.Resources.Confirm, 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    VSC.View.StorageControllers storageControllers = new VSC.View.StorageControllers(sessions);
                    storageControllers.ShowDialog();
                }
            }

            return CONTROLLER_MANAGER.GetControllers().Count > 0;
        }

        private static String PrettySentence(List<String> items)
        {
            String result = "";

            for (int i = 0; i < items.Count - 1; i++)
            {
                result += String.Format(", {0}", items[i]);
            }

            result += String.Format(" and {0}", items[items.Count - 1]);

            return result;
        }

        /// <summary>
        /// Separates the command line paramters into usable chunks.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="ParamSets"></param>
        private static void SeparateParams(String[] args, out List<ParameterSet> ParamSets)
        {
            ParamSets = new List<ParameterSet>();

            // Since we're putting all the arguments into an ordered set we need to advance the iterator
            // appropriately. This however is okay, not extensible, because every ParameterSet must have
            // the same number of parameters, they'll never just have one, or three, or whatever.
            for (int i = 0; i < args.Length; i += 4)
            {
                ParamSets.Add(new ParameterSet(args[i], args[i + 1], args[i + 2],
                    args[i + 3]));
            }
        }

        internal static bool ValidateServerCertificate(object sender, X509Certificate certificate,
            X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            log.Debug("Ignoring all certificate validation, not recommended.");
            return true;
        }

         
	}//end Program
}//end namespace VSC
