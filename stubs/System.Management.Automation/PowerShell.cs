// Stands in for PowerShell: the PowerShell object that runs commands and scripts in a runspace or runspace pool.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Threading;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private PowerShell()
        {
            Commands = new PSCommand();
            Streams = new PSDataStreams();
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public Runspace Runspace { get; set; }
        public RunspacePool RunspacePool { get; set; }
        public PSCommand Commands { get; }
        public PSDataStreams Streams { get; }

        public PowerShell AddScript(string script)
        {
            Commands.List.Add(new PSCommand.Command { Script = script });
            return this;
        }

        public PowerShell AddCommand(string cmdlet)
        {
            Commands.List.Add(new PSCommand.Command { Name = cmdlet });
            return this;
        }

        public PowerShell AddArgument(object value)
        {
            Last().Arguments.Add(new CommandArgument(null, value, true));
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            Last().Arguments.Add(new CommandArgument(parameterName, value, true));
            return this;
        }

        public PowerShell AddParameter(string parameterName)
        {
            Last().Arguments.Add(new CommandArgument(parameterName, null, false));
            return this;
        }

        /// <summary>
        /// Runs the commands on the calling thread. A failing command throws a RuntimeException.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            return new Collection<PSObject>(Run());
        }

        /// <summary>
        /// Unlike PowerShell, this runs every command to the end on the calling thread before
        /// returning; a failure is kept and thrown by EndInvoke.
        /// </summary>
        public IAsyncResult BeginInvoke()
        {
            InvokeResult result = new InvokeResult();
            try
            {
                result.Output = new PSDataCollection<PSObject>();
                foreach (PSObject obj in Run())
                {
                    result.Output.Add(obj);
                }
            }
            catch (Exception ex)
            {
                result.Error = ex;
            }
            return result;
        }

        public PSDataCollection<PSObject> EndInvoke(IAsyncResult asyncResult)
        {
            InvokeResult result = (InvokeResult)asyncResult;
            if (result.Error != null)
            {
                throw result.Error;
            }
            return result.Output;
        }

        /// <summary>
        /// Does nothing here; PowerShell's Dispose releases the instance.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// With no command added yet this throws ArgumentOutOfRangeException, where PowerShell
        /// refuses the argument with an InvalidOperationException.
        /// </summary>
        private PSCommand.Command Last()
        {
            return Commands.List[Commands.List.Count - 1];
        }

        private List<PSObject> Run()
        {
            Runspace runspace = Runspace ?? (RunspacePool == null ? null : RunspacePool.Runspace);
            if (runspace == null || !runspace.IsOpen)
            {
                throw new InvalidOperationException("The PowerShell object has no open runspace.");
            }
            List<PSObject> output = new List<PSObject>();
            foreach (PSCommand.Command command in Commands.List)
            {
                if (command.Script != null)
                {
                    // Parameter names are dropped: a script receives only the values, in order, as
                    // $args, while PowerShell binds named parameters to the script's param block.
                    List<object> args = command.Arguments.ConvertAll(a => a.Value);
                    ScriptRunner.Run(runspace, command.Script, args.ToArray(), Streams, output);
                }
                else
                {
                    CommandRunner.Run(runspace, command.Name, command.Arguments, Streams, output);
                }
            }
            return output;
        }

        private class InvokeResult : IAsyncResult
        {
            public PSDataCollection<PSObject> Output;
            public Exception Error;

            public bool IsCompleted
            {
                get { return true; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return new ManualResetEvent(true); }
            }

            public object AsyncState
            {
                get { return null; }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }
        }
    }

    public sealed class PSCommand
    {
        internal readonly List<Command> List = new List<Command>();

        internal PSCommand()
        {
        }

        public void Clear()
        {
            List.Clear();
        }

        internal class Command
        {
            public string Script;
            public string Name;
            public readonly List<CommandArgument> Arguments = new List<CommandArgument>();
        }
    }

    /// <summary>
    /// Only the error and progress streams exist here; PowerShell also has verbose, warning, debug
    /// and information streams.
    /// </summary>
    public sealed class PSDataStreams
    {
        internal PSDataStreams()
        {
            Error = new PSDataCollection<ErrorRecord>();
            Progress = new PSDataCollection<ProgressRecord>();
        }

        public PSDataCollection<ErrorRecord> Error { get; }
        public PSDataCollection<ProgressRecord> Progress { get; }
    }

    public class PSDataCollection<T> : Collection<T>
    {
        public event EventHandler<DataAddedEventArgs> DataAdded;

        protected override void InsertItem(int index, T item)
        {
            lock (this)
            {
                base.InsertItem(index, item);
            }
            EventHandler<DataAddedEventArgs> handler = DataAdded;
            if (handler != null)
            {
                handler(this, new DataAddedEventArgs());
            }
        }
    }

    public sealed class DataAddedEventArgs : EventArgs
    {
        internal DataAddedEventArgs()
        {
        }
    }
}
