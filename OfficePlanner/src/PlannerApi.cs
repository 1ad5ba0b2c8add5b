/*
 * Sends HTTP requests to a configured server from Unity coroutines and leaves the outcome in
 * public fields rather than returning it. A caller sets the one-shot options Variant, Gzip,
 * AcceptGzip and Version, runs Request as a coroutine until it ends, then reads Status, Error and
 * Bytes or calls Read. Request checks the base address and builds the body, then sends it through
 * UnityWebRequest, or through SendDirect for hosts IsDirect accepts; SendDirect uses a shared
 * proxy-less HttpClient on a background task. Gzip-marked responses are unpacked off the main
 * thread by Inflate, which has a size cap. Every call resets the result fields, so overlapping
 * requests on one instance overwrite each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace OfficePlanner
{
    public class PlannerApi
    {
        /// <summary>
        /// Request trims trailing slashes from this and appends the path unchanged, so a base
        /// ending in a slash plus a path starting with one still yields a single slash.
        /// </summary>
        public string BaseUrl = SR.D("", 148);
        /// <summary>
        /// When non-empty it is sent on every request in a header after a fixed prefix; an empty
        /// token sends no such header.
        /// </summary>
        public string Token = "";
        /// <summary>
        /// Status code of the last request; it stays 0 when no response arrived, for example on a
        /// rejected address or a failure before the headers on the direct path.
        /// </summary>
        public long Status;
        /// <summary>
        /// Empty means success; otherwise it holds the server's JSON error text or a message built
        /// from a fixed prefix and the failure cause.
        /// </summary>
        public string Error = "";
        /// <summary>
        /// Set only on success and after any gzip unpacking; it stays null after any failure.
        /// </summary>
        public byte[] Bytes;
        /// <summary>
        /// Ranges from 0 to 1 and is written from the background task on the direct path, so it can
        /// change between frames.
        /// </summary>
        public float Progress;
        /// <summary>
        /// Variant, Gzip, AcceptGzip and Version are one-shot: Request copies and clears them at
        /// its start, so they apply to the next request only.
        /// </summary>
        public string Variant;
        /// <summary>
        /// Only adds a request header; the body bytes are sent as given.
        /// </summary>
        public bool Gzip;
        public bool AcceptGzip;               // responses may come back gzip-packed
        public string Version;
        /// <summary>
        /// Written on the background task once response headers arrive and read by the coroutine
        /// after the task ends, to tell failures during the body from failures before any response.
        /// </summary>
        private volatile bool answered;       // the server responded vs. a local failure

        // An address resolving to this machine or the local network (hotspot ranges included) is sent
        // directly, bypassing any proxy.
        public static bool IsDirect(Uri uri)
        {
            // Loopback and two fixed host name tests match without parsing; any other host must be
            // a literal address to qualify.
            if (uri.IsLoopback || uri.Host == SR.D("", 221) || uri.Host.EndsWith(SR.D("", 169), StringComparison.OrdinalIgnoreCase)) return true;
            if (!IPAddress.TryParse(uri.Host, out var ip)) return false;
            var b = ip.GetAddressBytes();
            // IPv6 literals other than loopback, which IsLoopback already accepted, are never
            // direct.
            if (b.Length != 4) return false;
            return b[0] == 10 || b[0] == 127 ||
                   (b[0] == 172 && b[1] >= 16 && b[1] <= 31) ||
                   (b[0] == 192 && b[1] == 168) ||
                   b[0] == 26 || b[0] == 25 ||
                   (b[0] == 100 && b[1] >= 64 && b[1] <= 127) ||   // CGNAT range as Android hotspots use
                   (b[0] == 169 && b[1] == 254);                   // link-local fallback on hotspot hosts
        }

        /// <summary>
        /// Decompresses a whole gzip buffer in memory and throws on corrupt input or on passing the
        /// cap; both callers turn the exception into an error.
        /// </summary>
        static byte[] Inflate(byte[] packed)
        {
            using (var compressed = new MemoryStream(packed))
            using (var stream = new GZipStream(compressed, CompressionMode.Decompress))
            using (var target = new MemoryStream())
            {
                var chunk = new byte[262144];
                int read;
                while ((read = stream.Read(chunk, 0, chunk.Length)) > 0)
                {
                    // The check runs before each write, so the output never exceeds 1,000,000,000
                    // bytes, and highly compressed input stops at the first chunk that would cross
                    // it.
                    if (target.Length + read > 1000000000L) throw new InvalidDataException(SR.D("", 216));  // refuse to unpack beyond the cap
                    target.Write(chunk, 0, read);
                }
                return target.ToArray();
            }
        }

        /// <summary>
        /// One client is shared by every instance for the life of the process; redirects are not
        /// followed, so a 30x reply comes back as a below-400 status with its own body.
        /// </summary>
        static readonly HttpClient Direct = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false })
        {
            Timeout = Timeout.InfiniteTimeSpan   // per-request budget is enforced by the token below
        };

        /// <summary>
        /// Must be driven as a coroutine; results sit in the fields once it finishes. Body
        /// precedence is raw, then json, then data serialised by JsonUtility, and timeout is in
        /// seconds.
        /// </summary>
        public IEnumerator Request(string method, string path, object data = null, byte[] raw = null, string filename = null,
            int timeout = 90, string json = null)
        {
            // The options are cleared before any early exit, so a rejected address still consumes
            // them.
            var variant = Variant; Variant = null;
            var gzip = Gzip; Gzip = false;
            var acceptGzip = AcceptGzip; AcceptGzip = false;
            var version = Version; Version = null;
            // Reset so values from an earlier call never leak into this one.
            Error = ""; Status = 0; Bytes = null; Progress = 0;
            // Accept exactly http(s) and reject embedded credentials; loopback over http is the local-server case.
            if (!Uri.TryCreate(BaseUrl, UriKind.Absolute, out var endpoint)
                || endpoint.Scheme != SR.D("", 137) && endpoint.Scheme != SR.D("", 142) || !string.IsNullOrEmpty(endpoint.UserInfo))
            { Error = SR.D("", 235); yield break; }
            // Plaintext only for loopback; any other host must be https, otherwise the session token and data would
            // travel in the clear whenever the configured address is not loopback.
            if (endpoint.Scheme == SR.D("", 232) && !endpoint.IsLoopback)
            { Error = SR.D("", 156); yield break; }
            var url = BaseUrl.TrimEnd('/') + path;
            byte[] body = data == null && raw == null && json == null ? null : raw ?? Encoding.UTF8.GetBytes(json ?? JsonUtility.ToJson(data));
            // The content type depends only on whether raw bytes were given; json and data share
            // the second type.
            var type = raw != null ? SR.D("", 123) : SR.D("", 22);

            // Yielding the nested coroutine makes this one end when SendDirect does, with the
            // fields already set.
            if (IsDirect(endpoint))
            {
                yield return SendDirect(method, url, body, type, filename, timeout, variant, gzip, acceptGzip, version);
                yield break;
            }
            using (var request = new UnityWebRequest(url, method))
            {
                request.redirectLimit = 0;   // belt for the proxy returning 30x itself
                request.downloadHandler = new DownloadHandlerBuffer();
                // Seconds, the same budget the direct path gives its cancellation token.
                request.timeout = timeout;
                if (body != null)
                {
                    request.uploadHandler = new UploadHandlerRaw(body);
                    request.SetRequestHeader(SR.D("", 152), type);
                }
                if (!string.IsNullOrEmpty(Token)) request.SetRequestHeader(SR.D("", 27), SR.D("", 217) + Token);
                // Percent-escaping turns names with non-ASCII or reserved characters into plain
                // ASCII header values.
                if (filename != null) request.SetRequestHeader(SR.D("", 206), Uri.EscapeDataString(filename));
                if (!string.IsNullOrEmpty(variant)) request.SetRequestHeader(SR.D("", 202), Uri.EscapeDataString(variant));
                if (gzip) request.SetRequestHeader(SR.D("", 52), SR.D("", 215));
                if (acceptGzip) request.SetRequestHeader(SR.D("", 11), SR.D("", 227));
                if (!string.IsNullOrEmpty(version)) request.SetRequestHeader(SR.D("", 30), version);

                var operation = request.SendWebRequest();
                while (!operation.isDone)
                {
                    // Upload progress is reported while the body is still going out, then overall
                    // progress; a half-sent body shows 0.5.
                    Progress = body != null && request.uploadProgress < 1f ? request.uploadProgress : operation.progress;
                    yield return null;
                }
                Status = request.responseCode;
                if (request.result != UnityWebRequest.Result.Success)
                {
                    // Prefers the error field of a JSON reply; the empty catch swallows a parse
                    // failure, leaving the generic message with Unity's error text.
                    try { Error = JsonUtility.FromJson<ErrorResponse>(request.downloadHandler.text)?.error; } catch { }
                    if (string.IsNullOrEmpty(Error)) Error = SR.D("", 155) + request.error;
                }
                else
                {
                    Bytes = request.downloadHandler.data;
                }
                // Only successful bodies can be unpacked, since Bytes is null otherwise, and the
                // header value must equal the fixed string exactly.
                if (Bytes != null && request.GetResponseHeader(SR.D("", 21)) == SR.D("", 161))
                {
                    var packed = Bytes;
                    // Runs on a thread-pool task polled once per frame, so a large body does not
                    // stall rendering; the local copy keeps the lambda off the shared field.
                    var unpack = Task.Run(() => Inflate(packed));
                    while (!unpack.IsCompleted) yield return null;
                    // A corrupt or oversized body leaves Bytes null with an error while Status
                    // keeps the server's code.
                    if (unpack.IsFaulted) { Bytes = null; Error = SR.D("", 239); }
                    else Bytes = unpack.Result;
                }
                // Set last, so a value of 1 means every result field is final.
                Progress = 1f;
            }
        }

        /// <summary>
        /// Carries the outcome from the background task back to the coroutine, so Status, Error and
        /// Bytes are written only on the coroutine side.
        /// </summary>
        private class DirectResult { public long status; public byte[] bytes; public string reason; }

        // Sends to a direct host through HttpClient, bypassing any proxy, and reads the body in chunks.
        private IEnumerator SendDirect(string method, string url, byte[] body, string type, string filename,
            int timeout, string variant, bool gzip, bool acceptGzip, string version)
        {
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                message.Content.Headers.ContentType = new MediaTypeHeaderValue(type);
            }
            if (!string.IsNullOrEmpty(Token)) message.Headers.TryAddWithoutValidation(SR.D("", 96), SR.D("", 90) + Token);
            if (filename != null) message.Headers.TryAddWithoutValidation(SR.D("", 13), Uri.EscapeDataString(filename));
            if (!string.IsNullOrEmpty(variant)) message.Headers.TryAddWithoutValidation(SR.D("", 10), Uri.EscapeDataString(variant));
            if (gzip) message.Headers.TryAddWithoutValidation(SR.D("", 162), SR.D("", 77));
            if (acceptGzip) message.Headers.TryAddWithoutValidation(SR.D("", 64), SR.D("", 192));
            if (!string.IsNullOrEmpty(version)) message.Headers.TryAddWithoutValidation(SR.D("", 106), version);
            // One budget covers both the wait for headers and the whole body read; when it runs
            // out, whichever stage is running is cancelled.
            var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(timeout));
            answered = false;
            var task = Task.Run<DirectResult>(async () =>
            {
                // ResponseHeadersRead returns as soon as headers arrive, so the body can be
                // streamed with progress.
                using (var response = await Direct.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    answered = true;
                    var reply = new DirectResult { status = (int)response.StatusCode, reason = response.ReasonPhrase };
                    // A value of -1 means the length is unknown; progress then stays unchanged
                    // until the end.
                    long length = response.Content.Headers.ContentLength ?? -1;
                    var packed = response.Headers.TryGetValues(SR.D("", 118), out var encodings) && encodings.Contains(SR.D("", 180));
                    // The buffer is pre-sized from Content-Length when that fits an int, otherwise
                    // it starts at 64 KiB.
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var target = new MemoryStream(length > 0 && length < int.MaxValue ? (int)length : 65536))
                    {
                        var chunk = new byte[262144];
                        int read;
                        while ((read = await stream.ReadAsync(chunk, 0, chunk.Length, cancel.Token)) > 0)
                        {
                            target.Write(chunk, 0, read);
                            // For example, 524288 bytes read of 1048576 gives 0.5.
                            if (length > 0) Progress = (float)target.Length / length;
                        }
                        reply.bytes = target.ToArray();
                    }
                    // Only replies below 400 are unpacked; an Inflate exception faults the task
                    // after answered is set, so it is reported as a failure during the body.
                    if (packed && reply.status < 400) reply.bytes = Inflate(reply.bytes);
                    return reply;
                }
            });
            while (!task.IsCompleted) yield return null;
            // Disposed only after the task has finished, so neither is torn down while the request
            // uses them.
            cancel.Dispose();
            message.Dispose();
            Progress = 1f;
            if (task.IsFaulted || task.IsCanceled)
            {
                // GetBaseException unwraps the AggregateException; Exception is null when the task
                // was cancelled rather than faulted.
                var cause = task.Exception == null ? null : task.Exception.GetBaseException();
                if (answered)
                {
                    // Only body-level problems remain once the headers arrived: the per-request budget ran out
                    // mid-body (task.IsCanceled, or TaskCanceledException from the token) versus a mid-body
                    // connection fault, which is a different, transport-shaped failure.
                    Error = SR.D("", 139) +
                        ((task.IsCanceled || cause is TaskCanceledException)
                            ? SR.D("", 207) + timeout + SR.D("", 135) : "") +
                        SR.D("", 81);
                }
                else
                {
                    // Timeouts and socket, HTTP or I/O faults before any response count as an
                    // unreachable host and name its authority (the host, plus the port when not
                    // default); any other exception reports its own message.
                    bool transport = task.IsCanceled || cause is TaskCanceledException || cause is HttpRequestException
                        || cause is WebException || cause is System.Net.Sockets.SocketException || cause is IOException;
                    Error = transport
                        ? (SR.D("", 214) + new Uri(url).Authority + SR.D("", 16))
                        : (SR.D("", 198) + (cause == null ? SR.D("", 12) : cause.Message));
                }
                yield break;
            }
            var result = task.Result;
            Status = result.status;
            // Failure is decided by status code here, so 1xx to 3xx replies all count as success.
            if (Status >= 400)
            {
                try { Error = JsonUtility.FromJson<ErrorResponse>(Encoding.UTF8.GetString(result.bytes))?.error; } catch { }
                // Falls back to the numeric status joined with the reply's reason phrase.
                if (string.IsNullOrEmpty(Error)) Error = SR.D("", 187) + Status + SR.D("", 147) + result.reason;
            }
            else
            {
                Bytes = result.bytes;
            }
        }

        // Decodes the body; throws on invalid JSON so callers can report it instead of silently getting null data.
        public T Read<T>() => JsonUtility.FromJson<T>(Encoding.UTF8.GetString(Bytes));
    }
}
