// Stands in for PowerShell: runspaces, runspace pools and the session state they open with (modules, variables).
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

    public class SessionStateVariableEntry
    {
        public SessionStateVariableEntry(string name, object value, string description)
        {
            Name = name;
            Value = value;
            Description = description;
        }

        public string Name { get; }
        public object Value { get; }
        public string Description { get; }
    }

    public enum PSThreadOptions
    {
        Default,
        UseNewThread,
        ReuseThread,
        UseCurrentThread
    }

    [Flags]
    public enum PipelineResultTypes
    {
        None = 0,
        Output = 1,
        Error = 2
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
    /// Holds the cmdlets of the imported modules and the session variables. Once open it is only
    /// read, so several invocations may run in it at once.
    /// </summary>
    public class Runspace
    {
        private readonly InitialSessionState state;
        internal readonly Dictionary<string, Type> Cmdlets = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, object> Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal Runspace(InitialSessionState state)
        {
            this.state = state;
        }

        internal bool IsOpen { get; private set; }

        public void Open()
        {
            foreach (SessionStateVariableEntry variable in state.Variables)
            {
                Variables[variable.Name] = variable.Value;
            }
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
                foreach (Type type in ExportedTypes(LoadAssembly(path)))
                {
                    CmdletAttribute cmdlet = type.GetCustomAttribute<CmdletAttribute>();
                    if (cmdlet != null && !type.IsAbstract && typeof(PSCmdlet).IsAssignableFrom(type) && !Cmdlets.ContainsKey(cmdlet.VerbName + "-" + cmdlet.NounName))
                    {
                        Cmdlets.Add(cmdlet.VerbName + "-" + cmdlet.NounName, type);
                    }
                }
            }
            // A .psm1 is a script module: it brings no cmdlets.
        }

        /// <summary>
        /// The RootModule (or ModuleToProcess) and NestedModules named in a module manifest.
        /// </summary>
        private static IEnumerable<string> ManifestModules(string manifest)
        {
            string text = string.Join("\n", manifest.Split('\n').Where(line => !line.TrimStart().StartsWith("#")));
            const string quoted = @"('[^']*'|""[^""]*"")";
            Regex entry = new Regex(@"\b(RootModule|ModuleToProcess|NestedModules)\s*=\s*(@\([^)]*\)|" + quoted + @"(\s*,\s*" + quoted + ")*)", RegexOptions.IgnoreCase);
            foreach (Match match in entry.Matches(text))
            {
                foreach (Match value in Regex.Matches(match.Groups[2].Value, quoted))
                {
                    string module = value.Value.Substring(1, value.Value.Length - 2).Trim();
                    if (module.Length > 0)
                    {
                        yield return module;
                    }
                }
            }
        }

        /// <summary>
        /// A module path, relative or with backslashes, is looked for beside the manifest that names
        /// it, then in the current folder, then in the program's folder.
        /// </summary>
        private static string Resolve(string name, string manifestDirectory)
        {
            string path = name.Replace('\\', Path.DirectorySeparatorChar);
            List<string> candidates = new List<string>();
            if (Path.IsPathRooted(path))
            {
                candidates.Add(path);
            }
            else
            {
                if (manifestDirectory != null)
                {
                    candidates.Add(Path.Combine(manifestDirectory, path));
                }
                candidates.Add(Path.Combine(Directory.GetCurrentDirectory(), path));
                candidates.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
            }
            string found = candidates.FirstOrDefault(File.Exists);
            if (found == null)
            {
                throw new RuntimeException("The module '" + name + "' could not be loaded: no such file was found.");
            }
            return found;
        }

        /// <summary>
        /// An assembly that the program can load by name is used as that same assembly, so that its
        /// types are the ones the program knows; only otherwise is the file itself loaded.
        /// </summary>
        private static Assembly LoadAssembly(string path)
        {
            try
            {
                return Assembly.Load(AssemblyName.GetAssemblyName(path));
            }
            catch (IOException)
            {
                return Assembly.LoadFrom(path);
            }
        }

        private static IEnumerable<Type> ExportedTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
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
