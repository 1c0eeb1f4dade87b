using System.Collections.Generic;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// The metadata of one subfile of an opened container document.
    /// </summary>
    public class ExtractSubFileMetadata
    {
        #region members

        private List<SummaryInfoElement> m_elements = new List<SummaryInfoElement>();

        #endregion

        #region properties

        /// <summary>
        /// Gets the valid metadata elements, in the engine's order.
        /// </summary>
        public List<SummaryInfoElement> Elements
        {
            get
            {
                return m_elements;
            }
        }

        #endregion
    }
}
