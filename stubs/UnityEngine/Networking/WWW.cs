// Stand-in for UnityEngine.WWW (the engine is not available here; requests are real HTTP through .NET, and file:// URLs and plain paths read the file).
using System;
using UnityEngine.Networking;

namespace UnityEngine
{
    /// <summary>
    /// A GET started at construction; yield it to wait. error is set on a transport failure or an
    /// HTTP status of 400 or more (e.g. "404 Not Found"), else null.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly WebExchange m_Exchange;

        public WWW(string url)
        {
            m_Exchange = WebExchange.Start("GET", url, null, null);
        }

        public bool isDone
        {
            get { return m_Exchange.IsDone; }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        /// <summary>
        /// The body, or an empty array before it is in or on failure.
        /// </summary>
        public byte[] bytes
        {
            get { return isDone && m_Exchange.Body != null ? m_Exchange.Body : new byte[0]; }
        }

        /// <summary>
        /// The body as UTF-8; empty before it is in or on failure.
        /// </summary>
        public string text
        {
            get { return WebText.Decode(bytes); }
        }

        public string error
        {
            get
            {
                if (!isDone)
                {
                    return null;
                }
                if (m_Exchange.TransportError != null)
                {
                    return m_Exchange.TransportError;
                }
                if (m_Exchange.StatusCode >= 400)
                {
                    return m_Exchange.StatusCode + " " + (m_Exchange.ReasonPhrase ?? string.Empty);
                }
                return null;
            }
        }

        public void Dispose()
        {
        }
    }
}
