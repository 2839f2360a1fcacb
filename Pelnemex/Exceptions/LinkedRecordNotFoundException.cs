/*
 * Reports a link whose target record was not found, identified by database, field, occurrence and
 * key.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class LinkedRecordNotFoundException : Exception
	{
		/// <summary>
		/// ("books", "author", 2, "Smith") gives "Linked record not found for database 'books',
		/// author[2] with data 'Smith'".
		/// </summary>
		public LinkedRecordNotFoundException(string database, string fieldname, int occ, string key)
			: base(string.Format("Linked record not found for database '{0}', {1}[{2}] with data '{3}'", database, fieldname, occ, key)) {
			Database  = database;
			FieldName = fieldname;
			Key       = key;
			Occ       = occ;
		}

		public string Database { get; private set; }
		public string FieldName { get; private set; }
		public string Key { get; private set; }
		public int Occ { get; private set; }
	}
}
