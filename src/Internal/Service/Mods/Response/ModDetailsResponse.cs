/*
 * Full detail record of one mod, covering identity, platform, descriptions, versions, media,
 * requirements, changelog, rating, state, permissions, playset installs and links. Here modId is a
 * string, while DependencyResponse, ModInPlaysetResponse and the publish shapes use an int.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class ModDetailsResponse
  {
    [Preserve]
    public string modId { get; set; }

    [Preserve]
    public string name { get; set; }

    [Preserve]
    public string game { get; set; }

    [Preserve]
    public string os { get; set; }

    [Preserve]
    public string arch { get; set; }

    [Preserve]
    public string displayName { get; set; }

    [Preserve]
    public string shortDescription { get; set; }

    [Preserve]
    public string longDescription { get; set; }

    [Preserve]
    public string displayImagePath { get; set; }

    [Preserve]
    public string repositoryPath { get; set; }

    [Preserve]
    public string author { get; set; }

    [Preserve]
    public string requiredVersion { get; set; }

    /// <summary>
    /// Kept as a string here, while ChangeResponse.modVersion is an int.
    /// </summary>
    [Preserve]
    public string modVersion { get; set; }

    [Preserve]
    public string userModVersion { get; set; }

    [Preserve]
    public List<string> tags { get; set; }

    [Preserve]
    public List<ScreenshotResponse> screenshots { get; set; }

    [Preserve]
    public string background { get; set; }

    [Preserve]
    public List<RequirementResponse> requirements { get; set; }

    [Preserve]
    public List<ChangeResponse> changelog { get; set; }

    [Preserve]
    public int rating { get; set; }

    [Preserve]
    public int ratingsTotal { get; set; }

    /// <summary>
    /// Free-form map from string keys to string values.
    /// </summary>
    [Preserve]
    public Dictionary<string, string> metadata { get; set; }

    [Preserve]
    public string state { get; set; }

    [Preserve]
    public ActionsResponse actions { get; set; }

    /// <summary>
    /// Each entry gives a playset id, enabled flag, and installed and preferredVersion strings.
    /// </summary>
    [Preserve]
    public List<PlaysetResponse> installedActivationSets { get; set; }

    [Preserve]
    public string forumLink { get; set; }

    /// <summary>
    /// Held alongside the single forumLink string, and either may be filled.
    /// </summary>
    [Preserve]
    public string[] forumLinks { get; set; }

    [Preserve]
    public int subscriptions { get; set; }

    [Preserve]
    public ThirdPartyLinksResponse[] thirdPartyLinks { get; set; }

    /// <summary>
    /// Held as a list, beside the thirdPartyLinks array of a different type.
    /// </summary>
    [Preserve]
    public List<ExternalLinkResponse> externalLinks { get; set; }
  }
}
