/*
 * Response body with an integer modVersion and a state string, but no mod id.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class PublishUpdateResponse : HTTPBodyBase
  {
    [Preserve]
    public int modVersion { get; set; }

    [Preserve]
    public string state { get; set; }
  }
}
