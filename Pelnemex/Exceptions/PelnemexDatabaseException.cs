/*
 * Exception type that carries only a message, handed unchanged to Exception.
 */
using System;

namespace Pelnemex.Exceptions
{
    public class PelnemexDatabaseException : Exception
    {
        public PelnemexDatabaseException(string message)
            : base(message)
        {
        }
    }
}
