// Stand-in for Unity's web requests (UnityEngine.WWW and UnityEngine.Experimental.Networking.UnityWebRequest /
// DownloadHandler): real HTTP with System.Net.Http, done synchronously when the request is made or sent.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Every request times out after 30 seconds and then reports the connection error. Unity's WWW
    /// and UnityWebRequest wait with no timeout by default.
    /// </summary>
    static class Http
    {
        // Header values go as UTF-8 bytes, as a phone's HTTP stack sends them.
        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler { RequestHeaderEncodingSelector = (name, request) => Encoding.UTF8 }) { Timeout = TimeSpan.FromSeconds(30) };

        // Returns the body; error is set on a failed connection or a status of 400 and up (the body stays readable).
        internal static byte[] Send(string method, string url, byte[] body, IDictionary<string, string> headers, out string error)
        {
            error = null;
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method), url);
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (!h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        else if (request.Content != null)
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                using (HttpResponseMessage response = s_Client.SendAsync(request).GetAwaiter().GetResult())
                {
                    int status = (int)response.StatusCode;
                    if (status >= 400) error = status + " " + response.ReasonPhrase;
                    return response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception e)
            {
                error = e is HttpRequestException || e is System.Threading.Tasks.TaskCanceledException ? "Cannot connect to destination host" : e.Message;
                Debug.LogWarning("HTTP " + method + " " + url + " failed: " + e.Message);
                return new byte[0];
            }
        }
    }

    // POST when postData is given, GET otherwise, as Unity's WWW.
    public class WWW
    {
        readonly byte[] m_Bytes;
        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            string err;
            m_Bytes = Http.Send(postData != null ? "POST" : "GET", url, postData, headers, out err);
            error = err;
        }
        public string error { get; private set; }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
    }
}

namespace UnityEngine.Experimental.Networking
{
    public class DownloadHandler
    {
        internal byte[] m_Data = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(m_Data); } }
    }

    public class UnityWebRequest : IDisposable
    {
        string m_Url, m_Method;
        byte[] m_Body;

        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public bool isError { get { return error != null; } }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest { m_Url = uri, m_Method = "GET", downloadHandler = new DownloadHandler() }; }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var sb = new StringBuilder();
            if (formFields != null)
                foreach (var f in formFields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value ?? ""));
                }
            return new UnityWebRequest { m_Url = uri, m_Method = "POST", downloadHandler = new DownloadHandler(), m_Body = Encoding.UTF8.GetBytes(sb.ToString()) };
        }

        public AsyncOperation Send()
        {
            string err;
            byte[] data = Http.Send(m_Method, m_Url, m_Body, null, out err);
            error = err;
            if (downloadHandler != null) downloadHandler.m_Data = data;
            return new AsyncOperation();
        }

        // Releases the request and its download handler, as the engine's Dispose does.
        public void Dispose() { downloadHandler = null; }
    }
}
