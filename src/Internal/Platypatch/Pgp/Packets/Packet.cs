/*
 * Serves as the base for parsed packets: the constructor stores tag, length and body, then runs
 * the subclass's ParseInternal over a reader on the body.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Utils;
using System.IO;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets
{
    public abstract class Packet
    {
        public Enums.TagType Tag { get; }
        public uint Length { get; }

        public byte[] Body { get; }

        public Packet(Enums.TagType type, uint length, byte[] body)
        {
            Tag = type;
            Length = length;
            Body = body;

            // create subStream
            using (MemoryStream ms = new MemoryStream(Body))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    // ParseInternal runs before a derived constructor body, so it can use Tag,
                    // Length and Body but not state that the subclass constructor sets.
                    ParseInternal(reader);
                }
            }
        }

        protected abstract void ParseInternal(BinaryReader reader);
    }
}
