/*
 * Adds Stadia sign-in data to a RequestBuilder and returns the same builder. The header gets the
 * IdToken inside a StadiaAuthModel as JSON, and the body gets it as a flat id_token field. A null
 * or empty IdToken makes both methods log the provider's error message at error level and record
 * it on the builder instead.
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

internal static class RequestBuilderStadiaExtensions
{
    internal static RequestBuilder SetAuthHeader(this RequestBuilder builder, StadiaCredential credential)
    {
        if (!string.IsNullOrEmpty(credential.IdToken))
        {
            builder.SetAuthHeader(new StadiaAuthModel(credential.IdToken).ToJson());
        }
        else
        {
            ThirdPartyErrorMatcher.Match(Provider.Stadia, out string errorMsg);
            builder._context.Log(errorMsg, LogLevel.L3_Error);
            builder.SetError(errorMsg);
        }

        return builder;
    }

    internal static RequestBuilder SetBody(this RequestBuilder builder, StadiaCredential credential)
    {
        if (!string.IsNullOrEmpty(credential.IdToken))
        {
            // Unlike the header, the body carries the token unwrapped in a one-entry dictionary.
            builder.SetBody(new Dictionary<string, string> { { "id_token", credential.IdToken } });
        }
        else
        {
            ThirdPartyErrorMatcher.Match(Provider.Stadia, out string errorMsg);
            builder._context.Log(errorMsg, LogLevel.L3_Error);
            builder.SetError(errorMsg);
        }

        return builder;
    }
}
