/*
 * Edits single field values in stored records, turns index terms into stored keys, and creates or
 * drops the SQL tables behind a database: lock, counters, wordlist, pointer-file, data, access and
 * index tables. Record saves go through WriteRecord in one transaction, which strips temporary
 * tags and then either inserts with a new priref or updates the data column and the indexes
 * against the old record. AddKey and DeleteKey send work to the term-key or free-text helpers by
 * the index's LogicalKeyType. Pointer files are written as a header plus hit, email and access
 * lists on one transactional command. Table setup reports each step through CopyEvent.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OracleClient;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Pelnemex.AddOn;
using Pelnemex.Constants;
using Pelnemex.Dialog;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Query;
using Pelnemex.Record;
using Pelnemex.Setup.Database;
using Pelnemex.Xml;
using Telrarex.Normalization;

#endregion

namespace Pelnemex.Database
{
  public abstract partial class DatabaseEngine : DatabaseEngineBase, IDatabaseEngine, IDisposable
  {
    /// <summary>
    /// The owner column is checked only when the database names a record owner tag. The access
    /// table is checked only for SeparateTables authorization, and only when both the user tag and
    /// the rights tag are non-empty.
    /// </summary>
    private void CheckAuthentication(IPelnemexRecord record)
    {
      var dbinfo = record.DatabaseInfo;
      var owner = dbinfo.RecordOwnerTag;
      if (!String.IsNullOrEmpty(owner))
      {
        CheckOwnerColumn(record, owner);
      }
      if (record.DatabaseInfo.AuthorizationType == AuthorizationType.SeparateTables)
      {
        var user = dbinfo.AuthorizationUserTag;
        var rigths = dbinfo.AuthorizationRightsTag;
        if (!String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(rigths))
        {
          CheckAccessTable(record, user, rigths);
        }
      }
    }

    /// <summary>
    /// Only free-text keys are changed. Each key with WordNumber 0 or below gets a word number: an
    /// existing one from FindWord if it is positive, otherwise whatever AddWord returns. For
    /// example, a new term with WordNumber 0 and a FindWord result of 0 takes AddWord's result.
    /// </summary>
    private void AddMissingWords(ListOfKeys listOfKeys, IIndexInfo indexInfo)
    {
      if (indexInfo.LogicalKeyType == IndexType.FreeText)
      {
        foreach (KeyInfo key in listOfKeys)
        {
          if (key.WordNumber <= 0)
          {
            var findResult = FindWord(key);
            key.WordNumber = findResult > 0 ? findResult : AddWord(key);
          }
        }
      }
    }

    /// <summary>
    /// Works only on the in-memory key list and touches no table. Free-text lists lose duplicates
    /// by word number; other lists lose the entries that Duplicates() yields.
    /// </summary>
    private void RemoveDuplicateRecordKeys(ListOfKeys keyList, IIndexInfo indexInfo)
    {
      //If this is a freetext index, use wordnumbers from keylist instead of term strings for duplicates
      if (indexInfo.LogicalKeyType == IndexType.FreeText)
      {
        foreach (var duplicateWord in keyList.DuplicateWords())
        {
          keyList.RemoveWord(duplicateWord.WordNumber);
        }
      }
      else
      {
        foreach (var record in keyList.Duplicates())
        {
          keyList.Remove(record);
        }
      }
    }

    /// <summary>
    /// Free-text only; other index types are left as they are. Each duplicate word is removed from
    /// the list and its rows for this priref are deleted from the index table. Words whose delete
    /// reported more than zero rows are collected and added back once only after every delete has
    /// run. Re-adding inside the first loop could let a later delete of the same word remove the
    /// new row again.
    /// </summary>
    private void RemoveDuplicateIndexKeys(ListOfKeys keyList, IIndexInfo indexInfo, int priref)
    {
      //If this is a freetext index, use wordnumbers from keylist instead of term strings for duplicates
      if (indexInfo.LogicalKeyType == IndexType.FreeText)
      {
        var duplicates = keyList.DuplicateWords();
        var removedWords = new List<int>();
        foreach (var duplicateWord in duplicates)
        {
          keyList.RemoveWord(duplicateWord.WordNumber);
          if (DeleteFreeTextWord(indexInfo, duplicateWord.WordNumber, priref) > 0)
          {
            removedWords.Add(duplicateWord.WordNumber);
          }
        }
        foreach (var key in removedWords)
        {
          AddFreeTextWord(indexInfo, key, priref);
        }
      }
    }

    /// <summary>
    /// oldRecord stays unchanged as the before-image that WriteRecord compares against, so only the
    /// copy is edited. Nothing is written when DeleteValue reports zero removed occurrences. The
    /// before-storage script runs only when asked for and when the database names a non-blank
    /// script.
    /// </summary>
    public void DeleteValueFromRecord(IPelnemexDatabaseInfo databaseInfo, object priref, string tag, object value, bool executeAdapl)
    {
      IPelnemexRecord oldRecord = ReadRecord(databaseInfo, priref, null, 0);
      IPelnemexRecord newRecord = oldRecord.Copy();
      if (newRecord != null)
      {
        var count = newRecord.DeleteValue(tag, value);
        if (count > 0)
        {
          if (executeAdapl && databaseInfo != null && !string.IsNullOrWhiteSpace(databaseInfo.BeforeStorageAdapl))
          {
            newRecord.RunAdapl(databaseInfo.BeforeStorageAdapl, ReasonCodes.BeforeStorage);
          }
          WriteRecord(newRecord, oldRecord);
        }
      }
    }

    /// <summary>
    /// AddUniqueValue returns 0 when the value is already present. In that case nothing is written
    /// and the metaData entries are ignored as well. Each metaData key is used as a tag path, and
    /// each of its values is added uniquely without checking the count.
    /// </summary>
    public void AddValueToRecord(IPelnemexDatabaseInfo databaseInfo, object priref, string tag, object value, bool executeAdapl, Dictionary<string, List<string>> metaData = null)
    {
      IPelnemexRecord oldRecord = ReadRecord(databaseInfo, priref, null, 0);
      IPelnemexRecord newRecord = oldRecord.Copy();
      if (newRecord != null)
      {
        var count = newRecord.AddUniqueValue(tag, value);
        if (count > 0)
        {
          if (metaData != null && metaData.Keys != null)
          {
            foreach (var path in metaData.Keys)
            {
              foreach (var metaValue in metaData[path])
              {
                newRecord.AddUniqueValue(path, metaValue);
              }
            }
          }
          if (executeAdapl && databaseInfo != null && !string.IsNullOrWhiteSpace(databaseInfo.BeforeStorageAdapl))
          {
            newRecord.RunAdapl(databaseInfo.BeforeStorageAdapl, ReasonCodes.BeforeStorage);
          }
          WriteRecord(newRecord, oldRecord);
        }
      }
    }

    /// <summary>
    /// Returns the Data of every occurrence of the tag, in stored order. The result is null, not an
    /// empty list, when the record cannot be read or the tag is absent.
    /// </summary>
    public List<string> GetValuesFromRecord(IPelnemexDatabaseInfo databaseInfo, object priref, string tag)
    {
      IPelnemexRecord record = ReadRecord(databaseInfo, priref, null, 0);
      if (record != null)
      {
        List<IPelnemexField> fields;
        record.Tags.TryGetValue(tag, out fields);
        if (fields != null)
        {
          List<String> data = new List<String>();
          fields.ForEach(delegate(IPelnemexField field)
            {
              data.Add(field.Data);
            });
          return data;
        }
      }
      return null;
    }


    /// <summary>
    /// Maps the field's date type to a .NET custom date format. DateGeneral, BDate and UsIsoDate
    /// are read day first, DateUsa month first and DateIso year first. A null field info or any
    /// other type falls back to dd/MM/yyyy.
    /// </summary>
    private static string GetDatePattern(IFieldInfo fieldInfo)
    {
      if (fieldInfo != null)
      {
        switch (fieldInfo.Type)
        {
          case FieldTypeEnum.DateGeneral:
          case FieldTypeEnum.BDate:
          case FieldTypeEnum.UsIsoDate:
            return "dd/MM/yyyy";
          case FieldTypeEnum.DateUsa:
            return "MM/dd/yyyy";
          case FieldTypeEnum.DateIso:
            return "yyyy-MM-dd";
        }
      }
      return "dd/MM/yyyy";
    }

    /// <summary>
    /// Sets the shared pelnemexCultureInfo short date pattern to the field's pattern on every call,
    /// then parses with it, so the pattern in force is the one for the current field. The key is
    /// the whole number of days since startDate plus one: startDate itself gives 1 and the next day
    /// gives 2. Text that cannot be parsed raises FormatException from Convert.ToDateTime.
    /// </summary>
    public static int PelnemexDateKey(object data, IFieldInfo fieldInfo)
    {
      var dataFormat = GetDatePattern(fieldInfo);
      DateTime dataTime;

      if (!String.IsNullOrEmpty(dataFormat))
      {
        pelnemexCultureInfo.DateTimeFormat.ShortDatePattern = dataFormat;
        dataTime = Convert.ToDateTime(data, pelnemexCultureInfo);
      }
      else
      {
        dataTime = Convert.ToDateTime(data);
      }
      return (dataTime - startDate).Days + 1;
    }

    /// <summary>
    /// Text keys longer than LogicalKeySize are cut to that size and then lose trailing spaces. For
    /// example, "ab   cdef" with size 5 becomes "ab   " and then "ab". Exact keys collapse to "x"
    /// for any non-empty term and to an empty string otherwise. IsoUsDate keys lose leading zeros,
    /// so "0012" becomes "12". Every other type, and shorter text, passes through unchanged.
    /// </summary>
    public static string ConvertKey(IIndexInfo indexInfo, string data)
    {
      switch (indexInfo.LogicalKeyType)
      {
        case IndexType.Text:
          if (data.Length > indexInfo.LogicalKeySize)
          {
            return data.Substring(0, indexInfo.LogicalKeySize).TrimEnd();
          }
          break;
        case IndexType.Exact:
          if (!String.IsNullOrEmpty(data))
          {
            return "x";
          }
          return string.Empty;
        case IndexType.IsoUsDate:
          return data.TrimStart(new[] { '0' });
      }
      return data;
    }

    /// <summary>
    /// Same as the three-argument overload, with the truncation flag discarded.
    /// </summary>
    public static string IsoKey(IIndexInfo indexInfo, string data)
    {
      bool truncated;
      return IsoKey(indexInfo, data, out truncated);
    }

    /// <summary>
    /// A trailing '*' marks the term as truncated. It is stripped before the date is completed with
    /// the index's completion method, and it is replaced by a trailing '%' at the end.
    /// </summary>
    public static string IsoKey(IIndexInfo indexInfo, string data, out bool truncated)
    {
      truncated = false;
      if (data.EndsWith("*"))
      {
        truncated = true;
      }
      data = IsoDate.CompleteIsoDate(data.TrimEnd(new[] { '*' }), indexInfo.DateCompletionMethod);
      var result = new StringBuilder();
      var count = 0;
      var isRange = false;
      // On the completed date, a hyphen at position 0 is kept as a sign. The first later hyphen
      // becomes '.', and at the second later hyphen the rest of the string is appended without
      // that hyphen and the loop ends. For example, "2020-05-17" gives "2020.0517" and "-0500-03"
      // gives "-0500.03".
      while (count < data.Length)
      {
        if (data[count] == '-')
        {
          if (count == 0)
          {
            result.Append('-');
            count = count + 1;
            continue;
          }
          if (!isRange)
          {
            result.Append('.');
            isRange = true;
            count = count + 1;
            continue;
          }
          for (int j = count + 1; j < data.Length; j++)
          {
            result.Append(data[j]);
          }
          break;
        }
        result.Append(data[count]);
        count = count + 1;
      }
      if (truncated)
      {
        result.Append('%');
      }
      return result.ToString();
    }

    /// <summary>
    /// Seven term-like key types share the text key table and FreeText uses the word-based path.
    /// Any other type throws. Every failure inside the try is rethrown as an IndexWriteException
    /// carrying the index name, term and priref, with the domain too when the index has one, and
    /// the original error as its inner exception.
    /// </summary>
    private void AddKey(KeyInfo keyInfo)
    {
      try
      {
        var index = keyInfo.IndexInfo;
        if (index == null)
        {
          throw new DatabaseEngineNullException();
        }
        switch (index.LogicalKeyType)
        {
          case IndexType.Text:
          case IndexType.Integer:
          case IndexType.Exact:
          case IndexType.IsoDate:
          case IndexType.Decimal:
          case IndexType.IsoUsDate:
          case IndexType.IsoYear:
            AddTextKey(keyInfo);
            break;
          case IndexType.FreeText:
            AddFreeTextKey(keyInfo);
            break;
          default:
            throw new DatabaseEngineException("Illegal key type " + index.LogicalKeyType + " in addKey()");
        }
      }
      catch (Exception e)
      {
        IndexWriteException writeException;
        if (keyInfo.IndexInfo.HasDomain)
        {
          writeException = new IndexWriteException(keyInfo.IndexInfo.IndexName, keyInfo.Term, keyInfo.Domain, keyInfo.Priref, e);
        }
        else
        {
          writeException = new IndexWriteException(keyInfo.IndexInfo.IndexName, keyInfo.Term, keyInfo.Priref, e);
        }
        throw writeException;
      }
    }

    /// <summary>
    /// Uses the same type dispatch as AddKey and returns the count from the delete helper. Failures
    /// here are not wrapped, and unknown key types raise a plain Exception.
    /// </summary>
    internal int DeleteKey(KeyInfo keyInfo)
    {
      var index = keyInfo.IndexInfo;
      if (index == null)
      {
        throw new DatabaseEngineNullException();
      }
      switch (index.LogicalKeyType)
      {
        case IndexType.Text:
        case IndexType.Integer:
        case IndexType.Exact:
        case IndexType.IsoDate:
        case IndexType.Decimal:
        case IndexType.IsoUsDate:
        case IndexType.IsoYear:
          return DeleteTextKey(keyInfo);
        case IndexType.FreeText:
          return DeleteFreeTextKey(keyInfo);
        default:
          throw new Exception("Illegal key type " + (index.LogicalKeyType) + " in deleteKey()");
      }
    }

    /// <summary>
    /// Builds a new record in the linked database with the value in the first occurrence of the
    /// index's first tag. The domain is also stored when the index has a domain tag.
    /// </summary>
    protected int? ForceLinkedRecord
      (
      IPelnemexDatabaseInfo databaseInfo,
      IPelnemexDatabaseInfo linkedDatabaseInfo,
      IIndexInfo indexInfo,
      string value,
      string domain,
      bool fix
      )
    {
      var record = new PelnemexRecord(this, linkedDatabaseInfo);
      record[indexInfo.IndexTags.First().Text, 1] = value;
      if (!string.IsNullOrEmpty(indexInfo.DomainNameTag))
      {
        record[indexInfo.DomainNameTag, 1] = domain;
      }
      // Only with fix set is the record given a priref and creation info, written and its priref
      // returned. Without fix nothing is stored and null is returned, but RecordForced is still
      // raised, with the priref the unsaved record was built with.
      if (fix)
      {
        record.Priref = GetNewPriref(linkedDatabaseInfo);
        SetCreationInfo(linkedDatabaseInfo,databaseInfo, record, User);
        WriteNewRecord(record);
        if (RecordForced != null)
        {
          RecordForced(this, new ForceEventArgs(linkedDatabaseInfo.BaseName, record.Priref, value));
        }
        return record.Priref;
      }
      else
      {
        if (RecordForced != null)
        {
          RecordForced(this, new ForceEventArgs(linkedDatabaseInfo.BaseName, record.Priref, value));
        }
        return null;
      }
    }

    /// <summary>
    /// Each of the four pointer-file tables is checked on its own, so any that are missing are
    /// skipped and the rest are still dropped.
    /// </summary>
    public void DeletePointerFileTables(string databaseName)
    {
      if (TableExists(PointerFileTableName(databaseName)))
      {
        DropTable(PointerFileTableName(databaseName));
      }
      if (TableExists(PointerFileHitListTableName(databaseName)))
      {
        DropTable(PointerFileHitListTableName(databaseName));
      }
      if (TableExists(PointerFileAccessTableName(databaseName)))
      {
        DropTable(PointerFileAccessTableName(databaseName));
      }
      if (TableExists(PointerFileEmailTableName(databaseName)))
      {
        DropTable(PointerFileEmailTableName(databaseName));
      }
    }

    /// <summary>
    /// Parses XML held in a byte array. XmlResolver is set to null, so no external resources are
    /// fetched while loading. A null buffer throws from the MemoryStream constructor.
    /// </summary>
    public static XmlDocument FromImage(byte[] buffer)
    {
      var document = new XmlDocument();
      using (var memoryStream = new MemoryStream(buffer))
      {
        using (var reader = new XmlTextReader(memoryStream))
        {
          reader.XmlResolver = null;
          document.Load(reader);
        }
      }
      return document;
    }

    /// <summary>
    /// The pointer-file table names append fixed suffixes to the base name; for example "books"
    /// gives books_pointerfiles2 and books_pointerfiles2_hitlist.
    /// </summary>
    public string PointerFileTableName(string baseName)
    {
      return String.Format("{0}_pointerfiles2", baseName);
    }

    public string PointerFileHitListTableName(string baseName)
    {
      return String.Format("{0}_pointerfiles2_hitlist", baseName);
    }

    public string PointerFileEmailTableName(string baseName)
    {
      return String.Format("{0}_pointerfiles2_email", baseName);
    }

    public string PointerFileAccessTableName(string baseName)
    {
      return String.Format("{0}_pointerfiles2_access", baseName);
    }

    /// <summary>
    /// Returns the "unique " prefix only when the index asks for unique keys and has no domain tag,
    /// and an empty string otherwise. The trailing space lets it join the text that follows.
    /// </summary>
    protected string Unique(IIndexInfo indexInfo)
    {
      if (!indexInfo.UniqueKeys || !String.IsNullOrEmpty(indexInfo.DomainNameTag))
        return String.Empty;
      return "unique ";
    }

    protected ListOfKeys GetIndexKeys(IPelnemexRecord record, IIndexInfo indexInfo)
    {
      return GetIndexKeys(record.Priref, indexInfo);
    }

    /// <summary>
    /// Reads the keys stored for a priref, from the free-text index for FreeText indexes and from
    /// the term index for every other type.
    /// </summary>
    protected ListOfKeys GetIndexKeys(int priref, IIndexInfo indexInfo)
    {
      if (indexInfo.LogicalKeyType != IndexType.FreeText)
      {
        return GetTermIndexKeys(indexInfo, priref);
      }
      else
      {
        return GetFreeTextIndexKeys(indexInfo, priref);
      }
    }

    /// <summary>
    /// Rebuilds an index table from scratch. An existing table is dropped first, and a
    /// DropTableException is swallowed so that creation is still attempted.
    /// </summary>
    public void Create64Columns(Pelnemex.Setup.Database.IndexInfo indexInfo)
    {
      if (indexInfo == null)
      {
        throw new ArgumentNullException();
      }
      if (this.TableExists(indexInfo.TableName))
      {
        try
        {
          this.DropTable(indexInfo.TableName);
        }
        catch (DropTableException)
        {
        }
      }
      this.CreateIndexTable(indexInfo);
    }


    /// <summary>
    /// Text, Exact, Decimal and IsoYear share the term table layout. Integer, IsoDate, IsoUsDate
    /// and FreeText each have their own layout, and any other type throws NotImplementedException.
    /// </summary>
    public void CreateIndexTable(IIndexInfo indexInfo)
    {
      if (indexInfo == null)
      {
        throw new ArgumentNullException();
      }
      switch (indexInfo.LogicalKeyType)
      {
        case IndexType.Text:
        case IndexType.Exact:
        case IndexType.Decimal:
        case IndexType.IsoYear:
          Create64TermIndexTable(indexInfo);
          break;
        case IndexType.Integer:
          Create64IntegerIndexTable(indexInfo);
          break;
        case IndexType.IsoDate:
          Create64DateIndexTable(indexInfo);
          break;
        case IndexType.IsoUsDate:
          Create64IsoDateIndexTable(indexInfo);
          break;
        case IndexType.FreeText:
          Create64FreeTextIndexTable(indexInfo);
          break;
        default:
          throw new NotImplementedException(String.Format("Creating index for type '{0}' is not supported", indexInfo.LogicalKeyType));
      }
    }


    public void DropIndexTables(IPelnemexDatabaseInfo databaseInfo)
    {
      // Primary indexes and word-list entries are skipped, so their tables survive. Each entry is
      // cast to the setup IndexInfo class, and an entry of another IIndexInfo type throws
      // InvalidCastException.
      foreach (Pelnemex.Setup.Database.IndexInfo index in databaseInfo.IndexList)
      {
        if (!index.IsPrimaryIndex && !index.IsWordList && TableExists(index.TableName))
        {
          DropTable(index.TableName);
        }
      }
    }

    public event EventHandler<IOrphansRemovedEventArgs> OrphansRemoved;

    /// <summary>
    /// Only non-system indexes with an existing table are cleaned. OrphansRemoved is raised per
    /// index, and only when at least one key was removed and there is a subscriber.
    /// </summary>
    public void RemoveOrphanKeys(IPelnemexDatabaseInfo databaseInfo)
    {
      foreach (IIndexInfo index in databaseInfo.IndexList)
      {
        if (!index.SystemIndex && TableExists(index.TableName))
        {
          var removed = RemoveOrphanKeysForIndex(index);
          if (removed > 0 && OrphansRemoved != null && index != null)
          {
            OrphansRemoved(this, new OrphansRemovedEventArgs(removed,index));
          }
        }
      }
    }

    /// <summary>
    /// Each of these helpers drops its fixed-name shared table only when it exists, so calling one
    /// on an empty database is harmless.
    /// </summary>
    public void DeleteLockTable()
    {
      if (TableExists("recordLocks"))
      {
        DropTable("recordLocks");
      }
    }

    public void DeleteCountersTable()
    {
      if (this.TableExists("auto_numbering"))
      {
        this.DropTable("auto_numbering");
      }
    }

    public bool CounterTableExists()
    {
      return TableExists("auto_numbering");
    }

    public void DeleteWordListTable()
    {
      if (TableExists("wordlist"))
      {
        DropTable("wordlist");
      }
    }

    public void DeleteDataTable(IPelnemexDatabaseInfo databaseInfo)
    {
      if (TableExists(databaseInfo.BaseName))
        DropTable(databaseInfo.BaseName);
    }

    /// <summary>
    /// When the data table is missing, this runs the whole CreateTables with createCommonTables
    /// false. That recreates the pointer-file, data and access tables and every non-system index
    /// table, not just the data table.
    /// </summary>
    public void AddDataTable(IPelnemexDatabaseInfo databaseInfo)
    {
      if (!TableExists(databaseInfo.BaseName))
      {
        CreateTables(databaseInfo);
      }
    }


    public void DeleteIndexTable(IIndexInfo indexInfo)
    {
      if (indexInfo == null)
      {
        throw new ArgumentNullException();
      }
      // Indexes whose first tag is "%0" are left alone: the method returns without dropping
      // anything.
      if (indexInfo.FirstIndexTag == "%0")
      {
        return;
      }
      string tableName = indexInfo.TableName;
      if (TableExists(tableName))
      {
        DropTable(tableName);
      }
    }

    public void CreateTables(IPelnemexDatabaseInfo databaseInfo, bool createCommonTables = false)
    {
      // The structure version and word-list cache flag are set on the engine before any table work
      // starts.
      SqlStructureVersion = SqlStructureVersionEnum.SqlStructureVersion1;
      UseWordlistCache = true;
      // With createCommonTables set, the lock, counters and wordlist tables are dropped and
      // recreated. Without it, only a missing lock table is created and the counters and wordlist
      // tables are left untouched.
      if (createCommonTables)
      {
        CopyEvent(SqlAction.Delete, "Deleting record locks table...", "recordlocks");
        DeleteLockTable();
        CopyEvent(SqlAction.Delete, "Record locks table deleted", "recordlocks");

      }
      if (createCommonTables || !TableExists("recordlocks"))
      {
        CopyEvent(SqlAction.Create, "Creating record locks table...", "recordlocks");
        CreateLockTable();
        CopyEvent(SqlAction.Create, "Record locks table created\n", "recordLocks");
      }
      if (createCommonTables)
      {
        CopyEvent(SqlAction.Delete, "Deleting counters table...", "counters");
        DeleteCountersTable();
        CopyEvent(SqlAction.Delete, "Counters table deleted", "counters");
        CopyEvent(SqlAction.Create, "Creating counters table..", "counters");
        CreateCountersTable();
        CopyEvent(SqlAction.Create, "Counters table created\n", "counters");
        CopyEvent(SqlAction.Delete, "Deleting wordlist...", "wordlist");
        DeleteWordListTable();
        CopyEvent(SqlAction.Delete, "Wordlist deleted", "wordlist");
        CopyEvent(SqlAction.Create, "Creating wordlist...", "wordlist");
        Create64WordList();
        CopyEvent(SqlAction.Create, "Wordlist created\n", "wordlist");
      }

      // The pointer-file and data tables are always dropped and recreated, so any records and
      // pointer files already in this database are lost.
      CopyEvent(SqlAction.Delete, String.Format("Delete pointer file tables for '{0}'...", databaseInfo.BaseName), databaseInfo.BaseName);
      DeletePointerFileTables(databaseInfo.BaseName);
      CopyEvent(SqlAction.Delete, String.Format("Pointer file tables for '{0}' deleted\n", databaseInfo.BaseName), databaseInfo.BaseName);
      CopyEvent(SqlAction.Create, String.Format("Creating pointer file tables for '{0}'...", databaseInfo.BaseName), databaseInfo.BaseName);
      CreatePointerFileTables(databaseInfo.BaseName);
      CopyEvent(SqlAction.Create, String.Format("Pointer file tables for '{0}' created\n", databaseInfo.BaseName), databaseInfo.BaseName);

      CopyEvent(SqlAction.Delete, String.Format("Deleting data table '{0}'...", databaseInfo.BaseName), databaseInfo.BaseName);
      DeleteDataTable(databaseInfo);
      CopyEvent(SqlAction.Delete, String.Format("Data table '{0}' deleted", databaseInfo.BaseName), databaseInfo.BaseName);
      CopyEvent(SqlAction.Create, String.Format("Creating data table '{0}'...", databaseInfo.BaseName), databaseInfo.BaseName);
      CreateDataTable(databaseInfo);
      CopyEvent(SqlAction.Create, String.Format("'{0}' created\n", databaseInfo.BaseName), databaseInfo.BaseName);
      CopyEvent(SqlAction.Create, String.Format("Creating record access table for '{0}'...", databaseInfo.BaseName), databaseInfo.BaseName);
      CreateRecordAccessTable(databaseInfo);
      CopyEvent(SqlAction.Create, String.Format("Access table for '{0}' created", databaseInfo.BaseName), databaseInfo.BaseName);

      // Setting Abort stops the index loop early, but databaseInfo.Save still runs afterwards.
      // Create64WordList is called again after each free-text index table is created.
      foreach (IIndexInfo indexInfo in databaseInfo.IndexList)
      {
        if (Abort)
        {
          break;
        }
        if (!indexInfo.SystemIndex)
        {
          CopyEvent(SqlAction.Delete, String.Format("Deleting index table '{0}'...", indexInfo.IndexName), indexInfo.IndexName);
          DeleteIndexTable(indexInfo);
          CopyEvent(SqlAction.Delete, String.Format("Index table '{0}' deleted", indexInfo.IndexName), indexInfo.IndexName);
          CopyEvent(SqlAction.Create, String.Format("Creating index table '{0}'...", indexInfo.IndexName), indexInfo.IndexName);
          CreateIndexTable(indexInfo);
          CopyEvent(SqlAction.Create, String.Format("Index table '{0}' created\n", indexInfo.IndexName), indexInfo.IndexName);
          if (indexInfo.LogicalKeyType == IndexType.FreeText)
          {
            Create64WordList();
          }
        }
      }
      databaseInfo.Save();
    }

    /// <summary>
    /// Delete actions go to TableDeleted, Create actions to TableCreated and any other action to
    /// CopyAction. Nothing is raised when the chosen event has no subscriber.
    /// </summary>
    public void CopyEvent(SqlAction action, String message, String table)
    {
      switch (action)
      {
        case SqlAction.Delete:
          if (TableDeleted != null)
          {
            TableDeleted(this, new SqlActionEventArgs(action, message, table));
          }
          break;
        case SqlAction.Create:
          if (TableCreated != null)
          {
            TableCreated(this, new SqlActionEventArgs(action, message, table));
          }
          break;
        default:
          if (CopyAction != null)
          {
            CopyAction(this, new SqlActionEventArgs(action, message, table));
          }
          break;
      }
    }

    public event EventHandler<SqlActionEventArgs> TableCreated;

    public event EventHandler<SqlActionEventArgs> TableDeleted;

    public event EventHandler<SqlActionEventArgs> CopyAction;

    /// <summary>
    /// Removes every tag listed as a temporary field, so such values are never stored in the data
    /// column or in the indexes.
    /// </summary>
    private void RemoveTemporaryTags(IPelnemexRecord record)
    {
      foreach (var field in record.DatabaseInfo.TemporaryFields)
      {
        record.Delete(field.Tag);
      }
    }

    /// <summary>
    /// The data column is written before the indexes are updated from the differences between the
    /// old and new record.
    /// </summary>
    private void UpdateRecord(IPelnemexRecord oldRecord, IPelnemexRecord record)
    {
      RemoveTemporaryTags(record);
      UpdateDataColumn(record);
      UpdateIndexes(oldRecord, record, true);
    }

    /// <summary>
    /// A priref of 0 or below means a new record: a priref is allocated and the record inserted. A
    /// positive priref with no old record is also inserted, keeping the given priref. Any failure
    /// rolls the whole transaction back and rethrows the error.
    /// </summary>
    public void WriteRecord(IPelnemexRecord record, IPelnemexRecord oldRecord)
    {
      try
      {
        BeginTransaction();
        RemoveTemporaryTags(record);
        if (record.Priref <= 0)
        {
          record.Priref = GetNewPriref(record.DatabaseInfo);
          WriteNewRecord(record);
        }
        else
        {
          if (oldRecord != null)
          {
            UpdateRecord(oldRecord, record);
          }
          else
          {
              WriteNewRecord(record); 
          }
        }
        Commit();
      }
      catch
      {
        RollBack();
        throw;
      }
    }

    /// <summary>
    /// hitList is enumerated twice, once to count it and once to copy it, so it must yield the same
    /// items both times.
    /// </summary>
    public int WritePointerFile(string databaseName, int number, string selectionStatement, string title, string userName, IEnumerable<IPointerFileHit> hitList)
    {
      var pointerFile = new Pelnemex.Setup.PointerFile(userName)
        {
          Number = number,
          SelectionStatement = selectionStatement,
          Title = title,
          HitCount = hitList.Count(),
          HitList = new List<IPointerFileHit>(hitList)
        };
      return (this.WritePointerFile(databaseName, pointerFile, userName));
    }

    /// <summary>
    /// The sign of Number picks the action. A negative number deletes pointer file |Number| and
    /// returns it unchanged, so -7 deletes file 7 and returns -7. A positive number that exists is
    /// updated. Zero, or a positive number that does not exist yet, is written as new. The number
    /// after writing is returned, so a caller that passed 0 gets the allocated number back.
    /// </summary>
    public int WritePointerFile(string databaseName, IPointerFile pointerFile, string userName)
    {
      if (pointerFile.Number < 0)
      {
        DeletePointerFile(databaseName, -pointerFile.Number);
        return (pointerFile.Number);
      }
      if (pointerFile.Number > 0 && PointerFileExists(databaseName, pointerFile.Number))
      {
        UpdatePointerFile(databaseName, pointerFile);
      }
      else
      {
        WriteNewPointerFile(databaseName, pointerFile);
      }
      return (pointerFile.Number);
    }

    public void DeletePointerFile(IPelnemexDatabaseInfo databaseInfo, int number)
    {
      DeletePointerFile(databaseInfo.BaseName, number);
    }

    /// <summary>
    /// Throws PointerFileDoesNotExistException instead of silently doing nothing when the number is
    /// not present.
    /// </summary>
    private void DeletePointerFile(string databaseName, int number)
    {
      if (PointerFileExists(databaseName, number))
      {
        DeletePointerFileByNumber(databaseName, number);
      }
      else
      {
        throw new PointerFileDoesNotExistException(databaseName, number);
      }
    }

    /// <summary>
    /// The header and all three child lists go through one command. Each list is cleared before it
    /// is rewritten so old hits, emails and access entries do not mix with the new ones.
    /// </summary>
    private void UpdatePointerFile(string databaseName, IPointerFile pointerFile)
    {
      using (var command = CreateTransactionalCommand())
      {
        UpdatePointerFileHeader(command, databaseName, pointerFile);
        ClearPointerFileHitList(command, databaseName, pointerFile.Number);
        WritePointerFileHitList(command, databaseName, pointerFile);
        ClearPointerEmailList(command, databaseName, pointerFile.Number);
        WritePointerFileEmailList(command, databaseName, pointerFile);
        ClearPointerFileAccessList(command, databaseName, pointerFile.Number);
        WritePointerFileAccessList(command, databaseName, pointerFile);
      }
    }

    private void WriteNewPointerFile(string databaseName, IPointerFile pointerFile)
    {
      using (var command = CreateTransactionalCommand())
      {
        // A zero number is replaced by a newly allocated one before the header is written, so the
        // header and all child rows share the same number.
        if (pointerFile.Number == 0)
        {
          pointerFile.Number = this.NewPointerFileNumber(command, databaseName);
        }
        WritePointerFileHeader(command, databaseName, pointerFile);
        WritePointerFileHitList(command, databaseName, pointerFile);
        WritePointerFileEmailList(command, databaseName, pointerFile);
        WritePointerFileAccessList(command, databaseName, pointerFile);
      }
    }

    /// <summary>
    /// On failure SaveRecords has already rolled back the external transaction; RollBack is then
    /// called as well before the error is rethrown.
    /// </summary>
    public void InsertRecords(IPelnemexRecordList recordList, bool doAdapl = false)
    {
      try
      {
        SaveRecords(recordList, doAdapl);
      }
      catch (Exception)
      {
        RollBack();
        throw;
      }
    }

    /// <summary>
    /// Records missing an engine or database info take this engine's values, and each record then
    /// writes itself. Hits is set to the number written only after every record has succeeded, and
    /// the external transaction is then committed. Each list item is cast to PelnemexRecord, so any
    /// other implementation throws InvalidCastException.
    /// </summary>
    private void SaveRecords(IPelnemexRecordList recordList, bool doAdapl)
    {
      try
      {
        BeginExternalTransaction();
        var number = 0;
        foreach (PelnemexRecord record in recordList)
        {
          if (record.DatabaseEngine == null)
          {
            record.DatabaseEngine = this;
          }
          if (record.DatabaseInfo == null)
          {
            record.DatabaseInfo = this.DatabaseInfo;
          }
          record.Write(doAdapl);
          number = number + 1;
        }
        recordList.Hits = number;
        CommitExternal();
      }
      catch
      {
        RollBackExternal();
        throw;
      }
    }

    /// <summary>
    /// Behaves the same as InsertRecords: both run SaveRecords and add a RollBack on failure.
    /// </summary>
    public void WriteRecords(IPelnemexRecordList recordList, bool doAdapl = false)
    {
      try
      {
        SaveRecords(recordList, doAdapl);
      }
      catch (Exception)
      {
        RollBack();
        throw;
      }
    }

    /// <summary>
    /// Получает счетчик из базы данных.
    /// </summary>
    /// <param name="databaseInfo">Информация об основной таблице БД, в которой проиходит функция.</param>
    /// <param name="name">Имя счетчика в одной строкой записи.</param>
    public IPelnemexRecord GetCounter(IPelnemexDatabaseInfo databaseInfo, string name, string identifier = null)
    {
      // The counter is looked up by the database's base name together with the counter name.
      var value = GetCounterValue(databaseInfo.BaseName, name);
      // The result is a stand-alone record with no engine or database info, holding the value as
      // text in "count" and the requested name in "name".
      var rec = new PelnemexRecord(null, (string)null) { ["count"] = value.ToString(), ["name"] = name };

      return rec;
      
    }

  }
}
