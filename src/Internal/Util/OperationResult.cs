/*
 * Pairs a FileIOStatus with the value an operation produced, if any.
 */
using System.Collections.Concurrent;

namespace PRILALIO.SDK.Internal.Util
{
    internal class OperationResult<T>
    {
        public FileIOStatus Status { get; set; }

        public T Result { get; set; }
    }
}
