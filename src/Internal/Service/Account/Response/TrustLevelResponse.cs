/*
 * Wraps a trust level as an object holding only its name string.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Account.Response
{
    [Preserve]
    internal class TrustLevelResponse
    {
        [Preserve] public string name { get; set; }
    }
}
