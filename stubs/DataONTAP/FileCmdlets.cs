// Stands in for the storage vendor's PowerShell toolkit: a volume's directories and files, file clones, dedupe (sis) and NDMP copies.
using System;
using System.IO;
using System.Linq;
using System.Management.Automation;
using DataONTAP.Lab;

namespace DataONTAP.PowerShell.SDK
{
    /// <summary>A directory at /vol/volume/path; its parent must exist.</summary>
    public abstract class NewDirectory : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        /// <summary>
        /// Permission is never read, so the directory gets the host's default permissions; the
        /// toolkit sets the given mode on the new directory.
        /// </summary>
        [Parameter]
        public string Permission { get; set; }

        protected override void Run()
        {
            Use(s =>
            {
                string local = s.LocalPath(Path);
                if (Directory.Exists(local) || File.Exists(local))
                {
                    throw Failed(Path + ": File exists", 17);
                }
                if (!Directory.Exists(System.IO.Path.GetDirectoryName(local)))
                {
                    throw Failed(Path + ": No such file or directory", 2);
                }
                Directory.CreateDirectory(local);
            });
        }
    }

    [Cmdlet("New", "NaDirectory")]
    public class NewNaDirectory : NewDirectory
    {
    }

    [Cmdlet("New", "NcDirectory")]
    public class NewNcDirectory : NewDirectory
    {
    }

    public class DirectoryEntry
    {
        public string Name { get; set; }
    }

    /// <summary>The entries of a directory, "." and ".." first.</summary>
    public abstract class ReadDirectory : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        protected override void Run()
        {
            Write(Read(s =>
            {
                string local = s.LocalPath(Path);
                if (!Directory.Exists(local))
                {
                    throw Failed(Path + ": No such file or directory", 2);
                }
                return new[] { ".", ".." }.Concat(Directory.GetFileSystemEntries(local).Select(System.IO.Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal))
                    .Select(n => new DirectoryEntry { Name = n }).ToList();
            }));
        }
    }

    [Cmdlet("Read", "NaDirectory")]
    public class ReadNaDirectory : ReadDirectory
    {
    }

    [Cmdlet("Read", "NcDirectory")]
    public class ReadNcDirectory : ReadDirectory
    {
    }

    /// <summary>Removes an empty directory.</summary>
    public abstract class RemoveDirectory : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        protected override void Run()
        {
            Use(s =>
            {
                string local = s.LocalPath(Path);
                if (!Directory.Exists(local))
                {
                    throw Failed(Path + ": No such file or directory", 2);
                }
                if (Directory.GetFileSystemEntries(local).Length > 0)
                {
                    throw Failed(Path + ": Directory not empty", 39);
                }
                Directory.Delete(local);
            });
        }
    }

    [Cmdlet("Remove", "NaDirectory", SupportsShouldProcess = true)]
    public class RemoveNaDirectory : RemoveDirectory
    {
    }

    [Cmdlet("Remove", "NcDirectory", SupportsShouldProcess = true)]
    public class RemoveNcDirectory : RemoveDirectory
    {
    }

    public abstract class RemoveFile : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        protected override void Run()
        {
            Use(s =>
            {
                string local = s.LocalPath(Path);
                if (!File.Exists(local))
                {
                    throw Failed(Path + ": No such file or directory", 2);
                }
                File.Delete(local);
            });
        }
    }

    [Cmdlet("Remove", "NaFile", SupportsShouldProcess = true)]
    public class RemoveNaFile : RemoveFile
    {
    }

    [Cmdlet("Remove", "NcFile", SupportsShouldProcess = true)]
    public class RemoveNcFile : RemoveFile
    {
    }

    /// <summary>Renames (moves) a file or directory; the new path must not exist yet.</summary>
    public abstract class RenameFile : LabCmdlet
    {
        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public string NewPath { get; set; }

        protected override void Run()
        {
            Use(s =>
            {
                string from = s.LocalPath(Path);
                string to = s.LocalPath(NewPath);
                if (!File.Exists(from) && !Directory.Exists(from))
                {
                    throw Failed(Path + ": No such file or directory", 2);
                }
                if (File.Exists(to) || Directory.Exists(to) || !Directory.Exists(System.IO.Path.GetDirectoryName(to)))
                {
                    throw Failed("Cannot rename " + Path + " to " + NewPath, 17);
                }
                if (File.Exists(from))
                {
                    File.Move(from, to);
                }
                else
                {
                    Directory.Move(from, to);
                }
            });
        }
    }

    [Cmdlet("Rename", "NaFile")]
    public class RenameNaFile : RenameFile
    {
    }

    [Cmdlet("Rename", "NcFile")]
    public class RenameNcFile : RenameFile
    {
    }

    /// <summary>A file clone operation as the controller reports it; also the handle (OpsInfo) of the operation.</summary>
    public class CloneStatus
    {
        public int CloneId { get; set; }
        public string CloneState { get; set; }
        public int? Error { get; set; }
        public string Reason { get; set; }
        public int? PercentDone { get; set; }
        public decimal? BlocksCopied { get; set; }
        public decimal? TotalBlocks { get; set; }
    }

    internal static class FileClone
    {
        /// <summary>Clones a file to a new name in the same volume (FlexClone licence); it completes at once.</summary>
        internal static LabClone Copy(Scope s, string source, string destination)
        {
            s.NeedsLicence("flex_clone");
            if (source.Split('/')[2] != destination.Split('/')[2])
            {
                throw LabCmdlet.Failed("Source and destination must be in the same volume", 14955);
            }
            string from = s.LocalPath(source);
            string to = s.LocalPath(destination);
            if (!File.Exists(from))
            {
                throw LabCmdlet.Failed(source + ": No such file or directory", 2);
            }
            if (File.Exists(to) || !Directory.Exists(Path.GetDirectoryName(to)))
            {
                throw LabCmdlet.Failed("Cannot create " + destination, 17);
            }
            File.Copy(from, to);
            LabClone clone = new LabClone
            {
                id = s.Ctl.clones.Count == 0 ? 1 : s.Ctl.clones.Max(c => c.id) + 1,
                blocks = (new FileInfo(to).Length + 4095) / 4096
            };
            s.Ctl.clones.Add(clone);
            return clone;
        }

        internal static CloneStatus Status(LabClone clone)
        {
            // Every operation reads as completed at 100 percent with no error, because Copy has
            // already copied the whole file before it returns. On a controller an operation can
            // still be running, with a partial PercentDone.
            return new CloneStatus
            {
                CloneId = clone.id,
                CloneState = "completed",
                Error = 0,
                PercentDone = 100,
                BlocksCopied = 0,
                TotalBlocks = clone.blocks
            };
        }

        internal static LabClone Find(Scope s, CloneStatus opsInfo)
        {
            LabClone clone = opsInfo == null ? null : s.Ctl.clones.FirstOrDefault(c => c.id == opsInfo.CloneId);
            if (clone == null)
            {
                throw LabCmdlet.Failed("No such clone operation", 14958);
            }
            return clone;
        }
    }

    [Cmdlet("Start", "NaClone")]
    public class StartNaClone : LabCmdlet
    {
        [Parameter]
        public string SourcePath { get; set; }

        [Parameter]
        public string DestinationPath { get; set; }

        /// <summary>
        /// NoSnap is never read, so the file is copied the same way with or without it; the toolkit
        /// passes it on to the controller's clone start.
        /// </summary>
        [Parameter]
        public SwitchParameter NoSnap { get; set; }

        protected override void Run()
        {
            LabClone clone = null;
            Change(s => clone = FileClone.Copy(s, SourcePath, DestinationPath));
            WriteObject(FileClone.Status(clone));
        }
    }

    [Cmdlet("Get", "NaClone")]
    public class GetNaClone : LabCmdlet
    {
        [Parameter]
        public CloneStatus OpsInfo { get; set; }

        protected override void Run()
        {
            WriteObject(Read(s => FileClone.Status(FileClone.Find(s, OpsInfo))));
        }
    }

    /// <summary>Clears a (finished) clone operation from the controller's list.</summary>
    [Cmdlet("Clear", "NaClone")]
    public class ClearNaClone : LabCmdlet
    {
        [Parameter]
        public CloneStatus OpsInfo { get; set; }

        protected override void Run()
        {
            Change(s => s.Ctl.clones.Remove(FileClone.Find(s, OpsInfo)));
        }
    }

    /// <summary>A clone operation completes when started, so there is none running to stop.</summary>
    [Cmdlet("Stop", "NaClone")]
    public class StopNaClone : LabCmdlet
    {
        [Parameter]
        public CloneStatus OpsInfo { get; set; }

        protected override void Run()
        {
            LabClone clone = Read(s => FileClone.Find(s, OpsInfo));
            throw Failed("Clone operation " + clone.id + " is not running", 14959);
        }
    }

    /// <summary>Clones a file within a cluster volume; the paths are relative to the volume.</summary>
    [Cmdlet("New", "NcClone")]
    public class NewNcClone : LabCmdlet
    {
        [Parameter]
        public string Volume { get; set; }

        [Parameter]
        public string SourcePath { get; set; }

        [Parameter]
        public string DestinationPath { get; set; }

        protected override void Run()
        {
            Change(s => FileClone.Copy(s, "/vol/" + Volume + "/" + SourcePath.TrimStart('/'), "/vol/" + Volume + "/" + DestinationPath.TrimStart('/')));
        }
    }

    /// <summary>Dedupe of one volume, named by name or /vol/name path.</summary>
    public abstract class SisCmdlet : LabCmdlet
    {
        [Parameter]
        [Alias("Path")]
        public string Name { get; set; }

        protected override void Run()
        {
            Change(s => Apply(s, s.Volume(Name)));
        }

        internal abstract void Apply(Scope s, LabVolume volume);
    }

    public abstract class EnableSis : SisCmdlet
    {
        internal override void Apply(Scope s, LabVolume volume)
        {
            if (!s.Ctl.IsCluster)
            {
                s.NeedsLicence("a_sis");
            }
            if (volume.sis.state != "enabled")
            {
                // Data already in the volume is not in the change log; only a run with -Scan goes over it.
                volume.sis.unlogged = Files.List(s.Ctl.VolumeFolder(volume));
            }
            volume.sis.state = "enabled";
        }
    }

    [Cmdlet("Enable", "NaSis")]
    public class EnableNaSis : EnableSis
    {
    }

    [Cmdlet("Enable", "NcSis")]
    public class EnableNcSis : EnableSis
    {
    }

    public abstract class DisableSis : SisCmdlet
    {
        internal override void Apply(Scope s, LabVolume volume)
        {
            volume.sis.state = "disabled";
        }
    }

    [Cmdlet("Disable", "NaSis")]
    public class DisableNaSis : DisableSis
    {
    }

    [Cmdlet("Disable", "NcSis")]
    public class DisableNcSis : DisableSis
    {
    }

    /// <summary>
    /// A dedupe run: identical files share their blocks. Without -Scan it goes over the change log (the files
    /// written since dedupe was enabled); with -Scan over all the volume's data.
    /// </summary>
    public abstract class StartSis : SisCmdlet
    {
        [Parameter]
        public SwitchParameter Scan { get; set; }

        internal override void Apply(Scope s, LabVolume volume)
        {
            if (volume.sis.state != "enabled")
            {
                throw Failed("SIS is not enabled on volume " + volume.name, 13001);
            }
            // The whole run happens inside this call and leaves the status "idle". The toolkit's
            // cmdlet only starts the run and returns while it is still going.
            volume.sis.lastBegin = Files.Now;
            if (Scan)
            {
                volume.sis.unlogged.Clear();
            }
            volume.sis.saved = Files.Duplicates(s.Ctl.VolumeFolder(volume), volume.sis.unlogged);
            volume.sis.lastEnd = Files.Now;
            volume.sis.status = "idle";
        }
    }

    [Cmdlet("Start", "NaSis")]
    public class StartNaSis : StartSis
    {
    }

    [Cmdlet("Start", "NcSis")]
    public class StartNcSis : StartSis
    {
    }

    public abstract class StopSis : SisCmdlet
    {
        internal override void Apply(Scope s, LabVolume volume)
        {
            volume.sis.status = "idle";
        }
    }

    [Cmdlet("Stop", "NaSis")]
    public class StopNaSis : StopSis
    {
    }

    [Cmdlet("Stop", "NcSis")]
    public class StopNcSis : StopSis
    {
    }

    public class SisState
    {
        public string State { get; set; }
        public string Status { get; set; }
        public decimal? LastOpBeginTimestamp { get; set; }
        public decimal? LastOpEndTimestamp { get; set; }
    }

    [Cmdlet("Get", "NcSis")]
    public class GetNcSis : LabCmdlet
    {
        [Parameter]
        public string Name { get; set; }

        protected override void Run()
        {
            LabSis sis = Read(s => s.Volume(Name).sis);
            WriteObject(new SisState { State = sis.state, Status = sis.status, LastOpBeginTimestamp = sis.lastBegin, LastOpEndTimestamp = sis.lastEnd });
        }
    }

    [Cmdlet("Enable", "NaNdmp")]
    public class EnableNaNdmp : LabCmdlet
    {
        protected override void Run()
        {
            Change(s => s.Ctl.ndmp = true);
        }
    }

    [Cmdlet("Enable", "NcNdmp")]
    public class EnableNcNdmp : LabCmdlet
    {
        [Parameter]
        public string Node { get; set; }

        protected override void Run()
        {
            Change(s =>
            {
                LabNode node = s.Ctl.nodes.FirstOrDefault(n => n.name == Node);
                if (node == null)
                {
                    throw Failed("Node " + Node + " does not exist", 13115);
                }
                node.ndmp = true;
            });
        }
    }

    /// <summary>
    /// Copies a file (or a directory's contents) into a destination directory over NDMP, leaving a
    /// restore_symboltable there as ndmpcopy does. The controller is named by address; NDMP must be
    /// enabled on it. Cluster paths are /vserver/volume/..., 7-mode paths /vol/volume/....
    /// </summary>
    [Cmdlet("Invoke", "NaNdmpCopy")]
    public class InvokeNaNdmpCopy : PSCmdlet
    {
        [Parameter]
        public object SrcController { get; set; }

        [Parameter]
        public object DstController { get; set; }

        [Parameter]
        public PSCredential SrcCredential { get; set; }

        [Parameter]
        public PSCredential DstCredential { get; set; }

        [Parameter]
        public string SrcPath { get; set; }

        [Parameter]
        public string DstPath { get; set; }

        /// <summary>
        /// SrcAuthType and DstAuthType are never read; Local logs in with the credential alone,
        /// whereas the toolkit uses them to choose how it authenticates to NDMP.
        /// </summary>
        [Parameter]
        public string SrcAuthType { get; set; }

        [Parameter]
        public string DstAuthType { get; set; }

        protected override void ProcessRecord()
        {
            StorageLab.Read(lab =>
            {
                string from = Local(lab, SrcController, SrcCredential, SrcPath);
                string to = Local(lab, DstController, DstCredential, DstPath);
                Directory.CreateDirectory(to);
                if (File.Exists(from))
                {
                    File.Copy(from, Path.Combine(to, Path.GetFileName(from)), true);
                }
                else if (Directory.Exists(from))
                {
                    Files.CopyFolder(from, to);
                }
                else
                {
                    throw LabCmdlet.Failed(SrcPath + ": No such file or directory", 2);
                }
                File.WriteAllText(Path.Combine(to, "restore_symboltable"), Path.GetFileName(from) + "\n");
                return 0;
            });
        }

        private static string Local(StorageLab lab, object controller, PSCredential credential, string path)
        {
            Scope s = Scope.At(lab, controller.ToString(), credential.UserName, credential.GetNetworkCredential().Password);
            if (!(s.Ctl.IsCluster ? s.Ctl.nodes.Any(n => n.ndmp) : s.Ctl.ndmp))
            {
                throw LabCmdlet.Failed("NDMP is not enabled on " + s.Ctl.name, 13001);
            }
            if (s.Ctl.IsCluster && s.Owner != null && path.StartsWith("/" + s.Owner + "/"))
            {
                path = "/vol/" + path.Substring(s.Owner.Length + 2);
            }
            return s.LocalPath(path);
        }
    }
}
