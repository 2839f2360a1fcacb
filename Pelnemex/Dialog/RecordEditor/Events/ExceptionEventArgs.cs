using System;
using Pelnemex.Dialog.RecordEditor.Exceptions;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    /// <summary>
    /// ExceptionEventArgs
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of class ExceptionEventArgs
        /// </summary>
        /// <param name="ex">Exception</param>
        public ExceptionEventArgs(Exception ex)
        {
            // The exception is stored as given, with no null check, so handlers cannot rely on
            // Exception being set.
            Exception = ex;
        }

        /// <summary>
        /// Exception
        /// </summary>
        public Exception Exception { get; private set; }
    }
}
