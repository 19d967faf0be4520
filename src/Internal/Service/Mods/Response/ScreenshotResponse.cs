/*
 * One screenshot, given as an image string and a thumbnail string.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class ScreenshotResponse
  {
    [Preserve]
    public string image { get; set; }

    [Preserve]
    public string thumbnail { get; set; }
  }
}
