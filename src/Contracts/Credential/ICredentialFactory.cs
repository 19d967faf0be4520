/*
 * Gives the credential of the third-party provider that the config enables, or null.
 */
namespace PRILALIO.SDK.Contracts.Credential
{
    internal interface ICredentialFactory
    {
        ICredential GetEnabledThirdPartyCredential();
    }
}
