using System;

namespace Pelnemex.Database
{
    public class SqlActionEventArgs : EventArgs
    {
        /// <summary>
        /// All three values are fixed at construction and are read-only to event handlers.
        /// </summary>
        public SqlActionEventArgs(SqlAction action, string message, string table)
        {
            Action = action;
            Message = message;
            Table = table;
        }

        public SqlAction Action { get; private set; }

        /// <summary>
        /// Gets the name of the table that triggered the event.
        ///  It may be NULL.
        /// </summary>
        public string Table { get; private set; }
        /// <summary>
        /// Free text describing the action; no format is imposed here.
        /// </summary>
        public string Message { get; private set; }
    }
}
