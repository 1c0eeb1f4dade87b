namespace Lorrono.API.Filter
{
    /// <summary>
    /// One subfile of an opened container document.
    /// </summary>
    public class ExtractSubFileInfo
    {
        #region members

        private string m_subFileName;
        private long m_subFileSize;
        private bool m_isFolder;

        #endregion

        #region properties

        /// <summary>
        /// Gets the subfile's path inside the container.
        /// </summary>
        public string SubFileName
        {
            get
            {
                return m_subFileName;
            }
            internal set
            {
                m_subFileName = value;
            }
        }

        /// <summary>
        /// Gets the subfile's size in bytes; 0 for a folder.
        /// </summary>
        public long SubFileSize
        {
            get
            {
                return m_subFileSize;
            }
            internal set
            {
                m_subFileSize = value;
            }
        }

        /// <summary>
        /// Gets whether the subfile is a folder.
        /// </summary>
        public bool IsFolder
        {
            get
            {
                return m_isFolder;
            }
            internal set
            {
                m_isFolder = value;
            }
        }

        #endregion
    }
}
