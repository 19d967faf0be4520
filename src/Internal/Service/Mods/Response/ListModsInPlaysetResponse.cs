/*
 * One page of mods in a playset, with the limit, page and count values that the server returns
 * alongside the mods array.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class ListModsInPlaysetResponse : HTTPBodyBase
  {
    [Preserve]
    public ModInPlaysetResponse[] mods { get; set; }

    [Preserve]
    public int limit { get; set; }

    [Preserve]
    public int page { get; set; }

    [Preserve]
    public int count { get; set; }
  }
}
