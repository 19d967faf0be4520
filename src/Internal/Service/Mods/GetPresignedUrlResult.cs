/*
 * Result that carries a presigned URL along with the mod GUID, the file name and the content type
 * it applies to, on top of Result's Success and Error.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Enums;

namespace PRILALIO.SDK.Internal.Service.Mods
{
  [Preserve]
  internal class GetPresignedUrlResult : Result
  {
    [Preserve]
    public string ModGuid { get; set; }

    [Preserve]
    public string FileName { get; set; }

    [Preserve]
    public string PresignedUrl { get; set; }

    [Preserve]
    public ContentType ContentType { get; set; }
  }
}
