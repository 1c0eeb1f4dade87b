using System.Runtime.InteropServices;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// The document class and format of an input, filled by the engine.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DocFormatInfo
    {
        #region fields

        private int eClass;
        private int eFormat;
        private long lVersion;
        private ulong ulAttributes;

        #endregion

        #region properties

        /// <summary>
        /// Gets the document class.
        /// </summary>
        public DocClass DocumentClassEN
        {
            get
            {
                return (DocClass)eClass;
            }
        }

        /// <summary>
        /// Gets the document format.
        /// </summary>
        public DocFormat DocumentFormatEN
        {
            get
            {
                return (DocFormat)eFormat;
            }
        }

        #endregion
    }
}
