/*
 * Search result body built on HTTPBodyBase. totalCount is a separate field, so it need not equal
 * mods.Length.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
    [Preserve]
    internal class SearchResponse : HTTPBodyBase
    {
        [Preserve]
        public SearchModResponse[] mods { get; set; }
        [Preserve]
        public int totalCount { get; set; }
    }
}
