/*
 * Holds a key ring seeded at construction with the environment's root key, passing true, and adds
 * each repository key through Initialize, passing false.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal class RepoPgpContext : IRepoPgpContext
    {
        public KeyRing KeyRing { get; }
        
        public RepoPgpContext(BackendEnvironment environment, IMessageValidator messageValidator)
        {
            KeyRing = new KeyRing(messageValidator);
            KeyRing.Add(environment.GetPlatypatchRootKey(), true);
        }

        public void Initialize(PgpKeyMessage repoKey)
        {
            KeyRing.Add(repoKey, false);
        }
    }
}
