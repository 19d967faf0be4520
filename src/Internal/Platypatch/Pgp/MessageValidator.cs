/*
 * Verifies PGP RSA signatures against keys held in a KeyRing. A detached binary-document signature
 * is checked over the data plus the version 4 trailer. A key is checked by rebuilding the
 * certification input from its key packet and user id, then testing the first signature issued by
 * another key. Both paths look up the signer in the ring, throwing if it is absent, left-pad the
 * signature to the modulus length and call RSA.VerifyData with PKCS#1 v1.5 padding. Unsupported
 * input throws rather than returning false.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Packets;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp
{
    [Preserve]
    public class MessageValidator : IMessageValidator
    {
        public bool IsValid(PgpSignatureMessage message, byte[] data, KeyRing keyRing)
        {
            // Only the first signature packet is checked, and only binary-document signatures
            // pass; a missing signature packet throws with an empty type in the text.
            var sigPacket = message.Packets.OfType<SignaturePacket>().FirstOrDefault();
            if (sigPacket == null || sigPacket.SignatureType != Enums.SignatureType.SignatureOfBinaryDocument)
            {
                throw new Exception($"Unsupported signature type {sigPacket?.SignatureType}");
            }

            // SignedBy selects both the keyring entry and the key packet inside it, so the
            // verifying key can be a subkey; First throws if no packet matches.
            var publicKey = FindInKeyring(message.SignedBy, keyRing).Packets.OfType<PublicKeyPacket>().First(p => p.KeyId == message.SignedBy);

            var rsa = publicKey.GetRSA();

            List<byte> signedData = data.ToList();

            // Other signature versions hash the data alone, with no trailer.
            if (sigPacket.Version == 4) { AddV4Trailer(sigPacket, signedData); }

            var verifyresult = rsa.VerifyData(signedData.ToArray(), Padded(sigPacket.Signature[0].RawValue, rsa), sigPacket.HashAlgorithm.GetHashAlgorithmName(), RSASignaturePadding.Pkcs1);

            return verifyresult;
        }

        public bool IsValid(PgpKeyMessage message, KeyRing keyRing)
        {
            // find the signaturer packet (select the first one, where key id does not match the signed packet itself)
            string selfKeyid = message.KeyId;
            // Self-signatures are skipped, so the key must be certified by another key already in
            // the ring.
            var signaturePacket = message.Packets.OfType<SignaturePacket>().FirstOrDefault(p => p.IssuerKey != selfKeyid);

            if (signaturePacket == null)
            {
                throw new Exception($"The key with id {selfKeyid} does not have a signature, unable to validate the signature since it is not signed.");
            }

            var publicKey = FindInKeyring(signaturePacket.IssuerKey, keyRing);

            switch (signaturePacket.SignatureType)
            {
                // certifications of a user id and public key packet
                case Enums.SignatureType sig when (
                    sig == Enums.SignatureType.GenericCertificationOfUserIdAndPublicKeyPacket ||
                    sig == Enums.SignatureType.PersonalCertificationOfUserIdAndPublicKeyPacket ||
                    sig == Enums.SignatureType.PositiveCertificationOfUserIdAndPublicKeyPacket):
                    {
                        var primaryKey = message.Packets.OfType<PublicKeyPacket>().First();
                        var primaryKeyId = message.Packets.OfType<UserIdPacket>().First();

                        // Example: a 269-byte key body starts the input with 0x99 0x01 0x0D; the
                        // user id part follows as 0xB4 and a four-octet length.
                        List<byte> hashedData = new List<byte> { 0x99 };
                        hashedData.Add((byte)((primaryKey.Length >> 8) & 0xFF));
                        hashedData.Add((byte)(primaryKey.Length & 0xFF));
                        hashedData.AddRange(primaryKey.Body);

                        if (signaturePacket.Version == 4)
                        {
                            hashedData.Add(0xB4);
                            hashedData.Add((byte)((primaryKeyId.Length >> 24) & 0xFF));
                            hashedData.Add((byte)((primaryKeyId.Length >> 16) & 0xFF));
                            hashedData.Add((byte)((primaryKeyId.Length >> 8) & 0xFF));
                            hashedData.Add((byte)((primaryKeyId.Length) & 0xFF));

                            hashedData.AddRange(primaryKeyId.Body);

                            AddV4Trailer(signaturePacket, hashedData);
                        }
                        else
                        {
                            throw new NotImplementedException("Version 3 signatures not supported....yet");
                        }

                        // Verification uses the issuer's packet whose KeyId equals the signature's
                        // issuer id, which may be a subkey.
                        var rsa = publicKey.Packets.OfType<PublicKeyPacket>().First(p => p.KeyId == signaturePacket.IssuerKey).GetRSA();

                        var hashAlg = signaturePacket.HashAlgorithm.GetHashAlgorithmName();

                        var verifyresult = rsa.VerifyData(hashedData.ToArray(), Padded(signaturePacket.Signature[0].RawValue, rsa), hashAlg, RSASignaturePadding.Pkcs1);

                        return verifyresult;
                    }
                default:
                    throw new NotImplementedException($"Unsupported signature type {signaturePacket.SignatureType}");
            }
        }

        void AddV4Trailer(SignaturePacket signature, List<byte> hashedData)
        {
            // The first HashedLength bytes of the signature body are hashed, then 0x04 0xFF and
            // that count as four big-endian octets, so a count of 6 adds 04 FF 00 00 00 06.
            hashedData.AddRange(signature.Body.Take((int)signature.HashedLength));
            hashedData.Add(0x4);
            hashedData.Add(0xff);
            hashedData.Add((byte)((signature.HashedLength >> 24) & 0xFF));
            hashedData.Add((byte)((signature.HashedLength >> 16) & 0xFF));
            hashedData.Add((byte)((signature.HashedLength >> 8) & 0xFF));
            hashedData.Add((byte)((signature.HashedLength) & 0xFF));
        }

        // The MPI drops the signature's leading zero bytes; RSA takes it as long as the modulus.
        byte[] Padded(byte[] signature, RSA rsa)
        {
            // Example: a 2048-bit key needs (2048 + 7) / 8 = 256 bytes, so a 255-byte signature
            // gets one leading zero; a longer signature is left as it is.
            var padded = new byte[Math.Max(signature.Length, (rsa.KeySize + 7) / 8)];
            signature.CopyTo(padded, padded.Length - signature.Length);
            return padded;
        }

        PgpKeyMessage FindInKeyring(string keyId, KeyRing keyRing)
        {
            var key = keyRing[keyId];

            if (key == null)
            {
                throw new Exception($"Message was signed with key {keyId} that is not in keyring, can't validate");
            }

            return key;
        }
    }
}
