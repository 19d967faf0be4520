/*
 * Session fields as received: user id, namespace, token, timestamp and refresh token are all
 * strings, and trust level is a nested object. The verbatim @namespace lets the keyword be a
 * property name.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Account.Response
{
    [Preserve]
    internal class SessionResponse
    {
        [Preserve] public string userid { get; set; }

        [Preserve] public string @namespace { get; set; }

        [Preserve] public string token { get; set; }

        [Preserve] public string timestamp { get; set; }

        [Preserve] public TrustLevelResponse trustLevel { get; set; }

        [Preserve] public string refresh_token { get; set; }
    }
}
