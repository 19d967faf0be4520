/*
 * Wraps a session token under a session field for the auth header.
 */
namespace PRILALIO.SDK.Internal.Credential.Models;

internal class SessionAuthModel
{
    public SessionTokenModel session;

    public SessionAuthModel(string token)
    {
        session = new SessionTokenModel();
        session.token = token;
    }
}
