/*
 * Byte-backed enums that name OpenPGP packet tags, signature types, signature subpacket types,
 * public-key algorithms and hash algorithms. Each names only some of the values that can appear,
 * so a byte cast to one of these types may match no named member.
 */
namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Enums
{
    // Values as OpenPGP (RFC 4880) writes them on the wire.
    public enum TagType : byte
    {
        Signature = 2,
        PublicKey = 6,
        UserID = 13,
        PublicSubkey = 14
    }

    public enum SignatureType : byte
    {
        SignatureOfBinaryDocument = 0x00,
        GenericCertificationOfUserIdAndPublicKeyPacket = 0x10,
        PersonalCertificationOfUserIdAndPublicKeyPacket = 0x11,
        PositiveCertificationOfUserIdAndPublicKeyPacket = 0x13
    }

    public enum SignatureSubPacketType : byte
    {
        SignatureCreationTime = 2,
        Issuer = 16,
        EmbeddedSignature = 32
    }

    public enum PublicKeyEncryptionAlgorithm : byte
    {
        RSAEncryptOrSign = 1,
        RSAEncryptOnly = 2,
        RSASignOnly = 3
    }

    public enum HashAlgorithm : byte
    {
        MD5 = 1,
        SHA1 = 2,
        SHA256 = 8,
        SHA512 = 10
    }
}
