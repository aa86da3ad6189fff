// Stands in for PowerShell: error, progress and credential records.
using System.Net;
using System.Security;

namespace System.Management.Automation
{
    public class ErrorRecord
    {
        /// <summary>
        /// Only the exception is kept; PowerShell also keeps the error id, category and target.
        /// </summary>
        public ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        /// <summary>Nothing in the program sets error details, so this stays null.</summary>
        public ErrorDetails ErrorDetails { get; }

        public override string ToString()
        {
            return Exception.Message;
        }
    }

    public class ErrorDetails
    {
    }

    public class RuntimeException : Exception
    {
        private readonly ErrorRecord errorRecord;

        public RuntimeException(string message) : base(message)
        {
        }

        /// <summary>
        /// The engine's form: the record's exception is the one that stopped the command.
        /// </summary>
        internal RuntimeException(ErrorRecord errorRecord) : base(errorRecord.ToString(), errorRecord.Exception)
        {
            this.errorRecord = errorRecord;
        }

        public ErrorRecord ErrorRecord
        {
            get { return errorRecord ?? new ErrorRecord(this, null, ErrorCategory.NotSpecified, null); }
        }
    }

    public class ProgressRecord
    {
        public ProgressRecord(int activityId, string activity, string statusDescription)
        {
            StatusDescription = statusDescription;
        }

        public string StatusDescription { get; }
    }

    public sealed class PSCredential
    {
        public PSCredential(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public SecureString Password { get; }

        public NetworkCredential GetNetworkCredential()
        {
            return new NetworkCredential(UserName, Password);
        }
    }
}
