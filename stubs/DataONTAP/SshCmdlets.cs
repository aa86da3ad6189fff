// Stands in for the storage vendor's PowerShell toolkit: raw API requests and SSH commands, to controllers and to hypervisor hosts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using DataONTAP.Lab;
using NetApp.Ontapi;
using Newtonsoft.Json.Linq;

namespace DataONTAP.PowerShell.SDK
{
    /// <summary>
    /// A system-cli request (args [vfiler run name] then the command): df of a volume, or iscsi
    /// interface accesslist add. The answer is the results document with the command's output.
    /// </summary>
    [Cmdlet("Invoke", "NaSystemApi")]
    public class InvokeNaSystemApi : LabCmdlet
    {
        [Parameter]
        public string Request { get; set; }

        protected override void Run()
        {
            XmlDocument request = new XmlDocument();
            request.LoadXml(Request);
            List<string> args = request.SelectNodes("/system-cli/args/arg").Cast<XmlNode>().Select(n => n.InnerText).ToList();
            string vfiler = null;
            if (args.Count > 3 && args[0] == "vfiler" && args[1] == "run")
            {
                vfiler = args[2];
                args = args.Skip(3).ToList();
            }
            string output = null;
            Change(s =>
            {
                if (vfiler != null)
                {
                    if (!s.Ctl.vfilers.Any(v => v.name == vfiler))
                    {
                        throw Failed("No vfiler " + vfiler, 13001);
                    }
                    s = new Scope { Lab = s.Lab, Ctl = s.Ctl, Owner = vfiler };
                }
                if (args.Count == 2 && args[0] == "df")
                {
                    output = Df(s, s.Volume(args[1]));
                }
                else if (args.Count > 5 && String.Join(" ", args.Take(5)) == "iscsi interface accesslist add -f")
                {
                    IscsiAccess.Add(s, args[5], args.Skip(6));
                    output = "";
                }
                else
                {
                    // Only df of a volume and iscsi interface accesslist add are answered; any
                    // other command fails here, unlike the toolkit, which sends the request on to
                    // the controller.
                    throw Failed("Unsupported command: " + String.Join(" ", args), 13001);
                }
            });
            XmlDocument results = new XmlDocument();
            // The answer is built here with a fixed passed status and result value, whereas the
            // toolkit returns the controller's own reply.
            results.LoadXml("<results status=\"passed\"><cli-output/><cli-result-value>1</cli-result-value></results>");
            results.DocumentElement.FirstChild.InnerText = output;
            WriteObject(results);
        }

        /// <summary>df in KB: the volume's data space and its snapshot reserve, and what the snapshots alone hold.</summary>
        private static string Df(Scope s, LabVolume volume)
        {
            string folder = s.LocalPath("/", volume);
            long used = s.Ctl.Used(volume);
            long snapshots = volume.snapshots.SelectMany(n => n.files).GroupBy(f => f.Key).Sum(f =>
            {
                FileInfo file = new FileInfo(Path.Combine(folder, f.Key));
                return file.Exists && file.Length == f.Max(x => x.Value) ? 0 : f.Max(x => x.Value);
            });
            StringBuilder df = new StringBuilder("Filesystem               kbytes       used      avail capacity  Mounted on\n");
            Line(df, "/vol/" + volume.name + "/", volume.DataSize, used);
            Line(df, "/vol/" + volume.name + "/.snapshot", volume.SnapReserveSize, snapshots);
            return df.ToString();
        }

        private static void Line(StringBuilder df, string name, long total, long used)
        {
            long avail = Math.Max(0, total - used);
            df.AppendFormat("{0,-24} {1,10} {2,10} {3,10} {4,7}%  {0}\n", name, total / 1024, used / 1024, avail / 1024, total == 0 ? 0 : used * 100 / total);
        }
    }

