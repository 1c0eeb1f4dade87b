using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// Makes engine input streams over .NET streams, and keeps the registered ones (and so their
    /// callbacks) alive until they are freed.
    /// </summary>
    internal class StreamIO
    {
        #region members

        /// <summary>
        /// The registered streams by key.
        /// </summary>
        private Dictionary<int, KVInputStream> m_streams;

        /// <summary>
        /// The key given to the next registered stream.
        /// </summary>
        private int m_nextKey;

        #endregion

        #region constructors

        /// <summary>
        /// Constructs an empty registry.
        /// </summary>
        public StreamIO()
        {
            m_streams = new Dictionary<int, KVInputStream>();
            m_nextKey = 1;
        }

        #endregion

        #region methods

        /// <summary>
        /// Makes a one-shot engine stream over <paramref name="input"/>.
        /// </summary>
        public KVInputStream KVInputStreamCreate(Stream input)
        {
            StreamCallbacks callbacks = new StreamCallbacks(input);
            KVInputStream stream = new KVInputStream();
            stream.pInputStreamPrivateData = IntPtr.Zero;
            stream.lcbFilesize = input.CanSeek ? input.Length : -1;
            stream.fpOpen = callbacks.Open;
            stream.fpRead = callbacks.Read;
            stream.fpSeek = callbacks.Seek;
            stream.fpTell = callbacks.Tell;
            stream.fpClose = callbacks.Close;
            return stream;
        }

        /// <summary>
        /// Makes an engine stream over <paramref name="input"/> and registers it under a new key.
        /// </summary>
        public KVInputStream KVInputStreamCreate(Stream input, out int key)
        {
            KVInputStream stream = KVInputStreamCreate(input);
            lock (m_streams)
            {
                key = m_nextKey++;
                m_streams[key] = stream;
            }
            return stream;
        }

        /// <summary>
        /// Drops a stream, registered or not.
        /// </summary>
        public void KVInputStreamFree(KVInputStream stream)
        {
            lock (m_streams)
            {
                foreach (KeyValuePair<int, KVInputStream> entry in m_streams)
                {
                    if (entry.Value == stream)
                    {
                        m_streams.Remove(entry.Key);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Drops the stream registered under <paramref name="key"/>.
        /// </summary>
        public void KVStreamFree(int key)
        {
            lock (m_streams)
            {
                m_streams.Remove(key);
            }
        }

        #endregion

        #region callbacks

        /// <summary>
        /// The callbacks of one engine stream, reading the .NET stream. None of them lets an
        /// exception reach the engine; a failure is returned instead.
        /// </summary>
        private class StreamCallbacks
        {
            private Stream m_input;

            public StreamCallbacks(Stream input)
            {
                m_input = input;
            }

            /// <summary>
            /// Rewinds a seekable stream.
            /// </summary>
            public bool Open(IntPtr pInputStream)
            {
                try
                {
                    if (m_input.CanSeek)
                    {
                        m_input.Position = 0;
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// Reads up to <paramref name="cbBuffer"/> bytes; fewer only at the end.
            /// </summary>
            public uint Read(IntPtr pInputStream, IntPtr pBuffer, uint cbBuffer)
            {
                try
                {
                    byte[] buffer = new byte[cbBuffer];
                    int total = 0;
                    while (total < buffer.Length)
                    {
                        int read = m_input.Read(buffer, total, buffer.Length - total);
                        if (read <= 0)
                        {
                            break;
                        }
                        total += read;
                    }
                    Marshal.Copy(buffer, 0, pBuffer, total);
                    return (uint)total;
                }
                catch (Exception)
                {
                    return 0;
                }
            }

            /// <summary>
            /// Seeks from the start (0), the current position (1) or the end (2).
            /// </summary>
            public bool Seek(IntPtr pInputStream, long lOffset, int nOrigin)
            {
                try
                {
                    m_input.Seek(lOffset, (SeekOrigin)nOrigin);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// Gets the position, or -1 when the stream has none.
            /// </summary>
            public long Tell(IntPtr pInputStream)
            {
                try
                {
                    return m_input.Position;
                }
                catch (Exception)
                {
                    return -1;
                }
            }

            /// <summary>
            /// Leaves the caller's stream open.
            /// </summary>
            public bool Close(IntPtr pInputStream)
            {
                return true;
            }
        }

        #endregion
    }
}
