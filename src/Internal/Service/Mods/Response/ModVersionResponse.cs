/*
 * Response body that wraps the list of VersionResponse entries under modVersions.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class ModVersionResponse : HTTPBodyBase
  {
    [Preserve]
    public List<VersionResponse> modVersions { get; set; }
  }
}
