/*
 * Game description: name, app id, id and extension as strings, plus tags and actions that
 * deserialize straight into internal model types rather than into response types.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Internal.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class GameDataResponse
  {
    [Preserve]
    public string name { get; set; }

    [Preserve]
    public string appId { get; set; }

    [Preserve]
    public string id { get; set; }

    [Preserve]
    public string extension { get; set; }

    [Preserve]
    public InternalModTag[] tags { get; set; }

    [Preserve]
    public InternalModGameActions actions { get; set; }
  }
}
