/*
 * Write error denying a role write access, either in general, for a whole database, or for one
 * field in a database. Each form passes the record on to DatabaseWriteException.
 */
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
	public class NoWriteAccessException : DatabaseWriteException
	{
		public NoWriteAccessException(IPelnemexRecord record, string role)
			: base(record, "No write access for role '" + role + "'" ) 
		{
			Role = role;
		}

		/// <summary>
		/// Field-level form; every name given here appears in the message and is kept.
		/// </summary>
		public NoWriteAccessException(IPelnemexRecord record, string role, string databaseName, string fieldName)
			: base(record, "No write access for role '" + role + "' in '" + databaseName + "' for field '" + fieldName + "'") {
			Role         = role;
			DatabaseName = databaseName;
			FieldName    = fieldName;
		}

		/// <summary>
		/// Database-level form; FieldName stays null.
		/// </summary>
		public NoWriteAccessException(IPelnemexRecord record, string role, string databaseName)
			: base(record, "No write access for role '" + role + "' in '" + databaseName + "'") 
		{
			Role         = role;
			DatabaseName = databaseName;
		}

		public string Role { get; private set; }
		public string DatabaseName { get; private set; }
		public string FieldName { get; private set; }
	}
}
