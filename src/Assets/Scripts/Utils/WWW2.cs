using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// A request through Unity's WWW that can be queued and disposed. The constructor starts the request,
    /// as WWW's does; Start() only matters for a request that has not started (never, today).
    /// </summary>
    public class WWW2 : IDisposable
    {
        static int s_serial;

        readonly string m_url;
        readonly byte[] m_postData;
        readonly Dictionary<string, string> m_headers;

        public WWW2(string url)
            : this(url, null, null)
        {
        }

        public WWW2(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_url = url;
            m_postData = postData;
            m_headers = headers;
            Key = url + "#" + Interlocked.Increment(ref s_serial);
            Start();
        }

        // The underlying request (null until started).
        public WWW W3 { get; private set; }

        public bool Started
        {
            get { return W3 != null; }
        }

        // Unique per request: the download queue's dictionary key.
        public string Key { get; private set; }

        // The address, what the lists of current downloads show.
        public string UniqueName
        {
            get { return m_url; }
        }

        public bool IsLocalFile
        {
            get { return m_url.StartsWith("file://", StringComparison.OrdinalIgnoreCase); }
        }

        public bool isDone
        {
            get { return W3 != null && W3.isDone; }
        }

        public string error
        {
            get { return W3 == null ? null : W3.error; }
        }

        public string text
        {
            get { return W3 == null ? null : W3.text; }
        }

        public void Start()
        {
            if (W3 != null)
            {
                return;
            }
            W3 = new WWW(m_url, m_postData, m_headers);
        }

        public void Dispose()
        {
            if (W3 != null)
            {
                W3.Dispose();
            }
        }
    }
}
