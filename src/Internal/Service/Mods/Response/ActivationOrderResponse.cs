/*
 * Response body with an activation set id and the mod id and order pairs in it.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class ActivationOrderResponse : HTTPBodyBase
  {
    [Preserve]
    public int activationSetId { get; set; }

    [Preserve]
    public ModOrderPairResponse[] mods { get; set; }
  }
}
