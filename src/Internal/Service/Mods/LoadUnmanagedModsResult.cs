/*
 * Result that lists mods added and mods removed by a load of unmanaged mods; both lists start
 * empty rather than null.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Service.Mods
{
  [Preserve]
  internal class LoadUnmanagedModsResult : Result
  {
    [Preserve]
    public List<IMod> ModsAdded { get; set; } = new List<IMod>();

    [Preserve]
    public List<IMod> ModsRemoved { get; set; } = new List<IMod>();
  }
}
