// Stands in for PowerShell: the engine that binds and runs cmdlets and the few script forms the program sends.
using System.Collections.Generic;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    /// <summary>
    /// One argument of a command: named (Name set) or positional, with or without a value.
    /// </summary>
    internal class CommandArgument
    {
        public CommandArgument(string name, object value, bool hasValue)
        {
            Name = name;
            Value = value;
            HasValue = hasValue;
        }

        public string Name { get; }
        public object Value { get; }
        public bool HasValue { get; }
    }

    /// <summary>
    /// What one running command writes to and reads: kept per invocation.
    /// </summary>
    internal class CommandContext
    {
        public Runspace Runspace;
        public PSDataStreams Streams;
        public List<PSObject> Output;
        public bool Stop;
        public bool WhatIf;
    }

    internal static class ScriptRunner
    {
        public static void Run(Runspace runspace, string script, object[] args, PSDataStreams streams, List<PSObject> output)
        {
            throw new NotImplementedException();
        }
    }

    internal static class CommandRunner
    {
        public static void Run(Runspace runspace, string name, List<CommandArgument> arguments, PSDataStreams streams, List<PSObject> output)
        {
            throw new NotImplementedException();
        }
    }
}
