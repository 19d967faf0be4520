/*
 * Read-only storage capacity, as free and total byte counts in 64-bit values.
 */
namespace PRILALIO.SDK.Contracts.Service.Generic
{
    public interface IStorageInformation
    {
        long AvailableFreeBytes { get; }
        long TotalBytes { get; }
    }
}
