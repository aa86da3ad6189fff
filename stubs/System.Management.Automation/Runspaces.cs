// Stands in for PowerShell: runspaces, runspace pools and the session state they open with (modules).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace System.Management.Automation.Runspaces
{
    public class InitialSessionState
    {
        internal readonly List<string> Modules = new List<string>();

        private InitialSessionState()
        {
            Variables = new Collection<SessionStateVariableEntry>();
        }

        public static InitialSessionState CreateDefault()
        {
            return new InitialSessionState();
        }

        public Collection<SessionStateVariableEntry> Variables { get; }

        public void ImportPSModule(string[] name)
        {
            Modules.AddRange(name);
        }
    }

    /// <summary>
    /// A session variable. The program sets only the toolkit's DataONTAP_SkipEmsReport, which no
    /// script reads and the toolkit stand-in needs not (it sends no EMS report of its own), so it is not kept.
    /// </summary>
    public class SessionStateVariableEntry
    {
        public SessionStateVariableEntry(string name, object value, string description)
        {
        }
    }

    public enum PSThreadOptions
    {
        UseCurrentThread
    }

    public enum PipelineResultTypes
    {
        None
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(InitialSessionState initialSessionState)
        {
            return new Runspace(initialSessionState);
        }

        public static RunspacePool CreateRunspacePool(InitialSessionState initialSessionState)
        {
            return new RunspacePool(initialSessionState);
        }
    }

    /// <summary>
    /// Holds the cmdlets of the imported modules. Once open it is only read, so several invocations
    /// may run in it at once.
    /// </summary>
    public class Runspace
    {
        private readonly InitialSessionState state;
        internal readonly Dictionary<string, Type> Cmdlets = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        internal Runspace(InitialSessionState state)
        {
            this.state = state;
        }

        internal bool IsOpen { get; private set; }

        public void Open()
        {
            foreach (string module in state.Modules)
            {
                Import(Resolve(module, null));
            }
            IsOpen = true;
        }

        private void Import(string path)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            if (extension == ".psd1")
            {
                foreach (string module in ManifestModules(File.ReadAllText(path)))
                {
                    Import(Resolve(module, Path.GetDirectoryName(path)));
                }
            }
            else if (extension == ".dll")
            {
                // Loaded by its name, so that its types are the ones the program knows (the program's
                // folder holds every module assembly).
                foreach (Type type in Assembly.Load(AssemblyName.GetAssemblyName(path)).GetTypes())
                {
                    CmdletAttribute cmdlet = type.GetCustomAttribute<CmdletAttribute>();
                    if (cmdlet != null && !type.IsAbstract)
                    {
                        Cmdlets[cmdlet.VerbName + "-" + cmdlet.NounName] = type;
                    }
                }
            }
            // A .psm1 is a script module: it brings no cmdlets.
        }

        /// <summary>
        /// The RootModule = '...' and NestedModules = @('...', ...) named in a module manifest.
        /// </summary>
        private static IEnumerable<string> ManifestModules(string manifest)
        {
            foreach (Match match in Regex.Matches(manifest, @"\b(RootModule|NestedModules)\s*=\s*(@\([^)]*\)|'[^']*')"))
            {
                foreach (Match value in Regex.Matches(match.Groups[2].Value, "'([^']+)'"))
                {
                    yield return value.Groups[1].Value;
                }
            }
        }

        /// <summary>
        /// A module path, relative (or rooted) and with backslashes, is looked for beside the manifest
        /// that names it, then in the current folder, then in the program's folder.
        /// </summary>
        private static string Resolve(string name, string manifestDirectory)
        {
            string path = name.Replace('\\', Path.DirectorySeparatorChar);
            string found = new[] { manifestDirectory, Directory.GetCurrentDirectory(), AppDomain.CurrentDomain.BaseDirectory }
                .Where(folder => folder != null).Select(folder => Path.Combine(folder, path)).FirstOrDefault(File.Exists);
            if (found == null)
            {
                throw new RuntimeException("The module '" + name + "' could not be loaded: no such file was found.");
            }
            return found;
        }
    }

    public class RunspacePool
    {
        internal readonly Runspace Runspace;

        internal RunspacePool(InitialSessionState state)
        {
            Runspace = new Runspace(state);
        }

        public PSThreadOptions ThreadOptions { get; set; }

        public void Open()
        {
            Runspace.Open();
        }
    }
}
