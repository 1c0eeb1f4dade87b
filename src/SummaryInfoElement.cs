namespace Lorrono.API.Filter
{
    /// <summary>
    /// One summary (or subfile metadata) element: its type, name and value as text and as bytes.
    /// </summary>
    public class SummaryInfoElement
    {
        #region members

        private bool m_isValid;
        private int m_sumInfoType;
        private string m_elementName;
        private string m_data;
        private byte[] m_dataByteArray;

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets whether the document holds this element.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return m_isValid;
            }
            set
            {
                m_isValid = value;
            }
        }

        /// <summary>
        /// Gets or sets the element's type: 1 text, 2 number, 3 date-time, 5 boolean, and so on.
        /// </summary>
        public int SumInfoType
        {
            get
            {
                return m_sumInfoType;
            }
            set
            {
                m_sumInfoType = value;
            }
        }

        /// <summary>
        /// Gets or sets the element's name, e.g. "Title".
        /// </summary>
        public string ElementName
        {
            get
            {
                return m_elementName;
            }
            set
            {
                m_elementName = value;
            }
        }

        /// <summary>
        /// Gets or sets the value as text.
        /// </summary>
        public string Data
        {
            get
            {
                return m_data;
            }
            set
            {
                m_data = value;
            }
        }

        /// <summary>
        /// Gets or sets the value's bytes.
        /// </summary>
        public byte[] DataByteArray
        {
            get
            {
                return m_dataByteArray;
            }
            set
            {
                m_dataByteArray = value;
            }
        }

        #endregion
    }
}
