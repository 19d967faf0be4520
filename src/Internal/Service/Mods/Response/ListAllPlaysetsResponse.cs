/*
 * Response body that wraps the array of playset summaries under the sets key.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class ListAllPlaysetsResponse : HTTPBodyBase
  {
    [Preserve]
    public ListPlaysetResponse[] sets { get; set; }
  }
}
