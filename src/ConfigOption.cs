namespace Lorrono.API.Filter
{
    /// <summary>
    /// A filter configuration option for <see cref="Filter.SetConfigOption(ConfigOption)"/>.
    /// </summary>
    public class ConfigOption
    {
        #region members

        private int m_configOptionType;
        private object m_configOptionData;

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the option type, one of the KVFLT_ option numbers.
        /// </summary>
        public int ConfigOptionType
        {
            get
            {
                return m_configOptionType;
            }
            set
            {
                m_configOptionType = value;
            }
        }

        /// <summary>
        /// Gets or sets the option value.
        /// </summary>
        public object ConfigOptionData
        {
            get
            {
                return m_configOptionData;
            }
            set
            {
                m_configOptionData = value;
            }
        }

        #endregion
    }
}
