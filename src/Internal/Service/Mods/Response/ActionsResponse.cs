/*
 * Server response shape of boolean permission flags for a mod. Property names are lower camel case
 * to match the response keys, and each flag is false until set.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class ActionsResponse
  {
    [Preserve]
    public bool canEdit { get; set; }

    [Preserve]
    public bool canInstall { get; set; }

    [Preserve]
    public bool canEnable { get; set; }

    [Preserve]
    public bool canRate { get; set; }

    [Preserve]
    public bool canUpload { get; set; }

    [Preserve]
    public bool canDownload { get; set; }

    [Preserve]
    public bool canViewDisabled { get; set; }

    [Preserve]
    public bool canSelectVersion { get; set; }

    [Preserve]
    public bool canReorder { get; set; }

    [Preserve]
    public bool activationSets { get; set; }
  }
}
