using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Gives a test its own lab (a copy of the seed that the build puts in out/lab-seed) and its own HOME,
    /// so that the stand-ins and the program's settings files work on temp folders.
    /// </summary>
    public static class TestLab
    {
        public static string Create()
        {
            string root = Path.Combine(Path.GetTempPath(), "vsc-test-" + Guid.NewGuid().ToString("N"));
            string lab = Path.Combine(root, "lab");
            Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lab-seed"), lab);
            string home = Path.Combine(root, "home");
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("VSC_LAB", lab);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            // Mono keeps the program's settings (user.config) under the local application data folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
            return lab;
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string dir in Directory.GetDirectories(from))
            {
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }
    }
}
