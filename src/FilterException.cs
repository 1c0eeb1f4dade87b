using System;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// The exception thrown by <see cref="Filter"/> when the engine or the input fails.
    /// </summary>
    public class FilterException : Exception
    {
        #region members

        private ErrorCode m_errorCode;

        #endregion

        #region constructors

        /// <summary>
        /// Constructs the exception with the general error code.
        /// </summary>
        /// <param name="message">The error message</param>
        public FilterException(string message) : this(message, ErrorCode.KVERR_General)
        {
        }

        /// <summary>
        /// Constructs the exception with the given error code.
        /// </summary>
        /// <param name="message">The error message</param>
        /// <param name="errorCode">The engine error code</param>
        public FilterException(string message, ErrorCode errorCode) : base(message)
        {
            m_errorCode = errorCode;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the engine error code; KVERR_General when none was given.
        /// </summary>
        public ErrorCode ErrorCode
        {
            get
            {
                return m_errorCode;
            }
        }

        #endregion
    }
}
