/*
 * Defines the abstract transport for REST calls, file downloads and uploads, default and platform
 * headers, separate timeouts and the list of ongoing transfers. Subclasses supply all of these.
 * The class itself only provides MatchErrorToResponse, which turns the outcome of a Unity web
 * request or a caught exception into an error Response whose body is JSON built by
 * GenerateErrorBody. The helper checks its cases in a fixed order and returns null when none of
 * them applies.
 */
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Network.Enums;
using System.Threading.Tasks;
using PRILALIO.SDK.Network.Util;
using System;
using TinyJson;
using PRILALIO.SDK.Contracts.Util;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Network;
using System.Collections.Generic;
using System.Threading;
using PRILALIO.SDK.Contracts;
using System.Net;
using System.Net.Http;
using System.IO;

namespace PRILALIO.SDK.Network
{
    public abstract class HTTP
    {
        /// <summary>
        /// Request defaults to null for REST, GET, DELETE and PATCH, but callers of PUT and POST
        /// must pass one.
        /// </summary>
        public abstract Task<Response> REST(string url, RESTMethod method, Request request = null, CancellationToken cancellationToken = default(CancellationToken));

        public abstract Task<Response> GET(string url, Request request = null, CancellationToken cancellationToken = default(CancellationToken));

        public abstract Task<Response> PUT(string url, Request request, CancellationToken cancellationToken = default(CancellationToken));

        public abstract Task<Response> POST(string url, Request request, CancellationToken cancellationToken = default(CancellationToken));

        public abstract Task<Response> DELETE(string url, Request request = null, CancellationToken cancellationToken = default(CancellationToken));

