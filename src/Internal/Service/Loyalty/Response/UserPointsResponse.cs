/*
 * Reply body listing every PointResponse entry for one account in a namespace, where the
 * single-point reply holds just one summed type.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
    [Preserve]
    internal class UserPointsResponse : HTTPBodyBase
    { 
        [Preserve] public string accountId { get; set; }
        [Preserve] public string @namespace { get; set; }
        [Preserve] public List<PointResponse> points { get; set; }
    }
}
