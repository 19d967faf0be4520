/*
 * Search hit for a dependant mod: a string mod id, display name, installed flag and state string;
 * not derived from HTTPBodyBase.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class SearchDependantModResponse
  {
    [Preserve]
    public string modId { get; set; }

    [Preserve]
    public string displayName { get; set; }

    [Preserve]
    public bool installed { get; set; }

    [Preserve]
    public string state { get; set; }
  }
}
