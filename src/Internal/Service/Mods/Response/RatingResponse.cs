/*
 * Response body carrying a single integer rating value.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class RatingResponse : HTTPBodyBase
  {
    [Preserve]
    public int rating { get; set; }
  }
}
