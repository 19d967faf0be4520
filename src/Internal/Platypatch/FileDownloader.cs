/*
 * Downloads one file from an absolute URL into a local file through the context's request builder,
 * writing the body in chunks with a DownloadChunkHandler that keeps the transfer status up to date.
 * Any answer other than 200 or 204 fails the download and removes the partly written file.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Platypatch
{
    /// <summary>
    /// Keeps only its constructor arguments; each download builds its own chunk handler and
    /// request.
    /// </summary>
    internal class FileDownloader : IFileDownloader
    {
        public FileDownloader(IRequestBuilderAndResponseParserFactory requestBuilderAndResponseParserFactory, IFileIO fileIO, int chunkSize)
        {
            _requestBuilderAndResponseParserFactory = requestBuilderAndResponseParserFactory;
            _fileIO = fileIO;
            // Passed to every DownloadChunkHandler this instance creates.
            _chunkSize = chunkSize;
        }

        /// <summary>
        /// With doNotSetTransferStateToSuccessful the transfer stays Ongoing after the file is
        /// written, for callers that download more files on the same transfer.
        /// </summary>
        public async Task<Result> PerformDownload(string url, string absoluteLocalPath, TransferStatus transferStatus, FlowData flowData = null, bool doNotSetTransferStateToSuccessful = false)
        {
            // Wraps the caller's flow data, which may be null, in a new FlowData shared by the
            // stream creation and the request below.
            var fd = new FlowData(flowData);
            // Rejects empty, relative or malformed URLs before any file is created; "files/a.bin",
            // for example, fails here, so there is nothing to delete.
            if (string.IsNullOrWhiteSpace(url) || !Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                return Failed(transferStatus, Errors.InvalidInput.InvalidFormat, $"Malformed URL for download: \"{url}\"");
            }

            Response response;
            DownloadChunkHandler chunkHandler;
            try
            {
                // The using block closes the file stream once Send returns, before the checks
                // below may delete the file.
                using (var fileStream = _fileIO.CreateWriteStream(absoluteLocalPath, fd))
                {
                    // The handler is built on this fileStream and transferStatus, so the body is
                    // written through it as chunks arrive.
                    chunkHandler = new DownloadChunkHandler(transferStatus, _chunkSize, fileStream, absoluteLocalPath);
                    response = await _requestBuilderAndResponseParserFactory.CreateRequestBuilder(fd)
                        .SetHostType(HostTypes.HostType.None)
                        .SetPath(url)
                        .SetContentType(Network.Enums.ContentType.OctetStream)
                        .SetChunkHandler(chunkHandler)
                        .Send().ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // Catches failures from opening the stream or sending: access and security
                // exceptions map to DiskPermissionError, every other exception to FileIOError.
                var category = e is UnauthorizedAccessException || e is System.Security.SecurityException
                    ? Errors.InternalError.DiskPermissionError
                    : Errors.InternalError.FileIOError;
                return Failed(transferStatus, category, $"Error downloading {url}: {e.Message}");
            }

            // Checked before the status code, so a write failure inside the handler fails the
            // download even when the server answered 200.
            if (chunkHandler.Error != null)
            {
                await _fileIO.Delete(absoluteLocalPath).ConfigureAwait(false);
                return Failed(transferStatus, Errors.InternalError.FileIOError, $"Error writing {absoluteLocalPath}: {chunkHandler.Error.Message}");
            }

            // response may be null here; 200 and 204 are the only codes accepted, so a 206 or a
            // 302, for example, removes the file and fails.
            if (response == null || (response.StatusCode != (int)HttpStatusCode.OK && response.StatusCode != (int)HttpStatusCode.NoContent))
            {
                await _fileIO.Delete(absoluteLocalPath).ConfigureAwait(false);
                // When response is null, response?.StatusCode prints as empty text in the message.
                return Failed(transferStatus, Errors.InvalidNetworkResponse.UnexpectedResponseError,
                    $"Download of {url} answered with status {response?.StatusCode}");
            }

            // transferStatus is optional throughout; null skips every state update.
            if (transferStatus != null)
            {
                transferStatus.State = doNotSetTransferStateToSuccessful ? ETransferState.Ongoing : ETransferState.Successful;
            }
            return Result.ResultSuccessful();
        }

        /// <summary>
        /// Shared failure path: it marks the transfer Failed when one is given and wraps category
        /// and message in an Error; it deletes no file, so callers delete it first.
        /// </summary>
        private static Result Failed(TransferStatus transferStatus, Enum category, string message)
        {
            if (transferStatus != null)
            {
                transferStatus.State = ETransferState.Failed;
            }
            return new Result { Success = false, Error = new Error(category, message) };
        }

        private readonly IRequestBuilderAndResponseParserFactory _requestBuilderAndResponseParserFactory;
        private readonly IFileIO _fileIO;
        private readonly int _chunkSize;
    }
}
