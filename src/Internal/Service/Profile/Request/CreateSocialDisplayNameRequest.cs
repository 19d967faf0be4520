/*
 * POST body for display-name creation, used for both game and social namespaces.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Profile.Request
{
    [Preserve]
    public class CreateSocialDisplayNameRequest
    {
        [Preserve]
        public string username;
        [Preserve]
        public string @namespace;
    }
}
