/*
 * Adds Google sign-in data to a RequestBuilder and returns the same builder. With an IdToken, the
 * header gets a GoogleAuthModel as JSON and the body gets the token as a flat field. With a null
 * or empty IdToken, both methods skip that step. Instead they log the provider's error message at
 * error level and record it on the builder.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Internal.Credential.Models;
using PRILALIO.SDK.Internal.Util;
using TinyJson;

namespace PRILALIO.SDK.Internal.Credential;

internal static class RequestBuilderGoogleExtensions
{
    internal static RequestBuilder SetAuthHeader(this RequestBuilder builder, GoogleCredential credential)
    {
        if (!string.IsNullOrEmpty(credential.IdToken))
        {
            builder.SetAuthHeader(new GoogleAuthModel(credential.IdToken).ToJson());
        }
        else
        {
            ThirdPartyErrorMatcher.Match(Provider.Google, out string errorMsg);
            builder._context.Log(errorMsg, LogLevel.L3_Error);
            builder.SetError(errorMsg);
        }

        return builder;
    }

    internal static RequestBuilder SetBody(this RequestBuilder builder, GoogleCredential credential)
    {
        if (!string.IsNullOrEmpty(credential.IdToken))
        {
            // The body sends the token unwrapped under id_token; only the header nests it inside a
            // google object.
            builder.SetBody(new Dictionary<string, string> { { "id_token", credential.IdToken } });
        }
        else
        {
            ThirdPartyErrorMatcher.Match(Provider.Google, out string errorMsg);
            builder._context.Log(errorMsg, LogLevel.L3_Error);
            builder.SetError(errorMsg);
        }

        return builder;
    }
}
