/*
 * Result of loading mods, keyed by mod id; the dictionary starts empty rather than null.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Service.Mods
{
  [Preserve]
  internal class LoadModsResult : Result
  {
    [Preserve]
    public Dictionary<string /*id*/, IMod> Mods { get; set; } = new Dictionary<string /*id*/, IMod>();
  }
}
