using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Windows.Forms;
using AlbeZo;
using AlbeZo.data;
using Chronophasia;
using Chronophasia.data;
using Newtonsoft.Json.Linq;
using Quatero.Cmdlets;
using XenAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A temp lab and HOME with the program's statics set as its start sets them (a new controller manager,
    /// the VSCX runspace) and the start command's session, for tests that drive the program's windows, panels
    /// and cmdlets. Forms need a display (DISPLAY, e.g. Xvfb).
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
            ForgetHosts();
        }

        /// <summary>
        /// Empties what 001 keeps in memory about the hosts once read, as a new start of the program has it: the
        /// logins HostUtil read from hosts.dat (they belong to the process's HOME) and the LUN maps LunUtil read from
        /// the hosts.
        /// </summary>
        public static void ForgetHosts()
        {
            ((System.Collections.IDictionary)typeof(Chronophasia.HostUtil).GetField("persistedHosts",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
            ((System.Collections.IDictionary)typeof(LunUtil).GetField("LunUtils",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
        }

        /// <summary>The hosts' logins (root, xenpass) saved as the Controllers window's hosts tab saves them.</summary>
        public void SaveHostLogins()
        {
            foreach (XenHost host in HostUtil.GetXenHosts(Session).Values)
            {
                host.Username = "root";
                host.Password = "xenpass";
                HostUtil.UpdateHost(host);
            }
        }

        /// <summary>The hosts' SSH stand-in started on this lab, as vsc.sh starts it, once it listens.</summary>
        public System.Diagnostics.Process StartHostSsh()
        {
            System.Diagnostics.Process ssh = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("/usr/bin/python3", "hostssh.py " + Folder)
            {
                UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            Assert.Equal("listening", ssh.StandardOutput.ReadLine());
            return ssh;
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

        /// <summary>A controller added with a login and saved, as the controller wizard adds it (null if refused).</summary>
        public static ElsatraController Add(string address, string user, string password)
        {
            ElsatraController controller = Manager.AddConnection(new ElsatraConnectionInfo(address, user, password, 0, false, 30000));
            Manager.Save();
            return controller;
        }

        /// <summary>The seed's VM started (the clone and destroy jobs treat a running VM apart).</summary>
        public XenRef<VM> StartVm()
        {
            XenRef<VM> vm = VM.get_by_uuid(Session, LabVmUuid);
            Assert.Equal(task_status_type.success, Task.get_status(Session, VM.async_start(Session, vm, false, true)));
            return vm;
        }

        /// <summary>A Vscx cmdlet in the program's runspace with the controller and session every wizard passes.</summary>
        public PowerShell Command(string name, ElsatraController controller)
        {
            PowerShell ps = PowerShell.Create();
            ps.Runspace = VSC.Program.RUN_SPACE;
            ps.AddCommand(name);
            ps.AddParameter("Controller", controller.ConnectionInfo.PSObject);
            ps.AddParameter("XenSession", Session);
            return ps;
        }

        /// <summary>
        /// New-VscxStorageRepository as the create wizard passes it, thin, with the program's preferences and volume
        /// options (fractional reserve 0, as the wizard sets it on the lab's ONTAPI versions): NFS in an aggregate (a
        /// filer's with its usable interfaces), or a LUN in a volume or, with wrapper, in a new volume of its own.
        /// </summary>
        public PowerShell NewSr(ElsatraController controller, string name, string container, SrProtocols protocol,
            double size, bool wrapper = false)
        {
            PowerShell ps = Command("New-VscxStorageRepository", controller);
            ps.AddParameter("Name", name);
            ps.AddParameter(protocol == SrProtocols.NFS ? "Aggregate" : "Container", container);
            if (protocol != SrProtocols.NFS)
            {
                ps.AddParameter("Protocol", protocol);
            }
            else if (controller is ElsatraPhysicalFiler)
            {
                ps.AddParameter("PreferredIPAddress", ((ElsatraPhysicalFiler)controller).UsableInterfaces.Keys.ToArray());
            }
            Hashtable volumeOptions = VSC.View.Preferences.getVolumePreferences();
            volumeOptions["fractional_reserve"] = "0";
            ps.AddParameter("Preferences", VSC.View.Preferences.getUserPreferences());
            ps.AddParameter("VolumeOptions", volumeOptions);
            ps.AddParameter("Size", size);
            ps.AddParameter("Reserve", "none");
            if (wrapper)
            {
                ps.AddParameter("CreateVolumeWrapper");
            }
            return ps;
        }

        /// <summary>Runs the command and fails with the errors it wrote, if any.</summary>
        public static Collection<PSObject> RunClean(PowerShell ps)
        {
            Collection<PSObject> output = ps.Invoke();
            Assert.True(ps.Streams.Error.Count == 0, string.Join("\n", ps.Streams.Error.Select(e => e.Exception.ToString())));
            return output;
        }

        /// <summary>A volume made on the controller outside the program (as another administrator makes one).</summary>
        public static void NewVolume(ElsatraController controller, string name)
        {
            using (PowerShell ps = PowerShell.Create())
            {
                ps.Runspace = VSC.Program.RUN_SPACE;
                ps.AddCommand("New-NaVol").AddParameter("Controller", controller.ConnectionInfo.PSObject).AddParameter("Name", name)
                    .AddParameter("Aggregate", "aggr1").AddParameter("Size", "1g");
                RunClean(ps);
            }
        }

        /// <summary>A volume as the lab's storage.json holds it, or null.</summary>
        public JObject Volume(string controller, string volume)
        {
            JObject storage = JObject.Parse(File.ReadAllText(Path.Combine(Folder, "storage.json")));
            return (JObject)storage["controllers"].Single(c => (string)c["name"] == controller)["volumes"]
                .SingleOrDefault(v => (string)v["name"] == volume);
        }

        /// <summary>Changes one of the lab's JSON files (pool.json, storage.json) in place.</summary>
        public void Edit(string file, Action<JObject> change)
        {
            string path = Path.Combine(Folder, file);
            JObject state = JObject.Parse(File.ReadAllText(path));
            change(state);
            File.WriteAllText(path, state.ToString());
        }

        /// <summary>Puts a dedupe run in progress on a volume of the lab (runs in the lab end at once).</summary>
        public void SetSisRunning(string controller, string volume)
        {
            Edit("storage.json", storage =>
                storage["controllers"].Single(c => (string)c["name"] == controller)["volumes"].Single(v => (string)v["name"] == volume)["sis"]["status"] = "active");
        }

        /// <summary>
        /// The name of the one SR that holds a clone of the seed's VM: its two disks, named after the clone, and its
        /// network interface are checked on the way.
        /// </summary>
        public string CloneSr(string clone)
        {
            XenRef<VM> vm = VM.get_by_name_label(Session, clone).Single();
            List<XenRef<VDI>> disks = VM.get_VBDs(Session, vm).Where(b => VBD.get_type(Session, b) == vbd_type.Disk)
                .Select(b => VBD.get_VDI(Session, b)).ToList();
            Assert.Equal(new[] { clone + " 0", clone + " 1" }, disks.Select(d => VDI.get_name_label(Session, d)));
            Assert.Single(VM.get_VIFs(Session, vm));
            return SR.get_name_label(Session, disks.Select(d => VDI.get_SR(Session, d).opaque_ref).Distinct().Single());
        }

        /// <summary>
        /// Runs the program as the console starts it (Main with the command, the pool master's URL, the seed's session,
        /// the object's class and uuid), closing the windows it opens; returns their captions.
        /// </summary>
        public static List<string> Start(string command, string objectClass, string uuid)
        {
            return Answering(() => typeof(VSC.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new[] { command, "https://127.0.0.11/", SessionRef, objectClass, uuid } }));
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

        /// <summary>Handles the windows' messages until done or the time is up; says whether done.</summary>
        public static bool Pump(Func<bool> done, int milliseconds = 30000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return done();
        }

        /// <summary>A control and every control inside it.</summary>
        public static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        /// <summary>The control of that name inside a window or panel.</summary>
        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>The message a wizard panel's error (or warning) provider shows beside its control, or "".</summary>
        public static string Error(VSC.Wizard.WizardPanel panel, string name, string provider = "errorProvider")
        {
            ErrorProvider errors = (ErrorProvider)typeof(VSC.Wizard.WizardPanel).GetField(provider, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
            return errors.GetError(Find<Control>(panel, name));
        }

        /// <summary>The button with that text inside a window or panel.</summary>
        public static Button Button(Control parent, string text)
        {
            return All(parent).OfType<Button>().First(b => b.Text == text);
        }
    }
}
