/*
 * Nintendo Switch calls of the third-party service.
 */
namespace PRILALIO.SDK.Contracts.Service.ThirdParty
{
    public interface INintendoSwitchService
    {
        Contracts.Result ResolveNetworkIssues();
    }
}
