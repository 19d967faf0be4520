/*
 * Body type for a cloud-save download response, passed to the typed parser when the status is not
 * 304.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.DataStorage.CloudSave.Response
{
    [Preserve]
    internal class DownloadResponse : HTTPBodyBase
    {
        [Preserve]
        public string uri { get; set; }
    }
}
