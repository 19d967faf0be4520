/*
 * The key ring that repository files are checked against, and the adding of a repository key.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal interface IRepoPgpContext
    {
        KeyRing KeyRing { get; }
        void Initialize(PgpKeyMessage repoKey);
    }
}
