/*
 * Response body for a published mod version: mod id, integer version, a userNamedVersion string
 * and a state string.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class PublishNewModVersionResponse : HTTPBodyBase
  {
    [Preserve]
    public int modId { get; set; }

    [Preserve]
    public int version { get; set; }

    [Preserve]
    public string userNamedVersion { get; set; }

    [Preserve]
    public string state { get; set; }
  }
}
