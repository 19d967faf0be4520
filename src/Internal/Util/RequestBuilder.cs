/*
 * Builds one backend request: method, path with query parameters, headers, body, host type and
 * an optional chunk handler for file transfers, then sends it through the context's HTTP layer.
 * An error set while building is answered at Send as an error response, without a request. The
 * callbacks registered for send run first, so they can still set headers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Util;
using PRILALIO.SDK.Internal.Credential;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Network.Util;
using TinyJson;

namespace PRILALIO.SDK.Internal.Util
{
    /// <summary>
    /// Internal usage only
    /// All arguments have to be evaluated ahead of time
    /// </summary>
        internal class RequestBuilder
        {
            /// <summary>
            /// Stays Undefined unless set explicitly or by the string and object body setters. Send
            /// adds a Content-Type header only when it is not Undefined.
            /// </summary>
            private ContentType contentType;
            internal readonly Context _context;
            /// <summary>
            /// Awaited one by one in the order registered, with the REST method, at the start of
            /// Send. They run before the error check, so they run even when an error was set.
            /// </summary>
            private readonly List<Func<RESTMethod, Task>> onSendCallbacks = new List<Func<RESTMethod, Task>>();
            /// <summary>
            /// Attached to the request at Send and passed to every log call made through this
            /// builder.
            /// </summary>
            private FlowData flowData;
            private RESTMethod method;
            private Request request;
            private HostTypes.HostType hostType;
            private string path;
            /// <summary>
            /// Query parameters kept in the order added and appended to the URL as given.
            /// </summary>
            private List<_kv> pathParameters;
            /// <summary>
            /// Once set, Send answers with an error response built from this body and makes no
            /// request. A later SetError replaces an earlier one.
            /// </summary>
            private string error = null;
            /// <summary>
            /// Its concrete type picks the transfer: download, upload, or plain REST when null or
            /// of any other type.
            /// </summary>
            private IChunkHandler chunkHandler;
            /// <summary>
            /// Turns a credential into the matching auth header or body by calling back into this
            /// builder.
            /// </summary>
            private readonly IRequestBuilderCredentialBridge credentialBridge = new RequestBuilderCredentialBridge();

            public RequestBuilder(Context context)
            {
                _context = context;
                flowData = null;
                request = new Request();
                hostType = HostTypes.HostType.Default;
                pathParameters = new List<_kv>();
            }

            public RequestBuilder(Context context, FlowData fd) : this(context)
            {
                flowData = new FlowData(fd);
            }

            private void Log(string msg, LogLevel logLevel = LogLevel.L1_Debug)
            {
                _context.Log(msg, logLevel, flowData);
            }

            public RequestBuilder SetRestMethod(RESTMethod restMethod)
            {
                method = restMethod;
                return this;
            }

            public RequestBuilder SetPath(string path)
            {
                this.path = path;
                return this;
            }

            /// <summary>
            /// Only trailing slashes of the current path are trimmed. "a/" plus "b" gives "a/b",
            /// but "a" plus "/b" gives "a//b". A null path simply takes the part.
            /// </summary>
            public RequestBuilder AddToPath(string pathPart)
            {
                if (path == null)
                {
                    path = pathPart;
                }
                else
                {
                    path = path.TrimEnd('/') + "/" + pathPart;
                }
                return this;
            }

            public RequestBuilder AddNamespaceToPath()
            {
                return AddToPath(_context.Namespace);
            }

            /// <summary>
            /// A null value or an empty key is skipped silently, while an empty value is kept as
            /// "key=". Duplicate keys are all appended.
            /// </summary>
            public RequestBuilder AddParameterToPath(string key, string value)
            {
                if (value == null || string.IsNullOrEmpty(key))
                {
                    return this;
                }

                pathParameters.Add(new _kv(key, value));
                return this;
            }

            public RequestBuilder SetContentType(ContentType type)
            {
                contentType = type;
                return this;
            }

            public RequestBuilder AddHeader(string key, string value)
            {
                request.Headers.Add(new Header() { Key = key, Value = value });
                return this;
            }

            /// <summary>
            /// A null auth string adds nothing, but an empty string still adds an empty
            /// Authorization header.
            /// </summary>
            public RequestBuilder SetAuthHeader(string auth)
            {
                if (auth == null)
                {
                    return this;
                }
                return AddHeader("Authorization", auth);
            }

            public RequestBuilder SetAuthHeader(ICredential credential)
            {
                return credentialBridge.SetAuthHeader(this, credential);
            }

            /// <summary>
            /// Uses a SessionToken with no token set and leaves the rest to the credential bridge.
            /// </summary>
            public RequestBuilder SetAuthHeader()
            {
                return SetAuthHeader(new SessionToken());
            }

            public RequestBuilder SetBody(ICredential credential)
            {
                return credentialBridge.SetBody(this, credential);
            }

            /// <summary>
            /// A string body defaults the content type to JSON. The byte array overload below
            /// leaves the content type untouched.
            /// </summary>
            public RequestBuilder SetBody(string body)
            {
                if (contentType == ContentType.Undefined)
                {
                    contentType = ContentType.JSON;
                }
                request.SetBody(body);
                return this;
            }
            public RequestBuilder SetBody(byte[] body)
            {
                request.SetBody(body);
                return this;
            }

            /// <summary>
            /// The object is serialized with TinyJson's ToJson, and JSON is assumed unless a
            /// content type was set before.
            /// </summary>
            public RequestBuilder SetBody(object body)
            {
                if (contentType == ContentType.Undefined)
                {
                    contentType = ContentType.JSON;
                }
                request.SetBody(body.ToJson());
                return this;
            }

            public RequestBuilder SetHostType(HostTypes.HostType hostType)
            {
                this.hostType = hostType;
                return this;
            }

            /// <summary>
            /// Building can continue after this call, but Send will stop at the error.
            /// </summary>
            public RequestBuilder SetError(Enum subCategory, string details)
            {
                error = subCategory.GenerateErrorBody(details);
                return this;
            }

            /// <summary>
            /// Errors given only as text are filed under ThirdPartyException.
            /// </summary>
            public RequestBuilder SetError(string details)
            {
                return SetError(Contracts.Enums.Errors.InternalError.ThirdPartyException, details);
            }

            public RequestBuilder RegisterOnSendCallback(Func<RESTMethod, Task> callback)
            {
                onSendCallbacks.Add(callback);
                return this;
            }

            public Request GetRequest()
            {
                return request;
            }

            /// <summary>
            /// The host name is chosen by environment and host type, with its trailing slash
            /// trimmed. A "/" joins it to the path unless the host type is None. For example, host
            /// "H/", path "/v1/x" and parameters a=1, b=2 give "H/v1/x?a=1&amp;b=2". With an empty
            /// path, the parameters are not appended.
            /// </summary>
            public string GetURL()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append(HostTypes.GetHostName(_context.Config.Environment, _context.Logger, hostType).TrimEnd('/'));

                if (path != null && path.Length > 0)
                {
                    if (hostType != HostTypes.HostType.None)
                    {
                        stringBuilder.Append("/");
                    }
                    stringBuilder.Append(path.TrimStart('/'));

                    for (int i = 0; i < pathParameters.Count; i++)
                    {
                        if (i == 0)
                        {
                            stringBuilder.Append("?");
                        }
                        else
                        {
                            stringBuilder.Append("&");
                        }
                        var kv = pathParameters[i];
                        stringBuilder.Append(kv.key).Append("=").Append(kv.value);
                    }
                }

                return stringBuilder.ToString();
            }
            private Response GetInternalErrorResponse()
            {
                return Response.CreateErrorResponse(error);
            }

            public RequestBuilder SetChunkHandler(IChunkHandler chunkHandler)
            {
                this.chunkHandler = chunkHandler;
                return this;

            }
            /// <summary>
            /// Order: send callbacks, the error check, an empty body for POST and PUT, the
            /// Content-Type header, flow data, then dispatch by chunk handler type.
            /// </summary>
            public async Task<Response> Send(string url = null)
            {
                foreach (var callback in onSendCallbacks)
                {
                    await callback(method).ConfigureAwait(false);
                }
                if (error != null)
                {
                    return GetInternalErrorResponse();
                }

                // POST and PUT with no body is not allowed by firewall
                // Set an empty body, required by firewall rule, unless a file or stream is uploaded
                if (method == RESTMethod.POST || method == RESTMethod.PUT)
                {
                    // An empty JSON body is set only when there is no chunk handler, or it has
                    // neither a stream nor a file path. Any content type set earlier is replaced
                    // with JSON in that case.
                    if (request.Body == null)
                    {
                        if (chunkHandler == null || (chunkHandler.Stream == null && string.IsNullOrEmpty((chunkHandler as ChunkHandler)?.FileAbsolutePath)))
                        {
                            request.Body = new byte[0];
                            contentType = ContentType.JSON;
                        }
                    }
                }

                if (contentType != ContentType.Undefined)
                {
                    // Appended to the request's header list each time Send reaches this point.
                    request.Headers.Add(new Header { Key = "Content-Type", Value = contentType.ToContentTypeString() });

                }
                request.FlowData = flowData;

                if (chunkHandler != null)
                {
                    if (chunkHandler is DownloadChunkHandler)
                    {
                        return await _context.HTTP.Download(GetURL(), request, chunkHandler).ConfigureAwait(false);
                    }

                    if (chunkHandler is UploadChunkHandler)
                    {
                        return await _context.HTTP.Upload(GetURL(), request, chunkHandler).ConfigureAwait(false);
                    }
                }

                return await _context.HTTP.REST(GetURL(), method, request).ConfigureAwait(false);
            }

            /// <summary>
            /// Plain key and value pair, so query parameters keep their order and duplicates.
            /// </summary>
            private class _kv
            {
                public string key;
                public string value;

                public _kv(string k, string v)
                {
                    key = k;
                    value = v;
                }
            }
        }
}
