/*
 * Picks the Platypatch root key that signs repository keys in a backend environment: the live key
 * for Live, the sandbox key for every other environment.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Platypatch;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class BackendEnvironmentExtensions
    {
        public static PgpKeyMessage GetPlatypatchRootKey(this BackendEnvironment environment)
        {
            return environment == BackendEnvironment.Live
                ? PlatypatchRootKeys.GetLiveKey()
                : PlatypatchRootKeys.GetSandboxKey();
        }
    }
}
