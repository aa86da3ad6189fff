/*
 * Internal numeric error codes, numbered 1001 to 1012 in sequence, plus SCSI_ID_UNAVAILABLE at
 * 1145.
 */
namespace Quatero.Cmdlets.util
{
    internal enum ErrorCodes : int {
        /// <summary>
        /// ControllerAddCmdletEx passes this code through getCode() when a hostname cannot be
        /// resolved to an IP.
        /// </summary>
        NO_MATCHING_IP = 1001,
        NO_EXPORTS_FOUND = 1002,
        NFS_MOUNT_ERROR = 1003,
        ZAPI_FAILED = 1004,
        CLONE_POWERED_ON_VM_ERROR = 1005,
        NO_CLONES_SPECIFIED = 1006,
        INVALID_SR_ERROR = 1007,
        NO_GOLD_VOLUME_SPECIFIED = 1008,
        NO_SR_NAMES_SPECIFIED = 1009,
        COULD_NOT_FIND_VOLUME_NAME = 1010,
        INVALID_FILE_LOCATION = 1011,
        SOURCE_VOLUME_COULD_NOT_BE_DETERMINED = 1012,
        SCSI_ID_UNAVAILABLE = 1145,
    }
}
