/*
 * Unit tests that build OpenPGP v4 signature packet bodies byte by byte and parse them with
 * PacketFactory.Create. The tests check the signature type, hash algorithm, issuer key id, hashed
 * length and MPI values. They cover one-octet and two-octet subpacket lengths and an embedded
 * signature subpacket that is read as a nested signature. No backend is involved.
 */
using System.Linq;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Packets;
using Xunit;

namespace PRILALIO.SDK.Tests.Platypatch
{
    public class PgpPacketTests
    {
        [Fact]
        public void ParsesAV4RsaSignatureWithItsIssuerAndValue()
        {
            // The hashed area length of 16 is the creation-time subpacket (1 length + 1 type + 4
            // time = 6) plus the issuer subpacket (1 + 1 + 8-byte key id = 10).
            byte[] body =
            {
                4, 0x00, 1, 8,                                                     // v4, binary document, RSA, SHA256
                0, 16,                                                             // hashed subpackets
                5, 2, 0x60, 0, 0, 0,                                               // creation time
                9, 16, 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF,             // issuer
                0, 0,                                                              // no unhashed subpackets
                0xAA, 0xBB,                                                        // left 16 bits of the hash
                0, 24, 0xFF, 0xC3, 0x28,                                           // one 24-bit MPI
            };

            // The body length is passed separately as a uint. Here it is the whole array.
            var packet = (SignaturePacket)PacketFactory.Create(TagType.Signature, (uint)body.Length, body);

            Assert.Equal(SignatureType.SignatureOfBinaryDocument, packet.SignatureType);
            Assert.Equal(HashAlgorithm.SHA256, packet.HashAlgorithm);
            // The 8 issuer bytes come back as 16 upper-case hex digits.
            Assert.Equal("0123456789ABCDEF", packet.IssuerKey);
            // 22 = 4 header bytes + 2 length bytes + 16 subpacket bytes, the part of a v4
            // signature that the hash covers.
            Assert.Equal(22u, packet.HashedLength);
            // An MPI is a 2-byte bit count followed by ceil(bits / 8) bytes, so 24 bits read 3
            // bytes.
            Assert.Equal(new byte[] { 0xFF, 0xC3, 0x28 }, packet.Signature.Single().RawValue);
        }

        [Fact]
        public void ReadsSubpacketsWithATwoOctetLength()
        {
            // A first length octet in 192..254 starts a two-octet length: ((192 - 192) << 8) + 9 +
            // 192 = 201.
            var notation = new byte[] { 192, 9, 20 }.Concat(new byte[200]);         // 201 bytes: type 20 and its body
            byte[] issuer = { 9, 16, 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
            // The hashed length 213 = 3 bytes of notation header + 200 body bytes + 10 issuer
            // bytes. The tail is no unhashed data, the 2 hash bytes and a 7-bit MPI.
            var body = new byte[] { 4, 0x00, 1, 8, 0, 213 }.Concat(notation).Concat(issuer)
                .Concat(new byte[] { 0, 0, 0xAA, 0xBB, 0, 7, 0x7F }).ToArray();

            var packet = (SignaturePacket)PacketFactory.Create(TagType.Signature, (uint)body.Length, body);

            Assert.Equal("0123456789ABCDEF", packet.IssuerKey);
            // A 7-bit MPI takes ceil(7 / 8) = 1 byte.
            Assert.Equal(new byte[] { 0x7F }, packet.Signature.Single().RawValue);
        }

        [Fact]
        public void ReadsAnEmbeddedSignatureAsASignatureBody()
        {
            // Layout: version, type, RSA, SHA512, empty hashed and unhashed areas, 2 hash bytes
            // and a 7-bit MPI, 13 bytes in all.
            byte[] embedded = { 4, 0x19, 1, 10, 0, 0, 0, 0, 0xAA, 0xBB, 0, 7, 0x7F };  // v4 primary key binding, SHA512
            // The outer signature is type 0x18 (subkey binding) with an unhashed area of 15 bytes:
            // length octet 14, type 32 (embedded signature), then the 13 embedded bytes.
            var body = new byte[] { 4, 0x18, 1, 8, 0, 0, 0, 15, 14, 32 }.Concat(embedded)
                .Concat(new byte[] { 0xAA, 0xBB, 0, 7, 0x7F }).ToArray();

            var packet = (SignaturePacket)PacketFactory.Create(TagType.Signature, (uint)body.Length, body);

            // The embedded subpacket sits in the unhashed area, and its Signature holds the nested
            // body parsed as a signature.
            var signature = packet.UnhashedSubpacketDataSet.OfType<EmbeddedSignatureSubPacket>().Single().Signature;
            Assert.Equal((SignatureType)0x19, signature.SignatureType);
            Assert.Equal(HashAlgorithm.SHA512, signature.HashAlgorithm);
        }
    }
}
