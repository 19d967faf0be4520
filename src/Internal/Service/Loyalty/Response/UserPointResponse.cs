/*
 * Reply body giving one account's summed points for a single point type within a namespace;
 * @namespace escapes the C# keyword.
 */
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
    [Preserve]
    internal class UserPointResponse : HTTPBodyBase
    { 
        [Preserve] public string accountId { get; set; }
        [Preserve] public string @namespace { get; set; }
        [Preserve] public string pointType { get; set; }
        [Preserve] public int sum { get; set; }
    }
}
