/*
 * Wraps the packets of a PGP key message and takes the key ID and creation time from its first
 * public-key packet.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Packets;
using System;
using System.Linq;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Messages
{
    public class PgpKeyMessage : IPgpMessage
    {
        public Packet[] Packets { get; }
        public string KeyId { get; private set; }
        public DateTime Issued { get; set; }

        public PgpKeyMessage(Packet[] packets)
        {
            Packets = packets;
            // The packet array must contain a PublicKeyPacket, because the result is dereferenced
            // without a null check.
            var publicKeyPacket = packets.OfType<PublicKeyPacket>().FirstOrDefault();
            KeyId = publicKeyPacket.KeyId;
            Issued = publicKeyPacket.TimeCreated;
        }
    }
}
