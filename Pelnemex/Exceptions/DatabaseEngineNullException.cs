/*
 * Signals an unexpected null argument and can name the function involved; it derives from
 * Exception, not DatabaseEngineException, so handlers for engine exceptions do not catch it.
 */
using System;

namespace Pelnemex.Exceptions
{
    public class DatabaseEngineNullException : Exception
    {
        /// <summary>
        /// Function stays null with this constructor.
        /// </summary>
        public DatabaseEngineNullException()
            : base("Unexpected null parameter")
        {}

        public DatabaseEngineNullException(string function)
            : base(string.Format("Unexpected null parameter ({0})", function))
        {
            Function = function;
        }
        
        public string Function { get; private set; }
    }
}
