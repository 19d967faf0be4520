/*
 * Response body with prepend, append and ttl strings; ttl arrives as text, not as a number.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class GetDownloadUrlResponse : HTTPBodyBase
  {
    [Preserve]
    public string prepend { get; set; }

    [Preserve]
    public string append { get; set; }

    [Preserve]
    public string ttl { get; set; }
  }
}
