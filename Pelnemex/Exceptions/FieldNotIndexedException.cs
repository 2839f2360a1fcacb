/*
 * Search error for a search type that needs an index on a field that has none; the field and
 * database names are shown in the message and kept as properties.
 */
namespace Pelnemex.Exceptions
{
	public class FieldNotIndexedException : SearchException
	{
		public FieldNotIndexedException(string fieldName, string databaseName) 
			: base(string.Format("The field '{0}' in database '{1}' is not indexed. An index is required for this type of search.", fieldName, databaseName)) {
			FieldName = fieldName;
			DatabaseName = databaseName;
		}

		public string FieldName { get; private set; }
		public string DatabaseName { get; private set; }
	}
}
