// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest over HttpClient (file:// URIs and
// plain file paths read the disk). A request sent during a frame has its answer in by the start of the next frame — the engine
// waits for it there — so runs repeat whatever the network's speed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] m_Data;

        public byte[] data
        {
            get { return m_Data; }
        }

        public string text
        {
            get { return m_Data == null ? null : System.Text.Encoding.UTF8.GetString(m_Data); }
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler
    {
        internal byte[] m_Data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_Data = data;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient s_Client = new HttpClient();
        private static readonly List<Task> s_Pending = new List<Task>();
        private readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        private System.Threading.CancellationTokenSource m_Cancel;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET");
        }

        public static UnityWebRequest Get(Uri uri)
        {
            return new UnityWebRequest(uri.AbsoluteUri, "GET");
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, "HEAD");
        }

        public void SetRequestHeader(string name, string value)
        {
            m_Headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            // Unlike Unity, where a timeout of 0 means the request never times out, a 0 or
            // negative timeout here gives a 30 second limit; a set timeout counts whole seconds,
            // as in Unity.
            m_Cancel = new System.Threading.CancellationTokenSource(timeout > 0 ? timeout * 1000 : 30000);
            Task task = Send().ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    isNetworkError = true;
                    // An Abort cancels the same token as the timeout, so an aborted request also
                    // reports "Request timeout" as a network error, unlike Unity, which reports an
                    // abort as its own error.
                    error = t.IsCanceled ? "Request timeout" : t.Exception.GetBaseException().Message;
                }
                isDone = true;
                op.m_IsDone = true;
            });
            lock (s_Pending)
            {
                s_Pending.Add(task);
            }
            return op;
        }

        private async Task Send()
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || Path.IsPathRooted(url))
            {
                string path = Path.IsPathRooted(url) ? url : new Uri(url).LocalPath;
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("Cannot connect to destination host: " + path);
                }
                downloadHandler.m_Data = File.ReadAllBytes(path);
                responseCode = 200;
                return;
            }
            var request = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler != null)
            {
                request.Content = new ByteArrayContent(uploadHandler.m_Data);
            }
            foreach (KeyValuePair<string, string> header in m_Headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                {
                    request.Content.Headers.Remove(header.Key);
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            using (HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token))
            {
                responseCode = (long)response.StatusCode;
                if (downloadHandler != null)
                {
                    downloadHandler.m_Data = await response.Content.ReadAsByteArrayAsync();
                }
                if (responseCode >= 400)
                {
                    isHttpError = true;
                    error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
            }
        }

        public void Abort()
        {
            m_Cancel?.Cancel();
        }

        /// <summary>
        /// This does nothing in this stub, unlike Unity, where Dispose releases the request's
        /// resources; a request already sent here still runs to its end and fills its handlers.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>Waits for the answers of the requests sent so far (called by the engine before each frame).</summary>
        internal static void CompletePending()
        {
            Task[] pending;
            lock (s_Pending)
            {
                pending = s_Pending.ToArray();
                s_Pending.Clear();
            }
            if (pending.Length > 0)
            {
                Task.WaitAll(pending, 60000);
            }
        }
    }
}
