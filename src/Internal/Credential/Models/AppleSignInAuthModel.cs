/*
 * Wraps an identity token under an apple field for the auth header.
 */
namespace PRILALIO.SDK.Internal.Credential.Models;
#nullable enable

internal class AppleSignInAuthModel
{
    public IdTokenModel apple;

    public AppleSignInAuthModel(string token)
    {
        apple = new IdTokenModel {id_token = token};
    }
}
