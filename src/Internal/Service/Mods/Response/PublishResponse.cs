/*
 * Response body with the published mod's id and a state string.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class PublishResponse : HTTPBodyBase
  {
    [Preserve]
    public int modId { get; set; }

    [Preserve]
    public string state { get; set; }
  }
}
