/*
 * Mutable holder for the database, field name, occurrence and key of a link; the constructor takes
 * occ before key, as LinkedRecordNotFoundException does.
 */
namespace Pelnemex.Exceptions
{
	public class LinkExceptionInfo
	{
		public LinkExceptionInfo() { }
		public LinkExceptionInfo(string database, string fieldName, int occ, string key) {
			Database  = database;
			FieldName = fieldName;
			Key       = key;
			Occ       = occ;
		}

		public string Database { get; set; }
		public string FieldName { get; set; }
		public string Key { get; set; }
		public int Occ { get; set; }
	}
}
