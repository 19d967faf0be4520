/*
 * Holds the single token field nested inside NintendoAccountAuthModel.
 */
namespace PRILALIO.SDK.Internal.Credential.Models;

internal class NintendoAccountTokenModel
{
    public string token;
}
