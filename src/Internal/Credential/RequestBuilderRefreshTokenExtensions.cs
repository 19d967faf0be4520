/*
 * Defers the renewal auth header until the builder runs its registered send callback. At that
 * point it uses the credential's Refresh token if set. Otherwise it uses the refresh token stored
 * in StateCache session data, wrapped in a RenewalAuthModel and serialized to JSON.
 */
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Internal.Credential.Models;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using TinyJson;

namespace PRILALIO.SDK.Internal.Credential;

internal static class RequestBuilderRefreshTokenExtensions
{
    internal static RequestBuilder SetAuthHeader(this RequestBuilder builder, RefreshToken credential)
    {
        builder.RegisterOnSendCallback(async delegate(RESTMethod method)
        {
            // The credential's own token takes priority; the cached session token is read only
            // when Refresh is null or empty.
            if (string.IsNullOrEmpty(credential.Refresh))
            {
                var refreshToken = (await builder._context.StateCache.GetSessionData()
                    .ConfigureAwait(false)).RefreshToken;
                // If neither source has a token, no header is set and no error is recorded.
                if (!string.IsNullOrEmpty(refreshToken))
                {
                    builder.SetAuthHeader(new RenewalAuthModel(refreshToken).ToJson());
                }
            }
            else
            {
                builder.SetAuthHeader(new RenewalAuthModel(credential.Refresh).ToJson());
            }
        });

        return builder;
    }
}
