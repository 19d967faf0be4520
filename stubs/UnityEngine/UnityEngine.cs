// Stand-in of the Unity engine (not the engine): only the members that the SDK calls.
// UnityWebRequest does real HTTP by handing on to HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// In this stub this is a settable field under the system temp folder. In Unity,
        /// persistentDataPath is a read-only property that gives a per-platform application data
        /// folder.
        /// </summary>
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "PRILALIO.SDK");
        /// <summary>
        /// Always the fixed text "stub" here, whereas Unity gives the running engine's version.
        /// </summary>
        public static string unityVersion = "stub";
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Gives the machine name here, unlike Unity, which gives an identifier generated for the
        /// device.
        /// </summary>
        public static string deviceUniqueIdentifier => System.Environment.MachineName;
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output here rather than to Unity's console and log file.
        /// </summary>
        public static void Log(object message) { Console.WriteLine(message); }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation
    {
        internal Task Task;
        internal Func<float> Progress;
        public bool isDone => Task.IsCompleted;
        public float progress => isDone ? 1f : Progress();
    }

    public abstract class DownloadHandler : IDisposable
    {
        public virtual byte[] data => null;
        internal virtual void Length(ulong length) { }
        internal abstract bool Receive(byte[] bytes, int length);
        internal virtual void Complete() { }
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream buffer = new MemoryStream();
        public override byte[] data => buffer.ToArray();
        internal override bool Receive(byte[] bytes, int length) { buffer.Write(bytes, 0, length); return true; }
    }

    public abstract class DownloadHandlerScript : DownloadHandler
    {
        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;
        protected virtual void CompleteContent() { }
        protected virtual float GetProgress() => 0f;
        protected virtual void ReceiveContentLengthHeader(ulong contentLength) { }
        internal override void Length(ulong length) => ReceiveContentLengthHeader(length);
        internal override bool Receive(byte[] bytes, int length) => ReceiveData(bytes, length);
        internal override void Complete() => CompleteContent();
    }

    public abstract class UploadHandler : IDisposable
    {
        internal abstract HttpContent Content();
        public void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        private readonly byte[] body;
        public UploadHandlerRaw(byte[] data) { body = data ?? new byte[0]; }
        internal override HttpContent Content() => new ByteArrayContent(body);
    }

    public class UploadHandlerFile : UploadHandler
    {
        private readonly string path;
        public UploadHandlerFile(string filePath) { path = filePath; }
        internal override HttpContent Content() => new StreamContent(File.OpenRead(path));
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly string url, method;
        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        private Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
        private readonly CancellationTokenSource abort = new CancellationTokenSource();
        private long sent, toSend;

        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        /// <summary>
        /// Both flags start false here, unlike Unity, where they default to true. In this stub the
        /// handlers' Dispose does nothing either way, whereas Unity's releases the handler's native
        /// memory.
        /// </summary>
        public bool disposeUploadHandlerOnDispose { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; }
        public long responseCode { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;
        public void Abort() { abort.Cancel(); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation
            {
                Task = Send(),
                Progress = () => toSend > 0 ? (float)Interlocked.Read(ref sent) / toSend : 0f
            };
        }

        private async Task Send()
        {
            try
            {
                if (timeout > 0) abort.CancelAfter(TimeSpan.FromSeconds(timeout));
                var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                {
                    var bytes = await uploadHandler.Content().ReadAsByteArrayAsync().ConfigureAwait(false);
                    toSend = bytes.Length;
                    message.Content = new ByteArrayContent(bytes);
                    sent = toSend;
                }
                foreach (var header in requestHeaders)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        message.Content ??= new ByteArrayContent(new byte[0]);
                        message.Content.Headers.Remove(header.Key);
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using var response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, abort.Token).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                responseHeaders = response.Headers.Concat(response.Content.Headers)
                    .ToDictionary(h => h.Key, h => string.Join(",", h.Value), StringComparer.OrdinalIgnoreCase);
                if (response.Content.Headers.ContentLength is long length) downloadHandler?.Length((ulong)length);
                using var stream = await response.Content.ReadAsStreamAsync(abort.Token).ConfigureAwait(false);
                var chunk = new byte[81920];
                int read;
                while ((read = await stream.ReadAsync(chunk, 0, chunk.Length, abort.Token).ConfigureAwait(false)) > 0)
                {
                    downloadedBytes += (ulong)read;
                    if (downloadHandler != null && !downloadHandler.Receive(chunk, read))
                    {
                        result = Result.DataProcessingError;
                        error = "Download handler stopped the transfer";
                        return;
                    }
                }
                downloadHandler?.Complete();
                // As in Unity, only codes from 400 up are protocol errors (304 Not Modified is not).
                result = responseCode < 400 ? Result.Success : Result.ProtocolError;
                if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = abort.IsCancellationRequested ? "Request aborted" : e.Message;
            }
        }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }
    }
}
