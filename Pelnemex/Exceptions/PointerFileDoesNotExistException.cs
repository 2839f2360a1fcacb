/*
 * Search error for a pointer file number that does not exist in a database.
 */
using System;

namespace Pelnemex.Exceptions
{
    public class PointerFileDoesNotExistException : SearchException
    {
        /// <summary>
        /// The message shows pfNumber as given, while the property is converted with
        /// Convert.ToInt32. A null becomes 0, and text that is not numeric throws during
        /// construction.
        /// </summary>
        public PointerFileDoesNotExistException(string database, object pfNumber)
            : base(string.Format("Pointer file '{0}' does not exist for database '{1}'.", pfNumber, database))
        {
            Database = database;
            PfNumber = Convert.ToInt32(pfNumber);
        }

        public string Database { get; private set; }
        public int PfNumber { get; private set; }
    }
}
