/*
 * Exception type that carries only a message, passing it unchanged to Exception.
 */
using System;

namespace Pelnemex.Exceptions
{
    public class AdaplException : Exception
    {
        public AdaplException(string message)
            : base(message)
        {
        }
    }
}
