/*
 * One dependency entry: mod id, display name, activation order, size, an installed flag and a
 * state, with the state kept as raw text rather than an enum.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class DependencyResponse
  {
    [Preserve]
    public int modId { get; set; }

    [Preserve]
    public string displayName { get; set; }

    [Preserve]
    public int activationOrder { get; set; }

    [Preserve]
    public ulong size { get; set; }

    [Preserve]
    public bool installed { get; set; }

    [Preserve]
    public string state { get; set; }
  }
}
