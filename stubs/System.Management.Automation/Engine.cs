// Stands in for PowerShell: the engine that binds and runs cmdlets, and converts values as the binder needs.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Reflection;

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
    }

    /// <summary>
    /// A number written in a script: bound to a string it keeps its text (0755), otherwise its value.
    /// </summary>
    internal class NumberLiteral
    {
        public string Text;
        public object Value;
    }

    /// <summary>
    /// A [Parameter] property or public field of a cmdlet, with the sets it belongs to.
    /// </summary>
    internal class CmdletParameter
    {
        public string Name;
        public string[] Aliases;
        public MemberInfo Member;
        public Type Type;
        public ParameterAttribute[] Attributes;

        public ParameterAttribute For(string set)
        {
            return Attributes.FirstOrDefault(a => a.ParameterSetName == set)
                ?? Attributes.FirstOrDefault(a => a.ParameterSetName == ParameterAttribute.AllParameterSets);
        }

        public bool Matches(string name)
        {
            // Only the full parameter name or an alias matches here, whereas PowerShell also
            // accepts any unambiguous prefix of a parameter name, such as -Temp for -Template.
            return string.Equals(Name, name, StringComparison.OrdinalIgnoreCase)
                || Aliases.Any(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal static class CommandRunner
    {
        private static readonly ConcurrentDictionary<Type, List<CmdletParameter>> parameterCache = new ConcurrentDictionary<Type, List<CmdletParameter>>();

        /// <summary>
        /// Binds the arguments to a new instance of the cmdlet and runs it. A failure reaches the
        /// caller as a RuntimeException whose ErrorRecord.Exception is the original exception.
        /// </summary>
        public static void Run(Runspace runspace, string name, List<CommandArgument> arguments, PSDataStreams streams, List<PSObject> output)
        {
            PSCmdlet cmdlet = (PSCmdlet)Activator.CreateInstance(Find(runspace, name));
            cmdlet.Context = new CommandContext { Runspace = runspace, Streams = streams, Output = output };
            Bind(cmdlet, arguments);
            try
            {
                cmdlet.Process();
            }
            catch (RuntimeException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RuntimeException(new ErrorRecord(ex, ex.GetType().Name, ErrorCategory.NotSpecified, null));
            }
        }

        public static bool IsSwitch(Runspace runspace, string command, string parameter)
        {
            Type type;
            return runspace.Cmdlets.TryGetValue(command, out type)
                && Parameters(type).Any(p => p.Matches(parameter) && p.Type == typeof(SwitchParameter));
        }

        private static Type Find(Runspace runspace, string name)
        {
            Type type;
            if (!runspace.Cmdlets.TryGetValue(name, out type))
            {
                throw new RuntimeException("The term '" + name + "' is not recognized as the name of a cmdlet.");
            }
            return type;
        }

        private static List<CmdletParameter> Parameters(Type type)
        {
            return parameterCache.GetOrAdd(type, t => t.GetMembers(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => (m is PropertyInfo || m is FieldInfo) && m.IsDefined(typeof(ParameterAttribute), true))
                .Select(m => new CmdletParameter
                {
                    Name = m.Name,
                    Member = m,
                    Type = PSPropertyInfo.TypeOf(m),
                    Attributes = m.GetCustomAttributes<ParameterAttribute>(true).ToArray(),
                    Aliases = m.GetCustomAttributes<AliasAttribute>(true).SelectMany(a => a.AliasNames).ToArray()
                }).ToList());
        }

        /// <summary>
        /// Binds named arguments, picks the parameter set from them (the default set first, a set
        /// whose mandatory parameters are all given before one that lacks some), binds the
        /// positional arguments in order of Position within that set, and converts each value.
        /// </summary>
        private static void Bind(PSCmdlet cmdlet, List<CommandArgument> arguments)
        {
            CmdletAttribute attribute = cmdlet.GetType().GetCustomAttribute<CmdletAttribute>();
            string name = attribute.VerbName + "-" + attribute.NounName;
            List<CmdletParameter> parameters = Parameters(cmdlet.GetType());
            Dictionary<CmdletParameter, object> named = new Dictionary<CmdletParameter, object>();
            List<object> positional = new List<object>();
            foreach (CommandArgument argument in arguments)
            {
                if (argument.Name == null)
                {
                    positional.Add(argument.Value);
                    continue;
                }
                CmdletParameter parameter = parameters.FirstOrDefault(p => p.Matches(argument.Name));
                if (parameter == null)
                {
                    BindCommon(cmdlet.Context, name, argument);
                    continue;
                }
                if (!argument.HasValue && parameter.Type != typeof(SwitchParameter))
                {
                    throw BindingError(name, "Missing an argument for parameter '" + parameter.Name + "'.");
                }
                named[parameter] = argument.HasValue ? argument.Value : true;
            }

            List<string> sets = parameters.SelectMany(p => p.Attributes).Select(a => a.ParameterSetName)
                .Where(s => s != ParameterAttribute.AllParameterSets).Distinct()
                .OrderBy(s => s == attribute.DefaultParameterSetName ? 0 : 1).ToList();
            if (sets.Count == 0)
            {
                sets.Add(ParameterAttribute.AllParameterSets);
            }
            string chosen = null;
            List<CmdletParameter> chosenPositions = null;
            List<string> missing = null;
            foreach (string set in sets)
            {
                if (named.Keys.Any(p => p.For(set) == null))
                {
                    continue;
                }
                List<CmdletParameter> positions = parameters.Where(p => !named.ContainsKey(p) && p.For(set) != null && p.For(set).Position >= 0 && p.Type != typeof(SwitchParameter))
                    .OrderBy(p => p.For(set).Position).ToList();
                if (positional.Count > positions.Count)
                {
                    continue;
                }
                List<string> unbound = parameters.Where(p => p.For(set) != null && p.For(set).Mandatory && !named.ContainsKey(p)
                    && !positions.Take(positional.Count).Contains(p)).Select(p => p.Name).ToList();
                if (chosen == null || (unbound.Count == 0 && missing.Count > 0))
                {
                    chosen = set;
                    chosenPositions = positions;
                    missing = unbound;
                }
            }
            if (chosen == null)
            {
                throw BindingError(name, positional.Count > 0
                    ? "A positional parameter cannot be found that accepts argument '" + positional.Last() + "'."
                    : "Parameter set cannot be resolved using the specified named parameters.");
            }
            if (missing.Count > 0)
            {
                throw BindingError(name, "Missing mandatory parameter(s): " + string.Join(", ", missing) + ".");
            }

            for (int i = 0; i < positional.Count; i++)
            {
                named[chosenPositions[i]] = positional[i];
            }
            foreach (KeyValuePair<CmdletParameter, object> pair in named)
            {
                object value;
                try
                {
                    value = Converter.To(pair.Value, pair.Key.Type);
                }
                catch (Exception ex)
                {
                    throw BindingError(name, "Cannot bind parameter '" + pair.Key.Name + "'. " + (ex.InnerException ?? ex).Message);
                }
                PSPropertyInfo.Set(pair.Key.Member, cmdlet, value);
            }
            cmdlet.ParameterSetName = chosen;
        }

        /// <summary>
        /// The common parameters the program passes: -ErrorAction (Stop makes an error stop the
        /// command) and -Confirm (nothing asks for confirmation, so its value changes nothing).
        /// </summary>
        private static void BindCommon(CommandContext context, string command, CommandArgument argument)
        {
            if (string.Equals(argument.Name, "ErrorAction", StringComparison.OrdinalIgnoreCase))
            {
                // Any value other than Stop simply leaves Stop false, so an invalid value is
                // silently accepted; PowerShell converts -ErrorAction to an ActionPreference and
                // rejects a value that is not one of its names.
                context.Stop = string.Equals(Convert.ToString(PSObject.Unwrap(argument.Value), CultureInfo.InvariantCulture), "Stop", StringComparison.OrdinalIgnoreCase);
            }
            else if (!string.Equals(argument.Name, "Confirm", StringComparison.OrdinalIgnoreCase))
            {
                // Only -ErrorAction and -Confirm are recognised, so another common parameter such
                // as -Verbose or -WhatIf fails here with this binding error, while PowerShell
                // accepts every common parameter on every cmdlet.
                throw BindingError(command, "A parameter cannot be found that matches parameter name '" + argument.Name + "'.");
            }
        }

        private static RuntimeException BindingError(string command, string message)
        {
            return new RuntimeException(command + ": " + message);
        }
    }

    /// <summary>
    /// The conversions the binder and member sets need.
    /// </summary>
    internal static class Converter
    {
        public static object To(object value, Type type)
        {
            value = PSObject.Unwrap(value);
            NumberLiteral number = value as NumberLiteral;
            if (number != null)
            {
                value = type == typeof(string) ? number.Text : number.Value;
            }
            if (value == null)
            {
                return Default(type);
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return "".Equals(value) ? null : To(value, underlying);
            }
            if (type == typeof(SwitchParameter) || type == typeof(bool))
            {
                // For a plain bool parameter, a non-empty string becomes true, for example "false"
                // gives true. PowerShell's binder instead refuses a string for a Boolean parameter
                // and accepts only Boolean values and numbers.
                bool flag = value is SwitchParameter ? ((SwitchParameter)value).IsPresent
                    : value is string ? ((string)value).Length > 0 : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                return type == typeof(bool) ? (object)flag : new SwitchParameter(flag);
            }
            if (type.IsArray)
            {
                IEnumerable items = value is IEnumerable && !(value is string) ? (IEnumerable)value : new[] { value };
                object[] converted = items.Cast<object>().Select(item => To(item, type.GetElementType())).ToArray();
                Array array = Array.CreateInstance(type.GetElementType(), converted.Length);
                Array.Copy(converted, array, converted.Length);
                return array;
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            // No other conversion is tried, so a value reaching this point always fails.
            // PowerShell's conversion rules would also try, for example, a target type's static
            // Parse method or a constructor that takes the value.
            throw new InvalidCastException("Cannot convert the \"" + value + "\" value of type \"" + value.GetType().FullName + "\" to type \"" + type.FullName + "\".");
        }

        /// <summary>
        /// A member set of "" gives "" to a string, null to a nullable or reference type, and the
        /// default to any other value type.
        /// </summary>
        public static object ToMember(object value, Type type)
        {
            return "".Equals(PSObject.Unwrap(value)) && type != typeof(string) ? Default(type) : To(value, type);
        }

        private static object Default(Type type)
        {
            return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        }
    }
}
