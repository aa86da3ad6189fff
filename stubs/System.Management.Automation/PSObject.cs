// Stands in for PowerShell: PSObject, the wrapper of every object a command writes, with its properties and methods.
using System.Linq;
using System.Reflection;

namespace System.Management.Automation
{
    public class PSObject
    {
        /// <summary>
        /// A null object is accepted here, unlike PowerShell, which throws on null.
        /// </summary>
        internal PSObject(object obj)
        {
            BaseObject = obj;
            // Only public instance properties and fields are found, by reflection; PowerShell also
            // adds extended and note members.
            Properties = new PSMemberInfoCollection<PSPropertyInfo>(name => PSPropertyInfo.Find(obj, name));
            Methods = new PSMemberInfoCollection<PSMethodInfo>(name => PSMethodInfo.Find(obj, name));
        }

        public object BaseObject { get; }
        public PSMemberInfoCollection<PSPropertyInfo> Properties { get; }
        public PSMemberInfoCollection<PSMethodInfo> Methods { get; }

        public override string ToString()
        {
            return BaseObject == null ? string.Empty : BaseObject.ToString();
        }

        internal static PSObject AsPSObject(object obj)
        {
            return obj as PSObject ?? new PSObject(obj);
        }

        internal static object Unwrap(object obj)
        {
            PSObject psObject = obj as PSObject;
            return psObject == null ? obj : psObject.BaseObject;
        }
    }

    public class PSMemberInfoCollection<T> where T : class
    {
        private readonly Func<string, T> find;

        internal PSMemberInfoCollection(Func<string, T> find)
        {
            this.find = find;
        }

        /// <summary>
        /// The member of that name in any case, or null when the object has none.
        /// </summary>
        public T this[string name]
        {
            get { return find(name); }
        }
    }

    public abstract class PSMemberInfo
    {
        /// <summary>
        /// Read-only here; PowerShell's member Value can also be set.
        /// </summary>
        public abstract object Value { get; }
    }

    public class PSPropertyInfo : PSMemberInfo
    {
        private readonly object obj;
        private readonly MemberInfo member;

        private PSPropertyInfo(object obj, MemberInfo member)
        {
            this.obj = obj;
            this.member = member;
        }

        /// <summary>
        /// The raw .NET value of the property (or public field).
        /// </summary>
        public override object Value
        {
            get { return member is PropertyInfo ? ((PropertyInfo)member).GetValue(obj, null) : ((FieldInfo)member).GetValue(obj); }
        }

        internal static Type TypeOf(MemberInfo member)
        {
            return member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
        }

        internal static void Set(MemberInfo member, object obj, object value)
        {
            if (member is PropertyInfo)
            {
                ((PropertyInfo)member).SetValue(obj, value, null);
            }
            else
            {
                ((FieldInfo)member).SetValue(obj, value);
            }
        }

        internal static PSPropertyInfo Find(object obj, string name)
        {
            MemberInfo member = obj == null ? null : FindMember(obj.GetType(), name);
            return member == null ? null : new PSPropertyInfo(obj, member);
        }

        internal static MemberInfo FindMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            return (MemberInfo)type.GetProperties(flags).FirstOrDefault(p => p.GetIndexParameters().Length == 0 && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? type.GetField(name, flags);
        }
    }

    public class PSMethodInfo
    {
        private readonly object obj;
        private readonly string name;

        private PSMethodInfo(object obj, string name)
        {
            this.obj = obj;
            this.name = name;
        }

        public object Invoke(params object[] arguments)
        {
            // Picks the first public instance method whose name and argument count match, with no
            // argument conversion as PowerShell does; no match throws InvalidOperationException.
            MethodInfo method = obj.GetType().GetMethods().First(m => !m.IsStatic && m.GetParameters().Length == arguments.Length
                && string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
            return method.Invoke(obj, arguments);
        }

        internal static PSMethodInfo Find(object obj, string name)
        {
            return obj != null && obj.GetType().GetMethods().Any(m => !m.IsStatic && string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase))
                ? new PSMethodInfo(obj, name) : null;
        }
    }
}
