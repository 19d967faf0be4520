/*
 * One external link, given as a type string and a URL string.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class ExternalLinkResponse
  {
    [Preserve]
    public string type { get; set; }

    [Preserve]
    public string url { get; set; }
  }
}
