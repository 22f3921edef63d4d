// Stand-in for UnityEngine.Networking's UnityWebRequest and for WWW, over HttpClient. A request runs on
// the thread pool; the coroutine that yields it goes on in the frame after it is done.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class UploadHandler { internal byte[] data; }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }

    public class DownloadHandler
    {
        internal byte[] data = new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D tex;
        public Texture2D texture
        {
            get
            {
                if (tex == null) { tex = new Texture2D(2, 2); tex.LoadImage(data); }
                return tex;
            }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        internal static readonly HttpClient http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly HttpRequestMessage message;
        readonly System.Collections.Generic.List<(string, string)> headers = new System.Collections.Generic.List<(string, string)>();
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public int timeout;
        long responseCode;
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;

        public UnityWebRequest(string url, string method)
        {
            message = new HttpRequestMessage(new HttpMethod(method), url);
        }

        public void SetRequestHeader(string name, string value) => headers.Add((name, value));

        public AsyncOperation SendWebRequest() => new AsyncOperation { task = Task.Run(Send) };

        async Task Send()
        {
            try
            {
                if (uploadHandler != null) message.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var (name, value) in headers)
                    if (!message.Headers.TryAddWithoutValidation(name, value)) message.Content?.Headers.TryAddWithoutValidation(name, value);
                using var cts = new CancellationTokenSource(timeout > 0 ? timeout * 1000 : Timeout.Infinite);
                var response = await http.SendAsync(message, cts.Token);
                var body = await response.Content.ReadAsByteArrayAsync(cts.Token);
                if (downloadHandler != null) downloadHandler.data = body;
                responseCode = (long)response.StatusCode;
            }
            catch (Exception)
            {
                isNetworkError = true;
            }
        }

        /// <summary>
        /// Only the request message is disposed and a request still running on the thread pool goes
        /// on, whereas Unity's Dispose aborts a request in progress.
        /// </summary>
        public void Dispose() => message.Dispose();
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }
}

namespace UnityEngine
{
    // Reads http(s) addresses and local files (a path or file:// address).
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task<byte[]> task;
        public WWW(string url)
        {
            task = url.StartsWith("http") ? Task.Run(() => Get(url)) : Task.Run(() => File.ReadAllBytes(url.StartsWith("file://") ? new Uri(url).LocalPath : url));
        }

        static async Task<byte[]> Get(string url)
        {
            var response = await UnityWebRequest.http.GetAsync(url);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }

        public override bool keepWaiting => !task.IsCompleted;
        public byte[] bytes => task.IsCompletedSuccessfully ? task.Result : new byte[0];
        public string error => task.IsFaulted ? task.Exception.InnerException.Message : null;
        public void Dispose() { }
    }
}
