/*
 * Exception type for database engine failures; one constructor folds a field tag, occurrence and
 * data into the message.
 */
using System;

namespace Pelnemex.Exceptions
{
    public class DatabaseEngineException : Exception
    {
        public DatabaseEngineException()
        { }

        public DatabaseEngineException(string message) : base(message)
        { }

        public DatabaseEngineException(string message, Exception innerException) : base(message, innerException)
        { }

        /// <summary>
        /// Example: tag "TI", occ 2, data "x" and message "bad" give "TI[2]=x, bad".
        /// </summary>
        public DatabaseEngineException(string tag, int occ, string data, string message)
            : base(tag + "[" + occ + "]=" + data + ", " + message)
        { }

        public virtual object[] Parameters { get { return null; } }
    }
}
