/*
 * Wraps a failure to open a connection by copying the inner error's message into its own text, and
 * can also record the connection string that was used.
 */
using System;

namespace Pelnemex.Exceptions
{
    public class ConnectionOpenException : DatabaseEngineException
    {
        /// <summary>
        /// innerException must be non-null, because its Message is read while the base message is
        /// built.
        /// </summary>
        public ConnectionOpenException(Exception innerException)
            : base(string.Format("Error opening connection: '{0}'", innerException.Message))
        {
            InnerException = innerException;
        }

        /// <summary>
        /// Produces the same message as the one-argument form; the connection string goes only into
        /// the ConnectionString property and never into the message text.
        /// </summary>
        public ConnectionOpenException(Exception innerException, string connectionString)
            : base(string.Format("Error opening connection: '{0}'", innerException.Message))
        {
            InnerException = innerException;
            ConnectionString = connectionString;
        }

        public Exception InnerException { get; private set; }
        public string ConnectionString { get; private set; }
    }
}
