/*
 * Backs up, lists, downloads and deletes the signed-in player's save files in cloud storage. Each
 * public method passes a null flow data to an internal overload. Each operation first checks that
 * the player is logged in and that the remote path is a well-formed relative URI, then sends an
 * authenticated REST call under storage/blob/v2 and the namespace segment and turns the response
 * into a typed result. Local files are resolved under the cloud-saves folder of the path factory.
 * Downloads and uploads take the per-file lock from Context.DiskFileLocks, so only one transfer
 * uses a local file at a time, and they count bytes in a TransferStatus. The batch deletes start
 * the single deletes together and return the first failure in input order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Models;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Result;
using PRILALIO.SDK.Internal.Service.DataStorage.CloudSave.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;
using static PRILALIO.SDK.Contracts.StandardConstantValues.Defaults;

namespace PRILALIO.SDK.Internal.Service.DataStorage.CloudSave
{

    internal class CloudSaveService : InternalService, ICloudSaveService
    {
        private readonly IPathFactory _pathFactory;

        internal CloudSaveService(Context context, IPathFactory pathFactory) : base("DataStorage.CloudSave", context)
        {
            _pathFactory = pathFactory;
        }

        public async Task<Contracts.Result> Delete(Entry entry)
        {
            return await Delete(entry.Path, flowData: null);
        }

        public async Task<Contracts.Result> Delete(string remotePath)
        {
            return await Delete(remotePath, flowData: null);
        }

        public async Task<Contracts.Result> Delete(IEnumerable<Entry> entries)
        {
            return await Delete(entries, flowData: null);
        }

        public async Task<Contracts.Result> Delete(params string[] remotePaths)
        {
            return await Delete((IEnumerable<string>)remotePaths, flowData: null);
        }

        public async Task<DownloadResult> Download(string remotePath, string relativePath, string etag = null)
        {
            return await Download(remotePath, relativePath, etag, flowData: null);
        }

        public async Task<ListEntriesResult> ListEntries()
        {
            return await ListEntries(flowData: null);
        }

        public async Task<UploadResult> Upload(string relativePath, string remotePath, bool @public = false)
        {
            return await Upload(relativePath, remotePath, @public, flowData: null);
        }

        /// <summary>
        /// Wraps the caller's flow data in a new FlowData and logs it. PerformDelete then runs the
        /// login and path checks and sends the request.
        /// </summary>
        internal async Task<Contracts.Result> Delete(string remotePath, FlowData flowData = null)
        {
            FlowData o = new FlowData(flowData);
            Log("DataStorage.CloudSave.Delete", LogLevel.L0_Info, o);
            return await PerformDelete(remotePath, o);
        }

        /// <summary>
        /// Starts one delete per path and awaits them all, so every request runs even if an earlier
        /// one fails. Task.WhenAll keeps input order: for paths a, b, c where b and c fail, b's
        /// result is returned. An empty sequence sends nothing and returns success. Each inner call
        /// gets no flow data of its own.
        /// </summary>
        internal async Task<Contracts.Result> Delete(IEnumerable<string> remotePaths, FlowData flowData = null)
        {
            FlowData o = new FlowData(flowData);
            Log("DataStorage.CloudSave.Delete", LogLevel.L0_Info, o);

            List<Task<Contracts.Result>> deleteTasks = new List<Task<Contracts.Result>>();

            foreach (string remotePath in remotePaths)
            {
                deleteTasks.Add(Delete(remotePath));
            }

            foreach (var t in await Task.WhenAll(deleteTasks.ToArray()))
            {
                if (!t.Success)
                {
                    return t;
                }
            }

            return new Contracts.Result
            {
                Success = true
            };
        }

        /// <summary>
        /// Same as the path overload, with each entry's Path used as the remote path.
        /// </summary>
        internal async Task<Contracts.Result> Delete(IEnumerable<Entry> entries, FlowData flowData = null)
        {
            FlowData o = new FlowData(flowData);
            Log("DataStorage.CloudSave.Delete", LogLevel.L0_Info, o);

            List<Task<Contracts.Result>> deleteTasks = new List<Task<Contracts.Result>>();

            foreach (var entry in entries)
            {
                deleteTasks.Add(Delete(entry.Path));
            }

            foreach (var t in await Task.WhenAll(deleteTasks.ToArray()))
            {
                if (!t.Success)
                {
                    return t;
                }
            }

            return new Contracts.Result
            {
                Success = true
            };
        }

        /// <summary>
        /// Shared by all delete overloads. The login check comes first, so a player who is not
        /// logged in gets NotLoggedIn even for a malformed path.
        /// </summary>
        private async Task<Contracts.Result> PerformDelete(string remotePath, FlowData flowData = null)
        {
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn("delete a file from cloud");
            }

            FlowData fd = new FlowData(flowData);
            Log("DataStorage.CloudSave.PerformDelete", LogLevel.L0_Info, fd);

            // Null and malformed paths fail the URI test, and the whitespace test also rejects empty
            // or blank paths, all before any request is built.
            if (!Uri.IsWellFormedUriString(remotePath, UriKind.Relative) || string.IsNullOrWhiteSpace(remotePath))
            {
                return new Contracts.Result
                {
                    Success = false,
                    Error = new Contracts.Error(Errors.InvalidInput.InvalidFormat,
                        string.Format(Culture, "Parameter 'remotePath' is invalid format and should be in accordance with RFC 3986 and RFC 3987: \"{0}\"", remotePath))
                };
            }

            // DELETE on the blob path, followed by the namespace segment, then remotePath, with the
            // auth header.
            Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.DELETE)
                .SetPath("storage/blob/v2")
                .AddNamespaceToPath()
                .AddToPath(remotePath)
                .SetAuthHeader()
                .Send();
            // The result carries success or the server's error as the parser reports it; no body
            // fields are read.
            return CreateResponseParser(response, fd).GetResultObject();
        }

        /// <summary>
        /// On success it adds RelativePath to the result so the caller knows where the file was
        /// written; failures come back unchanged.
        /// </summary>
        internal async Task<DownloadResult> Download(string remotePath, string relativePath, string etag = null, FlowData flowData = null)
        {
            FlowData o = new FlowData(flowData);
            Log("DataStorage.CloudSave.Download", LogLevel.L0_Info, o);

            DownloadResult r = await PerformDownload(remotePath, relativePath, etag, o);

            if (r.Success)
            {
                r.RelativePath = relativePath;
            }

            return r;
        }

        /// <summary>
        /// The login check comes before the flow data is created, so a caller who is not logged in
        /// gets no log line from this method.
        /// </summary>
        private async Task<DownloadResult> PerformDownload(string remotePath, string relativePath, string etag = null, FlowData flowData = null)
        {
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<DownloadResult>("download a cloud save");
            }

            FlowData fd = new FlowData(flowData);
            Log("DataStorage.CloudSave.Download", LogLevel.L0_Info, fd);

            // Only the URI form is checked here; there is no separate whitespace check before the
            // local path is resolved.
            if (!Uri.IsWellFormedUriString(remotePath, UriKind.Relative))
            {
                return new Contracts.Result
                {
                    Success = false,
                    Error = new Contracts.Error(Errors.InvalidInput.InvalidFormat,
                        string.Format(Culture, "Parameter 'remotePath' is invalid format and should be in accordance with RFC 3986 and RFC 3987: \"{0}\"", remotePath))
                }.CastTo<DownloadResult>();
            }

            // Resolved under the cloud-saves folder. The same absolute path is the lock key, so a
            // download and an upload of one local file wait on a single lock.
            string fileAbsolutePath = _pathFactory.GetCloudSavesPath(relativePath);

            // The lock is shared through DiskFileLocks, so it must be released on every path,
            // including exceptions.
            AsyncReaderWriterLock diskLock = Context.DiskFileLocks.FetchLock(fileAbsolutePath);

            // Its writer side is awaited before the file is opened, and released only in the
            // finally block below, after the write stream has been disposed.
            await diskLock.AcquireWriterLock();

            Network.Models.Response response = null;
            // Created outside the try so that ProcessedBytes can still be read after the stream has
            // closed.
            TransferStatus transfer = new TransferStatus(ETransferType.Download, ETransferServiceType.CloudSaves, remotePath);
            try
            {
                // The stream is opened before the request is sent and disposed as soon as Send
                // returns, before the lock is let go.
                using (var fileStream = _context.FileIO.CreateWriteStream(fileAbsolutePath, fd))
                {
                    // The handler gets the transfer, the configured ChunkSize.Value, the open stream and
                    // the path; it receives the body in chunks and counts bytes in the transfer.
                    var chunkHandler = new DownloadChunkHandler(transfer, _context.Config.ChunkSize.Value, fileStream, fileAbsolutePath);
                    // If-None-Match carries the caller's etag, so the server can answer 304 when the
                    // save has not changed since that etag.
                    response = await CreateRequestBuilder(fd)
                        .SetPath("storage/blob/v2")
                        .AddNamespaceToPath()
                        .AddToPath(remotePath)
                        .SetAuthHeader()
                        .AddHeader("If-None-Match", etag)
                        .SetContentType(ContentType.OctetStream)
                        .SetChunkHandler(chunkHandler)
                        .Send();
                }
            }
            catch (Exception e)
            {
                // Errors from opening the file or sending the request end the method here. Access and
                // security exceptions map to DiskPermissionError, anything else to FileIOError, and
                // the exception message goes into the error.
                Log(e.Message, LogLevel.L3_Error);

                Errors.InternalError internalError = Errors.InternalError.FileIOError;

                if (e is System.UnauthorizedAccessException || e is System.Security.SecurityException)
                    internalError = Errors.InternalError.DiskPermissionError;

                return new Contracts.Result
                {
                    Success = false,
                    Error = new Contracts.Error(internalError,
                        string.Format("Error downloading {0}", remotePath), e.Message)
                }.CastTo<DownloadResult>();
            }
            finally
            {
                diskLock.ReleaseWriterLock();
            }

            // A 304 skips parsing and reports success with size 0 and the etag the caller passed in,
            // since no new bytes came.
            if (response.StatusCode != 304)
            {
                var parseHandle = CreateResponseParser<DownloadResponse>(response, fd);
                DownloadResult result = parseHandle.GetResultObject<DownloadResult>();

                // On a parse failure the result is returned with no Size or Etag set.
                if (!result.Success) return result;

                // Size is the byte count the chunk handler recorded in the transfer, cast to int.
                result.Size = (int)transfer.ProcessedBytes;

                // Extract the transfer etag from the HTTP Header
                foreach (string header in response.Headers.Keys)
                {
                    // Header names are matched without regard to case, as HTTP allows any casing; the
                    // first match wins.
                    if (header.ToLower().Equals("etag"))
                    {
                        result.Etag = response.Headers[header];
                        break;
                    }
                }

                return result;
            }
            else
            {
                // Save game hasnt changed since last download.
                return new DownloadResult
                {
                    Success = true,
                    Size = 0,
                    Etag = etag
                };
            }
        }

        /// <summary>
        /// Lists the player's saves. After a successful call with no saves, Entries is an empty
        /// list, never null.
        /// </summary>
        internal async Task<ListEntriesResult> ListEntries(FlowData flowData = null)
        {
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<ListEntriesResult>("retrieve a list of cloud saves");
            }

            FlowData fd = new FlowData(flowData);
            Log("DataStorage.CloudSave.ListEntries", LogLevel.L0_Info, fd);

            Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("storage/blob/v2/list")
                .AddNamespaceToPath()
                .SetAuthHeader()
                .Send();

            // GetResponse gives the ListResponse body; GetResultObject gives the success or error as
            // a ListEntriesResult.
            var parseHandle = CreateResponseParser<ListResponse>(response, fd);
            ListResponse dataStorageList = parseHandle.GetResponse();
            ListEntriesResult result = parseHandle.GetResultObject<ListEntriesResult>();
            // Set before the success check, so even a failed result has a non-null, empty Entries
            // list.
            result.Entries = new List<Entry>();

            if (!result.Success ||
                dataStorageList.list == null ||
                dataStorageList.list.Length == 0)
            {
                return result;
            }

            // Maps each listed save in server order. Dates that fail to parse become null and are
            // logged; they do not stop the loop.
            foreach (ListEntryResponse responseEntry in dataStorageList.list)
            {
                result.Entries.Add(new Entry
                {
                    Hash = responseEntry.etag,
                    Path = responseEntry.path,
                    IsPublic = responseEntry.@public,
                    UserAgent = responseEntry.user_agent,
                    Modified = ParseDateTime(responseEntry.modified, "CloudSave.List", "entry.modified", fd),
                    Id = responseEntry.id,
                    IsOfficial = responseEntry.official,
                    Owner = responseEntry.owner,
                    ContentLength = responseEntry.content_length,
                    Game = responseEntry.game,
                    Created = ParseDateTime(responseEntry.created, "CloudSave.List", "entry.created", fd)
                });
            }

            return result;
        }

        /// <summary>
        /// Like Upload and UpdateCloudEntry, this runs PerformUpload with the same arguments; only
        /// the logged label differs.
        /// </summary>
        internal async Task<UploadResult> AddCloudEntry(string relativePath, string remotePath, bool @public = false, FlowData flowData = null)
        {
            FlowData o = new FlowData(flowData);
            Log("DataStorage.CloudSave.Upload", LogLevel.L0_Info, o);
            return await PerformUpload(relativePath, remotePath, @public, o);
        }

        /// <summary>
        /// Same upload pipeline, logged under the "Update" label.
        /// </summary>
        internal async Task<UploadResult> UpdateCloudEntry(string relativePath, string remotePath, bool @public = false, FlowData flowData = null)
        {
            FlowData o = new FlowData(flowData);
            Log("DataStorage.CloudSave.Update", LogLevel.L0_Info, o);
            return await PerformUpload(relativePath, remotePath, @public, o);
        }

        /// <summary>
        /// Same upload pipeline as AddCloudEntry, under the same log label.
        /// </summary>
        internal async Task<UploadResult> Upload(string relativePath, string remotePath, bool @public = false, FlowData flowData = null)
        {
            FlowData o = new FlowData(flowData);
            Log("DataStorage.CloudSave.Upload", LogLevel.L0_Info, o);
            return await PerformUpload(relativePath, remotePath, @public, o);
        }

        /// <summary>
        /// Sends a local save as a PUT and returns its URL and etag. The checks run in this order:
        /// login, local file exists, remote path form.
        /// </summary>
        internal async Task<UploadResult> PerformUpload(string relativePath, string remotePath, bool @public = false, FlowData flowData = null)
        {
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<UploadResult>("upload a file to cloud save");
            }

            FlowData fd = new FlowData(flowData);
            Log("DataStorage.CloudSave.PerformUpload", LogLevel.L0_Info, fd);

            // Because the file check comes first, a missing local file is reported even when
            // remotePath is also malformed.
            if (!_context.FileIO.PathExists(_pathFactory.GetCloudSavesPath(relativePath)))
            {
                return new Contracts.Result
                {
                    Success = false,
                    Error = new Contracts.Error(Errors.NotFound.NoDocument,
                        string.Format(Culture, "The local file \"{0}\" does not exist", relativePath))
                }.CastTo<UploadResult>();
            }

            // Rejects null, malformed, empty and blank remote paths, as PerformDelete does.
            if (!Uri.IsWellFormedUriString(remotePath, UriKind.Relative) || string.IsNullOrWhiteSpace(remotePath))
            {
                return new Contracts.Result
                {
                    Success = false,
                    Error = new Contracts.Error(Errors.InvalidInput.InvalidFormat,
                        string.Format(Culture, "Parameter 'remotePath' is invalid format and should be in accordance with RFC 3986 and RFC 3987: \"{0}\"", remotePath))
                }.CastTo<UploadResult>();
            }

            // Same absolute path as the existence check; it is also the lock key shared with
            // downloads of this file.
            string fileAbsolutePath = _pathFactory.GetCloudSavesPath(relativePath);

            Network.Models.Response response = null;
            TransferStatus transfer = new TransferStatus(ETransferType.Upload, ETransferServiceType.CloudSaves, remotePath);

            AsyncReaderWriterLock diskLock = Context.DiskFileLocks.FetchLock(fileAbsolutePath);
            // Taken only after the checks pass, so failed checks never wait on the lock.
            await diskLock.AcquireWriterLock();
            try
            {
                // The size is read by opening and closing a read stream, so the transfer knows the
                // total before any chunk is sent.
                ulong size = 0;
                using (Stream fs = _context.FileIO.CreateReadStream(fileAbsolutePath, fd))
                {
                    size = (ulong)fs.Length;
                }
                transfer.SetSize(size < 0 ? 0 : size);
                // The stream argument is null, so the handler works from the absolute path and the
                // configured chunk size.
                var chunkHandler = new UploadChunkHandler(transfer, _context.Config.ChunkSize.Value, null, fileAbsolutePath);
                // PUT with a public query parameter taken from bool.ToString, i.e. "True" or "False".
                response = await CreateRequestBuilder(fd)
                    .SetRestMethod(RESTMethod.PUT)
                    .SetPath("storage/blob/v2")
                    .AddNamespaceToPath()
                    .AddToPath(remotePath)
                    .AddParameterToPath("public", @public.ToString())
                    .SetAuthHeader()
                    .SetContentType(ContentType.OctetStream)
                    .SetChunkHandler(chunkHandler)
                    .Send();
            }
            catch (Exception e)
            {
                // The exception is logged at L1_Debug only, and control goes on to parsing with
                // whatever response was set before it.
                Log("Upload exception: " + e.Message, LogLevel.L1_Debug, fd);
            }
            finally
            {
                // Released on success and on exception alike; the parsing below runs without the lock.
                diskLock.ReleaseWriterLock();
            }

            // GetResponse gives the body that holds uri; GetResultObject gives success or the
            // error.
            var parseHandle = CreateResponseParser<UploadResponse>(response, fd);
            UploadResponse uploadResponse = parseHandle.GetResponse();
            UploadResult result = parseHandle.GetResultObject<UploadResult>();

            if (!result.Success)
                return result;

            // Extract the transfer etag from the HTTP Header
            foreach (string header in response.Headers.Keys)
            {
                if (header.ToLower().Equals("etag"))
                {
                    result.Etag = response.Headers[header];
                    break;
                }
            }

            // Url comes from the body, while Etag came from the headers.
            result.Url = uploadResponse.uri;

            return result;
        }
    }
}
