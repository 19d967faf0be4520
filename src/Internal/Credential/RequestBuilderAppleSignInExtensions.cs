/*
 * Adds sign-in data for Provider.AppleSignIn to a RequestBuilder. The header form wraps the
 * identity token in an AppleSignInAuthModel serialized to JSON, and the body form sends it as a
 * flat field. Both methods return the same builder for chaining. With a null or empty token,
 * neither touches the header or body; they log the provider's error message and record it on the
 * builder.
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

internal static class RequestBuilderAppleSignInExtensions
{
    internal static RequestBuilder SetAuthHeader(this RequestBuilder builder, AppleSignInCredential credential)
    {
        if (!string.IsNullOrEmpty(credential.Id_Token))
        {
            builder.SetAuthHeader(new AppleSignInAuthModel(credential.Id_Token).ToJson());
        }
        else
        {
            // errorMsg comes from the matcher for this provider, so the log line and the builder's
            // recorded error carry the same text.
            ThirdPartyErrorMatcher.Match(Provider.AppleSignIn, out string errorMsg);
            builder._context.Log(errorMsg, LogLevel.L3_Error);
            builder.SetError(errorMsg);
        }

        return builder;
    }

    internal static RequestBuilder SetBody(this RequestBuilder builder, AppleSignInCredential credential)
    {
        if (!string.IsNullOrEmpty(credential.Id_Token))
        {
            // The body is a one-entry dictionary keyed id_token, while the header nests the token
            // inside an apple object.
            builder.SetBody(new Dictionary<string, string> { { "id_token", credential.Id_Token } });
        }
        else
        {
            ThirdPartyErrorMatcher.Match(Provider.AppleSignIn, out string errorMsg);
            builder._context.Log(errorMsg, LogLevel.L3_Error);
            builder.SetError(errorMsg);
        }

        return builder;
    }
}
