/*
 * Summary of one playset in a list: id, name, game name, image path, mod count and total mods
 * size, with updated and latestModUpdate kept as strings rather than parsed values.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class ListPlaysetResponse : HTTPBodyBase
  {
    [Preserve]
    public int id { get; set; }

    [Preserve]
    public string name { get; set; }

    [Preserve]
    public string gameName { get; set; }

    [Preserve]
    public string displayImagePath { get; set; }

    [Preserve]
    public int modsCount { get; set; }

    /// <summary>
    /// Unsigned 64-bit, matching the size fields on the single-mod shapes.
    /// </summary>
    [Preserve]
    public ulong modsSize { get; set; }

    [Preserve]
    public string updated { get; set; }

    [Preserve]
    public string latestModUpdate { get; set; }
  }
}
