using System;
using System.Text;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// Conversions between names, engine enumerations and .NET encodings.
    /// </summary>
    internal static class FilterUtil
    {
        #region methods

        /// <summary>
        /// Gets the character set by its enumeration name, ignoring case.
        /// </summary>
        /// <param name="charsetName">The name, e.g. "KVCS_UTF8"</param>
        /// <returns>The matching character set</returns>
        /// <exception cref="FilterException">The name is not a character set.</exception>
        public static Charset GetCharset(string charsetName)
        {
            foreach (string name in Enum.GetNames(typeof(Charset)))
            {
                if (String.Equals(name, charsetName, StringComparison.OrdinalIgnoreCase))
                {
                    return (Charset)Enum.Parse(typeof(Charset), name);
                }
            }

            throw new FilterException("FilterUtil Error: Invalid character set name - " + charsetName + ".");
        }

        /// <summary>
        /// Gets the document format by its enumeration name (ignoring case) or by its number.
        /// </summary>
        /// <param name="format">The name or number</param>
        /// <returns>The format, or Unknown_Fmt for anything else</returns>
        public static DocFormat GetDocFormat(string format)
        {
            int number;
            if (Int32.TryParse(format, out number))
            {
                return (DocFormat)number;
            }

            foreach (string name in Enum.GetNames(typeof(DocFormat)))
            {
                if (String.Equals(name, format, StringComparison.OrdinalIgnoreCase))
                {
                    return (DocFormat)Enum.Parse(typeof(DocFormat), name);
                }
            }

            return DocFormat.Unknown_Fmt;
        }

        /// <summary>
        /// Gets the .NET encoding for an engine character set.
        /// </summary>
        /// <param name="charset">The engine character set</param>
        /// <param name="bigEndian">The byte order of UTF-16 text</param>
        /// <returns>The encoding, or null when .NET has no equivalent</returns>
        public static Encoding KeyviewToDotNetEncoding(Charset charset, bool bigEndian)
        {
            switch (charset)
            {
                case Charset.KVCS_UTF8:
                    return new UTF8Encoding(false);
                case Charset.KVCS_UNICODE:
                case Charset.KVCS_UTF16:
                    return new UnicodeEncoding(bigEndian, false);
                case Charset.KVCS_8859_1:
                    return Encoding.Latin1;
                default:
                    return null;
            }
        }

        #endregion
    }
}
