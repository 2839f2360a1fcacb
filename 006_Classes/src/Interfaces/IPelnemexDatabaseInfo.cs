using Pelnemex.Constants;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IPelnemexDatabaseInfo : ISimpleDatabaseInfo
	{
		string BaseName { get; set; }
		string CurrentDataset { get; set; }
		DataSourceType DataSourceType { get; set; }
		IAccessInfoList DefaultRecordTypes { get; }
		IFieldInfoCollection FieldInfoCollection { get; }
		IFieldInfo FindFieldByTagOrName(string tagOrFieldName);
		IFieldInfo FindFieldByTagOrName(string tagOrFieldName, int languageNo);
		IFieldInfo FindFieldInfo(string tag);
		IPelnemexDatabaseInfo GetLinkedDatabaseInfo(string databasePath);
		IInternalLinkCollection InternalLinkList { get; set; }
		short LocaleID { get; set; }
		string PhysicalPath { get; set; }
		string RecordTypeTag { get; set; }
		bool? WriteAccess(string user, IEnumerable<string> groups);
	}
}
