/*
 * Holds the id_token field shared by the Apple, Google and Stadia auth models.
 */
namespace PRILALIO.SDK.Internal.Credential.Models;

internal class IdTokenModel
{
    public string id_token;
}
