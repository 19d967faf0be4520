/*
 * Builds the email-and-password auth header. The password, with a fixed salt appended, is hashed
 * with SHA-256. The 32 hash bytes become 64 lowercase hex characters, and that string is paired
 * with the email in a HawkAuthModel serialized to JSON.
 */
using System.Security.Cryptography;
using System.Text;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Credential.Models;
using PRILALIO.SDK.Internal.Util;
using TinyJson;

namespace PRILALIO.SDK.Internal.Credential;

internal static class RequestBuilderEmailPasswordExtensions
{
    internal static RequestBuilder SetAuthHeader(this RequestBuilder builder, EmailAndPasswordCredential credential)
    {
        using var sha256 = SHA256.Create();
        var hash = sha256.ComputeHash(
            Encoding.UTF8.GetBytes(credential.Password + "<EMAIL_PASSWORD_SALT>"));

        var stringBuilder = new StringBuilder();
        foreach (var b in hash)
        {
            // x2 gives exactly two lowercase digits per byte, e.g. 0x0A becomes 0a, so the hash
            // string always has a fixed length.
            stringBuilder.Append(b.ToString("x2", StandardConstantValues.Defaults.Culture));
        }

        return builder.SetAuthHeader(
            new HawkAuthModel(credential.Email, stringBuilder.ToString()).ToJson());
    }
}
