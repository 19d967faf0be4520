/*
 * Routes a credential to the matching extension method by its runtime type, so callers can pass
 * any ICredential. SetAuthHeader covers email/password, refresh and session tokens, and the six
 * third-party providers. SetBody covers only the six third-party providers. For any other type,
 * the method logs a debug message and returns the builder unchanged. Both methods are virtual, so
 * a subclass can change the routing.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Credential;

internal class RequestBuilderCredentialBridge : IRequestBuilderCredentialBridge
{
    public virtual RequestBuilder SetAuthHeader(RequestBuilder builder, ICredential credential)
    {
        // Cases are tried top to bottom and the first matching type wins, so the order of these
        // lines decides routing if credential types ever derive from one another.
        switch (credential)
        {
            case EmailAndPasswordCredential emailCred: return RequestBuilderEmailPasswordExtensions.SetAuthHeader(builder, emailCred);
            case RefreshToken refreshToken: return RequestBuilderRefreshTokenExtensions.SetAuthHeader(builder, refreshToken);
            case SessionToken sessionToken: return RequestBuilderSessionTokenExtensions.SetAuthHeader(builder, sessionToken);
            case PsnCredential psn: return RequestBuilderPsnExtensions.SetAuthHeader(builder, psn);
            case XboxLiveCredential xboxLive: return RequestBuilderXboxLiveExtensions.SetAuthHeader(builder, xboxLive);
            case NintendoAccountCredential nintendoAccount: return RequestBuilderNintendoAccountExtensions.SetAuthHeader(builder, nintendoAccount);
            case AppleSignInCredential appleSignIn: return RequestBuilderAppleSignInExtensions.SetAuthHeader(builder, appleSignIn);
            case GoogleCredential googleCredential: return RequestBuilderGoogleExtensions.SetAuthHeader(builder, googleCredential);
            case StadiaCredential stadiaCredential: return RequestBuilderStadiaExtensions.SetAuthHeader(builder, stadiaCredential);
        }

        // An unrecognized type is not treated as an error: it is logged at debug level only and
        // nothing is recorded on the builder.
        builder._context.Log(
            string.Format(StandardConstantValues.Defaults.Culture,
                "Unknown Credential type set in Auth header: \"{0}\", the type has not " +
                "been implemented in PRILALIO.SDK.RequestBuilder.SetAuthHeader(Credential)", credential?.ToString()),
            LogLevel.L1_Debug);
        return builder;
    }

    public virtual RequestBuilder SetBody(RequestBuilder builder, ICredential credential)
    {
        // Email/password, refresh and session credentials have no body case here, so they reach
        // the debug log below.
        switch (credential)
        {
            case PsnCredential psn: return RequestBuilderPsnExtensions.SetBody(builder, psn);
            case XboxLiveCredential xboxLive: return RequestBuilderXboxLiveExtensions.SetBody(builder, xboxLive);
            case NintendoAccountCredential nintendoAccount: return RequestBuilderNintendoAccountExtensions.SetBody(builder, nintendoAccount);
            case AppleSignInCredential appleSignIn: return RequestBuilderAppleSignInExtensions.SetBody(builder, appleSignIn);
            case GoogleCredential googleCredential: return RequestBuilderGoogleExtensions.SetBody(builder, googleCredential);
            case StadiaCredential stadiaCredential: return RequestBuilderStadiaExtensions.SetBody(builder, stadiaCredential);
        }

        // As with the header, an unhandled type leaves the body unset and records no error on the
        // builder.
        builder._context.Log(
            string.Format(StandardConstantValues.Defaults.Culture,
                "Unknown Credential type set in Body: \"{0}\", the type has not " +
                "been implemented in PRILALIO.SDK.RequestBuilder.SetBody(Credential)", credential.ToString()),
            LogLevel.L1_Debug);
        return builder;
    }
}
