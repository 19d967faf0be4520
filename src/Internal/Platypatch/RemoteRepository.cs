/*
 * Wraps one named remote repository: relative paths are turned into URLs by a UrlAccessClient, raw
 * bytes are fetched over HTTP, and metadata and manifests are only returned after their detached
 * ".asc" signature checks out against the key ring in the shared IRepoPgpContext. Initialize must
 * run first, because it loads the repository's own key from "_keys/public.gpg" into that ring, and
 * signed fetches check against that ring. A usual flow then reads repository.json, fetches one of
 * the complete, dependencies or patch manifests for a version, and passes that manifest to
 * DownloadFilesInManifest, which skips files that already pass the integrity check and checks
 * every file it downloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Exceptions;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;
using PRILALIO.SDK.Internal.Platypatch.Results;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Internal.Util.Progress;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal class RemoteRepository : IRemoteRepository
    {
        /// <summary>
        /// Only the URL client is built here, from the repository name; every other dependency is
        /// stored as given, so instances made by one factory share them.
        /// </summary>
        public RemoteRepository(string repositoryName, IRequestBuilderAndResponseParserFactory requestBuilderAndResponseParserFactory, IRepoPgpContext repoPgpContext, IFileDownloader fileDownloader, IPathFactory pathFactory, IFileIntegrityVerifier fileIntegrityVerifier, IMessageValidator messageValidator)
        {
            _urlAccessClient = new UrlAccessClient(repositoryName, requestBuilderAndResponseParserFactory);
            _requestBuilderAndResponseParserFactory = requestBuilderAndResponseParserFactory;
            _repoPgpContext = repoPgpContext;
            _fileDownloader = fileDownloader;
            _pathFactory = pathFactory;
            _fileIntegrityVerifier = fileIntegrityVerifier;
            _messageValidator = messageValidator;
        }

        /// <summary>
        /// Fetches the repository key through GetMessageFile, which reads the file and parses the
        /// armour without a signature check, then adds it to the shared key ring.
        /// </summary>
        public async Task Initialize(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);

            var repoKey = await GetMessageFile<PgpKeyMessage>("_keys/public.gpg", fd).ConfigureAwait(false);
            _repoPgpContext.Initialize(repoKey);
        }

        /// <summary>
        /// Throws if the signature of repository.json fails to verify; otherwise the verified UTF-8
        /// text is parsed with TinyJson.
        /// </summary>
        public async Task<RepoMetaData> GetRepositoryMetaData(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);

            var repoMetadataFile = await GetSignedFileAsString("repository.json", fd).ConfigureAwait(false);
            return TinyJson.JSONParser.FromJson<RepoMetaData>(repoMetadataFile);
        }

        /// <summary>
        /// Reads "{version}/complete/manifest"; with version "1.2" that is "1.2/complete/manifest".
        /// </summary>
        public Task<FolderManifest> GetCompleteManifest(string version, FlowData flowData = null)
        {
            return GetManifest(version, "complete", flowData);
        }

        /// <summary>
        /// Reads "{version}/_dependencies/manifest", such as "1.2/_dependencies/manifest".
        /// </summary>
        public Task<FolderManifest> GetDependenciesManifest(string version, FlowData flowData = null)
        {
            return GetManifest(version, "_dependencies", flowData);
        }

        /// <summary>
        /// The sub-folder names both versions: version "1.2" with fromVersion "1.1" reads
        /// "1.2/1.1_to_1.2/manifest".
        /// </summary>
        public Task<FolderManifest> GetPatchManifest(string version, string fromVersion, FlowData flowData = null)
        {
            return GetManifest(version, $"{fromVersion}_to_{version}", flowData);
        }

        /// <summary>
        /// Walks the manifest in order and stops at the first failed download or failed integrity
        /// check, returning the paths gathered so far; files that already pass the check are
        /// skipped without a request, and an empty manifest returns success with an empty list.
        /// </summary>
        public async Task<DownloadFilesResult> DownloadFilesInManifest(FolderManifest manifest, string absoluteLocalRootPath, IProgressController progressController = null, bool doNotSetTransferStateToSuccessful = false, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);

            // Without a progress controller a local TransferStatus is made, so the downloader
            // always gets one even though no caller sees it.
            var transferStatus = progressController?.GetTransferStatus(ETransferType.Download, ETransferServiceType.FolderContent) ?? new TransferStatus(ETransferType.Download, ETransferServiceType.FolderContent, manifest.RemoteFolderPath);

            var downloadedFilesPaths = new List<string>();
            // The total is the sum of all entry sizes, including files that will later be skipped;
            // sizes 100 and 250 give 350, and an empty manifest gives 0.
            var amountToDownload = (ulong)manifest.FileEntries.Sum(fe => fe.Size);
            transferStatus.SetSize(amountToDownload);

            // One unit of sub-progress per file, skipped or downloaded; with no controller
            // subProgress is null and the ?. calls do nothing.
            var subProgress = progressController?.GetSubProcessChunk((ulong)manifest.FileEntries.Length);
            foreach (var fileEntry in manifest.FileEntries)
            {
                var downloadUrl = await _urlAccessClient.GetUrl(manifest.RemoteFolderPath + "/" + fileEntry.RelativePath, null).ConfigureAwait(false);
                var absoluteLocalPath = _pathFactory.GetPath(Path.Combine(absoluteLocalRootPath, fileEntry.RelativePath));
                // The path is recorded before the skip check and the download, so LocalPaths on a
                // failure also holds the file that failed.
                downloadedFilesPaths.Add(absoluteLocalPath);
                
                // For three entries with the flag false this gives true, true, false; it is false
                // only for the final entry, and true for every entry when
                // doNotSetTransferStateToSuccessful is set.
                var isLastFile = doNotSetTransferStateToSuccessful || manifest.FileEntries.Last() != fileEntry;

                if (FileAlreadyDownloaded(manifest, fileEntry, absoluteLocalPath, fd))
                {
                    subProgress?.RecordProgress(1);
                    continue;
                }

                // The URL resolved above is used here only, so skipped files still cost a URL
                // lookup.
                var downloadResult = await _fileDownloader.PerformDownload(downloadUrl, absoluteLocalPath, transferStatus, fd, isLastFile).ConfigureAwait(false);
                if (!downloadResult.Success)
                {
                    var result = downloadResult.CastTo<DownloadFilesResult>();
                    result.LocalPaths = downloadedFilesPaths;
                    return result;
                }

                // Runs after every successful download, so a short or corrupt file ends the loop
                // with an InternalError result.
                if (!_fileIntegrityVerifier.CheckIntegrity(manifest, fileEntry, absoluteLocalPath))
                {
                    return new DownloadFilesResult
                    {
                        Success = false,
                        Error = new Error(Errors.InternalError.InternalError, $"Downloaded file ({absoluteLocalPath}) did not pass integrity check!"),
                        LocalPaths = downloadedFilesPaths
                    };
                }

                subProgress?.RecordProgress(1);
            }

            return new DownloadFilesResult
            {
                Success = true,
                LocalPaths = downloadedFilesPaths
            };
        }

        /// <summary>
        /// Uses the same integrity check as after a download, so a file counts as present only if
        /// it passes that check against the manifest entry.
        /// </summary>
        internal bool FileAlreadyDownloaded(FolderManifest folderManifest, ManifestFileEntry manifestFileEntry, string absolutePath, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            return _fileIntegrityVerifier.CheckIntegrity(folderManifest, manifestFileEntry, absolutePath, fd);
        }

        /// <summary>
        /// Decodes the fetched bytes as UTF-8.
        /// </summary>
        internal async Task<string> GetFileAsString(string relativeFilePath, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            var fileContents = await GetFileAsBytes(relativeFilePath, fd).ConfigureAwait(false);
            return Encoding.UTF8.GetString(fileContents);
        }

        /// <summary>
        /// Resolves the relative path through the repository's URL client first, then fetches the
        /// resulting absolute URL.
        /// </summary>
        internal async Task<byte[]> GetFileAsBytes(string relativeFilePath, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            var versionUri = await _urlAccessClient.GetUrl(relativeFilePath).ConfigureAwait(false);

            return await GetFileInner(versionUri, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Only an absolute, well-formed URL is accepted. The body is streamed in 32 * 1024 =
        /// 32768-byte parts into a MemoryStream. A 200 or 204 status returns whatever was received,
        /// and any other status throws.
        /// </summary>
        internal async Task<byte[]> GetFileInner(string fileUri, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);

            // Null, blank and relative strings all end here with ExceptionWithSubCategory, before
            // any request is sent.
            if (!Uri.IsWellFormedUriString(fileUri, UriKind.Absolute) || string.IsNullOrWhiteSpace(fileUri))
            {
                throw new ExceptionWithSubCategory(Errors.InvalidNetworkResponse.UnexpectedResponseError, $"Malformed URL for fileUri: \"{fileUri}\"");
            }

            // The stream is disposed when the method returns, after ToArray has copied out its
            // bytes.
            using var content = new MemoryStream();
            const int partSize = 32 * 1024;
            var chunkHandler = new DownloadChunkHandler(null, partSize, content);
            // HostType.None with the full URL as the path sends the request to the resolved URL
            // itself rather than to a configured host.
            var response = await _requestBuilderAndResponseParserFactory.CreateRequestBuilder(fd)
                .SetHostType(HostTypes.HostType.None)
                .SetPath(fileUri)
                .SetContentType(Network.Enums.ContentType.OctetStream)
                .SetChunkHandler(chunkHandler)
                .Send().ConfigureAwait(false);

            // A 204 response usually has no body, in which case an empty array is returned and the
            // caller gets no error.
            if (response.StatusCode != (int) HttpStatusCode.OK  && response.StatusCode != 204) // HTTP_OK or HTTP_NO_CONTENT
            {
                throw new Exception($"HTTP request to CDN did not return 200 '{fileUri}'");
            }

            return content.ToArray();
        }

        /// <summary>
        /// The 'as' cast returns null when the parsed message is not of type T, instead of
        /// throwing.
        /// </summary>
        private async Task<T> GetMessageFile<T>(string relativePath, FlowData fd) where T : class, IPgpMessage
        {
            var signatureFile = await GetFileAsString(relativePath).ConfigureAwait(false);
            var message = AsciiArmourParser.GetMessage(signatureFile);
            return message as T;
        }

        /// <summary>
        /// The signature file is the same path with ".asc" appended, so "repository.json" is
        /// checked with "repository.json.asc". Validation runs on the raw bytes before decoding, so
        /// the signed bytes are the exact ones turned into text; a failed check throws and nothing
        /// is returned.
        /// </summary>
        private async Task<string> GetSignedFileAsString(string relativePath, FlowData fd)
        {
            var flowData = new FlowData(fd);
            var fileContents = await GetFileAsBytes(relativePath, flowData).ConfigureAwait(false);
            
            var signatureMessage = await GetMessageFile<PgpSignatureMessage>($"{relativePath}.asc", flowData).ConfigureAwait(false);
            if (!_messageValidator.IsValid(signatureMessage, fileContents, _repoPgpContext.KeyRing))
            {
                throw new Exception($"Signature verification failed, {relativePath} is not valid");
            }

            return Encoding.UTF8.GetString(fileContents);
        }

        /// <summary>
        /// The manifest is read from "{version}/{subPath}/manifest" after its signature is checked.
        /// The FolderManifest is given the folder path without "/manifest", plus the version.
        /// </summary>
        private async Task<FolderManifest> GetManifest(string version, string subPath, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            var relativePath = $"{version}/{subPath}/manifest";
            var manifestFile = await GetSignedFileAsString(relativePath, fd).ConfigureAwait(false);
            return new FolderManifest($"{version}/{subPath}", manifestFile, version);
        }

        private readonly IRequestBuilderAndResponseParserFactory _requestBuilderAndResponseParserFactory;
        /// <summary>
        /// Shared with the factory and every repository it creates; Initialize adds to this key
        /// ring, and GetSignedFileAsString validates against it.
        /// </summary>
        private readonly IRepoPgpContext _repoPgpContext;
        private readonly IFileDownloader _fileDownloader;
        private readonly IPathFactory _pathFactory;
        private readonly IFileIntegrityVerifier _fileIntegrityVerifier;
        private readonly IMessageValidator _messageValidator;
        /// <summary>
        /// Bound to one repository name, so each RemoteRepository resolves paths only within its
        /// own repository.
        /// </summary>
        private readonly UrlAccessClient _urlAccessClient;
    }
}
