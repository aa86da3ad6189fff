// Stands in for PowerShell: the attributes, enums and verb names that cmdlets are declared with.
namespace System.Management.Automation
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CmdletAttribute : Attribute
    {
        public CmdletAttribute(string verbName, string nounName)
        {
            VerbName = verbName;
            NounName = nounName;
        }

        public string VerbName { get; }
        public string NounName { get; }
        public bool SupportsShouldProcess { get; set; }
        public ConfirmImpact ConfirmImpact { get; set; }
        public string DefaultParameterSetName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class ParameterAttribute : Attribute
    {
        internal const string AllParameterSets = "__AllParameterSets";

        public bool Mandatory { get; set; }
        public int Position { get; set; } = int.MinValue;
        public string ParameterSetName { get; set; } = AllParameterSets;
        public bool ValueFromPipeline { get; set; }
        public bool ValueFromPipelineByPropertyName { get; set; }
        public string HelpMessage { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AliasAttribute : Attribute
    {
        public AliasAttribute(params string[] aliasNames)
        {
            AliasNames = aliasNames;
        }

        public string[] AliasNames { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class OutputTypeAttribute : Attribute
    {
        /// <summary>
        /// The type names passed in are discarded, and the stub keeps no Type property, unlike
        /// PowerShell's OutputTypeAttribute, which stores the declared output types.
        /// </summary>
        public OutputTypeAttribute(params string[] type)
        {
        }
    }

    public struct SwitchParameter
    {
        private readonly bool isPresent;

        public SwitchParameter(bool isPresent)
        {
            this.isPresent = isPresent;
        }

        public bool IsPresent
        {
            get { return isPresent; }
        }

        public bool ToBool()
        {
            return isPresent;
        }

        public static implicit operator bool(SwitchParameter switchParameter)
        {
            return switchParameter.isPresent;
        }
    }

    public enum ConfirmImpact
    {
        Low = 1,
        Medium = 2,
        High = 3
    }

    public enum ErrorCategory
    {
        NotSpecified = 0,
        InvalidArgument = 5,
        InvalidOperation = 7
    }

    public static class VerbsCommon
    {
        public const string New = "New";
        public const string Remove = "Remove";
        public const string Set = "Set";
    }

    public static class VerbsLifecycle
    {
        public const string Invoke = "Invoke";
    }
}
