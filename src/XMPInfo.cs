using System.Collections.Generic;
using System.Text;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// The XMP metadata of a document: its packet and its properties.
    /// </summary>
    public class XMPInfo
    {
        #region members

        private bool m_isLittleEndian;
        private Charset m_charset;
        private Encoding m_encoding;
        private byte[] m_xPacket;
        private List<XMPInfoElement> m_elements;

        #endregion

        #region constructors

        /// <summary>
        /// Constructs the XMP information with no elements.
        /// </summary>
        /// <param name="isLittleEndian">The byte order of UTF-16 strings</param>
        /// <param name="charset">The engine charset of the strings</param>
        /// <param name="encoding">The .NET encoding of the strings, or null</param>
        /// <param name="xPacket">The packet bytes, or null</param>
        public XMPInfo(bool isLittleEndian, Charset charset, Encoding encoding, byte[] xPacket)
        {
            m_isLittleEndian = isLittleEndian;
            m_charset = charset;
            m_encoding = encoding;
            m_xPacket = xPacket;
            m_elements = new List<XMPInfoElement>();
        }

        #endregion

        #region methods

        /// <summary>
        /// Adds a property.
        /// </summary>
        public void AddXMPInfoElement(XMPInfoElement element)
        {
            m_elements.Add(element);
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets whether UTF-16 strings are little-endian.
        /// </summary>
        public bool IsLittleEndian
        {
            get
            {
                return m_isLittleEndian;
            }
        }

        /// <summary>
        /// Gets the engine charset of the strings.
        /// </summary>
        public Charset Charset
        {
            get
            {
                return m_charset;
            }
        }

        /// <summary>
        /// Gets the decoded packet, or null when there is none or no encoding.
        /// </summary>
        public string XPacket
        {
            get
            {
                return (m_encoding != null && m_xPacket != null) ? m_encoding.GetString(m_xPacket) : null;
            }
        }

        /// <summary>
        /// Gets the packet bytes, or null when there is none.
        /// </summary>
        public byte[] XPacketByteArray
        {
            get
            {
                return m_xPacket;
            }
        }

        /// <summary>
        /// Gets the properties in the engine's order.
        /// </summary>
        public List<XMPInfoElement> Elements
        {
            get
            {
                return m_elements;
            }
        }

        #endregion
    }
}
