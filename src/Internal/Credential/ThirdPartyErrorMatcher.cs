/*
 * The message logged and recorded on a request when a provider's credential has no token.
 */
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;

namespace PRILALIO.SDK.Internal.Credential;

internal static class ThirdPartyErrorMatcher
{
    /// <summary>
    /// Hands the text back through an out parameter; the default case covers every other value, so
    /// errorMessage is always assigned.
    /// </summary>
    internal static void Match(Provider provider, out string errorMessage)
    {
        switch (provider)
        {
            case Provider.AppleSignIn: errorMessage = "Cannot automatically retrieve Apple SignIn credentials"; break;
            case Provider.Google: errorMessage = "Cannot automatically retrieve Google credentials"; break;
            // Only the Nintendo message names the NintendoSDK as the source of the credentials.
            case Provider.NintendoAccount: errorMessage = "Cannot automatically retrieve Nintendo credentials from NintendoSDK"; break;
            case Provider.PSN: errorMessage = "Cannot automatically retrieve PSN credentials"; break;
            case Provider.XboxLive: errorMessage = "Cannot automatically retrieve Xbox credentials"; break;
            case Provider.Stadia: errorMessage = "Cannot automatically retrieve Stadia credentials"; break;
            // Covers Unknown and any value outside the enum; concatenation prints the enum name,
            // so Unknown gives "Cannot automatically retrieve Unknown credentials" and an
            // undefined value prints as its number.
            default: errorMessage = "Cannot automatically retrieve " + provider + " credentials"; break;
        }
    }
}
