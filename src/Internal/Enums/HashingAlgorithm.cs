/*
 * Hash functions that CryptUtils.HashString computes.
 */
namespace PRILALIO.SDK.Internal.Enums
{
    internal enum HashingAlgorithm
    {
        SHA256
    }
}
