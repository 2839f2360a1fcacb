/*
 * Takes the same reading steps as IPelnemexRecordReader, but GetRecord returns each record as an
 * XDocument.
 */
using System.Xml.Linq;

namespace Pelnemex.Interfaces
{
	public interface IPelnemexXDocumentReader
	{
		void Open(string serverName, string databaseName, string userName, string password);
		void SelectAllRecords();
		void SelectRecord(int priref);
		XDocument GetRecord();
		void EndRead();
		void Close();
	}
}
