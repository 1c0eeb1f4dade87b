using System.Text;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// One XMP property: the path to it and its value, as bytes and decoded.
    /// </summary>
    public class XMPInfoElement
    {
        #region members

        private byte[] m_xPath;
        private byte[] m_value;
        private Encoding m_encoding;

        #endregion

        #region constructors

        /// <summary>
        /// Constructs the element from the engine's bytes.
        /// </summary>
        /// <param name="xPath">The path bytes</param>
        /// <param name="value">The value bytes</param>
        /// <param name="encoding">The encoding of both, or null when .NET has none</param>
        public XMPInfoElement(byte[] xPath, byte[] value, Encoding encoding)
        {
            m_xPath = xPath;
            m_value = value;
            m_encoding = encoding;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the decoded path to the property, or null without an encoding.
        /// </summary>
        public string XPathToElement
        {
            get
            {
                return (m_encoding != null && m_xPath != null) ? m_encoding.GetString(m_xPath) : null;
            }
        }

        /// <summary>
        /// Gets the decoded value, or null without an encoding.
        /// </summary>
        public string Value
        {
            get
            {
                return (m_encoding != null && m_value != null) ? m_encoding.GetString(m_value) : null;
            }
        }

        /// <summary>
        /// Gets the path bytes.
        /// </summary>
        public byte[] XPathToElementByteArray
        {
            get
            {
                return m_xPath;
            }
        }

        /// <summary>
        /// Gets the value bytes.
        /// </summary>
        public byte[] ValueByteArray
        {
            get
            {
                return m_value;
            }
        }

        #endregion
    }
}
