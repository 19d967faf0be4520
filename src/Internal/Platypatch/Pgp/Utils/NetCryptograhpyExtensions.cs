/*
 * Connects parsed PGP data to .NET cryptography. GetRSA builds an RSA instance from a key packet's
 * modulus and exponent, and GetHashAlgorithmName maps the PGP hash id to the name VerifyData
 * expects.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Packets;
using System;
using System.Security.Cryptography;
using HashAlgorithm = PRILALIO.SDK.Internal.Platypatch.Pgp.Enums.HashAlgorithm;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Utils
{
    static class NetCryptograhpyExtensions
    {
        public static RSA GetRSA(this PublicKeyPacket packet)
        {
            // Each call creates a new RSA object that holds only public parameters, which is
            // enough for VerifyData.
            RSA rsa = RSA.Create();
            rsa.ImportParameters(packet.RsaParameters);

            return rsa;
        }

        public static HashAlgorithmName GetHashAlgorithmName(this HashAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case HashAlgorithm.SHA256:
                    return HashAlgorithmName.SHA256;
                case HashAlgorithm.SHA1:
                    return HashAlgorithmName.SHA1;
                case HashAlgorithm.MD5:
                    return HashAlgorithmName.MD5;
                case HashAlgorithm.SHA512:
                    return HashAlgorithmName.SHA512;
                // Other hash ids throw, so a signature that uses them fails validation with an
                // exception rather than false.
                default:
                    throw new NotImplementedException($"Hash algorithm {algorithm} not supported");
            }
        }
    }
}
