/*
 * Write error for repeated data sent to a non-repeated field; the record goes to the base type,
 * and the field and database names are kept.
 */
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
	public class FieldNotRepeatedException : DatabaseWriteException
	{
		public FieldNotRepeatedException(IPelnemexRecord record, string fieldName, string databaseName)
			: base(record, string.Format("Attempt to write repeated data in non repeated field '{0}' for database '{1}'", fieldName, databaseName)) {
			FieldName = fieldName;
			DatabaseName = databaseName;
		}

		public string FieldName { get; private set; }
		public string DatabaseName { get; private set; }
	}
}
