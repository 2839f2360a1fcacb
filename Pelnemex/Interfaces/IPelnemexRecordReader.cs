/*
 * Opens a database with server, database name and credentials. It selects one record by number or
 * all records, hands them out through GetRecord, and then ends reading and closes.
 */
using Pelnemex.Constants;

namespace Pelnemex.Interfaces
{
	public interface IPelnemexRecordReader
	{
		void Close();
		IDatabaseEngine DatabaseEngine { get; set; }
		void EndRead();
		/// <summary>
		/// By default no language is given and the options take their default value.
		/// </summary>
		IPelnemexRecord GetRecord(string defaultLanguage = null, RecordProcessingOptions processingOptions = default(RecordProcessingOptions));
		void SelectAllRecords();
		void SelectRecord(int priref);
		void Open(string serverName, string databaseName, string userName, string password);
	}
}
