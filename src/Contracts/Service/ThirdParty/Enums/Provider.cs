/*
 * Third-party account providers, used to key account links, unlinking and credential error
 * messages.
 */
namespace PRILALIO.SDK.Contracts.Service.ThirdParty.Enums
{
    public enum Provider
    {
        XboxLive,
        PSN,
        NintendoAccount,
        AppleSignIn,
        Google,
        Stadia,
        Unknown
    }
}
