/*
 * Internal log levels with fixed, non-contiguous values: 2, 3, 6 and 7.
 */
namespace Quatero.Cmdlets.data
{
    internal enum EmsLogLevel : int {
        FATAL = 2,
        ERROR = 3,
        INFO = 6,
        DEBUG = 7,
    }
}
