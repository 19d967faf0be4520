/*
 * Wraps a PSN auth code under a psn field, with a fixed redirect_uri and the issuer id converted
 * to a string.
 */
namespace PRILALIO.SDK.Internal.Credential.Models;

internal class PsnAuthModel
{
    public PsnDataModel psn;

    public PsnAuthModel(string code, int issuer)
    {
        psn = new PsnDataModel
        {
            code = code,
            redirect_uri = "orbis://games",
            issuer = issuer.ToString()
        };
    }
}
