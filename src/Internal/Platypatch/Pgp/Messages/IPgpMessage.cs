/*
 * A message read from ASCII armour: its packets.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Packets;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Messages
{
    public interface IPgpMessage
    {
        Packet[] Packets { get; }
    }
}
