/*
 * Parses the body of a PGP signature packet. Version 3 stops after the version byte. Version 4
 * reads the type, algorithm and hash bytes, then the hashed and unhashed subpacket areas, two
 * further bytes, and the RSA signature values. ProcessSubpackets turns each area into typed
 * subpackets. The issuer key ID is then taken from the hashed area first and the unhashed area
 * second. Any other version, or a non-RSA key algorithm, throws.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Models;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets
{
    public class SignaturePacket : Packet
    {
        public SignaturePacket(TagType type, uint length, byte[] body) : base(type, length, body) { }

        public int Version { get; private set; }
        public SignatureType SignatureType { get; private set; }
        public PublicKeyEncryptionAlgorithm PublicKeyAlgorithm { get; private set; }
        public HashAlgorithm HashAlgorithm { get; private set; }

        public SignatureSubPacket[] HashedSubpacketDataSet { get; private set; }
        public SignatureSubPacket[] UnhashedSubpacketDataSet { get; private set; }

        public MultiPrecisionInteger[] Signature { get; private set; }

        public byte[] Fingerprint { get; private set; }
        public string IssuerKey { get; private set; }
        public uint HashedLength { get; set; }

        protected override void ParseInternal(BinaryReader reader)
        {
            Version = reader.ReadByte();

            // A version 3 body leaves every later property at its default, including null
            // subpacket sets and a null IssuerKey.
            if (Version == 3)
                return;

            if (Version != 4)
                throw new Exception("Only version 3 or 4 is supported");

            SignatureType = (SignatureType)reader.ReadByte();
            PublicKeyAlgorithm = (PublicKeyEncryptionAlgorithm)reader.ReadByte();
            HashAlgorithm = (HashAlgorithm)reader.ReadByte();

            // Area lengths are two-byte big-endian byte counts, and a zero count leaves that
            // subpacket set null.
            var hashedCount = reader.ReadByte() << 8 | reader.ReadByte();

            if (hashedCount > 0)
                HashedSubpacketDataSet = ProcessSubpackets(reader, hashedCount);

            // Records the stream position just past the hashed subpacket area.
            HashedLength = (uint)reader.BaseStream.Position;

            var unhashedCount = reader.ReadByte() << 8 | reader.ReadByte();

            if (unhashedCount > 0)
                UnhashedSubpacketDataSet = ProcessSubpackets(reader, unhashedCount);

            // Reads the two bytes that sit between the unhashed area and the signature values.
            Fingerprint = new[] { reader.ReadByte(), reader.ReadByte() };

            if (PublicKeyAlgorithm == PublicKeyEncryptionAlgorithm.RSAEncryptOrSign ||
                PublicKeyAlgorithm == PublicKeyEncryptionAlgorithm.RSASignOnly)
            {
                var signature = new List<MultiPrecisionInteger>();

                // Signature values are read one after another until the reader reports no more
                // data, so the rest of the body must hold only these integers.
                while (reader.PeekChar() != -1)
                    signature.Add(reader.ReadMultiPrecisionInteger());

                Signature = signature.ToArray();
            }
            else
                throw new NotImplementedException("Only RSA is supported at this time");

            // An issuer in the hashed area wins over one in the unhashed area; with neither,
            // IssuerKey stays null.
            var issuer = HashedSubpacketDataSet?.OfType<IssuerSubPacket>().FirstOrDefault() ??
                         UnhashedSubpacketDataSet?.OfType<IssuerSubPacket>().FirstOrDefault();
            IssuerKey = issuer?.SignerkeyIdString;
        }

        /// <summary>
        /// Reads subpackets until the bytes consumed reach the area's declared length. Each one is
        /// a length, a type byte and a body, and only three known types are kept.
        /// </summary>
        private SignatureSubPacket[] ProcessSubpackets(BinaryReader reader, int count)
        {
            var data = new List<SignatureSubPacket>();

            var processed = 0;
            while (processed < count)
            {
                uint bodyLen = reader.ReadByte();
                processed++;

                // A first byte below 192 is the length itself. Values 192 to 254 combine with the
                // next byte, so 193 followed by 10 gives (1<<8)+10+192 = 458. The value 255 means
                // a four-byte big-endian length follows.
                if (bodyLen >= 192 && bodyLen < 255)
                {
                    bodyLen = ((bodyLen - 192) << 8) + reader.ReadByte() + 192;
                    processed++;
                }
                else if (bodyLen == 255)
                {
                    bodyLen = (uint)(reader.ReadByte() << 24 | reader.ReadByte() << 16 | reader.ReadByte() << 8 | reader.ReadByte());
                    processed += 4;
                }

                var signatureSubPacketType = (SignatureSubPacketType)reader.ReadByte();
                processed++;

                // The length counts the type byte, so the body is one byte shorter. A one-byte
                // length 5 with a creation-time type uses 1+1+4 = 6 bytes.
                processed += (int)bodyLen - 1;

                var body = reader.ReadBytes((int)bodyLen - 1);
                switch (signatureSubPacketType)
                {
                    case SignatureSubPacketType.SignatureCreationTime:
                        data.Add(new SignatureCreationTimeSubPacket(signatureSubPacketType, bodyLen, body));
                        break;

                    case SignatureSubPacketType.Issuer:
                        data.Add(new IssuerSubPacket(signatureSubPacketType, bodyLen, body));
                        break;

                    case SignatureSubPacketType.EmbeddedSignature:
                        data.Add(new EmbeddedSignatureSubPacket(signatureSubPacketType, bodyLen, body));
                        break;

                    // Subpackets of other types are dropped, but their bodies have already been
                    // read, so the stream stays lined up with the next subpacket.
                    default:
                        continue;
                }
            }

            return data.ToArray();
        }

        
    }
}
