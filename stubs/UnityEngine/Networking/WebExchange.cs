// Part of the stand-in for UnityEngine.Networking (the engine is not available here): the HTTP exchange behind UnityWebRequest and WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Sends real requests through one shared HttpClient (10 s time-out). file:// URLs and plain
    /// paths are read from disk at once. The result is filled in before the task completes, so a
    /// completed task means the result is ready.
    /// </summary>
    internal sealed class WebExchange
    {
        static readonly HttpClient client = CreateClient();
        static int pending;

        public long StatusCode;
        public string ReasonPhrase;
        public byte[] Body;
        /// <summary>The transport error text, or null when an answer came back.</summary>
        public string TransportError;
        public Task Task;

        /// <summary>
        /// How many HTTP exchanges are still running (for the frame loop's idle check).
        /// </summary>
        internal static int PendingCount
        {
            get { return Volatile.Read(ref pending); }
        }

        public bool IsDone
        {
            get { return Task != null && Task.IsCompleted; }
        }

        static HttpClient CreateClient()
        {
            HttpClient http = new HttpClient();
            http.Timeout = TimeSpan.FromSeconds(10);
            return http;
        }

        /// <summary>
        /// Starts the exchange. headers may be null; body is sent only when not null.
        /// </summary>
        public static WebExchange Start(string method, string url, IEnumerable<KeyValuePair<string, string>> headers, byte[] body)
        {
            WebExchange exchange = new WebExchange();
            string localPath = LocalPath(url);
            if (localPath != null)
            {
                exchange.ReadFile(localPath);
                exchange.Task = Task.CompletedTask;
                return exchange;
            }
            HttpRequestMessage request;
            try
            {
                request = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? "GET" : method), url);
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                }
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        {
                            continue;
                        }
                        if (request.Content != null)
                        {
                            request.Content.Headers.Remove(header.Key);
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                exchange.TransportError = e.Message;
                exchange.Task = Task.CompletedTask;
                return exchange;
            }
            Interlocked.Increment(ref pending);
            exchange.Task = exchange.Send(request);
            return exchange;
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    StatusCode = (long)response.StatusCode;
                    ReasonPhrase = response.ReasonPhrase;
                    Body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException)
            {
                TransportError = "Request timeout";
            }
            catch (HttpRequestException e)
            {
                TransportError = e.InnerException != null ? e.InnerException.Message : e.Message;
                if (string.IsNullOrEmpty(TransportError))
                {
                    TransportError = "Cannot connect to destination host";
                }
            }
            catch (Exception e)
            {
                TransportError = e.Message;
            }
            finally
            {
                request.Dispose();
                Interlocked.Decrement(ref pending);
            }
        }

        void ReadFile(string path)
        {
            try
            {
                Body = File.ReadAllBytes(path);
                StatusCode = 200;
                ReasonPhrase = "OK";
            }
            catch (Exception)
            {
                TransportError = "Couldn't open file " + path;
            }
        }

        /// <summary>
        /// The file path of a file:// URL or a plain path; null for a web URL.
        /// </summary>
        static string LocalPath(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                Uri uri;
                if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile)
                {
                    return uri.LocalPath;
                }
                return Uri.UnescapeDataString(url.Substring("file:".Length).TrimStart('/').Insert(0, "/"));
            }
            return url;
        }
    }
}
