/*
 * Response body for a created playset, with its numeric id, its name and its game string.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class CreatePlaysetResponse : HTTPBodyBase
  {
    [Preserve]
    public int id { get; set; }

    [Preserve]
    public string name { get; set; }

    [Preserve]
    public string game { get; set; }
  }
}
