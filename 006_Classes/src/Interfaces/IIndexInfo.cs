using Pelnemex.Constants;
using Pelnemex.Setup.Delegates;
using System.Collections.Generic;
using System.IO;

namespace Pelnemex.Interfaces
{
	public interface IIndexInfo
	{
		void CheckIndexType(IPelnemexDatabaseInfo databaseInfo);
		object Clone();
		IPelnemexDatabaseInfo DatabaseInfo { get; set; }
		IList<IFieldInfo> FieldList { get; }
		int FileNumber { get; set; }
		string FirstIndexTag { get; }
		string IndexName { get; set; }
		IList<IIndexTag> IndexTags { get; set; }
		IndexType LogicalKeyType { get; set; }
		ObjectChangedDelegate ObjectChanged { get; set; }
		string PhysicalPath { get; set; }
		void Reader(BinaryReader binaryReader, CharacterSet characterSet);
		bool UniqueKeys { get; set; }
		void Writer(BinaryWriter binaryWriter, CharacterSet characterSet);
	}
}
