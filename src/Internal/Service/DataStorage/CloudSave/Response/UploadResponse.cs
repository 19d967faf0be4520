/*
 * Body type for a cloud-save upload response; PerformUpload copies uri into the result's Url.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.DataStorage.CloudSave.Response
{
    [Preserve]
    internal class UploadResponse : HTTPBodyBase
    {
        [Preserve]
        public string uri { get; set; }
    }
}
