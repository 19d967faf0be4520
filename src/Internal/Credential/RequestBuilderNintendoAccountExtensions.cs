/*
 * Adds Nintendo account sign-in data to a RequestBuilder and returns the same builder. The header
 * gets the token wrapped in a NintendoAccountAuthModel as JSON, and the body gets it under a token
 * key. A null or empty Token leads both methods to log and record the provider's error message
 * instead. The header method also logs, at info level, whether a token was supplied.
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

internal static class RequestBuilderNintendoAccountExtensions
{
    internal static RequestBuilder SetAuthHeader(this RequestBuilder builder, NintendoAccountCredential credential)
    {
        // Logs only whether a token is present as a boolean, not the token value itself.
        builder._context.Log($"SetAuthHeader for NintendoAccount, has token {!string.IsNullOrEmpty(credential.Token)}", LogLevel.L0_Info);
        if (!string.IsNullOrEmpty(credential.Token))
        {
            builder.SetAuthHeader(new NintendoAccountAuthModel(credential.Token).ToJson());
        }
        else
        {
            ThirdPartyErrorMatcher.Match(Provider.NintendoAccount, out string errorMsg);
            builder._context.Log(errorMsg, LogLevel.L3_Error);
            builder.SetError(errorMsg);
        }

        return builder;
    }

    internal static RequestBuilder SetBody(this RequestBuilder builder, NintendoAccountCredential credential)
    {
        // The dictionary is filled and passed on only when a token exists; on the error path it is
        // left empty and unused.
        var dictionary = new Dictionary<string, string>();

        if (!string.IsNullOrEmpty(credential.Token))
        {
            // The key here is token, unlike the id_token key used by the other sign-in body
            // builders.
            dictionary.Add("token", credential.Token);
            builder.SetBody(dictionary);
        }
        else
        {
            ThirdPartyErrorMatcher.Match(Provider.NintendoAccount, out string errorMsg);
            builder._context.Log(errorMsg, LogLevel.L3_Error);
            builder.SetError(errorMsg);
        }

        return builder;
    }
}
