/*
 * Base class for signature subpackets: it stores the type, the length and the body bytes, then
 * hands a reader over the body to the subclass parser.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;
using System.IO;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets
{
    public abstract class SignatureSubPacket
    {
        public SignatureSubPacketType Type { get; }
        public uint Length { get; }
        public byte[] Body { get; }

        public SignatureSubPacket(SignatureSubPacketType type, uint length, byte[] body)
        {
            Type = type;
            Length = length;
            Body = body;

            using (var ms = new MemoryStream(Body))
            {
                using (var reader = new BinaryReader(ms))
                {
                    // Parsing runs inside the base constructor, before any derived constructor
                    // body, so ParseInternal must not depend on state that a derived constructor
                    // sets.
                    ParseInternal(reader);
                }
            }
        }

        protected abstract void ParseInternal(BinaryReader reader);
    }
}
