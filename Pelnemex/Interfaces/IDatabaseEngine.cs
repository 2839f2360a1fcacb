/*
 * Contract for the engine that stores and queries the records of a database: reading, finding,
 * writing and deleting records, editing single values, searching, sorting and facets, index checks
 * and rebuilds, counters, record locks and transactions. It raises events for index errors, added
 * and deleted keys, removed languages, removed orphans and messages. Most operations take an
 * IPelnemexDatabaseInfo, while locks and counters go by database name. The engine also holds the
 * current user, an admin flag, the storage adapter and the current database info.
 */
using Pelnemex.Constants;
using Pelnemex.Database;
using System;
using System.Collections.Generic;
using System.Data;

namespace Pelnemex.Interfaces
{
	public interface IDatabaseEngine
	{
		/// <summary>
		/// AddLock, DeleteLock and WhoLockedRecord each take a database name and an int priref;
		/// info is null when omitted.
		/// </summary>
		int AddLock(string database, int priref, string userid, string info = null);
		/// <summary>
		/// priref is typed object here, as in DeleteValueFromRecord, GetValuesFromRecord and one
		/// ReadRecord overload, but int in DeleteRecord and HasAccess; metaData defaults to null.
		/// </summary>
		void AddValueToRecord(IPelnemexDatabaseInfo databaseInfo, object priref, string tag, object value, bool executeAdapl, Dictionary<string, List<string>> metaData = null);
		bool AdminUser { get; set; }
		/// <summary>
		/// Transaction calls come in two sets: BeginTransaction, Commit and RollBack, and
		/// BeginExternalTransaction, CommitExternal and RollBackExternal.
		/// </summary>
		void BeginExternalTransaction();
		void BeginTransaction();
		/// <summary>
		/// One overload selects indexes by tag and leaves reIndex false when omitted; the other
		/// takes IIndexInfo objects and needs reIndex passed. Both take the new record and the old
		/// one.
		/// </summary>
		void CheckIndexes(IPelnemexRecord record, IPelnemexRecord oldRecord, IEnumerable<string> tagList, bool fix, bool reIndex = false);
		void CheckIndexes(IPelnemexRecord record, IPelnemexRecord oldRecord, IEnumerable<IIndexInfo> indexList, bool fix, bool reIndex);
		void Close();
		void Commit();
		void CommitExternal();
		void CreateTables(IPelnemexDatabaseInfo databaseInfo, List<string> tagList);
		IDbCommand CreateTransactionalCommand();
		IPelnemexDatabaseInfo DatabaseInfo { get; set; }
		int DeleteLock(string database, int priref);
		void DeleteRecord(IPelnemexDatabaseInfo databaseInfo, int priref);
		void DeleteValueFromRecord(IPelnemexDatabaseInfo databaseInfo, object priref, string tag, object value, bool executeAdapl);
		/// <summary>
		/// Both overloads return a double; the hits go either into an IHitList or into a list of
		/// int.
		/// </summary>
		double ExecuteSearchStatement(IPelnemexDatabaseInfo databaseInfo, IPelnemexSqlStatement pelnemexSqlStatement, IHitList tempTable);
		double ExecuteSearchStatement(IPelnemexDatabaseInfo databaseInfo, IPelnemexSqlStatement pelnemexSqlStatement, IList<int> hitList);
		IPrirefList ExecuteSortStatement(IPelnemexDatabaseInfo databaseInfo, ISearchTree searchTree, IHitList hitList);
		IPelnemexRecord FindRecord(IPelnemexDatabaseInfo databaseInfo, string tag, string value);
		IPelnemexRecord FindRecord(IPelnemexDatabaseInfo databaseInfo, string tag, string value, RecordProcessingOptions processingOptions);
		/// <summary>
		/// The third FindRecord also takes a domain; defaultLanguage defaults to null and
		/// processingOptions to None.
		/// </summary>
		IPelnemexRecord FindRecord(IPelnemexDatabaseInfo databaseInfo, string tag, string domain, string value, string defaultLanguage = null, RecordProcessingOptions processingOptions = RecordProcessingOptions.None);
		IList<IPelnemexRecord> FindRecords(IPelnemexDatabaseInfo databaseInfo, string tag, string domain, object value, string defaultLanguage = null);
		string GenerateSqlStatement(IPelnemexDatabaseInfo databaseInfo, ISearchTree searchTree, IPelnemexSqlStatement pelnemexSqlStatement, IHitList tempTable = null);
		/// <summary>
		/// noFacets defaults to 10 and facetFieldList to null; the result holds lists of IFacet
		/// keyed by string.
		/// </summary>
		Dictionary<string, List<IFacet>> GetFacets(IPelnemexDatabaseInfo databaseInfo, IEnumerable<string> facets, IHitList tempTable, int noFacets = 10, IDictionary<string, IFacetField> facetFieldList = null);
		SqlStructureVersionEnum GetSqlStructureVersion(string baseName);
		int GetValueCount(IPelnemexDatabaseInfo databaseinfo, string database, string dataset, string tag, string value);
		List<string> GetValuesFromRecord(IPelnemexDatabaseInfo databaseInfo, object priref, string tag);
		bool HasAccess(IPelnemexDatabaseInfo databaseInfo, int priref, string user);
		/// <summary>
		/// When omitted, identifier is an empty string here but null in ReadCounter and
		/// WriteCounter.
		/// </summary>
		long IncreaseCounter(string databaseName, string tag, string identifier = "");
		event EventHandler<IIndexErrorEventArgs> IndexError;
		event EventHandler<IKeyInfoEventArgs> KeyAdded;
		event EventHandler<IKeyInfoEventArgs> KeyDeleted;
		event EventHandler<ILanguageRemovedEventArgs> LanguageRemoved;
		event EventHandler<IGenericEventArgs<string>> MessageOccurred;
		IList<IRecordLock> ListRecordLocks(string databaseName);
		int MileStone { get; set; }
		event EventHandler<IOrphansRemovedEventArgs> OrphansRemoved;
		IList<IPelnemexRecord> PreferredRecords(IPelnemexDatabaseInfo databaseInfo, string tag, IList<IPelnemexRecord> records);
		void ProcessRecords(IPelnemexDatabaseInfo databaseInfo, string tag, string domain, object value, ProcessDelegate process, string defaultLanguage = null);
		long ReadCounter(string databaseName, string tag, string identifier = null);
		IPelnemexRecord ReadRecord(IPelnemexDatabaseInfo databaseInfo, object priref, string defaultLanguage = null, RecordProcessingOptions processingOptions = RecordProcessingOptions.None);
		/// <summary>
		/// Takes an int priref and hands back the creation and modification dates through out
		/// parameters, either of which may be null.
		/// </summary>
		IPelnemexRecord ReadRecord(IPelnemexDatabaseInfo databaseInfo, int priref, out DateTime? creationDate, out DateTime? modificationDate);
		void RebuildIndexes(IPelnemexDatabaseInfo databaseInfo, bool first);
		void RemoveOrphanKeys(IPelnemexDatabaseInfo databaseInfo);
		void RollBack();
		void RollBackExternal();
		IScanResult ScanLocalIndex(IFieldInfo fieldInfo, IIndexInfo indexInfo, string searchValue, int startFrom, int limit, string language, string domainName);
		IScanResult ScanRemoteIndex(IFieldInfo fieldInfo, IIndexInfo indexInfo, string searchValue, int startFrom, int limit, string language, string domainName);
		IList<int> SearchRecords(IPelnemexDatabaseInfo databaseInfo, string tag, string value);
		IIOAdapter Storage { get; set; }
		bool TableExists(string tableName);
		bool UseTransactions { get; set; }
		bool UseWordlistCache { get; set; }
		string User { get; set; }
		string WhoLockedRecord(string database, int priref);
		void WriteCounter(string databaseName, string tag, long count, string identifier = null);
		/// <summary>
		/// Takes both the record and its previous state, as CheckIndexes does.
		/// </summary>
		void WriteRecord(IPelnemexRecord record, IPelnemexRecord oldRecord);
	}
}
