/*
 * Wraps the packets of a PGP signature message and records the issuer key of the first signature
 * packet, or null when there is no such packet.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Packets;
using System.Linq;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Messages
{
    public class PgpSignatureMessage : IPgpMessage
    {
        public Packet[] Packets { get; }
        public string SignedBy { get; private set; }


        public PgpSignatureMessage(Packet[] packets)
        {
            Packets = packets;
            var signaturePacket = packets.OfType<SignaturePacket>().FirstOrDefault();
            SignedBy = signaturePacket?.IssuerKey;
        }
    }
}
