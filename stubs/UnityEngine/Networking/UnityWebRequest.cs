// Stand-in for UnityEngine.Networking.UnityWebRequest (the engine is not available here; requests are real HTTP through .NET).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>
    /// An HTTP request sent for real. isError is a transport failure (no answer); an HTTP error
    /// status is only responseCode. The answer's body goes to the download handler, if any.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        WebExchange m_Exchange;
        RequestOperation m_Operation;
        bool m_Finished;
        long m_ResponseCode;
        string m_Error;

        public UnityWebRequest(string url)
        {
            this.url = url;
            method = "GET";
        }

        public static UnityWebRequest Get(string uri)
        {
            UnityWebRequest request = new UnityWebRequest(uri);
            request.downloadHandler = new DownloadHandlerBuffer();
            return request;
        }

        public static UnityWebRequest Delete(string uri)
        {
            UnityWebRequest request = new UnityWebRequest(uri);
            request.method = "DELETE";
            return request;
        }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public bool isDone
        {
            get
            {
                Complete();
                return m_Finished;
            }
        }

        /// <summary>
        /// True when the request got no answer (connection, time-out).
        /// </summary>
        public bool isError
        {
            get
            {
                Complete();
                return m_Error != null;
            }
        }

        /// <summary>
        /// The transport error text, or null.
        /// </summary>
        public string error
        {
            get
            {
                Complete();
                return m_Error;
            }
        }

        /// <summary>
        /// The HTTP status, or 0 before an answer.
        /// </summary>
        public long responseCode
        {
            get
            {
                Complete();
                return m_ResponseCode;
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a request header with a null or empty name");
            }
            m_Headers[name] = value ?? string.Empty;
        }

        /// <summary>
        /// Starts the exchange; the operation is done when the answer (or the failure) is in.
        /// </summary>
        public AsyncOperation Send()
        {
            if (m_Operation == null)
            {
                byte[] body = uploadHandler != null ? uploadHandler.data : null;
                m_Exchange = WebExchange.Start(method, url, m_Headers, body);
                m_Operation = new RequestOperation(this);
            }
            return m_Operation;
        }

        /// <summary>
        /// Copies the exchange's result in once it has finished.
        /// </summary>
        void Complete()
        {
            if (m_Finished || m_Exchange == null || !m_Exchange.IsDone)
            {
                return;
            }
            m_Finished = true;
            m_ResponseCode = m_Exchange.StatusCode;
            m_Error = m_Exchange.TransportError;
            if (downloadHandler != null && m_Exchange.Body != null)
            {
                downloadHandler.Receive(m_Exchange.Body);
            }
        }

        public void Dispose()
        {
            uploadHandler = null;
            downloadHandler = null;
        }

        /// <summary>
        /// The operation Send returns.
        /// </summary>
        sealed class RequestOperation : AsyncOperation
        {
            readonly UnityWebRequest m_Request;

            public RequestOperation(UnityWebRequest request)
            {
                m_Request = request;
            }

            public override bool isDone
            {
                get { return m_Request.isDone; }
            }

            public override float progress
            {
                get { return m_Request.isDone ? 1f : 0f; }
            }
        }
    }
}
