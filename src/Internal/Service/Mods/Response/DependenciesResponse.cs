/*
 * Response body that wraps an array of DependencyResponse entries under the mods key.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class DependenciesResponse : HTTPBodyBase
  {
    [Preserve]
    public DependencyResponse[] mods { get; set; }
  }
}
