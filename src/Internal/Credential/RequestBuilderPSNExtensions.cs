/*
 * Adds PSN sign-in data to a RequestBuilder from an auth code and issuer id. The header gets the
 * full PsnAuthModel as JSON, and the body gets just its inner data object. Either method returns
 * the builder early on success. With a null or empty AuthCode, both fall through to logging and
 * recording the provider's error message.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Internal.Credential.Models;
using PRILALIO.SDK.Internal.Util;
using TinyJson;

namespace PRILALIO.SDK.Internal.Credential;

internal static class RequestBuilderPsnExtensions
{
    internal static RequestBuilder SetAuthHeader(this RequestBuilder builder, PsnCredential credential)
    {
        if (!string.IsNullOrEmpty(credential.AuthCode))
        {
            // Early return on success means the error steps below run only when AuthCode is null
            // or empty.
            return builder.SetAuthHeader(new PsnAuthModel(credential.AuthCode, credential.IssuerId).ToJson());
        }

        ThirdPartyErrorMatcher.Match(Provider.PSN, out string errorMsg);
        builder._context.Log(errorMsg, LogLevel.L3_Error);
        builder.SetError(errorMsg);

        return builder;
    }

    internal static RequestBuilder SetBody(this RequestBuilder builder, PsnCredential credential)
    {
        if (!string.IsNullOrEmpty(credential.AuthCode))
        {
            // Passes the inner PsnDataModel, with code, redirect_uri and issuer, without the outer
            // psn wrapper that the header JSON has.
            return builder.SetBody(new PsnAuthModel(credential.AuthCode, credential.IssuerId).psn);
        }

        ThirdPartyErrorMatcher.Match(Provider.PSN, out string errorMsg);
        builder._context.Log(errorMsg, LogLevel.L3_Error);
        builder.SetError(errorMsg);

        return builder;
    }
}
