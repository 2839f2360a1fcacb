using System;

namespace Pelnemex.Exceptions
{
    /// <summary>
    /// Raised when a value to translate is null.
    /// </summary>
    public class TranslationsNullException : ArgumentNullException
    {
        /// <summary>
        /// ParamName is always "valueMember", whichever argument was null, and the message is the
        /// framework default.
        /// </summary>
        public TranslationsNullException()
            : base("valueMember")
        {
        }
    }
}
