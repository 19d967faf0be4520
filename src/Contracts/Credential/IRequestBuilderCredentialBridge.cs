/*
 * Sets a request's auth header or body from a credential of any type.
 */
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Contracts.Credential
{
    internal interface IRequestBuilderCredentialBridge
    {
        RequestBuilder SetAuthHeader(RequestBuilder builder, ICredential credential);
        RequestBuilder SetBody(RequestBuilder builder, ICredential credential);
    }
}
