/*
 * A playset that a mod is installed in, with id and enabled flag, and with installed and
 * preferredVersion both kept as strings.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class PlaysetResponse
  {
    [Preserve]
    public int id { get; set; }

    [Preserve]
    public string installed { get; set; }

    [Preserve]
    public string preferredVersion { get; set; }

    [Preserve]
    public bool enabled { get; set; }
  }
}
