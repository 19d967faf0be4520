/*
 * Wraps one GameDataResponse under the game key and does not derive from HTTPBodyBase.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class GetGameDataResponse
  {
    [Preserve]
    public GameDataResponse game { get; set; }
  }
}
