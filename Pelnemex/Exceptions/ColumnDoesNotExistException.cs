/*
 * Names a missing column and its table, keeping both as properties so callers need not parse the
 * message.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class ColumnDoesNotExistException : Exception
	{
		public ColumnDoesNotExistException(string column, string table)
			: base(string.Format("Column '{0}' does not exist in table '{1}'", column, table)) {
			Column = column;
			Table = table;
		}

		public string Column { get; private set; }
		public string Table { get; private set; }
	}
}
