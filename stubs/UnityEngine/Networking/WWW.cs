// Stand-in for Unity's WWW and WWWForm, over System.Net.Http (Unity is not on this machine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    // One request on a background task; the game polls it from the main thread. Results are written
    // before `done` is set, and read only after it is seen set.
    internal sealed class HttpTransfer
    {
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler
        {
            AutomaticDecompression = System.Net.DecompressionMethods.All
        }) { Timeout = Timeout.InfiniteTimeSpan };

        private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        private readonly object m_Lock = new object();
        private volatile bool m_Done;
        private Action m_Finished;
        private long m_Received;
        private long m_Length = -1;

        public byte[] Bytes = new byte[0];
        public string Error;
        public long ResponseCode;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public bool Done { get { return m_Done; } }

        // Called once the transfer is over (at once if it already is), on whichever thread ends it.
        public Action Finished
        {
            set
            {
                lock (m_Lock)
                {
                    if (!m_Done)
                    {
                        m_Finished = value;
                        return;
                    }
                }
                value();
            }
        }

        public float Progress
        {
            get
            {
                if (m_Done)
                {
                    return 1f;
                }
                long length = Interlocked.Read(ref m_Length);
                return length > 0 ? Math.Min(1f, (float)Interlocked.Read(ref m_Received) / length) : 0f;
            }
        }

        // method null: GET, or POST when there is a body. timeoutSeconds 0: none.
        public HttpTransfer(string url, string method, byte[] body, IDictionary<string, string> headers, int timeoutSeconds)
        {
            var copy = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
            if (timeoutSeconds > 0)
            {
                m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            }
            Task.Run(() => Run(url, method ?? (body != null ? "POST" : "GET"), body, copy));
        }

        public void Abort()
        {
            m_Cancel.Cancel();
        }

        private async Task Run(string url, string method, byte[] body, Dictionary<string, string> headers)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    ReadFile(url);
                }
                else
                {
                    await Fetch(url, method, body, headers).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                Error = m_Cancel.IsCancellationRequested ? "Request aborted or timed out" : "Request timeout";
            }
            catch (Exception e)
            {
                Error = e.InnerException != null ? e.Message + " (" + e.InnerException.Message + ")" : e.Message;
            }
            finally
            {
                Action finished;
                lock (m_Lock)
                {
                    m_Done = true;
                    finished = m_Finished;
                }
                if (finished != null)
                {
                    finished();
                }
            }
        }

        private void ReadFile(string url)
        {
            string path = url.Substring("file://".Length);
            if (path.Length > 3 && path[0] == '/' && path[2] == ':')
            {
                path = path.Substring(1);
            }
            if (!File.Exists(path))
            {
                path = Uri.UnescapeDataString(path);
            }
            if (!File.Exists(path))
            {
                ResponseCode = 404;
                Error = "Cannot connect to destination host: " + url;
                return;
            }
            Bytes = File.ReadAllBytes(path);
            ResponseCode = 200;
        }

        private async Task Fetch(string url, string method, byte[] body, Dictionary<string, string> headers)
        {
            using (var request = new HttpRequestMessage(new HttpMethod(method), url))
            {
                string contentType = null;
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        contentType = h.Value;
                    }
                    else if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        throw new ArgumentException("Cannot set request header " + h.Key);
                    }
                }
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                }
                using (HttpResponseMessage response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token).ConfigureAwait(false))
                {
                    ResponseCode = (long)response.StatusCode;
                    Headers["STATUS"] = "HTTP/" + response.Version + " " + ResponseCode + " " + response.ReasonPhrase;
                    AddHeaders(response.Headers);
                    AddHeaders(response.Content.Headers);
                    Interlocked.Exchange(ref m_Length, response.Content.Headers.ContentLength ?? -1);
                    using (Stream stream = await response.Content.ReadAsStreamAsync(m_Cancel.Token).ConfigureAwait(false))
                    using (var buffer = new MemoryStream())
                    {
                        var chunk = new byte[81920];
                        int n;
                        while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, m_Cancel.Token).ConfigureAwait(false)) > 0)
                        {
                            buffer.Write(chunk, 0, n);
                            Interlocked.Add(ref m_Received, n);
                        }
                        Bytes = buffer.ToArray();
                    }
                    if (ResponseCode >= 400)
                    {
                        Error = ResponseCode + " " + response.ReasonPhrase;
                    }
                }
            }
        }

        private void AddHeaders(HttpHeaders headers)
        {
            foreach (KeyValuePair<string, IEnumerable<string>> h in headers)
            {
                Headers[h.Key] = string.Join(", ", h.Value);
            }
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly HttpTransfer m_Transfer;

        public string url { get; private set; }

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            m_Transfer = new HttpTransfer(url, null, postData, headers, 0);
        }

        public bool isDone { get { return m_Transfer.Done; } }
        public float progress { get { return m_Transfer.Progress; } }
        public string error { get { return m_Transfer.Done ? m_Transfer.Error : null; } }
        public byte[] bytes { get { return m_Transfer.Done ? m_Transfer.Bytes : new byte[0]; } }

        public string text
        {
            get { return m_Transfer.Done ? Encoding.UTF8.GetString(m_Transfer.Bytes) : ""; }
        }

        // Header names compare without case (Unity gives them upper-cased).
        public Dictionary<string, string> responseHeaders
        {
            get { return m_Transfer.Done ? m_Transfer.Headers : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }
        }

        public override bool keepWaiting { get { return !m_Transfer.Done; } }

        public void Dispose()
        {
            if (!m_Transfer.Done)
            {
                m_Transfer.Abort();
            }
        }
    }

    /// <summary>
    /// Only url-encoded text fields exist here, so data is always name=value pairs joined by &amp;
    /// and headers always names that content type, unlike Unity's WWWForm, which switches to
    /// multipart form data once binary data is added.
    /// </summary>
    public class WWWForm
    {
        private readonly StringBuilder m_Data = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            m_Data.Append(m_Data.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(m_Data.ToString()); }
        }
    }
}
