using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace UnityFramework
{
    /// <summary>
    /// One HTTP request through UnityWebRequest: a GET of the URL as given, a POST of the SetPostValue fields
    /// ("k=v&amp;k=v", values as given, form-encoded), or a file download (File, FILEFILLER) written to
    /// Path/FileName; with the SetHeader headers. NetworkManager.HttpAction sends it; when the answer is in,
    /// Result and State are set and the callback is called with the handle (State stays 0 on failure).
    /// </summary>
    public class HttpHandle
    {
        private readonly string _url;
        private readonly Callback<HttpHandle> _done;
        private Dictionary<string, string> _headers;
        private Dictionary<string, string> _postValues;
        private UnityWebRequest _request;
        private bool _aborted;

        public EHTTPACTIONHANDLETYPE HandleType { get; set; }
        public string Result { get; private set; }
        public EHTTPHANDLESTATE State { get; private set; }
        public object CustomParameter { get; set; }
        public string FileName { get; set; }
        public string Path { get; set; }

        public HttpHandle(string url, Callback<HttpHandle> done, EHTTPACTIONHANDLETYPE type = EHTTPACTIONHANDLETYPE.Get)
        {
            _url = url;
            _done = done;
            HandleType = type;
        }

        /// <summary>The base URL followed by "k=v&amp;k=v" of the query, values as given.</summary>
        public static string SpliceUrl(string baseUrl, Dictionary<string, string> query)
        {
            return baseUrl + Join(query);
        }

        private static string Join(Dictionary<string, string> values)
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in values)
            {
                if (text.Length > 0)
                {
                    text.Append('&');
                }
                text.Append(pair.Key).Append('=').Append(pair.Value);
            }
            return text.ToString();
        }

        public void SetHeader(Dictionary<string, string> headers)
        {
            _headers = headers;
        }

        public void SetPostValue(Dictionary<string, string> values)
        {
            _postValues = values;
        }

        /// <summary>Stops the request; its callback is not called.</summary>
        public void Abort()
        {
            _aborted = true;
            if (_request != null)
            {
                _request.Abort();
            }
        }

        internal bool Started
        {
            get { return _request != null; }
        }

        /// <summary>Sends the request, waits for the answer and reports it (run by NetworkManager).</summary>
        internal IEnumerator Send()
        {
            if (_aborted)
            {
                yield break;
            }
            bool post = HandleType == EHTTPACTIONHANDLETYPE.Post;
            _request = new UnityWebRequest(_url, post ? "POST" : "GET");
            if (post)
            {
                byte[] body = Encoding.UTF8.GetBytes(_postValues == null ? "" : Join(_postValues));
                _request.uploadHandler = new UploadHandlerRaw(body);
                _request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            }
            if (_headers != null)
            {
                foreach (KeyValuePair<string, string> header in _headers)
                {
                    _request.SetRequestHeader(header.Key, header.Value);
                }
            }
            yield return _request.SendWebRequest();
            if (_aborted)
            {
                yield break;
            }
            bool ok = !_request.isNetworkError && !_request.isHttpError;
            bool file = HandleType == EHTTPACTIONHANDLETYPE.File || HandleType == EHTTPACTIONHANDLETYPE.FILEFILLER;
            if (!ok)
            {
                Debug.LogWarning("HttpHandle: " + _url + " failed: " + _request.error);
            }
            else if (file)
            {
                try
                {
                    Directory.CreateDirectory(Path);
                    File.WriteAllBytes(System.IO.Path.Combine(Path, FileName), _request.downloadHandler.data);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("HttpHandle: saving " + FileName + " failed: " + e.Message);
                    ok = false;
                }
            }
            else
            {
                Result = _request.downloadHandler.text;
            }
            State = ok ? EHTTPHANDLESTATE.SUCCESS : default(EHTTPHANDLESTATE);
            if (_done != null)
            {
                _done(this);
            }
        }
    }
}
