/*
 * Response body for a renamed playset, with the same id, name and game fields as
 * CreatePlaysetResponse.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class RenamePlaysetResponse : HTTPBodyBase
  {
    [Preserve]
    public int id { get; set; }

    [Preserve]
    public string name { get; set; }

    [Preserve]
    public string game { get; set; }
  }
}
