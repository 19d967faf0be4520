/*
 * Wraps a refresh token under a renewal field for the auth header.
 */
namespace PRILALIO.SDK.Internal.Credential.Models;

internal class RenewalAuthModel
{
    public RenewalTokenModel renewal;

    public RenewalAuthModel(string token)
    {
        renewal = new RenewalTokenModel();
        renewal.token = token;
    }
}
