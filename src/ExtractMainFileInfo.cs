namespace Lorrono.API.Filter
{
    /// <summary>
    /// The main file of an opened container document.
    /// </summary>
    public class ExtractMainFileInfo
    {
        #region members

        private int m_numSubFiles;
        private DocFormat m_docFormat;

        #endregion

        #region properties

        /// <summary>
        /// Gets the number of subfiles, folders included.
        /// </summary>
        public int NumSubFiles
        {
            get
            {
                return m_numSubFiles;
            }
            internal set
            {
                m_numSubFiles = value;
            }
        }

        /// <summary>
        /// Gets the container's format.
        /// </summary>
        public DocFormat DocFormat
        {
            get
            {
                return m_docFormat;
            }
            internal set
            {
                m_docFormat = value;
            }
        }

        #endregion
    }
}
