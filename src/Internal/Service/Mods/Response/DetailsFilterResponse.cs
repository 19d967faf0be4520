/*
 * Response body that wraps a single ModDetailsResponse under the modDetail key.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class DetailsFilterResponse : HTTPBodyBase
  {
    [Preserve]
    public ModDetailsResponse modDetail { get; set; }
  }
}
