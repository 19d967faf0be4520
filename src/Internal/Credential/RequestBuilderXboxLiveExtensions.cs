/*
 * Adds Xbox Live sign-in data to a RequestBuilder from an XSTS token and its signature. Both
 * values must be non-empty, and if either is missing the provider's error message is logged and
 * recorded on the builder. The header path uses the raw token plus a separate header. The body
 * path sends both values as flat fields.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Credential;

internal static class RequestBuilderXboxLiveExtensions
{
    internal static RequestBuilder SetAuthHeader(this RequestBuilder builder, XboxLiveCredential credential)
    {
        // Both checks must pass; a token without a signature, or the reverse, takes the error
        // path.
        if (!string.IsNullOrEmpty(credential.Token) &&
            !string.IsNullOrEmpty(credential.Signature))
        {
            // The raw token string goes in as the auth header with no JSON model, and the
            // signature travels in its own Signature header.
            builder.SetAuthHeader(credential.Token);
            builder.AddHeader("Signature", credential.Signature);
        }
        else
        {
            ThirdPartyErrorMatcher.Match(Provider.XboxLive, out string errorMsg);
            builder._context.Log(errorMsg, LogLevel.L3_Error);
            builder.SetError(errorMsg);
        }

        return builder;
    }

    internal static RequestBuilder SetBody(this RequestBuilder builder, XboxLiveCredential credential)
    {
        if (!string.IsNullOrEmpty(credential.Token) &&
            !string.IsNullOrEmpty(credential.Signature))
        {
            // Key names here differ from the header path: xsts_token and xsts_signature.
            builder.SetBody(new Dictionary<string, string>
            {
                { "xsts_token", credential.Token },
                { "xsts_signature", credential.Signature }
            });
        }
        else
        {
            ThirdPartyErrorMatcher.Match(Provider.XboxLive, out string errorMsg);
            builder._context.Log(errorMsg, LogLevel.L3_Error);
            builder.SetError(errorMsg);
        }

        return builder;
    }
}
