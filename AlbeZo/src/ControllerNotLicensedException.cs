/*
 * Exception whose message names the service the controller is not licensed for.
 */
namespace AlbeZo
{
    using System;

    public class ControllerNotLicensedException : Exception
    {
        public ControllerNotLicensedException(String service) :
            base("Controller not licensed for service: " + service)
        {
        }
    }
}
