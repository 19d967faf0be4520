/*
 * Like ActivationOrderResponse but also names the game, and carries the activation set id and its
 * mod id and order pairs.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class ResetActivationOrderResponse : HTTPBodyBase
  {
    [Preserve]
    public int activationSetId { get; set; }

    [Preserve]
    public string gameName { get; set; }

    [Preserve]
    public ModOrderPairResponse[] mods { get; set; }
  }
}
