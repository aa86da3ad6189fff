using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AlbeZo;
using AlbeZo.data;
using XenAPI;

namespace Tests
{
    /// <summary>
    /// A temp lab and HOME with the program's statics set as its start sets them (a new controller manager,
    /// the VSCX runspace) and the start command's session, for tests that drive the forms and panels.
    /// Forms need a display (DISPLAY, e.g. Xvfb).
    /// </summary>
    public sealed class GuiLab
    {
        public const string SessionRef = "OpaqueRef:3913767b-690b-49d1-9d5b-3e178f9def9c";
        public const string PoolUuid = "cf8e34cb-e965-42bc-b424-35396baf0475";
        public const string LabNfsUuid = "9b94dbdc-39d3-46c3-9efa-06dab080983c";
        public const string LabVmUuid = "1a5974bb-e827-4f2f-9924-d3439791b0d2";

        public readonly string Folder;
        public readonly Session Session;

        public GuiLab()
        {
            Folder = TestLab.Create();
            VSC.Program.CONTROLLER_MANAGER = new OfftapFactory(new OfftapPreferences(), null).ControllerManager;
            if (VSC.Program.RUN_SPACE == null)
            {
                VSC.Program.InitializePowershell();
            }
            Session = new Session("https://127.0.0.11/", SessionRef);
            ForgetHostLogins();
        }

        /// <summary>
        /// Empties the host logins HostUtil keeps in memory once read from hosts.dat, as a new start of the program
        /// has them (they belong to the process's HOME).
        /// </summary>
        public static void ForgetHostLogins()
        {
            ((System.Collections.IDictionary)typeof(Chronophasia.HostUtil).GetField("persistedHosts",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
        }

        public static ControllerManager Manager
        {
            get { return VSC.Program.CONTROLLER_MANAGER; }
        }

        /// <summary>filer7 added and saved, as the controller wizard adds it.</summary>
        public ElsatraPhysicalFiler Filer7()
        {
            return (ElsatraPhysicalFiler)Add("127.0.0.21", "root", "filerpass");
        }

        /// <summary>cluster1 added and saved, as the controller wizard adds it.</summary>
        public ElsatraAdminVServer Cluster1()
        {
            return (ElsatraAdminVServer)Add("127.0.0.31", "admin", "clusterpass");
        }

        private static ElsatraController Add(string address, string user, string password)
        {
            ElsatraController controller = Manager.AddConnection(new ElsatraConnectionInfo(address, user, password, 0, false, 30000));
            Manager.Save();
            return controller;
        }

        /// <summary>
        /// Runs work and answers each window that opens meanwhile (a message box or a dialog): answer gets the
        /// window (by default it is closed). Returns the windows' captions in order.
        /// </summary>
        public static List<string> Answering(Action work, Action<Form> answer = null)
        {
            List<string> captions = new List<string>();
            HashSet<Form> before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    Form window = Application.OpenForms.Cast<Form>().LastOrDefault(f => !before.Contains(f) && f.Visible);
                    if (window != null)
                    {
                        before.Add(window);
                        captions.Add(window.Text);
                        (answer ?? (f => f.Close()))(window);
                    }
                };
                timer.Start();
                work();
            }
            return captions;
        }
    }
}
