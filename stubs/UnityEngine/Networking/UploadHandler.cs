// Stand-in for UnityEngine.Networking.UploadHandler and UploadHandlerRaw (the engine is not available here).
using System;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Holds a request body.
    /// </summary>
    public abstract class UploadHandler : IDisposable
    {
        byte[] m_Data;

        internal UploadHandler(byte[] data)
        {
            m_Data = data;
        }

        public byte[] data
        {
            get { return m_Data; }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A body of raw bytes.
    /// </summary>
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
            : base(data)
        {
        }
    }
}
