/*
 * Fixed-message error for a database that has no search field list when the q syntax is used.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class NoSearchFieldsException : Exception
	{
		public NoSearchFieldsException() : base("The SearchFields list for this database is missing. When using the q syntax for a database, the database must have a list with searchFields in the adlibweb.xml file.") { }
	}
}
