namespace Lorrono.API.Filter
{
    /// <summary>
    /// The configuration of an opened container document.
    /// </summary>
    public class ExtractOpenDocConfig
    {
        #region members

        private string m_extractDirectory;

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the default folder for extracted subfiles.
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

        #endregion
    }
}
