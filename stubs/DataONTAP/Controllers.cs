// Stands in for the storage vendor's PowerShell toolkit: the controller connection types, their exceptions and helpers.
using System;
using System.Globalization;
using System.Net;
using System.Security;
using System.Text.RegularExpressions;

namespace NetApp.Ontapi
{
    /// <summary>
    /// How a connection reaches its controller. CLUSTER and ZAPI_ONTAPCLUSTER are one value (callers
    /// compare with either); with this order Mono names that value CLUSTER.
    /// </summary>
    public enum ConnectionType
    {
        PFILER,
        VFILER_DIRECT,
        VFILER_TUNNEL,
        CLUSTER,
        ZAPI_ONTAPCLUSTER = CLUSTER,
        VSERVER_DIRECT,
        VSERVER_TUNNEL
    }

    /// <summary>The two levels the program logs at, with the numbers the controller gives them.</summary>
    public enum EmsSeverity
    {
        warning = 4,
        notice = 5
    }

    [Serializable]
    public abstract class AbstractController
    {
        public abstract ConnectionType GetConnectionType();

        public object GetMemberwiseClone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// A connection to a lab controller: the address it was made to, the login and the version the
    /// controller reported. The password is kept as text so that the object can be serialized.
    /// </summary>
    [Serializable]
    public abstract class NaServer : AbstractController
    {
        private string userName;
        private string password;

        internal NaServer(string name, IPAddress address, string userName, string password)
        {
            Name = name;
            Address = address;
            this.userName = userName;
            this.password = password;
        }

        public string Name { get; set; }
        public IPAddress Address { get; set; }
        public string Version { get; set; }
        public int TimeoutMsec { get; set; }
        public int OntapiMajorVersion { get; set; }
        public int OntapiMinorVersion { get; set; }

        /// <summary>Made to an address of a vfiler or vserver itself, not through its controller.</summary>
        internal bool Direct { get; set; }

        public NetworkCredential Credentials
        {
            get { return new NetworkCredential(userName, password); }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class NaAuthException : Exception
    {
        public NaAuthException(string message) : base(message)
        {
        }
    }

    public class NaApiFailedException : Exception
    {
        public NaApiFailedException(string message, int? errno = null) : base(message)
        {
            this.errno = errno;
        }

        public int? errno { get; }
    }
}

namespace NetApp.Ontapi.Filer
{
    /// <summary>A 7-mode controller; with Vfiler set, calls go through it to that vfiler.</summary>
    [Serializable]
    public class NaController : NaServer
    {
        internal NaController(string name, IPAddress address, string userName, string password)
            : base(name, address, userName, password)
        {
        }

        public string Vfiler { get; set; }

        public override ConnectionType GetConnectionType()
        {
            return Direct ? ConnectionType.VFILER_DIRECT
                : String.IsNullOrEmpty(Vfiler) ? ConnectionType.PFILER : ConnectionType.VFILER_TUNNEL;
        }
    }
}

namespace NetApp.Ontapi.Filer.C
{
    /// <summary>A cluster; with Vserver set, calls go through it to that vserver.</summary>
    [Serializable]
    public class NcController : NaServer
    {
        internal NcController(string name, IPAddress address, string userName, string password)
            : base(name, address, userName, password)
        {
        }

        public string Vserver { get; set; }

        public override ConnectionType GetConnectionType()
        {
            return Direct ? ConnectionType.VSERVER_DIRECT
                : String.IsNullOrEmpty(Vserver) ? ConnectionType.CLUSTER : ConnectionType.VSERVER_TUNNEL;
        }
    }
}

namespace DataONTAP.PowerShell.SDK
{
    public static class NaControllerCmdletUtils
    {
        private static readonly Regex DataSize = new Regex(@"^\s*(\d+(?:\.\d+)?)\s*([kmgtp]?)b?\s*$", RegexOptions.IgnoreCase);

        /// <summary>A size such as 1073741824, 500m, 20g or 1.5TB in bytes.</summary>
        public static long ParseDataSize(string size)
        {
            Match match = DataSize.Match(size ?? "");
            if (!match.Success)
            {
                throw new FormatException("Invalid data size: " + size);
            }
            string unit = match.Groups[2].Value.ToLowerInvariant();
            int power = unit.Length == 0 ? 0 : "kmgtp".IndexOf(unit) + 1;
            return (long)(decimal.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) * (decimal)Math.Pow(1024, power));
        }

        /// <summary>As ParseDataSize, with the fallback for an empty or unreadable size.</summary>
        public static long ParseDataSize(string size, long defaultValue)
        {
            try
            {
                return ParseDataSize(size);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }
    }
}
