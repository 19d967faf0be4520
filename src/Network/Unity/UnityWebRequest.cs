/*
 * Implements the HTTP transport on top of Unity's UnityWebRequest. REST, Download and Upload each
 * pass an inner async method to the stored synchronization context. That method builds a request
 * with GenerateRequest, sends it, polls for completion every 100 ms until it is done or the
 * timeout runs out, and turns the result into a Response through ParseUnityResponse. Chunked
 * transfers register their status in a locked list of ongoing transfers, update it while sending
 * and mark it Failed on error. Default headers and the three timeouts are instance state, set
 * through the base-class overrides and applied to every request built afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Logging;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network;
using ETransferState = PRILALIO.SDK.Contracts.Enums.ETransferState;
using ILogger = PRILALIO.SDK.Contracts.Logging.ILogger;

namespace PRILALIO.SDK.Network.Unity
{
    /// <summary>
    /// Every touch of a Unity request object happens inside the inner methods started through the
    /// synchronization context, never in the public entry points themselves.
    /// </summary>
    public class UnityWebRequest : HTTP
    {
        /// <summary>
        /// The context handed to OnMainThread for every REST, Download and Upload call.
        /// </summary>
        private readonly SynchronizationContext _unityMainThreadSyncCtx;
        /// <summary>
        /// The lock is static, so one lock is shared by every instance even though each instance
        /// has its own transfer list.
        /// </summary>
        private static object ongoingTransfersLock = new object();
        /// <summary>
        /// Holds the transfers registered by Download and Upload; it is read and changed only under
        /// ongoingTransfersLock.
        /// </summary>
        private List<Contracts.Network.ITransferStatus> ongoingTransfers;
        /// <summary>
        /// Defaults in seconds are 100 for REST and 600 (ten minutes) for each file transfer. They
        /// are used only when the request carries no timeout of its own.
        /// </summary>
        private TimeSpan timeoutREST = new TimeSpan(0, 0, 100);
        private TimeSpan timeoutFileDownload = new TimeSpan(0, 10, 0);
        private TimeSpan timeoutFileUpload = new TimeSpan(0, 10, 0);
        /// <summary>
        /// Added to every request built with a Request object. AddDefaultHeader and
        /// SetPRILALIOHeaders fill it, and ClearDefaultHeaders empties it.
        /// </summary>
        private List<Header> DefaultRequestHeaders = new List<Header>();
        private ILogger _logger;

        public UnityWebRequest(SynchronizationContext unityMainThreadSynchronizationContext, ILogger logger)
        {
            _unityMainThreadSyncCtx = unityMainThreadSynchronizationContext;
            _logger = logger;
            this.ongoingTransfers = new List<Contracts.Network.ITransferStatus>();
        }

        #region main thread sync stuff

        /// <summary>
        /// Returns the task from OnMainThread wrapping InnerRest; GET, PUT, POST, DELETE and PATCH
        /// all funnel through here.
        /// </summary>
        public override Task<Response> REST(string url, RESTMethod method, Request request = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return _unityMainThreadSyncCtx.OnMainThread<Response>(() => InnerRest(url, method, request, cancellationToken));
        }

        /// <summary>
        /// Wraps InnerDownload the same way; with no chunk handler the download becomes a plain
        /// GET.
        /// </summary>
        public override Task<Response> Download(string url, Request request,
            Contracts.Util.IChunkHandler downloadChunkHandler = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return _unityMainThreadSyncCtx.OnMainThread<Response>(() => InnerDownload(url, request, downloadChunkHandler, cancellationToken));
        }

        /// <summary>
        /// Wraps InnerUpload the same way; with no chunk handler the upload becomes a plain PUT.
        /// </summary>
        public override Task<Response> Upload(string url, Request request, Contracts.Util.IChunkHandler uploadChunkHandler = null, 
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return _unityMainThreadSyncCtx.OnMainThread<Response>(() => InnerUpload(url, request, uploadChunkHandler, cancellationToken));
        }

        #endregion

        #region main logic

        /// <summary>
        /// Sends to the injected logger together with the flow data. Without a logger it writes to
        /// Console and drops the level and flow data.
        /// </summary>
        private void Log(string msg, LogLevel logLevel = LogLevel.L0_Info,
            Contracts.Internal.FlowData flowData = null)
        {
            if (_logger != null)
                _logger.Log(msg, logLevel, flowData);
            else Console.WriteLine(msg);
        }

        /// <summary>
        /// Copies the status code, every response header and, when present, the body bytes into a
        /// new Response. It is reached only after MatchErrorToResponse has returned null.
        /// </summary>
        private Response ParseResponse(UnityEngine.Networking.UnityWebRequest uwr, Contracts.Internal.FlowData flowData)
        {
            var r = new Response();
            r.StatusCode = (int)uwr.responseCode;
            Log("==Response Status Code==", LogLevel.L1_Debug, flowData);
            Log(r.StatusCode.ToString(Contracts.StandardConstantValues.Defaults.Culture), LogLevel.L1_Debug, flowData);
            Log("==Response Headers==", LogLevel.L0_Info, flowData);

            // When Unity returns null here, the Response keeps the empty dictionary its
            // constructor created.
            Dictionary<string, string> headers = uwr.GetResponseHeaders();
            if (headers is null)
            {
                Log($" > No headers", LogLevel.L0_Info, flowData);
            }
            else
            {
                foreach (var header in headers)
                {
                    Log(string.Format(Contracts.StandardConstantValues.Defaults.Culture, "{0} : {1}", header.Key, header.Value), LogLevel.L0_Info, flowData);
                    r.Headers.Add(header.Key, header.Value);
                }
            }

            // All four checks must pass. Otherwise Body keeps the one-byte array set by the
            // Response constructor, so callers cannot use a null body to detect that no content
            // came back.
            if (uwr.downloadHandler is not null &&
                uwr.downloadedBytes > 0 &&
                uwr.downloadHandler.data != null &&
                uwr.downloadHandler.data.Length > 0)
            {
                r.Body = uwr.downloadHandler.data;
                // Body logging calls _logger directly, so unlike Log there is no Console fallback.
                // The bytes are decoded as UTF-8 only for the log.
                _logger?.Log("==Response Body==", LogLevel.L1_Debug, flowData);
                _logger?.Log(Encoding.UTF8.GetString(r.Body), LogLevel.L1_Debug, flowData);
            }

            return r;
        }

        /// <summary>
        /// Builds the Unity request for all three kinds of call. Headers, body, handlers and
        /// timeout are applied only when a Request is given; a null request yields a request with
        /// just the method and URL.
        /// </summary>
        private UnityEngine.Networking.UnityWebRequest GenerateRequest(string url, RESTMethod method, Request prilalioRequest,
            DownloadHandler downloadHandler = null, UploadHandler uploadHandler = null)
        {
            // Local helper that binds the request's flow data to each log call.
            void LogI(string msg, LogLevel level)
            {
                this.Log(msg, level, prilalioRequest?.FlowData);
            }

            // The enum name is used as the HTTP verb, so RESTMethod.PATCH becomes "PATCH".
            var unityRequest = new UnityEngine.Networking.UnityWebRequest(url, method.ToString());
            LogI("==Request URL==", LogLevel.L1_Debug);
            LogI($"{method} {url}", LogLevel.L1_Debug);
            if (prilalioRequest is not null)
            {
                LogI("==Request Headers==", LogLevel.L1_Debug);
                var headers = new List<Header>(prilalioRequest.Headers);
                // Defaults are appended into a copy of the request's list, after the caller's own
                // headers, and that combined list is what gets applied.
                headers.AddRange(DefaultRequestHeaders);

                foreach (Header header in headers)
                {
                    string headerKey = header.Key;
                    string headerValue = header.Value ?? string.Empty;

                    // A header that Unity rejects is logged and skipped, so the remaining headers
                    // are still set.
                    try
                    {
                        // Authorization values are masked as "***" and logged at Debug; every
                        // other header is logged in full at Info.
                        LogI(string.Format(Contracts.StandardConstantValues.Defaults.Culture, "{0} : {1}", headerKey,
                                (headerKey == "Authorization") ? "***" : headerValue), 
                            (headerKey == "Authorization") ? LogLevel.L1_Debug : LogLevel.L0_Info);
                        unityRequest.SetRequestHeader(headerKey, headerValue);
                    }
                    catch (Exception ex)
                    {
                        LogI(
                            string.Format(Contracts.StandardConstantValues.Defaults.Culture, "Error setting request headers for HTTP call: {0}",
                                ex.Message), LogLevel.L3_Error);
                    }
                }

                // A non-empty body with no handler passed gets a raw upload handler. A handler
                // passed by the caller, such as the file handler from InnerUpload, wins over the
                // body.
                if (prilalioRequest.Body != null && prilalioRequest.Body.Length > 0)
                {
                    if (uploadHandler == null)
                    {
                        uploadHandler = new UploadHandlerRaw(prilalioRequest.Body);
                    }

                    unityRequest.uploadHandler = uploadHandler;
                }
                else if (uploadHandler != null)
                {
                    LogI("==Append Uploader==", LogLevel.L1_Debug);
                    unityRequest.uploadHandler = uploadHandler;
                }

                // When no handler is given, the response is buffered in memory so that
                // ParseResponse can read downloadHandler.data.
                if (downloadHandler is null)
                {
                    downloadHandler = new DownloadHandlerBuffer();
                }

                unityRequest.downloadHandler = downloadHandler;
                
                // A timeout of zero or below leaves the Unity timeout at 0, which InnerRest then
                // replaces with timeoutREST.
                if (prilalioRequest.Timeout > 0)
                {
                    unityRequest.timeout = prilalioRequest.Timeout;
                }
            }
            // The request owns both handlers, so the using blocks that dispose the request also
            // dispose them.
            unityRequest.disposeUploadHandlerOnDispose = true;
            unityRequest.disposeDownloadHandlerOnDispose = true;

            return unityRequest;
        }

        /// <summary>
        /// Wraps the chunk handler so that received data goes to it instead of a memory buffer.
        /// </summary>
        private static DownloadHandler GenerateDownloadHandler(Contracts.Util.IChunkHandler downloadChunkHandler)
        {
            return new PRILALIODownloadHandler(downloadChunkHandler);
        }

        private static UploadHandler GenerateUploadHandler(Request request)
        {
            return new UploadHandlerRaw(request.Body);
        }

        /// <summary>
        /// Streams the upload body from the file at the given absolute path.
        /// </summary>
        private static UploadHandler GenerateUploadFileHandler(string fileAbsoluteFilePath)
        {
            return new UploadHandlerFile(fileAbsoluteFilePath);
        }

        /// <summary>
        /// Lets MatchErrorToResponse judge the outcome from completion, error kind, downloaded
        /// bytes, the error texts and the status code. Only when it returns null is the chunk
        /// handler told Done and the full response parsed.
        /// </summary>
        private Response ParseUnityResponse(UnityWebRequestAsyncOperation sendingProgress,
            UnityEngine.Networking.UnityWebRequest unityRequest,
            Contracts.Internal.FlowData flowData,
            Contracts.Util.IChunkHandler chunkHandler = null)
        {
            Log("Response received, parsing", LogLevel.L1_Debug, flowData);

            // Unity reports a single result value, so at most one of these two flags is true.
            bool isProtocolError = unityRequest.result == UnityEngine.Networking.UnityWebRequest.Result.ProtocolError;
            bool isConnectionError = unityRequest.result == UnityEngine.Networking.UnityWebRequest.Result.ConnectionError;
            long statusCode = (long)unityRequest.responseCode;
            var response = MatchErrorToResponse(
                sendingProgress.isDone, isConnectionError,
                isProtocolError, unityRequest.downloadedBytes,
                unityRequest.error, chunkHandler?.Error,
                (int)statusCode);

            if (response is not null)
                return response;
            if (chunkHandler is not null)
                chunkHandler.Done();

            return this.ParseResponse(unityRequest, flowData);
        }

        #endregion

        #region Unity

        /// <summary>
        /// Sends a request with a buffered response and waits for it by polling; a cancelled token
        /// aborts the Unity request.
        /// </summary>
        private async Task<Response> InnerRest(string url, RESTMethod method, Request request = null, CancellationToken cancellationToken = new CancellationToken())
        {
            Contracts.Internal.FlowData flowData = request?.FlowData;
            void LogI(string logMsg, LogLevel level) { this.Log(logMsg, level, flowData); }

            LogI("Building request", LogLevel.L1_Debug);

            using (var unityRequest = this.GenerateRequest(url, method, request))
            {
                // Abort is how the token stops the transfer. The registration is disposed in
                // finally, so a later cancellation does not reach the request once waiting is
                // over.
                var tokenRegistration = cancellationToken.Register(() => unityRequest.Abort());
                LogI("Sending request", LogLevel.L1_Debug);
                LogI("Awaiting response", LogLevel.L1_Debug);


                // GenerateRequest has already copied any Request timeout above zero; only the
                // fallback value 0 is replaced here, giving 100 with the defaults.
                if (unityRequest.timeout == 0)
                {
                    unityRequest.timeout = (int)this.timeoutREST.TotalSeconds;
                }

                UnityWebRequestAsyncOperation sendingProgress;
                try
                {
                    sendingProgress = unityRequest.SendWebRequest();

                    // Polls in 100 ms steps, so timeout × 10 iterations covers the timeout: 100 s
                    // gives 1000 polls. If the request is still not done after the last poll,
                    // parsing goes ahead with isDone false.
                    for (var i = 0; i < unityRequest.timeout * 10; i++) // 10 per second max time abort
                    {
                        if (sendingProgress.isDone)
                        {
                            break;
                        }

                        // There is no ConfigureAwait(false), so each iteration resumes on the
                        // context captured at the await and the Unity objects are read there.
                        await Task.Delay(100);
                    }
                }
                catch (Exception e)
                {
                    // An exception while sending becomes an error response built with completion
                    // set to true, no error flags, zero bytes and the exception as the last
                    // argument.
                    return MatchErrorToResponse(true, false, false, 0, null, e);
                }
                finally
                {
                    tokenRegistration.Dispose();
                }

                // Runs inside the using block, so the request and its handlers are still alive
                // while being parsed.
                return ParseUnityResponse(sendingProgress, unityRequest, flowData);
            }
        }

        /// <summary>
        /// Each of these five verbs only picks the RESTMethod value passed to REST.
        /// </summary>
        public override async Task<Response> GET(string url, Request request = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await this.REST(url, RESTMethod.GET, request, cancellationToken).ConfigureAwait(false);
        }

        public override async Task<Response> PUT(string url, Request request, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await this.REST(url, RESTMethod.PUT, request, cancellationToken).ConfigureAwait(false);
        }

        public override async Task<Response> POST(string url, Request request, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await this.REST(url, RESTMethod.POST, request, cancellationToken).ConfigureAwait(false);
        }

        public override async Task<Response> DELETE(string url, Request request = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await this.REST(url, RESTMethod.DELETE, request, cancellationToken).ConfigureAwait(false);
        }

        public override async Task<Response> PATCH(string url, Request request = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await this.REST(url, RESTMethod.PATCH, request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Streams a GET response into the chunk handler while tracking its transfer status, and
        /// returns a response without a body on success.
        /// </summary>
        private async Task<Response> InnerDownload(string url, Request request,
            Contracts.Util.IChunkHandler downloadChunkHandler = null,
            CancellationToken cancellationToken = new CancellationToken())
        {
            Contracts.Internal.FlowData flowData = request?.FlowData;
            void LogI(string logMsg, LogLevel level) { this.Log(logMsg, level, flowData); }

            // This path forwards no cancellation token and registers no transfer status.
            if (downloadChunkHandler == null)
            {
                //download without chunkhandling (just as regular rest call)
                return await this.GET(url, request).ConfigureAwait(false);
            }


            // Registering replaces any earlier entry with the same service type, type and id.
            if (downloadChunkHandler.TransferStatus != null)
            {
                LogI("Incoming transfer was added to ongoing", LogLevel.L1_Debug);
                this.AddOngoingTransfer(downloadChunkHandler.TransferStatus, flowData);
            }

            // Set before GenerateRequest so that it reaches unityRequest.timeout. With a null
            // request the download default is applied to the Unity request instead.
            if (request != null && request.Timeout == 0)
            {
                request.Timeout = (int)this.timeoutFileDownload.TotalSeconds;
            }


            LogI("Building request", LogLevel.L1_Debug);

            // The custom download handler is passed in, so GenerateRequest does not create a
            // buffer handler; no upload handler is set.
            using (var unityRequest = this.GenerateRequest(url,
                Network.Enums.RESTMethod.GET, request,
                GenerateDownloadHandler(downloadChunkHandler), null))
            {
                var tokenRegistration = cancellationToken.Register(() => unityRequest.Abort());

                if (unityRequest.timeout == 0)
                {
                    unityRequest.timeout = (int)this.timeoutFileDownload.TotalSeconds;
                }

                LogI("Sending request", LogLevel.L1_Debug);
                LogI("Awaiting response", LogLevel.L1_Debug);

                UnityWebRequestAsyncOperation sendingProgress;
                try
                {
                    sendingProgress = unityRequest.SendWebRequest();
                    for (var i = 0; i < unityRequest.timeout * 10; i++) // 10 per second max time abort
                    {
                        if (sendingProgress.isDone)
                        {
                            break;
                        }

                        await Task.Delay(100);
                    }
                }
                catch (Exception e)
                {
                    // Marks the transfer Failed before returning the error response.
                    if (downloadChunkHandler.TransferStatus is not null)
                    {
                        var statusObj = (downloadChunkHandler.TransferStatus as Network.Models.TransferStatus);
                        statusObj.State = Contracts.Enums.ETransferState.Failed;
                    }
                    return MatchErrorToResponse(true, false, false, 0, null, e);
                }
                finally
                {
                    tokenRegistration.Dispose();
                }

                var response = ParseUnityResponse(sendingProgress, unityRequest, flowData, downloadChunkHandler);
                // DefaultErrorCode is the only code treated as a failed transfer; any other code,
                // non-2xx ones included, leaves the state unchanged here.
                if (response.StatusCode == HTTP.DefaultErrorCode)
                {
                    var statusObj = (downloadChunkHandler.TransferStatus as Network.Models.TransferStatus);
                    if (statusObj is not null)
                    {
                        statusObj.State = Contracts.Enums.ETransferState.Failed;
                    }

                    return response;
                }

                // response is typically HTTP OK with 0 initial body content on success, 
                // remove that content and set code to a 'proper' success code
                response.Body = null;
                if (response.StatusCode == 200 /*HTTP OK*/)
                {
                    response.StatusCode = 204; // HTTP No Content
                }

                return response;
            }
        }

        /// <summary>
        /// Sends a PUT whose body comes from memory or from a file, updating the transfer's
        /// processed bytes from Unity's upload progress while it waits.
        /// </summary>
        private async Task<Response> InnerUpload(string url, Request request,
            Contracts.Util.IChunkHandler uploadChunkHandler = null, CancellationToken cancellationToken = new CancellationToken())
        {
            Contracts.Internal.FlowData flowData = request?.FlowData;
            void LogI(string logMsg, LogLevel level) { this.Log(logMsg, level, flowData); }

            // This path forwards no cancellation token and registers no transfer status.
            if (uploadChunkHandler == null)
            {
                // upload without chunkhandling (just as regular request call)
                return await this.PUT(url, request).ConfigureAwait(false);
            }

            UploadHandler uploadHandler = null;
            // Uploads from memory when the chunk handler has neither a stream nor a file path,
            // sends the stream's bytes when it has a stream alone, and otherwise sends the file at
            // FileAbsolutePath, read through the ChunkHandler type.
            if (uploadChunkHandler.Stream is null && string.IsNullOrEmpty((uploadChunkHandler as ChunkHandler).FileAbsolutePath))
            {
                uploadHandler = GenerateUploadHandler(request);
            }
            else if (string.IsNullOrEmpty((uploadChunkHandler as ChunkHandler).FileAbsolutePath))
            {
                var streamBytes = new MemoryStream();
                uploadChunkHandler.Stream.CopyTo(streamBytes);
                uploadHandler = new UploadHandlerRaw(streamBytes.ToArray());
            }
            else
            {
                uploadHandler = GenerateUploadFileHandler((uploadChunkHandler as ChunkHandler).FileAbsolutePath);
            }

            var status = uploadChunkHandler.TransferStatus;
            if (status != null)
            {
                LogI("Outgoing transfer was added to ongoing", LogLevel.L1_Debug);
                this.AddOngoingTransfer(status, flowData);
            }

            // Same rule as downloads, but with the upload default of 600 s.
            if (request != null && request.Timeout == 0)
            {
                request.Timeout = (int)this.timeoutFileUpload.TotalSeconds;
            }

            LogI("Building request", LogLevel.L1_Debug);

            using (var unityRequest = this.GenerateRequest(url,
                Enums.RESTMethod.PUT, request,
                null, uploadHandler))
            {
                var tokenRegistration = cancellationToken.Register(() => unityRequest.Abort());

                LogI("Sending request", LogLevel.L1_Debug);
                LogI("Awaiting response", LogLevel.L1_Debug);

                // Runs after the request is built and before it is sent.
                uploadChunkHandler.Initialize();

                UnityWebRequestAsyncOperation sendingProgress;
                try
                {
                    sendingProgress = unityRequest.SendWebRequest();
                    for (var i = 0; i < unityRequest.timeout * 10; i++) // 10 per second max time abort
                    {
                        // Logged on every poll at Info, so up to ten lines a second.
                        LogI($"Waiting timeout... {sendingProgress.progress}", Contracts.Enums.LogLevel.L0_Info);

                        // Raises ProcessedBytes to progress × Size by adding the difference. For
                        // example, Size 1000, progress 0.25 and 100 bytes already counted adds
                        // 150, giving 250.
                        if (status is not null)
                        {
                            (status as Network.Models.TransferStatus).AddToProcessedBytes((ulong)(sendingProgress.progress * status.Size) - status.ProcessedBytes);
                        }

                        if (sendingProgress.isDone)
                        {
                            break;
                        }

                        await Task.Delay(100);
                    }
                }
                catch (Exception e)
                {
                    if (status is not null)
                    {
                        var statusObj = (status as Network.Models.TransferStatus);
                        statusObj.State = Contracts.Enums.ETransferState.Failed;
                    }
                    return MatchErrorToResponse(true, false, false, 0, null, e);
                }
                finally
                {
                    tokenRegistration.Dispose();
                }

                var response = ParseUnityResponse(sendingProgress, unityRequest, flowData, uploadChunkHandler);
                // As with downloads, only DefaultErrorCode marks the transfer Failed; the response
                // is returned as parsed, body included.
                if (response.StatusCode == HTTP.DefaultErrorCode && status is not null)
                {
                    var statusObj = (status as Network.Models.TransferStatus);
                    statusObj.State = Contracts.Enums.ETransferState.Failed;
                }

                return response;
            }
        }
        #endregion

        #region base override

        /// <summary>
        /// Appends without checking for an existing name, so adding the same name twice sends it
        /// twice.
        /// </summary>
        public override void AddDefaultHeader(string name, string value)
        {
            DefaultRequestHeaders.Add(new Header()
            {
                Key = name,
                Value = value
            });
        }

        public override void ClearDefaultHeaders()
        {
            DefaultRequestHeaders.Clear();
        }

        /// <summary>
        /// Appends the identification headers on every call, so calling it twice adds each header
        /// twice. Game version and platform are added only when non-empty.
        /// </summary>
        public override void SetPRILALIOHeaders(string @namespace, string gameVersion, string sdkVersion, string platform)
        {
            DefaultRequestHeaders.Add(new Header()
            {
                Key = "X-PRILALIO-SDK-Type",
                Value = "C#"
            });

            DefaultRequestHeaders.Add(new Header()
            {
                Key = "X-PRILALIO-SDK-Version",
                Value = sdkVersion
            });

            DefaultRequestHeaders.Add(new Header()
            {
                Key = "X-PRILALIO-Game-Name",
                Value = @namespace,
            });

            // The value joins a fixed engine prefix with the running Unity version.
            DefaultRequestHeaders.Add(new Header()
            {
                Key = "X-PRILALIO-Game-Engine",
                Value = "unity/" + Application.unityVersion
            });

            // This returns the constant "windows", so the platform header is added whenever this
            // method runs.
            var prilalioPlatform = this.GetPrilalioPlatformString();
            if (!string.IsNullOrEmpty(gameVersion))
            {
                DefaultRequestHeaders.Add(new Header()
                {
                    Key = "X-PRILALIO-Game-Version",
                    Value = gameVersion
                });
            }

            if (!string.IsNullOrEmpty(prilalioPlatform))
            {
                DefaultRequestHeaders.Add(new Header()
                {
                    Key = "X-PRILALIO-Platform",
                    Value = prilalioPlatform
                });
            }
        }

        /// <summary>
        /// Each getter truncates its TimeSpan to whole seconds.
        /// </summary>
        public override int GetTimeoutREST()
        {
            return (int)this.timeoutREST.TotalSeconds;
        }

        public override int GetTimeoutFileUpload()
        {
            return (int)this.timeoutFileUpload.TotalSeconds;
        }

        public override int GetTimeoutFileDownload()
        {
            return (int)this.timeoutFileDownload.TotalSeconds;
        }

        /// <summary>
        /// Takes seconds, so 90 becomes 1 min 30 s. The new value affects only requests started
        /// afterwards.
        /// </summary>
        public override void SetTimeoutREST(int timeout)
        {
            this.timeoutREST = new TimeSpan(0, 0, timeout);
        }

        public override void SetTimeoutFileUpload(int timeout)
        {
            this.timeoutFileUpload = new TimeSpan(0, 0, timeout);
        }

        public override void SetTimeoutFileDownload(int timeout)
        {
            this.timeoutFileDownload = new TimeSpan(0, 0, timeout);
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while transfers are
        /// added or removed.
        /// </summary>
        public override List<Contracts.Network.ITransferStatus> GetTransfers()
        {
            lock (ongoingTransfersLock)
            {
                return this.ongoingTransfers.ToList();
            }
        }

        public override void RemoveOngoingTransfer(ETransferType transferType, ETransferServiceType transferServiceType, string transferId)
        {
            lock (ongoingTransfersLock)
            {
                // Walks backwards so RemoveAt does not shift unvisited items; every entry matching
                // all three keys is removed.
                for (var i = this.ongoingTransfers.Count - 1; i >= 0; i--)
                {
                    var item = this.ongoingTransfers[i];

                    if (item.ServiceType == transferServiceType &&
                        item.Type == transferType &&
                        item.Id == transferId)
                    {
                        this.ongoingTransfers.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps at most one entry per service type, type and id. Older matches are removed, with a
        /// warning if one is still Ongoing, and then the new status is appended.
        /// </summary>
        private void AddOngoingTransfer(Contracts.Network.ITransferStatus transferStatus, Contracts.Internal.FlowData flowData = null)
        {
            lock (ongoingTransfersLock)
            {
                for (var i = this.ongoingTransfers.Count - 1; i >= 0; i--)
                {
                    var item = this.ongoingTransfers[i];

                    if (item.ServiceType == transferStatus.ServiceType &&
                        item.Type == transferStatus.Type &&
                        item.Id == transferStatus.Id)
                    {
                        if (item.State == ETransferState.Ongoing)
                        {
                            Log("New transfer started while a transfer with same ID is still ongoing. The old transfer status will be overwritten. Service type: " + item.ServiceType.ToString() + ", Transfer ID: " + item.Id, LogLevel.L2_Warning, flowData);
                        }

                        this.ongoingTransfers.RemoveAt(i);
                    }
                }
                
                this.ongoingTransfers.Add(transferStatus);
            }
        }
        #endregion

        #region util

        private string GetPrilalioPlatformString()
        {
            return "windows";
        }

        #endregion
    }
}
