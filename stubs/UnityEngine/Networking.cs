// Stands in for the Unity engine: UnityWebRequest and its handlers, handing on to System.Net.Http.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Imitates Unity's web request classes by running each request through System.Net.Http on a
    /// background task and buffering the whole response body in memory.
    /// </summary>
    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;
        public byte[] data { get { return bytes; } }
        public string text { get { return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes); } }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        readonly string url, method;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        HttpResponseMessage response;
        volatile bool sent;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>Seconds; 0 waits as long as it takes.</summary>
        public int timeout { get; set; }
        public int redirectLimit { get; set; } = 32;
        public Result result { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        /// <summary>
        /// This stub gives only 0 or 1, where Unity reports the fraction of the body sent so far.
        /// </summary>
        public float uploadProgress { get { return uploadHandler == null || sent ? 1f : 0f; } }

        public void SetRequestHeader(string name, string value) { headers.Add(new KeyValuePair<string, string>(name, value)); }

        public string GetResponseHeader(string name)
        {
            if (response == null) return null;
            IEnumerable<string> values;
            return response.Headers.TryGetValues(name, out values) || response.Content != null && response.Content.Headers.TryGetValues(name, out values) ? string.Join(", ", values) : null;
        }

        /// <summary>
        /// A second call starts another send in this stub, unlike Unity, which throws
        /// InvalidOperationException when a request has already been sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try { await Send(operation); }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = e is OperationCanceledException ? "Request timeout" : (e.GetBaseException().Message ?? "Cannot connect to destination host");
                }
                operation.finished = true;
            });
            return operation;
        }

        async Task Send(UnityWebRequestAsyncOperation operation)
        {
            var handler = new HttpClientHandler { AllowAutoRedirect = redirectLimit > 0 };
            if (redirectLimit > 0) handler.MaxAutomaticRedirections = redirectLimit;
            using (var client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan })
            using (var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
            using (var request = new HttpRequestMessage(new HttpMethod(method), url))
            {
                if (uploadHandler != null) request.Content = new ByteArrayContent(uploadHandler.payload ?? new byte[0]);
                foreach (var h in headers)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                sent = true;
                responseCode = (long)response.StatusCode;
                long? length = response.Content.Headers.ContentLength;
                var buffer = new System.IO.MemoryStream();
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    var chunk = new byte[81920];
                    for (int n; (n = await stream.ReadAsync(chunk, 0, chunk.Length, cancel.Token)) > 0; )
                    {
                        buffer.Write(chunk, 0, n);
                        if (length > 0) operation.share = 0.5f + 0.5f * buffer.Length / length.Value;
                    }
                }
                if (downloadHandler != null) downloadHandler.bytes = buffer.ToArray();
                bool ok = responseCode < 400;
                result = ok ? Result.Success : Result.ProtocolError;
                if (!ok) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
        }

        public void Dispose() { response?.Dispose(); downloadHandler?.Dispose(); uploadHandler?.Dispose(); }
    }
}
