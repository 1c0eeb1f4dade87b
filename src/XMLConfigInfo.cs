using System.Runtime.InteropServices;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// One XML output configuration, as read from a configN section of the XML config INI file.
    /// The field order is the native struct's; the strings go as UTF-8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class XMLConfigInfo
    {
        #region fields

        private int eKVFormat;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        private string szRoot;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        private string szInMetaElement;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        private string szExMetaElement;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        private string szInContentElement;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        private string szExContentElement;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        private string szInAttribute;

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the XML format the configuration applies to.
        /// </summary>
        public DocFormat DocFormat
        {
            get
            {
                return (DocFormat)eKVFormat;
            }
            set
            {
                eKVFormat = (int)value;
            }
        }

        /// <summary>
        /// Gets or sets the root element.
        /// </summary>
        public string Root
        {
            get
            {
                return szRoot;
            }
            set
            {
                szRoot = value;
            }
        }

        /// <summary>
        /// Gets or sets the metadata elements to include.
        /// </summary>
        public string IncludeMeta
        {
            get
            {
                return szInMetaElement;
            }
            set
            {
                szInMetaElement = value;
            }
        }

        /// <summary>
        /// Gets or sets the metadata elements to exclude.
        /// </summary>
        public string ExcludeMeta
        {
            get
            {
                return szExMetaElement;
            }
            set
            {
                szExMetaElement = value;
            }
        }

        /// <summary>
        /// Gets or sets the content elements to include.
        /// </summary>
        public string IncludeContent
        {
            get
            {
                return szInContentElement;
            }
            set
            {
                szInContentElement = value;
            }
        }

        /// <summary>
        /// Gets or sets the content elements to exclude.
        /// </summary>
        public string ExcludeContent
        {
            get
            {
                return szExContentElement;
            }
            set
            {
                szExContentElement = value;
            }
        }

        /// <summary>
        /// Gets or sets the attributes to include.
        /// </summary>
        public string IncludeAttribute
        {
            get
            {
                return szInAttribute;
            }
            set
            {
                szInAttribute = value;
            }
        }

        #endregion
    }
}
