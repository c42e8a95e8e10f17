// Stand-in for UnityEngine.Networking: real HTTP through HttpClient. Awaiting a request resumes on
// the caller's thread, and a failed request throws, as UniTask's await of a Unity request does.
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly CancellationTokenSource _abort = new CancellationTokenSource();

        public string url { get; }
        public DownloadHandler downloadHandler { get; set; }
        /// <summary>Seconds; 0 waits for ever.</summary>
        public int timeout { get; set; }

        public UnityWebRequest(string url) => this.url = url;

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(Send());

        async Task<UnityWebRequest> Send()
        {
            if (timeout > 0) _abort.CancelAfter(TimeSpan.FromSeconds(timeout));
            using (var response = await Http.GetAsync(url, _abort.Token))
            {
                // A failed status faults the request before the body is read, so
                // downloadHandler.data stays unset. A Unity request keeps the error body, and only
                // UniTask's await turns the failure into an exception.
                if (!response.IsSuccessStatusCode)
                    throw new Exception($"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}: {url}");
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync(_abort.Token);
            }
            return this;
        }

        public void Abort() => _abort.Cancel();

        public void Dispose() => _abort.Dispose();
    }

    public class UnityWebRequestAsyncOperation
    {
        readonly Task<UnityWebRequest> _task;
        internal UnityWebRequestAsyncOperation(Task<UnityWebRequest> task) => _task = task;
        public TaskAwaiter<UnityWebRequest> GetAwaiter() => _task.GetAwaiter();
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public static Texture2D GetContent(UnityWebRequest www) => new Texture2D { bytes = www.downloadHandler.data };
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) =>
            new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
    }
}
