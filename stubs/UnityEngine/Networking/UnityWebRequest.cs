// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest and its handlers, over System.Net.Http (Unity is not on this machine).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal HttpTransfer m_Transfer;

        public byte[] data { get { return m_Transfer != null && m_Transfer.Done ? m_Transfer.Bytes : null; } }
        public string text { get { byte[] d = data; return d != null ? Encoding.UTF8.GetString(d) : null; } }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        private readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        private HttpTransfer m_Transfer;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            request.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            m_Headers[name] = value;
        }

        // Starts the transfer; the operation completes on the main thread (the player's SynchronizationContext).
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            var headers = new Dictionary<string, string>(m_Headers);
            if (uploadHandler != null && uploadHandler.contentType != null && !headers.ContainsKey("Content-Type"))
            {
                headers["Content-Type"] = uploadHandler.contentType;
            }
            m_Transfer = new HttpTransfer(url, method, uploadHandler != null ? uploadHandler.data ?? new byte[0] : null, headers, timeout);
            if (downloadHandler != null)
            {
                downloadHandler.m_Transfer = m_Transfer;
            }
            SynchronizationContext main = SynchronizationContext.Current;
            HttpTransfer transfer = m_Transfer;
            transfer.Finished = () =>
            {
                if (main != null)
                {
                    main.Post(_ => op.Complete(), null);
                }
                else
                {
                    op.Complete();
                }
            };
            return op;
        }

        public bool isDone { get { return m_Transfer != null && m_Transfer.Done; } }
        public long responseCode { get { return isDone ? m_Transfer.ResponseCode : 0; } }
        public string error { get { return isDone ? m_Transfer.Error : null; } }

        public Result result
        {
            get
            {
                if (!isDone)
                {
                    return Result.InProgress;
                }
                if (m_Transfer.Error == null)
                {
                    return Result.Success;
                }
                return m_Transfer.ResponseCode >= 400 ? Result.ProtocolError : Result.ConnectionError;
            }
        }

        public string GetResponseHeader(string name)
        {
            string v;
            return isDone && m_Transfer.Headers.TryGetValue(name, out v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return isDone ? new Dictionary<string, string>(m_Transfer.Headers, StringComparer.OrdinalIgnoreCase) : null;
        }

        public void Dispose()
        {
            if (m_Transfer != null && !m_Transfer.Done)
            {
                m_Transfer.Abort();
            }
        }
    }
}
