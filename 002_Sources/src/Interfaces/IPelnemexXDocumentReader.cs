using System.Xml.Linq;

namespace Pelnemex.Interfaces
{
	public interface IPelnemexXDocumentReader
	{
		XDocument GetRecord();
		void SelectAllRecords();
		void Open(string serverName, string databaseName, string userName, string password);
	}
}
