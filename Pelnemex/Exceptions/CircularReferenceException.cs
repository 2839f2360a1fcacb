/*
 * Reports a hierarchy walk that met the same record number twice for one tag in one database,
 * keeping all three values as properties.
 */
using System;

namespace Pelnemex.Exceptions
{
    public class CircularReferenceException : Exception
    {
        /// <summary>
        /// Argument order differs from the message order: tag fills the first placeholder and
        /// database the second, so ("books", "broader", 7) reports tag 'broader', database 'books',
        /// record 7.
        /// </summary>
        public CircularReferenceException(string database, string tag, int priref)
            : base(
                string.Format(
                    "Circular reference in hierarchy for tag '{0}', database '{1}'. Record number {2} occurs multiple times.",
                    tag,
                    database,
                    priref))
        {
            Database = database;
            Tag = tag;
            Priref = priref;
        }

        public string Database { get; private set; }
        public string Tag { get; private set; }
        public int Priref { get; private set; }
    }
}
