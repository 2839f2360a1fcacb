/*
 * Reports an internal link index that lacks its linkref field, keeping the database and index
 * names.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class InternalLinkNeedsLinkRefException : Exception
	{
	    public InternalLinkNeedsLinkRefException(string database, string indexName)
			: base(string.Format("Internal link needs an associated linkref field, database='{0}', index='{1}'", database, indexName)) {
		    Database = database;
			Index = indexName;
		}

	    public string Database { get; private set; }
		public string Index { get; private set; }
	}
}
