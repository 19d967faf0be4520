/*
 * Outcome of a try to take an AsyncReaderWriterLock: taken, held by a writer, or held by readers.
 */
namespace PRILALIO.SDK.Internal.Util
{
    public enum AquireLockStatus
    {
        Success,
        WriteFail,
        ReadFail
    }
}
