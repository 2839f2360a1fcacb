/*
 * General-purpose exception carrying only a caller-supplied message, derived directly from
 * Exception.
 */
using System;

namespace Pelnemex.Exceptions
{
    public class ApiException : Exception
    {
        public ApiException(string message)
            : base(message)
        {
        }
    }
}
