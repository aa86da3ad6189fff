// Stands in for the hypervisor SDK: the error a call of the pool fails with.
using System;
using System.Collections.Generic;

namespace XenAPI
{
    public class Failure : Exception
    {
        public Failure(List<string> errorDescription)
            : base(MessageOf(errorDescription))
        {
            ErrorDescription = errorDescription;
        }

        internal Failure(params string[] errorDescription)
            : this(new List<string>(errorDescription))
        {
        }

        public List<string> ErrorDescription { get; private set; }

        private static string MessageOf(List<string> errorDescription)
        {
            string details = String.Join(" ", errorDescription.FindAll(s => !String.IsNullOrEmpty(s)));
            switch (errorDescription.Count > 0 ? errorDescription[0] : null)
            {
                case "HANDLE_INVALID":
                    return "Object has been deleted. " + details;
                case "SESSION_INVALID":
                    return "Your session has expired or is not known to the pool. " + details;
                default:
                    return details;
            }
        }
    }
}
