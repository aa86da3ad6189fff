using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program's command dispatch, started as the console starts it (VSC.Program.Main with one group of
    /// server URL, session ref, object class and uuid of the seed pool). It needs a display (DISPLAY, e.g. Xvfb).
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public void ProvisioningOnAStorageRepositoryShowsError1125()
        {
            new GuiLab();
            Assert.Equal("Error 1125", RunMain("CreateStorageRepository", "sr", GuiLab.LabNfsUuid));
        }

        /// <summary>Runs Main, closing the windows it opens; returns the first one's caption, or null.</summary>
        private static string RunMain(string command, string objectClass, string uuid)
        {
            return GuiLab.Answering(() => typeof(VSC.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new[] { command, "https://127.0.0.11/", GuiLab.SessionRef, objectClass, uuid } }))
                .FirstOrDefault();
        }
    }
}
