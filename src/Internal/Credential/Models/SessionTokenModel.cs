/*
 * Holds the single token field nested inside SessionAuthModel.
 */
namespace PRILALIO.SDK.Internal.Credential.Models;

internal class SessionTokenModel
{
    public string token;
}
