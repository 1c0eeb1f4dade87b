namespace Lorrono.API.Filter
{
    /// <summary>
    /// Where and how a subfile is extracted.
    /// </summary>
    public class ExtractSubFileExtractConfig
    {
        #region members

        private string m_extractDirectory;
        private string m_filePath;
        private bool m_overwrite;

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the folder to write to; else the document's ExtractDirectory, else the current folder.
        /// </summary>
        public string ExtractDirectory
        {
            get
            {
                return m_extractDirectory;
            }
            set
            {
                m_extractDirectory = value;
            }
        }

        /// <summary>
        /// Gets or sets the name to write, relative to the folder; else the subfile's name.
        /// </summary>
        public string FilePath
        {
            get
            {
                return m_filePath;
            }
            set
            {
                m_filePath = value;
            }
        }

        /// <summary>
        /// Gets or sets whether an existing file is replaced.
        /// </summary>
        public bool Overwrite
        {
            get
            {
                return m_overwrite;
            }
            set
            {
                m_overwrite = value;
            }
        }

        #endregion
    }
}
