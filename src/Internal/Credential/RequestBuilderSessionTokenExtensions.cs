/*
 * Defers the session auth header until the builder runs its registered send callback. At that
 * point it takes the credential's Session token if set, or else the session token stored in
 * StateCache session data. The chosen token is wrapped in a SessionAuthModel and serialized to
 * JSON.
 */
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Internal.Credential.Models;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using TinyJson;

namespace PRILALIO.SDK.Internal.Credential;

internal static class RequestBuilderSessionTokenExtensions
{
    internal static RequestBuilder SetAuthHeader(this RequestBuilder builder, SessionToken credential)
    {
        builder.RegisterOnSendCallback(async delegate(RESTMethod method)
        {
            // The stored session data is read only when the credential carries no token of its
            // own.
            if (string.IsNullOrEmpty(credential.Session))
            {
                var sessionToken = (await builder._context.StateCache.GetSessionData()
                    .ConfigureAwait(false)).SessionToken;
                // When both sources are empty, the callback sets nothing and records no error.
                if (!string.IsNullOrEmpty(sessionToken))
                {
                    builder.SetAuthHeader(new SessionAuthModel(sessionToken).ToJson());
                }
            }
            else
            {
                builder.SetAuthHeader(new SessionAuthModel(credential.Session).ToJson());
            }
        });

        return builder;
    }
}
