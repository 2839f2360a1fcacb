using System;

namespace Pelnemex.Exceptions
{
    /// <summary>
    /// Raised when the translations cannot be loaded.
    /// </summary>
    public class TranslationsException : Exception
    {
        /// <summary>
        /// Keeps the caller's message and the load failure as the inner exception.
        /// </summary>
        public TranslationsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
