/*
 * Response body with a mod name, file name, presigned URL and content type; here the content type
 * is a string, while GetPresignedUrlResult holds a ContentType value.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
  [Preserve]
  internal class GetPresignedUrlResponse : HTTPBodyBase
  {
    [Preserve]
    public string modName { get; set; }

    [Preserve]
    public string fileName { get; set; }

    [Preserve]
    public string presignedUrl { get; set; }

    [Preserve]
    public string contentType { get; set; }
  }
}
