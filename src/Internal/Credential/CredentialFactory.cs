/*
 * Chooses the third-party credential to use from config. It returns a new, empty credential for
 * the first enabled provider in a fixed order: PSN, Xbox, Nintendo, Apple, Google, then Stadia. If
 * none is enabled, it returns null.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Credential;

namespace PRILALIO.SDK.Internal.Credential;

internal class CredentialFactory : ICredentialFactory
{
    private readonly IContext _context;

    public CredentialFactory(IContext context)
    {
        _context = context;
    }

    public virtual ICredential? GetEnabledThirdPartyCredential()
    {
        // Comparing with true means only an explicit true selects a provider; with PSN and Google
        // both enabled, PsnCredential wins.
        if (_context.Config.ThirdParty.Psn.Enabled == true)
        {
            return new PsnCredential();
        }

        if (_context.Config.ThirdParty.Xbox.Enabled == true)
        {
            return new XboxLiveCredential();
        }

        if (_context.Config.ThirdParty.Nintendo.Enabled == true)
        {
            return new NintendoAccountCredential();
        }

        if (_context.Config.ThirdParty.Apple.Enabled == true)
        {
            return new AppleSignInCredential();
        }

        if (_context.Config.ThirdParty.Google.Enabled == true)
        {
            return new GoogleCredential();
        }

        if (_context.Config.ThirdParty.Stadia.Enabled == true)
        {
            return new StadiaCredential();
        }

        // Callers get null when no provider is enabled and have to handle that case.
        return null;
    }
}
