/*
 * Kinds of disk operation failure, such as a missing file or a full disk.
 */
namespace PRILALIO.SDK.Internal.Enums
{
    public enum DiskIOError
    {
        IOError,
        OutOfSpace,
        NotAllowed,
        FileNotFound,
        Error,
        MaximumFileSizeReached
    }
}
