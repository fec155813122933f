// Stand-in for UnityEngine.Networking (UnityWebRequest, UnityWebRequestTexture, DownloadHandler):
// real HTTP through System.Net.Http. The setting UNITY_URL_REWRITE (e.g. http://127.0.0.1:8080/)
// points the code's fixed https://host/path URLs at a local server as <base>host/path.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] bytes;
        public string text => bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);
        internal virtual void Complete() { }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        internal Texture2D texture;

        internal override void Complete()
        {
            var t = new Texture2D(1, 1);
            t.LoadImage(bytes);
            texture = t;
        }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public string url { get; set; }
        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        internal static string Rewrite(string uri)
        {
            var target = Environment.GetEnvironmentVariable("UNITY_URL_REWRITE");
            if (string.IsNullOrEmpty(target) || !Uri.TryCreate(uri, UriKind.Absolute, out var u)) return uri;
            if (u.Scheme != "http" && u.Scheme != "https") return uri;
            return target.TrimEnd('/') + "/" + u.Host + u.PathAndQuery;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var task = Run();
            return new UnityWebRequestAsyncOperation { webRequest = this, done = () => task.IsCompleted };
        }

        async Task Run()
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    var path = new Uri(url).LocalPath;
                    downloadHandler.bytes = await Task.Run(() => File.ReadAllBytes(path)).ConfigureAwait(false);
                    downloadHandler.Complete();
                    result = Result.Success;
                    return;
                }
                var target = Rewrite(url);
                using (var cts = new System.Threading.CancellationTokenSource())
                {
                    if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
                    using (var resp = await client.GetAsync(target, cts.Token).ConfigureAwait(false))
                    {
                        downloadHandler.bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (!resp.IsSuccessStatusCode)
                        {
                            error = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                            result = Result.ProtocolError;
                            return;
                        }
                    }
                }
                try
                {
                    downloadHandler.Complete();
                }
                catch (Exception e)
                {
                    error = "Failed to decode: " + e.Message;
                    result = Result.DataProcessingError;
                    return;
                }
                result = Result.Success;
            }
            catch (Exception e)
            {
                error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host (" + e.GetBaseException().Message + ")";
                result = Result.ConnectionError;
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, where it aborts a request still running
        /// and releases its download handler.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest { url = uri, downloadHandler = new DownloadHandlerTexture() };
    }
}
