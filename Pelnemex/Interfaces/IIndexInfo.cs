/*
 * Index definition: name, tags and fields, logical key type and size, physical path, file number
 * and table name, plus domain, metadata, first-occurrence and date completion settings. It refers
 * back to its database info, is clonable and is read from and written to binary streams.
 * TruncateKey takes and returns a key string, and CheckIndexType takes a database info.
 */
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
		IsoDateCompletionMethod DateCompletionMethod { get; set; }
		string DomainNameTag { get; set; }
		bool HasDomain { get; }
		bool HasDomainColumn { get; }
		bool IndexFirstOccOnly { get; set; }
		bool IsPrimaryIndex { get; }
		bool IsWordList { get; }
		/// <summary>
		/// Both key counts are settable longs, so callers can set them as well as read them.
		/// </summary>
		long KeysDeleted { get; set; }
		long KeysWritten { get; set; }
		int LogicalKeySize { get; set; }
		MetaDataType MetaDataType { get; set; }
		bool SystemIndex { get; }
		string TableName { get; }
		string TruncateKey(string data);
	}
}
