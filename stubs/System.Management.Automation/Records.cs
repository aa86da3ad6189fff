// Stands in for PowerShell: error, progress, credential and module records.
using System.Net;
using System.Security;

namespace System.Management.Automation
{
    public class ErrorRecord
    {
        public ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject)
        {
            Exception = exception;
            FullyQualifiedErrorId = errorId;
            Category = errorCategory;
            TargetObject = targetObject;
        }

        public Exception Exception { get; }
        public string FullyQualifiedErrorId { get; }
        public ErrorCategory Category { get; }
        public object TargetObject { get; }
        public ErrorDetails ErrorDetails { get; set; }

        public override string ToString()
        {
            return Exception == null ? FullyQualifiedErrorId : Exception.Message;
        }
    }

    public class ErrorDetails
    {
        public ErrorDetails(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public override string ToString()
        {
            return Message;
        }
    }

    [Serializable]
    public class RuntimeException : Exception
    {
        private readonly ErrorRecord errorRecord;

        public RuntimeException()
        {
        }

        public RuntimeException(string message) : base(message)
        {
        }

        public RuntimeException(string message, Exception innerException) : base(message, innerException)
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
            get { return errorRecord ?? new ErrorRecord(InnerException ?? this, GetType().Name, ErrorCategory.NotSpecified, null); }
        }
    }

    public class ProgressRecord
    {
        public ProgressRecord(int activityId, string activity, string statusDescription)
        {
            ActivityId = activityId;
            Activity = activity;
            StatusDescription = statusDescription;
        }

        public int ActivityId { get; }
        public string Activity { get; set; }
        public string StatusDescription { get; set; }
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

    public sealed class PSModuleInfo
    {
        internal PSModuleInfo()
        {
        }

        public string Description { get; set; }
    }
}
