/*
 * A page of featured mods, with count, page and limit alongside. Items deserialize directly into
 * the internal featured-item model and arrive as a List, not an array.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class ListOfFeaturedModsResponse : HTTPBodyBase
  {
    [Preserve]
    public List<InternalListOfFeaturedModsItem> items { get; set; }

    [Preserve]
    public int count { get; set; }

    [Preserve]
    public int page { get; set; }

    [Preserve]
    public int limit  { get; set; }
  }
}
