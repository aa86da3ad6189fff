// Stands in for PowerShell: the base class of cmdlets and what a running cmdlet can reach.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public abstract class PSCmdlet
    {
        internal CommandContext Context;

        protected virtual void ProcessRecord()
        {
        }

        internal void Process()
        {
            ProcessRecord();
        }

        public string ParameterSetName { get; internal set; }

        public CommandInvocationIntrinsics InvokeCommand
        {
            get { return new CommandInvocationIntrinsics(Context); }
        }

        public void WriteObject(object sendToPipeline)
        {
            Context.Output.Add(sendToPipeline == null ? null : PSObject.AsPSObject(sendToPipeline));
        }

        /// <summary>
        /// With -ErrorAction Stop the error stops the command; otherwise it goes to the error stream.
        /// </summary>
        public void WriteError(ErrorRecord errorRecord)
        {
            if (Context.Stop)
            {
                throw new RuntimeException(errorRecord);
            }
            Context.Streams.Error.Add(errorRecord);
        }

        public void WriteVerbose(string text)
        {
        }

        public void WriteProgress(ProgressRecord progressRecord)
        {
            Context.Streams.Progress.Add(progressRecord);
        }

        /// <summary>
        /// Nothing asks for confirmation: the program never passes -WhatIf and confirms with -Confirm:$false.
        /// </summary>
        public bool ShouldProcess(string verboseDescription, string verboseWarning, string caption)
        {
            return true;
        }
    }

    public class CommandInvocationIntrinsics
    {
        private readonly CommandContext context;

        internal CommandInvocationIntrinsics(CommandContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Runs the script in the cmdlet's own runspace; args are the script's $args.
        /// </summary>
        public Collection<PSObject> InvokeScript(string script, bool useNewScope, PipelineResultTypes writeToPipeline, IList input, params object[] args)
        {
            List<PSObject> output = new List<PSObject>();
            ScriptRunner.Run(context.Runspace, script, args, context.Streams, output);
            return new Collection<PSObject>(output);
        }
    }
}
