// Stands in for the hypervisor SDK: the error a call of the pool fails with.
using System;
using System.Collections.Generic;
using System.Linq;

namespace XenAPI
{
    public class Failure : Exception
    {
        internal Failure(params string[] errorDescription)
            : base(MessageOf(errorDescription))
        {
            ErrorDescription = new List<string>(errorDescription);
        }

        public List<string> ErrorDescription { get; }

        private static string MessageOf(string[] errorDescription)
        {
            string details = String.Join(" ", errorDescription.Where(s => !String.IsNullOrEmpty(s)));
            switch (errorDescription[0])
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
