using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program's command dispatch, started as the console starts it (VSC.Program.Main with one group of
    /// server URL, session ref, object class and uuid of the seed pool). It needs a display (DISPLAY, e.g. Xvfb).
    /// </summary>
    public class ProgramTests
    {
        private const string SessionRef = "OpaqueRef:3913767b-690b-49d1-9d5b-3e178f9def9c";
        private const string LabNfsUuid = "9b94dbdc-39d3-46c3-9efa-06dab080983c";

        [Fact]
        public void ProvisioningOnAStorageRepositoryShowsError1125()
        {
            TestLab.Create();
            Assert.Equal("Error 1125", RunMain("CreateStorageRepository", "sr", LabNfsUuid));
        }

        /// <summary>
        /// Runs Main and closes the first window it opens (a timer on this thread ticks inside that window's
        /// modal loop); returns the window's caption, or null when Main opened none.
        /// </summary>
        private static string RunMain(string command, string objectClass, string uuid)
        {
            string caption = null;
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    Form window = Application.OpenForms.Cast<Form>().FirstOrDefault();
                    if (window != null)
                    {
                        timer.Stop();
                        caption = window.Text;
                        window.Close();
                    }
                };
                timer.Start();
                typeof(VSC.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { new[] { command, "https://127.0.0.11/", SessionRef, objectClass, uuid } });
            }
            return caption;
        }
    }
}