    /// <summary>
    /// An SSH command. To a controller (-Controller): "ndmpd password user" gives that user's NDMP
    /// password. To a hypervisor host (-Name address -Credential): the host is found by address in
    /// the lab's pool.json, its login checked, and the command run in its lab folder hosts/&lt;name&gt;/
    /// (echo, cat of files or a glob, cp, echo 'text' &gt; file).
    /// </summary>
    [Cmdlet("Invoke", "NaSsh")]
    public class InvokeNaSsh : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public PSCredential Credential { get; set; }

        [Parameter]
        public string Command { get; set; }

        protected override void Run()
        {
            if (Controller != null)
            {
                Match ndmpd = Regex.Match(Command, @"^ndmpd password (\S+)$");
                if (!ndmpd.Success)
                {
                    // Over a controller connection only ndmpd password is answered; the toolkit
                    // runs any command over SSH on the controller.
                    throw Failed("Unsupported command: " + Command, 13001);
                }
                WriteObject(Read(s =>
                {
                    if (!s.Ctl.users.Any(u => u.name == ndmpd.Groups[1].Value))
                    {
                        throw Failed("User " + ndmpd.Groups[1].Value + " does not exist", 13114);
                    }
                    return "password " + s.NdmpPassword(ndmpd.Groups[1].Value);
                }));
                return;
            }
            JToken host = LabFiles.Run<JObject, JToken>("pool.json", null, pool => pool["hosts"].Children<JProperty>().Select(h => h.Value)
                .FirstOrDefault(h => (string)h["address"] == Name), false);
            if (host == null)
            {
                throw Failed("Unable to connect to " + Name, 13011);
            }
            if (Credential == null || (string)host["username"] != Credential.UserName || (string)host["password"] != Credential.GetNetworkCredential().Password)
            {
                throw new NaAuthException("Permission denied (password) for " + Name + ".");
            }
            string root = LabFiles.HostFolder((string)host["name_label"]);
            // The command runs through Shell against the host's lab folder rather than over an SSH
            // connection as in the toolkit, so only the few commands Shell knows succeed.
            WriteObject(Shell.Run(root, Command));
        }
    }

    /// <summary>The few shell commands the program sends to a host, run on the host's lab folder.</summary>
    internal static class Shell
    {
        internal static string Run(string root, string command)
        {
            Match echo = Regex.Match(command, @"^echo '((?:[^']|'\\'')*)' > (\S+)$", RegexOptions.Singleline);
            if (echo.Success)
            {
                string file = Local(root, echo.Groups[2].Value);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, echo.Groups[1].Value.Replace("'\\''", "'") + "\n");
                return "";
            }
            string[] words = command.Split(' ');
            switch (words[0])
            {
                case "echo":
                    return command.Substring(5) + "\n";
                case "cat":
                    return String.Concat(words.Skip(1).SelectMany(w => Glob(root, w)).Select(File.ReadAllText));
                case "cp":
                    File.Copy(Existing(root, words[1]), Local(root, words[2]), true);
                    return "";
            }
            throw new NotSupportedException("Unsupported command: " + command);
        }

        private static string Local(string root, string path)
        {
            if (!path.StartsWith("/") || path.Split('/').Contains(".."))
            {
                throw new ArgumentException("Invalid path " + path);
            }
            return Path.Combine(root, path.Substring(1));
        }

        private static string Existing(string root, string path)
        {
            string file = Local(root, path);
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(path + ": No such file or directory");
            }
            return file;
        }

        /// <summary>The files a path names, with * in any part matching within that folder.</summary>
        private static IEnumerable<string> Glob(string root, string path)
        {
            IEnumerable<string> matches = new[] { root };
            foreach (string part in path.Substring(1).Split('/'))
            {
                matches = matches.Where(Directory.Exists).SelectMany(m => part.Contains("*")
                    ? Directory.GetFileSystemEntries(m, part).OrderBy(p => p, StringComparer.Ordinal)
                    : (IEnumerable<string>)new[] { Path.Combine(m, part) }).ToList();
            }
            List<string> files = matches.Where(File.Exists).ToList();
            if (files.Count == 0)
            {
                throw new FileNotFoundException(path + ": No such file or directory");
            }
            return files;
        }
    }
}
