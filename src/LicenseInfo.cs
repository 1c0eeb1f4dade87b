namespace Lorrono.API.Filter
{
    /// <summary>
    /// The licence a filter session is started with.
    /// </summary>
    public class LicenseInfo
    {
        #region members

        private string m_organization;
        private string m_key;

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the licensed organization.
        /// </summary>
        public string Organization
        {
            get
            {
                return m_organization;
            }
            set
            {
                m_organization = value;
            }
        }

        /// <summary>
        /// Gets or sets the licence key.
        /// </summary>
        public string Key
        {
            get
            {
                return m_key;
            }
            set
            {
                m_key = value;
            }
        }

        #endregion
    }
}
