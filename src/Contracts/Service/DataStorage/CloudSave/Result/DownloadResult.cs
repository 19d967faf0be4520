/*
 * Result of downloading a cloud save: the bytes written, the save's etag and the local relative
 * path it was written to.
 */
namespace PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Result
{
    public class DownloadResult : Contracts.Result
    {
        public int Size { get; set; }
        public string Etag { get; set; }
        public string RelativePath { get; set; }
    }
}
