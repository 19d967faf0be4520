/*
 * One requirement of a mod: a string id, product type and name, and an integer version.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class RequirementResponse
  {
    [Preserve]
    public string id { get; set; }

    [Preserve]
    public string productType { get; set; }

    [Preserve]
    public string name { get; set; }

    [Preserve]
    public int version { get; set; }
  }
}
