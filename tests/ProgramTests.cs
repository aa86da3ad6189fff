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
            Assert.Equal("Error 1125", Assert.Single(GuiLab.Start("CreateStorageRepository", "sr", GuiLab.LabNfsUuid)));
        }
    }
}
