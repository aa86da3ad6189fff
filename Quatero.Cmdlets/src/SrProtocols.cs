/*
 * Gives the protocol choices fixed int values, with UNKNOWN at 0 and ALL at 4.
 */
namespace Quatero.Cmdlets
{
    public enum SrProtocols : int {
        UNKNOWN = 0,
        NFS = 1,
        ISCSI = 2,
        FCP = 3,
        ALL = 4,
    }
}
