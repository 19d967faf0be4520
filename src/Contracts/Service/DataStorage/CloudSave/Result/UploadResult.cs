/*
 * Result of uploading a cloud save: its etag and URL.
 */
namespace PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Result
{
    public class UploadResult : Contracts.Result
    {
        public string Etag { get; set; }
        public string Url { get; set; }
    }
}
