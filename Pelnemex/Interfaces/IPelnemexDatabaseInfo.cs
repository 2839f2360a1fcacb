/*
 * Describes one database to the rest of the program: its names and connection details, field and
 * index definitions, datasets, record types, links to other databases, tag lookups for thesaurus
 * relations, access settings and numbering state. Most members can be set, so callers may change
 * the definition in place. Lookups take a tag, a name or a path and return the matching
 * definition.
 */
using Pelnemex.Constants;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IPelnemexDatabaseInfo : ISimpleDatabaseInfo
	{
		/// <summary>
		/// Declares BaseName again, this time with a setter, which hides the get-only member of
		/// ISimpleDatabaseInfo; one public property on the implementing class serves both.
		/// </summary>
		string BaseName { get; set; }
		string CurrentDataset { get; set; }
		DataSourceType DataSourceType { get; set; }
		IAccessInfoList DefaultRecordTypes { get; }
		IFieldInfoCollection FieldInfoCollection { get; }
		IFieldInfo FindFieldByTagOrName(string tagOrFieldName);
		IFieldInfo FindFieldByTagOrName(string tagOrFieldName, int languageNo);
		IFieldInfo FindFieldInfo(string tag);
		/// <summary>
		/// A linked database's description can be reached by path here, or by field through
		/// LinkedDatabaseInfo.
		/// </summary>
		IPelnemexDatabaseInfo GetLinkedDatabaseInfo(string databasePath);
		IInternalLinkCollection InternalLinkList { get; set; }
		short LocaleID { get; set; }
		string PhysicalPath { get; set; }
		string RecordTypeTag { get; set; }
		/// <summary>
		/// The result is a nullable bool, so callers must handle null as a third outcome, apart
		/// from true and false.
		/// </summary>
		bool? WriteAccess(string user, IEnumerable<string> groups);
		void AddField(IFieldInfo fieldInfo);
		/// <summary>
		/// This overload takes the parts of a field definition instead of a ready IFieldInfo.
		/// </summary>
		void AddField(FieldTypeEnum fieldType, string tag, string fieldName, int length);
		void AddFreeTextIndex(string tag, string indexName);
		AccessType AuthorizationDefaultAccess { get; set; }
		string AuthorizationRightsTag { get; set; }
		AuthorizationType AuthorizationType { get; set; }
		string AuthorizationUserTag { get; set; }
		string BeforeStorageAdapl { get; set; }
		string BroaderTag(string termTag);
		string ChildReference { get; }
		IDatasetInfo CurrentDatasetInfo { get; }
		string DsnName { get; set; }
		string EquivalentTag(string termTag);
		bool ExpandedSearchPossible { get; }
		IFeedBackDatabaseCollection FeedBackLinkList { get; set; }
		IEnumerable<IFieldInfo> FieldsWithAutomaticNumbering { get; }
		IEnumerable<IFieldInfo> FieldsWithDefaultValues { get; }
		/// <summary>
		/// RecordCache builds its keys as FileName, "|" and the record number, so two database
		/// infos with the same FileName share cached records.
		/// </summary>
		string FileName { get; }
		IDatasetInfo FindDataset(string datasetName);
		IFieldInfo FindFieldFromDictionary(string tag);
		IIndexInfo FindIndex(string tag);
		IIndexInfo FindIndexByIndexTag(string tag);
		IFieldInfo FindMergeTag(string tag);
		IEnumerable<IFieldInfo> GroupList(string groupName);
		IEnumerable<IFieldInfo> HierarchyFields { get; }
		IIndexCollection IndexList { get; set; }
		IEnumerable<IFieldInfo> InheritableFields { get; }
		bool InternalLinksOnLinkref { get; }
		IIOAdapter IoAdapter { get; set; }
		int JournalType { get; set; }
		int LastAssignedPriref { get; set; }
		bool Modified { get; set; }
		string NarrowerTag(string termTag);
		string ParentReference { get; }
		string Password { get; set; }
		string PseudonymForTag(string termTag);
		string PseudonymTag(string termTag);
		string RelatedTag(string termTag);
		void Save();
		string ServerName { get; set; }
		string ThesaurusTermStatusTag { get; set; }
		string UsedForTag(string termTag);
		string UserId { get; set; }
		bool KeepStatistics { get; }
		IPelnemexDatabaseInfo LinkedDatabaseInfo(IFieldInfo fieldInfo);
		string RecordOwnerTag { get; set; }
		IEnumerable<IFieldInfo> TemporaryFields { get; }
	}
}
