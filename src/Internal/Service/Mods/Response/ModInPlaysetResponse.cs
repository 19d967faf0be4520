/*
 * A mod as listed in a playset: id, descriptions, state, enabled flag, load order, size, tags,
 * image and third-party links.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class ModInPlaysetResponse : HTTPBodyBase
  {
    [Preserve]
    public int modId { get; set; }

    [Preserve]
    public string shortDescription { get; set; }

    [Preserve]
    public string requiredVersion { get; set; }

    [Preserve]
    public string state { get; set; }

    [Preserve]
    public bool enabled { get; set; }

    [Preserve]
    public string displayName { get; set; }

    /// <summary>
    /// Nullable, so a missing preference stays null and is not read as version 0. It is an int
    /// here, while latestVersion and PlaysetResponse.preferredVersion are strings.
    /// </summary>
    [Preserve]
    public int? preferredVersion { get; set; }

    [Preserve]
    public string latestVersion { get; set; }

    [Preserve]
    public int loadOrder { get; set; }

    [Preserve]
    public ulong size { get; set; }

    /// <summary>
    /// Kept as a string, not a flag, unlike DependencyResponse.installed.
    /// </summary>
    [Preserve]
    public string installed { get; set; }

    [Preserve]
    public string updated { get; set; }

    [Preserve]
    public string[] tags { get; set; }

    [Preserve]
    public string displayImagePath { get; set; }

    [Preserve]
    public ThirdPartyLinksResponse[] thirdPartyLinks { get; set; }
  }
}
