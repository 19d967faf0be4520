using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;
using System.IO;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets
{
    class EmbeddedSignatureSubPacket : SignatureSubPacket
    {
        public SignaturePacket Signature { get; private set; }

        public EmbeddedSignatureSubPacket(SignatureSubPacketType type, uint length, byte[] body) : base(type, length, body)
        {
        }

        protected override void ParseInternal(BinaryReader reader)
        {
            TagType type = (TagType)reader.ReadByte();
            byte length = reader.ReadByte();
            var body = reader.ReadBytes(length);

            Signature = new SignaturePacket(type, length, body);
        }
    }
}
