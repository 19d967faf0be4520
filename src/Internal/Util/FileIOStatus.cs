/*
 * Outcome of a disk call; FileIO sets ErrorCode and Message only on failure.
 */
using PRILALIO.SDK.Internal.Enums;

namespace PRILALIO.SDK.Internal.Util
{
    internal class FileIOStatus
    {
        public bool Success { get; set; }

        public DiskIOError ErrorCode { get; set; }

        public string Message { get; set; }
    }
}
