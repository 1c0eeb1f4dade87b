namespace Lorrono.API.Filter
{
    /// <summary>
    /// The result of extracting a subfile.
    /// </summary>
    public class ExtractSubFileExtractInfo
    {
        #region members

        private string m_filePath;

        #endregion

        #region properties

        /// <summary>
        /// Gets the path the subfile was written to.
        /// </summary>
        public string FilePath
        {
            get
            {
                return m_filePath;
            }
            internal set
            {
                m_filePath = value;
            }
        }

        #endregion
    }
}
