/*
 * Decodes a version 4 RSA public key packet body into creation time, algorithm, modulus and
 * exponent, and derives the key's fingerprint and key id. Parsing runs inside the base
 * constructor, so IsSubKey is set only after these fields are filled. Other versions and non-RSA
 * algorithms throw NotImplementedException, which stops the whole armour parse.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets
{
    public class PublicKeyPacket : Packet
    {
        public int Version { get; private set; }
        public DateTime TimeCreated { get; private set; }
        public PublicKeyEncryptionAlgorithm EncryptionAlgorithm { get; private set; }
        public RSAParameters RsaParameters { get; private set; }
        public bool IsSubKey { get; }
        public string KeyId { get; private set; }
        public string Fingerprint { get; private set; }

        public PublicKeyPacket(TagType type, uint length, byte[] body, bool isSubkey) : base(type, length, body)
        {
            IsSubKey = isSubkey;
        }

        protected override void ParseInternal(BinaryReader reader)
        {
            Version = reader.ReadByte();

            if (Version == 4)
            {
                // Four big-endian octets of seconds since the Unix epoch come first, then one
                // algorithm octet.
                TimeCreated = reader.ReadDateTime();
                EncryptionAlgorithm = (PublicKeyEncryptionAlgorithm)reader.ReadByte();

                if (EncryptionAlgorithm == PublicKeyEncryptionAlgorithm.RSASignOnly
                    || EncryptionAlgorithm == PublicKeyEncryptionAlgorithm.RSAEncryptOnly
                    || EncryptionAlgorithm == PublicKeyEncryptionAlgorithm.RSAEncryptOrSign)
                {
                    // The modulus comes first, then the public exponent; their raw bytes go into
                    // RSAParameters, which GetRSA later imports for verification.
                    var mod = reader.ReadMultiPrecisionInteger();
                    var exp = reader.ReadMultiPrecisionInteger();

                    RsaParameters = new RSAParameters
                    {
                        Modulus = mod.RawValue,
                        Exponent = exp.RawValue
                    };

                    // hash from rfc4880 (not sure where this came from but it validates)
                    var hashedData = new List<byte> { 0x99 };
                    // The base constructor set Length and Body before this runs; the length goes
                    // in as two big-endian octets, so a 397-byte body gives 0x01 0x8D.
                    hashedData.Add((byte)((this.Length >> 8) & 0xFF));
                    hashedData.Add((byte)(this.Length & 0xFF));
                    hashedData.AddRange(this.Body);
                    var newhash = System.Security.Cryptography.SHA1.Create().ComputeHash(hashedData.ToArray());

                    // extract the key id from the hash
                    var keyidbytes = newhash.Skip(newhash.Length - 8).ToArray();

                    // SHA-1 gives 20 bytes, so the fingerprint is 40 uppercase hex digits and the
                    // key id is its last 8 bytes as 16 digits, the same form IssuerSubPacket
                    // produces.
                    Fingerprint = BitConverter.ToString(newhash).Replace("-", "");
                    KeyId = BitConverter.ToString(keyidbytes).Replace("-", "");
                    return;
                }
                else
                {
                    throw new NotImplementedException("Only RSA is supported at this time");
                }
            }
            else
            {
                throw new NotImplementedException($"Version {Version} is not supported");
            }
        }
    }
}