        public abstract Task<Response> PATCH(string url, Request request = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Download and Upload both need a Request and take an optional IChunkHandler that handles
        /// the data in chunks.
        /// </summary>
        public abstract Task<Response> Download(string url, Request request, IChunkHandler downloadChunkHandler = null, CancellationToken cancellationToken = default(CancellationToken));

        public abstract Task<Response> Upload(string url, Request request, IChunkHandler uploadChunkHandler = null, CancellationToken cancellationToken = default(CancellationToken));

        public abstract void AddDefaultHeader(string name, string value);

        public abstract void ClearDefaultHeaders();

        public abstract void SetPRILALIOHeaders(string @namespace, string gameVersion, string sdkVersion, string platform);

        /// <summary>
        /// Timeouts are kept separately for REST calls, file uploads and file downloads, and each
        /// is read and set as an int through these pairs.
        /// </summary>
        public abstract int GetTimeoutREST();

        public abstract int GetTimeoutFileUpload();

        public abstract int GetTimeoutFileDownload();

        public abstract void SetTimeoutREST(int timeout);

        public abstract void SetTimeoutFileUpload(int timeout);

        public abstract void SetTimeoutFileDownload(int timeout);

        public abstract System.Collections.Generic.List<ITransferStatus> GetTransfers();

        /// <summary>
        /// An ongoing transfer is identified by its transfer type, its service type and its id
        /// together.
        /// </summary>
        public abstract void RemoveOngoingTransfer(ETransferType transferType, ETransferServiceType transferServiceType, string transferId);

        /// <summary>
        /// Used as the status code of an error Response whenever the given code is null or below
        /// 400; for example, 404 is kept, while 200 or null becomes 418.
        /// </summary>
        public const int DefaultErrorCode = 418;

        // returns an error Response in case there was an error in the request, or null if no error occured
        protected static Response MatchErrorToResponse(bool isUnityRequestDone = true,
                                                       bool isUnityNetworkError = false,
                                                       bool isUnityHttpError = false,
                                                       ulong downloadedBytes = 0,
                                                       string unityErrorMessage = null,
                                                       Exception otherException = null,
                                                       int? statusCode = default(int?)
                                                       )
        {
            // Check if an error could be associated with a particular status code.
            // If not, return a default error code
            int? statusCodeIn = (statusCode != null && statusCode >= 400) ? statusCode : DefaultErrorCode;

            // Both checks are case-insensitive substring matches and are false when no Unity
            // message was given.
            bool isAbortException = unityErrorMessage?.ToLower().Contains("abort") ?? false;
            bool isWriteException = unityErrorMessage?.ToLower().Contains("unable to write data") ?? false;

            // A Unity network error takes priority over any exception or HTTP error. Within it, an
            // unable-to-write message becomes DiskFullError if some bytes had already arrived and
            // FileIOError if none had, and any other network error becomes NetworkError.
            if (isUnityNetworkError)
            {
                if (isWriteException)
                {
                    if (downloadedBytes > 0)
                    {
                        return Response.CreateErrorResponse(Errors.InternalError.DiskFullError.GenerateErrorBody(unityErrorMessage), statusCodeIn);
                    }
                    else
                    {
                        return Response.CreateErrorResponse(Errors.InternalError.FileIOError.GenerateErrorBody(unityErrorMessage), statusCodeIn);
                    }
                }
                else
                {
                    return Response.CreateErrorResponse(Errors.InvalidNetworkResponse.NetworkError.GenerateErrorBody(unityErrorMessage), statusCodeIn);
                }
            }

            // Exceptions are matched by type in this order: a TaskCanceledException maps to
            // TaskTimeoutError, and WebException and HttpRequestException both map to
            // HttpRequestError.
            if (otherException != null)
            {
                if (otherException is System.Threading.Tasks.TaskCanceledException ex)
                {
                    return Response.CreateErrorResponse(Errors.InvalidNetworkResponse.TaskTimeoutError.GenerateErrorBody(ex.ToString()), statusCodeIn);
                }
                else if (otherException is WebException webEx)
                {
                    return Response.CreateErrorResponse(Errors.InvalidNetworkResponse.HttpRequestError.GenerateErrorBody(webEx.ToString()), statusCodeIn);
                }
                else if (otherException is HttpRequestException httpRequestEx)
                {
                    return Response.CreateErrorResponse(Errors.InvalidNetworkResponse.HttpRequestError.GenerateErrorBody(httpRequestEx.ToString()), statusCodeIn);
                }
                else if (otherException is IOException ioException)
                {
                    // Only these two HResult values count as DiskFullError; every other
                    // IOException becomes FileIOError.
                    if (ioException.HResult == unchecked((int)0x80070070) || ioException.HResult == unchecked((int)0x80070027))
                    {
                        return Response.CreateErrorResponse(Errors.InternalError.DiskFullError.GenerateErrorBody(ioException.ToString()), statusCodeIn);
                    }
                    else
                    {
                        return Response.CreateErrorResponse(Errors.InternalError.FileIOError.GenerateErrorBody(ioException.ToString()), statusCodeIn);
                    }
                }
                else if (otherException is NotSupportedException notSupportedEx)
                {
                    // NotSupportedException is reported as DiskPermissionError, and any exception
                    // type not matched above becomes NetworkError.
                    return Response.CreateErrorResponse(Errors.InternalError.DiskPermissionError.GenerateErrorBody(notSupportedEx.ToString()), statusCodeIn);
                }
                else
                {
                    return Response.CreateErrorResponse(Errors.InvalidNetworkResponse.NetworkError.GenerateErrorBody(otherException.ToString()), statusCodeIn);
                }
            }

            // An HTTP error only counts here when no bytes arrived or the message mentions an
            // abort. For example, a 500 with a downloaded body and no abort message passes this
            // check and, if the request is done, the method returns null.
            if (isUnityHttpError && (downloadedBytes == 0 || isAbortException))
            {
                return Response.CreateErrorResponse(Errors.InvalidNetworkResponse.HttpRequestError.GenerateErrorBody(unityErrorMessage), statusCodeIn);
            }

            // A request that is not done and matched none of the cases above is reported as a
            // timeout, with the Unity message appended.
            if (!isUnityRequestDone)
            {
                return Response.CreateErrorResponse(Errors.InvalidNetworkResponse.TaskTimeoutError.GenerateErrorBody("UnityWebRequest.SendWebRequest timed out: " + unityErrorMessage), statusCodeIn);
            }

            return null;
        }


    }
}
