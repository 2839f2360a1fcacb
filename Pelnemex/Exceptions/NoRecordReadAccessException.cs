/*
 * Reports that a record cannot be read, keeping the database and record number.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class NoRecordReadAccessException : Exception
	{
		public NoRecordReadAccessException(string database, int priref) : base(string.Format("No read access for record '{0}' in database '{1}'", priref, database)) {
			Database = database;
			Priref   = priref;
		}

		public string Database { get; private set; }
		public int Priref { get; private set; }
	}
}
