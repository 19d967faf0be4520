/*
 * One changelog entry: an integer mod version, a released string, details text, a size and a
 * separate userModVersion string.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class ChangeResponse
  {
    [Preserve]
    public int modVersion { get; set; }

    [Preserve]
    public string released { get; set; }

    [Preserve]
    public string details { get; set; }

    [Preserve]
    public ulong size { get; set; }

    [Preserve]
    public string userModVersion { get; set; }
  }
}
