using System;
using System.Text;

namespace AlbeZo.data
{
    /// <summary>
    /// 
    /// Models the connection information that will be used to connect to a NetApp controller
    /// 
    /// </summary>
    [Serializable]
    public class ElsatraConnectionInfo : ElsatraObject
    {
        /// <summary>
        /// IP address to which we can connect with the controller
        /// </summary>
        public String ConnectIpAddress { get; set; }

        /// <summary>
        /// user name to connect with 
        /// </summary>
        public String ConnectUserName { get; private set; }

        /// <summary>
        /// password to connect with
        /// </summary>
        public String ConnectPassword { get; private set; }

        /// <summary>
        /// port to connect on
        /// </summary>
        public int ConnectPort { get; private set; }

        /// <summary>
        /// use SSL to connect to the controller?
        /// </summary>
        public Boolean IsConnectSSL { get; private set; }

        /// <summary>
        /// connection timeout
        /// </summary>
        public int ConnectTimeoutMSec { get; private set; }

		/// <summary>
		/// The explicit values 1 and 4 are part of the enum. Changing them changes serialized data
		/// and GetHashCode results.
		/// </summary>
		public enum ServerTypes
		{
			STORAGE_CONTROLLER = 1,
			OPERATIONS_MANAGER = 4
		};

		/// <summary>
		/// No member in the shown code ever assigns this field, so every instance reports
		/// STORAGE_CONTROLLER.
		/// </summary>
		private ServerTypes serverType = ServerTypes.STORAGE_CONTROLLER;
		public ServerTypes ServerType
		{
			get
			{
				return (serverType);
			}
		}

		private object psObject;
		public object PSObject
		{
			get
			{
				return (psObject);
			}
			set
			{
				psObject = value;
			}
		}

		public ElsatraConnectionInfo()
		{
			// The default timeout is 60000 ms (60 s), the same value the address only and five
			// argument constructors use.
			ConnectTimeoutMSec = 60000;
		}
		
		/**
		 * Constructor to use in 'remote' controller object creation
		 */ 
		public ElsatraConnectionInfo(ElsatraController controller) : this(controller.ConnectionInfo)
		{
		}

		/// <summary>
		/// The copy takes the address, credentials, port, SSL flag and timeout, but not PSObject.
		/// The copy starts with no PowerShell connection object. Passing null throws
		/// NullReferenceException.
		/// </summary>
		public ElsatraConnectionInfo(ElsatraConnectionInfo connectionInfo) 
			: this(
				connectionInfo.ConnectIpAddress, 
				connectionInfo.ConnectUserName,
				connectionInfo.ConnectPassword,
				connectionInfo.ConnectPort,
				connectionInfo.IsConnectSSL,
				connectionInfo.ConnectTimeoutMSec)
        {
        }

        public ElsatraConnectionInfo(string ipAddress) : this(ipAddress, null,null,0, false, 60000) 
		{
        }

        /// <summary>
        /// The five argument constructor also sets the 60000 ms timeout. The six argument overload
        /// then overwrites it.
        /// </summary>
        public ElsatraConnectionInfo(string ipAddress, string userName, string password, int port, bool ssl)
        {
            ConnectIpAddress = ipAddress;
            ConnectUserName = userName;
            ConnectPassword = password;
            ConnectPort = port;
            IsConnectSSL = ssl;
			ConnectTimeoutMSec = 60000;
        }

        public ElsatraConnectionInfo(string ipAddress, string userName, string password, int port, bool ssl, int timeoutMSec) : this(ipAddress,userName,password,port,ssl)
        {
            ConnectTimeoutMSec = timeoutMSec;
        }

		/// <summary>
		/// This is used when passing around a powershell object, which is needed to get DataONTAP PS3.1+ to support file export rules in NetApp 8.1
		/// </summary>
		public ElsatraConnectionInfo(Object PSObject)
		{
			// This path leaves the address and credentials null, the port 0 and the timeout 0. The
			// timeout is not the 60000 default set by the other constructors.
			this.PSObject = PSObject;
		}

        /// <summary>
        /// The password is left out of ToString so it never reaches logs through this method.
        /// </summary>
        public override String ToString()
        {
            StringBuilder b = new StringBuilder();
            
			b.Append("ElsatraConnectionInfo[");
            b.Append("connectIpAddress=").Append(ConnectIpAddress);
			b.Append(", ");
            b.Append("connectUserName=").Append(ConnectUserName);
            b.Append(", ");
            b.Append("connectPort=").Append(ConnectPort);
            b.Append(", ");
            b.Append("connectSSL=").Append(IsConnectSSL);
            b.Append(", ");
            b.Append("serverType=").Append(serverType);
            b.Append("]");

            return (b.ToString());
        }

        public override Boolean Equals(object obj)
        {
            return ((obj is ElsatraConnectionInfo) && this == (ElsatraConnectionInfo)obj);
        }

        public override int GetHashCode()
        {
            // The password, timeout and PSObject are not hashed, matching operator ==. Two
            // connections that differ only in password are therefore equal.
            int hash = 17;

            if (ConnectIpAddress != null)
            {
                hash = (hash * 23) + ConnectIpAddress.GetHashCode();
            }

            if (ConnectUserName != null)
            {
                hash = (hash * 23) + ConnectUserName.GetHashCode();
            }

            hash = (hash * 23) + ConnectPort.GetHashCode();

            hash = (hash * 23) + (IsConnectSSL ? 1 : 0);

            hash = (hash * 23) + serverType.GetHashCode();

            return (hash);
        }

        public static Boolean operator ==(ElsatraConnectionInfo x, ElsatraConnectionInfo y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return (true);
            }

            if (((object)x == null) || ((object)y == null))
            {
                return (false);
            }

            return (x.ConnectIpAddress == y.ConnectIpAddress && x.ConnectUserName == y.ConnectUserName && x.ConnectPort == y.ConnectPort && x.IsConnectSSL == y.IsConnectSSL && x.serverType == y.serverType);
        }

        public static Boolean operator !=(ElsatraConnectionInfo x, ElsatraConnectionInfo y)
        {
            return (!(x == y));
        }
	}
}
