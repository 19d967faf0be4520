/*
 * Reads a signature's creation time from a subpacket body as four big-endian octets of seconds
 * since the Unix epoch, giving a UTC DateTime.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Utils;
using System;
using System.IO;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets
{
    class SignatureCreationTimeSubPacket : SignatureSubPacket
    {
        public DateTime SigningTime { get; set; }

        public SignatureCreationTimeSubPacket(SignatureSubPacketType type, uint length, byte[] body) : base(type, length, body)
        {
        }

        protected override void ParseInternal(BinaryReader reader)
        {
            this.SigningTime = reader.ReadDateTime();
        }
    }
}
