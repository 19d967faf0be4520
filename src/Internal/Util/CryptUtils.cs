/*
 * Hashes a string, encoded with the given encoding, and gives the hash as lowercase hex, which is
 * safe to use as a file or folder name.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using PRILALIO.SDK.Internal.Enums;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class CryptUtils
    {
        public static string HashString(string value, HashingAlgorithm algorithm, StringEncoding encoding)
        {
            var bytes = encoding switch
            {
                StringEncoding.UTF8 => Encoding.UTF8.GetBytes(value),
                _ => throw new ArgumentOutOfRangeException(nameof(encoding))
            };
            var hash = algorithm switch
            {
                HashingAlgorithm.SHA256 => SHA256.HashData(bytes),
                _ => throw new ArgumentOutOfRangeException(nameof(algorithm))
            };
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
