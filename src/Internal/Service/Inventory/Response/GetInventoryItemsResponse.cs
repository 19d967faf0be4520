/*
 * Response body model holding inventory items as a map from a string key to a nested
 * string-to-string map.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Inventory.Response
{
    [Preserve]
    internal class GetInventoryItemsResponse : HTTPBodyBase
    {
        [Preserve]
        public Dictionary<string, Dictionary<string, string>> items { get; set; }
    }
}
