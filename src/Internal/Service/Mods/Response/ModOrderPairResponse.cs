/*
 * Pairs a mod id with its position in an activation order.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class ModOrderPairResponse
  {
    [Preserve]
    public int id { get; set; }

    [Preserve]
    public int order { get; set; }
  }
}
