/*
 * Response body that wraps an array of SimplifiedDependencyResponse entries under the mods key.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class DependencyCandidatesResponse : HTTPBodyBase
  {
    [Preserve]
    public SimplifiedDependencyResponse[] mods { get; set; }
  }
}
