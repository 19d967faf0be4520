/*
 * Text encodings that CryptUtils.HashString turns a string into bytes with.
 */
namespace PRILALIO.SDK.Internal.Enums
{
    internal enum StringEncoding
    {
        UTF8
    }
}
