/*
 * Gives the five dedupe operations fixed int values, from 0 to 4.
 */
namespace Quatero.Cmdlets
{
    public enum DedupeActions : int {
        ENABLE = 0,
        DISABLE = 1,
        START = 2,
        STOP = 3,
        SCAN = 4,
    }
}
