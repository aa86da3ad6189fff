// Stands in for PowerShell: a tiny reader of the script forms the program sends (commands, $args[N], literals,
// ("text" + $x), $variable = command, member sets two levels deep), one statement per line.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management.Automation
{
    internal static class ScriptRunner
    {
        private enum Kind
        {
            Variable,
            String,
            Number,
            Word,
            Parameter,
            Open,
            Close,
            Plus,
            Assign
        }

        private class Token
        {
            public Kind Kind;
            public string Text;
            public int? Index;
            public List<string> Members = new List<string>();
            public bool Colon;
            public object Value;
        }

        /// <summary>
        /// State of one run of a script: its $args and its own variables.
        /// </summary>
        private class Scope
        {
            public Runspace Runspace;
            public PSDataStreams Streams;
            public object[] Args;
            public Dictionary<string, object> Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        public static void Run(Runspace runspace, string script, object[] args, PSDataStreams streams, List<PSObject> output)
        {
            Scope scope = new Scope { Runspace = runspace, Streams = streams, Args = args ?? new object[0] };
            // Each line is one statement: unlike PowerShell, a ';' does not end a statement and a
            // statement cannot go on to the next line.
            foreach (string line in script.Split('\n'))
            {
                List<Token> tokens = Tokenize(line);
                if (tokens.Count == 0)
                {
                    continue;
                }
                if (tokens.Count > 2 && tokens[0].Kind == Kind.Variable && tokens[0].Index == null && tokens[1].Kind == Kind.Assign)
                {
                    object value;
                    if (tokens[2].Kind == Kind.Word)
                    {
                        // Only the first output object is kept, unwrapped, and no output gives
                        // null; PowerShell would store every object, as an array when there are
                        // several.
                        List<PSObject> results = RunCommand(scope, tokens.Skip(2).ToList());
                        value = results.Count == 0 ? null : PSObject.Unwrap(results[0]);
                    }
                    else
                    {
                        int position = 2;
                        value = Value(scope, tokens, ref position);
                        End(tokens, position);
                    }
                    Assign(scope, tokens[0], value);
                }
                else if (tokens[0].Kind == Kind.Word)
                {
                    output.AddRange(RunCommand(scope, tokens));
                }
                else
                {
                    throw new RuntimeException("Unsupported script statement: " + line.Trim());
                }
            }
        }

        private static List<PSObject> RunCommand(Scope scope, List<Token> tokens)
        {
            string command = tokens[0].Text;
            List<CommandArgument> arguments = new List<CommandArgument>();
            int position = 1;
            while (position < tokens.Count)
            {
                Token token = tokens[position];
                if (token.Kind != Kind.Parameter)
                {
                    arguments.Add(new CommandArgument(null, Value(scope, tokens, ref position), true));
                    continue;
                }
                position++;
                bool valueless = !token.Colon && (position == tokens.Count || tokens[position].Kind == Kind.Parameter
                    || CommandRunner.IsSwitch(scope.Runspace, command, token.Text));
                arguments.Add(valueless ? new CommandArgument(token.Text, null, false) : new CommandArgument(token.Text, Value(scope, tokens, ref position), true));
            }
            List<PSObject> output = new List<PSObject>();
            CommandRunner.Run(scope.Runspace, command, arguments, scope.Streams, output);
            return output;
        }

        /// <summary>
        /// One value: a variable, a literal, a bare word, or ( value + value ... ).
        /// </summary>
        private static object Value(Scope scope, List<Token> tokens, ref int position)
        {
            if (position >= tokens.Count)
            {
                throw new RuntimeException("A value is missing at the end of the statement.");
            }
            Token token = tokens[position++];
            switch (token.Kind)
            {
                case Kind.Variable:
                    return Read(scope, token, token.Members.Count);
                case Kind.String:
                case Kind.Word:
                    return token.Text;
                case Kind.Number:
                    return new NumberLiteral { Text = token.Text, Value = token.Value };
                case Kind.Open:
                    object value = Plain(Value(scope, tokens, ref position));
                    while (position < tokens.Count && tokens[position].Kind == Kind.Plus)
                    {
                        position++;
                        object right = Plain(Value(scope, tokens, ref position));
                        // Unlike PowerShell, which also adds numbers and arrays, the left side
                        // must be a string here; the right side is then appended as invariant
                        // text.
                        if (!(value is string))
                        {
                            throw new RuntimeException("Only strings can be added in a script.");
                        }
                        value = (string)value + Convert.ToString(right, CultureInfo.InvariantCulture);
                    }
                    if (position >= tokens.Count || tokens[position].Kind != Kind.Close)
                    {
                        throw new RuntimeException("Missing closing ')' in expression.");
                    }
                    position++;
                    return value;
                default:
                    throw new RuntimeException("Unexpected token '" + token.Text + "' in the script.");
            }
        }

        private static object Plain(object value)
        {
            value = PSObject.Unwrap(value);
            return value is NumberLiteral ? ((NumberLiteral)value).Value : value;
        }

        private static void End(List<Token> tokens, int position)
        {
            if (position < tokens.Count)
            {
                throw new RuntimeException("Unexpected token '" + tokens[position].Text + "' in the script.");
            }
        }

        /// <summary>
        /// The variable (with $args[N] past the end giving null), then the first `depth` members.
        /// </summary>
        private static object Read(Scope scope, Token token, int depth)
        {
            object value;
            if (string.Equals(token.Text, "args", StringComparison.OrdinalIgnoreCase))
            {
                value = scope.Args;
            }
            else if (string.Equals(token.Text, "false", StringComparison.OrdinalIgnoreCase))
            {
                value = false;
            }
            else
            {
                scope.Variables.TryGetValue(token.Text, out value);
            }
            if (token.Index != null)
            {
                IList list = PSObject.Unwrap(value) as IList;
                value = list != null && token.Index.Value < list.Count ? list[token.Index.Value] : null;
            }
            for (int i = 0; i < depth && value != null; i++)
            {
                PSPropertyInfo property = PSPropertyInfo.Find(PSObject.Unwrap(value), token.Members[i]);
                value = property == null ? null : property.Value;
            }
            return value;
        }

        private static void Assign(Scope scope, Token variable, object value)
        {
            value = Plain(value);
            if (variable.Members.Count == 0)
            {
                scope.Variables[variable.Text] = value;
                return;
            }
            string name = variable.Members.Last();
            object target = PSObject.Unwrap(Read(scope, variable, variable.Members.Count - 1));
            MemberInfo member = target == null ? null : PSPropertyInfo.FindMember(target.GetType(), name);
            if (member == null || (member is PropertyInfo && !((PropertyInfo)member).CanWrite))
            {
                throw new RuntimeException("The property '" + name + "' cannot be found on this object. Verify that the property exists and can be set.");
            }
            PSPropertyInfo.Set(member, target, Converter.ToMember(value, PSPropertyInfo.TypeOf(member)));
        }

        private static List<Token> Tokenize(string line)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < line.Length)
            {
                char c = line[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '$')
                {
                    Token token = new Token { Kind = Kind.Variable, Text = Identifier(line, ref i, i + 1) };
                    if (i < line.Length && line[i] == '[')
                    {
                        int close = line.IndexOf(']', i);
                        // The index must be a literal integer, where PowerShell takes any
                        // expression.
                        token.Index = int.Parse(line.Substring(i + 1, close - i - 1), CultureInfo.InvariantCulture);
                        i = close + 1;
                    }
                    while (i + 1 < line.Length && line[i] == '.' && char.IsLetter(line[i + 1]))
                    {
                        token.Members.Add(Identifier(line, ref i, i + 1));
                    }
                    tokens.Add(token);
                }
                else if (c == '"' || c == '\'')
                {
                    tokens.Add(new Token { Kind = Kind.String, Text = Quoted(line, ref i) });
                }
                else if ("()+=".IndexOf(c) >= 0)
                {
                    Kind kind = c == '(' ? Kind.Open : c == ')' ? Kind.Close : c == '+' ? Kind.Plus : Kind.Assign;
                    tokens.Add(new Token { Kind = kind, Text = c.ToString() });
                    i++;
                }
                else if (c == '-' && i + 1 < line.Length && char.IsLetter(line[i + 1]))
                {
                    Token token = new Token { Kind = Kind.Parameter, Text = Identifier(line, ref i, i + 1) };
                    if (i < line.Length && line[i] == ':')
                    {
                        token.Colon = true;
                        i++;
                    }
                    tokens.Add(token);
                }
                else
                {
                    int start = i;
                    while (i < line.Length && !char.IsWhiteSpace(line[i]) && "()".IndexOf(line[i]) < 0)
                    {
                        i++;
                    }
                    string word = line.Substring(start, i - start);
                    // Only all-digit words become numbers, as int: '1.5' or '-1' stay strings,
                    // unlike PowerShell, and digits beyond the int range make int.Parse throw
                    // rather than give a long.
                    tokens.Add(Regex.IsMatch(word, @"^\d+$") ? new Token { Kind = Kind.Number, Text = word, Value = int.Parse(word, CultureInfo.InvariantCulture) }
                        : new Token { Kind = Kind.Word, Text = word });
                }
            }
            return tokens;
        }

        private static string Identifier(string line, ref int i, int start)
        {
            i = start;
            while (i < line.Length && (char.IsLetterOrDigit(line[i]) || line[i] == '_'))
            {
                i++;
            }
            return line.Substring(start, i - start);
        }

        /// <summary>
        /// A '...' or "..." string; a doubled quote inside stands for one.
        /// </summary>
        private static string Quoted(string line, ref int i)
        {
            // Double-quoted text is kept as written: unlike PowerShell, $variables and backtick
            // escapes inside it are not expanded.
            char quote = line[i++];
            StringBuilder text = new StringBuilder();
            while (true)
            {
                if (i >= line.Length)
                {
                    throw new RuntimeException("The string is missing the terminator: " + quote);
                }
                if (line[i] == quote && (i + 1 >= line.Length || line[i + 1] != quote))
                {
                    i++;
                    return text.ToString();
                }
                if (line[i] == quote)
                {
                    i++;
                }
                text.Append(line[i++]);
            }
        }
    }
}
