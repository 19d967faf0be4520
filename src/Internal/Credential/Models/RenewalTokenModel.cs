/*
 * Holds the single token field nested inside RenewalAuthModel.
 */
namespace PRILALIO.SDK.Internal.Credential.Models;

internal class RenewalTokenModel
{
    public string token;
}
