/*
 * Response body with a mod id and an integer version number.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class PatchModVersionResponse : HTTPBodyBase
  {
    [Preserve]
    public int modId { get; set; }

    [Preserve]
    public int version { get; set; }
  }
}
