/*
 * Plain settable holder of free and total byte counts, exposed through IStorageInformation.
 */
using PRILALIO.SDK.Contracts.Service.Generic;

namespace PRILALIO.SDK.Internal.Service.Generic
{
    internal class StorageInformation : IStorageInformation
    {
        public long AvailableFreeBytes { get; set; }
        public long TotalBytes { get; set; }
    }
}
