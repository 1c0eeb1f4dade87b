namespace Lorrono.API.Filter
{
    /// <summary>
    /// The character sets of subfile metadata.
    /// </summary>
    public class ExtractSubFileMetaConfig
    {
        #region members

        private string m_sourceCharset;
        private string m_targetCharset;
        private bool m_littleEndian;

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the Charset name of the container's strings; null means KVCS_UNKNOWN.
        /// </summary>
        public string SourceCharset
        {
            get
            {
                return m_sourceCharset;
            }
            set
            {
                m_sourceCharset = value;
            }
        }

        /// <summary>
        /// Gets or sets the Charset name the strings come back in; null means KVCS_UNKNOWN.
        /// </summary>
        public string TargetCharset
        {
            get
            {
                return m_targetCharset;
            }
            set
            {
                m_targetCharset = value;
            }
        }

        /// <summary>
        /// Gets or sets whether UTF-16 strings are little-endian.
        /// </summary>
        public bool LittleEndian
        {
            get
            {
                return m_littleEndian;
            }
            set
            {
                m_littleEndian = value;
            }
        }

        #endregion
    }
}
