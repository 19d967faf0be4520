/*
 * Wraps a Nintendo account token under a nintendo field for the auth header.
 */
namespace PRILALIO.SDK.Internal.Credential.Models;
#nullable enable

internal class NintendoAccountAuthModel
{
    public NintendoAccountTokenModel nintendo;

    public NintendoAccountAuthModel(string token)
    {
        nintendo = new NintendoAccountTokenModel {token = token};
    }
}
