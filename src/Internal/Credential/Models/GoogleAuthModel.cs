/*
 * Wraps an identity token under a google field for the auth header.
 */
namespace PRILALIO.SDK.Internal.Credential.Models;
#nullable enable

internal class GoogleAuthModel
{
    public IdTokenModel google;

    public GoogleAuthModel(string id_token)
    {
        google = new IdTokenModel {id_token = id_token};
    }
}
