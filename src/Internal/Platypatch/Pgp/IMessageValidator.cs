/*
 * Checks a signature message over data, or a key message, against the keys of a key ring.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp
{
    public interface IMessageValidator
    {
        bool IsValid(PgpSignatureMessage message, byte[] data, KeyRing keyRing);
        bool IsValid(PgpKeyMessage message, KeyRing keyRing);
    }
}
