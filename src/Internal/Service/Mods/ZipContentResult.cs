/*
 * Result that carries the path of a zip archive.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods
{
  [Preserve]
  internal class ZipContentResult : Result
  {
    [Preserve]
    public string ZipPath { get; set; }
  }
}
