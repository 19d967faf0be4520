/*
 * Sets and clears the session part of the cached state through the update handle: tokens, trust
 * level and namespace.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Internal.Cache.Models;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Internal.Cache
{
    internal class SessionCommand : ISessionCommand
    {
        IUpdateHandle<CachedData> _updateHandle;

        public SessionCommand(IUpdateHandle<CachedData> updateHandle)
        {
            _updateHandle = updateHandle;
        }

        public Task<UpdateResult<ISessionData>> SetSession(string sessionToken, string refreshToken, TrustLevel trustLevel, string @namespace)
        {
            return _updateHandle.Update<ISessionData>((state) =>
            {
                state.SessionToken = sessionToken;
                // A null refreshToken leaves the stored one in place, so a call carrying only a
                // new session token keeps the earlier refresh token, while the session token
                // itself is always overwritten, even with null.
                if(refreshToken != null)
                {
                    state.RefreshToken = refreshToken;
                }
                state.TrustLevel = trustLevel;
                state.Namespace = @namespace;
            });
        }

        public Task<UpdateResult<ISessionData>> ClearSession()
        {
            return _updateHandle.Update<ISessionData>((state) =>
            {
                state.SessionToken = null;
                state.RefreshToken = null;
                state.TrustLevel = TrustLevel.Undefined;
                state.Namespace = null;
            });
        }
    }
}
