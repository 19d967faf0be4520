/*
 * Uploads, downloads, lists and deletes the signed-in player's cloud save files.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Models;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Result;

namespace PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave
{
    public interface ICloudSaveService
    {
        /// <summary>
        /// Deletes by Entry or by remote path, or in bulk through the collection and params
        /// overloads.
        /// </summary>
        Task<Contracts.Result> Delete(Entry entry);
        Task<Contracts.Result> Delete(string remotePath);
        Task<Contracts.Result> Delete(IEnumerable<Entry> entries);
        Task<Contracts.Result> Delete(params string[] remotePaths);
        /// <summary>
        /// Download takes the remote path first, while Upload takes the local relative path first;
        /// etag defaults to null.
        /// </summary>
        Task<DownloadResult> Download(string remotePath, string relativePath, string etag = null);
        Task<ListEntriesResult> ListEntries();
        /// <summary>
        /// The @ escapes the keyword so it can be a parameter name; the flag defaults to false.
        /// </summary>
        Task<UploadResult> Upload(string relativePath, string remotePath, bool @public = false);
    }
}
