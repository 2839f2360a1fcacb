namespace Pelnemex.Setup.Exceptions
{
    using System;

    /// <summary>
    /// An Exception for an inconsistent setup object.
    /// </summary>
    public class PelnemexObjectException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PelnemexObjectException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public PelnemexObjectException(string message)
            : base(message)
        {
        }
    }
}
