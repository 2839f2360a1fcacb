/*
 * Write error tied to a named index in a database; the caller's message is appended after the
 * database and index names.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class IndexException : DatabaseWriteException
	{
        public IndexException(string database, string indexName, string message)
            : base("Index error in database '" + database + "' for index '" + indexName + "': " + message)
        {
            IndexName = indexName;
			Database = database;
        }

		public string IndexName { get; private set; }
		public string Database { get; private set; }
	}
}
