/*
 * Write-failure exception that can carry the record being written; when it does, printing it shows
 * the record's text instead of the usual exception text.
 */
using System;
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
    public class DatabaseWriteException : DatabaseEngineException
    {
        public DatabaseWriteException()
        {
        }

        public DatabaseWriteException(string message) : base(message)
        {
        }

        public DatabaseWriteException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public DatabaseWriteException(IPelnemexRecord record, string message)
            : base(message)
        {
            Record = record;
        }

        public IPelnemexRecord Record { get; private set; }

        /// <summary>
        /// Only the record constructor sets Record. When Record is set, the output is the record's
        /// own text, with no message or stack trace.
        /// </summary>
        public override string ToString()
        {
            return (Record != null) ? Record.ToString() : base.ToString();
        }
    }
}
