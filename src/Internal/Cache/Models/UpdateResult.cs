/*
 * Pairs a file IO status with the state after an update.
 */
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Cache.Models
{
    internal class UpdateResult<T>
    {
        public FileIOStatus Status { get; set; }
        public T NewState { get; set; }
    }
}
