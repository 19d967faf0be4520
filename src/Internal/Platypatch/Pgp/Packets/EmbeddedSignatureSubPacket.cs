/*
 * Holds a signature nested inside a signature subpacket. ParseInternal reads as many bytes as the
 * reader's stream holds and builds a SignaturePacket from them, so the nested signature's fields
 * are parsed in turn.
 */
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
            // The subpacket body is a whole signature packet body, without a packet header.
            var body = reader.ReadBytes((int)reader.BaseStream.Length);

            // The bytes are treated as a signature packet body with their own length, as if they
            // had arrived with a packet header.
            Signature = new SignaturePacket(TagType.Signature, (uint)body.Length, body);
        }
    }
}
