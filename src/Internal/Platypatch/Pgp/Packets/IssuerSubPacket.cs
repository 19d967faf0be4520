/*
 * Reads the signer's 8-byte key id from a subpacket body in big-endian order and keeps it both as
 * a number and as hex text.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Utils;
using System.IO;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets
{
    public class IssuerSubPacket : SignatureSubPacket
    {
        public ulong SignerKeyId { get; set; }

        public string SignerkeyIdString { get; set; }

        public IssuerSubPacket(SignatureSubPacketType type, uint length, byte[] body) : base(type, length, body)
        {
        }

        protected override void ParseInternal(BinaryReader reader)
        {
            this.SignerKeyId = reader.ReadUInt64BigEndian();

            // X16 zero-pads to 16 uppercase digits: 0x1234 becomes 0000000000001234, the same form
            // as PublicKeyPacket.KeyId.
            this.SignerkeyIdString = $"{SignerKeyId:X16}";
        }
    }
}
