namespace Pelnemex.Database
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.DirectoryServices.AccountManagement;
  using System.Linq;
  using Pelnemex.Constants;
  using Pelnemex.Database.IO;
  using Pelnemex.Database.MsSqlServer;
  using Pelnemex.Exceptions;
  using Pelnemex.Interfaces;
  using Pelnemex.Record;
  using Pelnemex.Setup.Database;
  using Telrarex.Normalization;

  /// <summary>
  /// DatabaseEngine is an abstract class that transforms the abstract calls on objects and method in the ObjectModel to calls to the SQL server.
  /// 
  /// A number of methods in DatabaseEngine must be overridden/implemented in the derived class in order to work with a specific SQL server.
  /// </summary>
  public abstract partial class DatabaseEngine : DatabaseEngineBase, IDatabaseEngine
  {
    #region Read Records
    /// <summary>
    /// The priref may be any object whose text is an integer, e.g. 42 or "42"; null or "4a" raise
    /// InvalidPrirefException rather than a parse error.
    /// </summary>
    public IPelnemexRecord ReadRecord(IPelnemexDatabaseInfo databaseInfo, object priref, string defaultLanguage = null, RecordProcessingOptions processingOptions = RecordProcessingOptions.None)
    {
      if (databaseInfo == null)
      {
        throw new DatabaseInfoIsNullException();
      }

      if (priref == null)
      {
        throw new InvalidPrirefException("(null)");
      }

      int currentPriref;
      if (!int.TryParse(priref.ToString(), out currentPriref))
      {
        throw new InvalidPrirefException(priref.ToString());
      }

      using (IDbCommand command = this.CreateTransactionalCommand())
      {
        var sqlStatement = new PelnemexSqlStatement();

        // access check by users
        var accessStatement = this.AccessStatement(sqlStatement, databaseInfo, currentPriref, this.User);
        command.CommandText = string.Format("select data from {0} where priref = {1}{2}", this.Name(databaseInfo.BaseName), currentPriref, accessStatement);
        foreach (string key in sqlStatement.ParameterList.Keys)
        {
          command.Parameters.Add(this.Parameter(key, sqlStatement.ParameterList[key].Value));
        }

        object data = command.ExecuteScalar();
        if (data == null)
        {
          // Without an access filter the first query already covered every row, so a null means
          // the record is missing; only a filtered query is repeated unfiltered to tell a missing
          // record from one the user may not read.
          if (!string.IsNullOrWhiteSpace(accessStatement))
          {
            command.CommandText = string.Format("select data from {0} where priref = {1}", this.Name(databaseInfo.BaseName), currentPriref);
            data = command.ExecuteScalar();
          }

          if (data == null)
          {
            throw new DatabaseRecordNotFoundException(databaseInfo.BaseName, currentPriref);
          }
          else
          {
            throw new NoRecordReadAccessException(databaseInfo.BaseName, currentPriref);
          }
        }

        // DisablePreferredRecord is always added to the caller's options.
        return new PelnemexRecord(this, databaseInfo, data as string, processingOptions | RecordProcessingOptions.DisablePreferredRecord, defaultLanguage: defaultLanguage);
      }
    }

    public IPelnemexRecord ReadJournalRecord(IPelnemexDatabaseInfo databaseInfo, object priref, DateTime version)
    {
      int currentPriref = Convert.ToInt32(priref);

      // Unlike the ReadRecord taking an object priref, a lack of access yields null here, while a
      // missing row still throws.
      if (!HasAccess(databaseInfo, currentPriref, User))
      {
        return null;
      }

      using (IDbCommand command = this.CreateTransactionalCommand())
      {
        // A journal entry is stored in the same table under the negated priref, so record 42 is
        // read from the row with priref -42.
        command.CommandText = string.Format("select data from {0} where priref= -{1}", this.Name(databaseInfo.BaseName), priref);

        var data = command.ExecuteScalar();
        if (data == null)
        {
          throw new DatabaseRecordNotFoundException(databaseInfo.BaseName, currentPriref);
        }

        var pelnemexJournalRecord = new PelnemexJournalRecord(this, databaseInfo, data as string, version);

        return pelnemexJournalRecord;
      }
    }

    public IPelnemexRecord ReadRecord(IPelnemexDatabaseInfo databaseInfo, int priref, out DateTime? creationDate, out DateTime? modificationDate)
    {
      // The out values are cleared first so they are set even when null is returned for lack of
      // access or an exception is thrown.
      creationDate = null;
      modificationDate = null;

      if (!HasAccess(databaseInfo, priref, User))
      {
        return null;
      }

      using (IDbCommand command = this.CreateTransactionalCommand())
      {
        command.CommandText = string.Format("select data, creation, modification from {0} where priref= {1}", this.Name(databaseInfo.BaseName), priref);

        object data = null;
        using (IDataReader dataReader = command.ExecuteReader())
        {
          if (dataReader.Read())
          {
            data = dataReader.GetValue(0);
            creationDate = (DateTime?)dataReader.GetValue(1);
            modificationDate = (DateTime?)dataReader.GetValue(2);
          }
        }

        // data stays null only when the reader returned no row.
        if (data == null)
        {
          throw new DatabaseRecordNotFoundException(databaseInfo.BaseName, priref);
        }

        return new PelnemexRecord(this, databaseInfo, data as string);
      }
    }
    #endregion

    #region Find records
    /// <summary>
    /// Builds the query for records whose indexed value equals value; the tag must be a known field
    /// with an index, otherwise TagNotFoundException or a general exception is thrown.
    /// </summary>
    private IDbCommand FindCommand(IPelnemexDatabaseInfo databaseInfo, string tag, string domain, object value)
    {
      IFieldInfo fieldInfo = databaseInfo.FindFieldByTagOrName(tag);
      if (fieldInfo == null)
      {
        throw new TagNotFoundException(tag, databaseInfo);
      }

      IIndexInfo indexInfo = databaseInfo.FindIndex(fieldInfo.Tag);
      if (indexInfo == null)
      {
        // Seems we don't have a proper index on this field - do sequential searching?
        throw new Exception(
          string.Format(
            "Sequential searching is not implemented; missing index on field '{0} ({1})' in database '{2}'.",
            fieldInfo.Name,
            fieldInfo.Tag,
            databaseInfo.BaseName));
      }

      // Only Text and Date indexes transform the value; for every other type the caller's value is
      // compared as given.
      switch (indexInfo.LogicalKeyType)
      {
        case IndexType.Text:
          string normalizedValue = value.ToString();
          // Without a domain column the term is capped two characters below the key size, so with
          // a key size of 40 a 45-character value keeps 38 characters; with a domain column it
          // keeps 40.
          if (!indexInfo.HasDomainColumn)
          {
            // now we need to add one of the leading zeroes in the 'W' table -
            // the key size was already corrected, so we just safely can substract 2 here
            if (normalizedValue.Length + 2 > indexInfo.LogicalKeySize)
            {
              normalizedValue = normalizedValue.Substring(0, indexInfo.LogicalKeySize - 2);
            }
          }
          else
          {
            if (normalizedValue.Length > indexInfo.LogicalKeySize)
            {
              normalizedValue = normalizedValue.Substring(0, indexInfo.LogicalKeySize);
            }
          }

          // The truncated text becomes the KeyInfo data, and the term it yields is what is
          // compared with the term column.
          IKeyInfo keyInfo = new KeyInfo(databaseInfo, string.Empty) { IndexInfo = indexInfo, Data = normalizedValue };
          value = keyInfo.Term;

          break;
        case IndexType.Date:
          value = PelnemexDateKey(value, fieldInfo);
          break;
      }

      IDbCommand command = CreateTransactionalCommand();

      // A null or blank domain gives no domain clause and no second parameter.
      string temporaryDomain = string.IsNullOrWhiteSpace(domain) ? string.Empty : Format.Parse(domain, "%");

      // a search on %0 is a search on priref
      // for performance not check the index table but the data table
      if (tag == "%0")
      {
        // For %0 the value is matched directly against the priref column; the domain clause and
        // dataset limit are not applied.
        command.CommandText = string.Format(
          "select data from {0} where priref = {1}",
          this.Name(databaseInfo.BaseName),
          Param("1"));
      }
      else
      {
        // SE: implementation of domain.
        string domainClause = string.IsNullOrWhiteSpace(temporaryDomain) ? string.Empty : string.Format(" and domain {0} {1}", temporaryDomain.Contains("%") ? "like" : "=", Param("2"));
        // A domain containing % is matched with like, otherwise with equality; the dataset limit
        // filter is appended with "and".
        command.CommandText = string.Format(
          "select data from {0} where priref in (select priref from {1} where term = {2}{3}{4})",
          this.Name(databaseInfo.BaseName),
          this.Name(indexInfo.TableName),
          Param("1"),
          domainClause,
          DatasetLimitFilter(databaseInfo.CurrentDatasetInfo, "and"));
      }

      command.Parameters.Add(this.Parameter("1", value));
      if (!string.IsNullOrEmpty(temporaryDomain))
      {
        command.Parameters.Add(this.Parameter("2", temporaryDomain));
      }

      // The caller owns the returned command and must dispose it.
      return command;
    }

    public IPelnemexRecord FindRecord(IPelnemexDatabaseInfo databaseInfo, string tag, string value)
    {
      return FindRecord(databaseInfo, tag, null, value, null, RecordProcessingOptions.None);
    }

    public IPelnemexRecord FindRecord(IPelnemexDatabaseInfo databaseInfo, string tag, string value, RecordProcessingOptions processingOptions)
    {
      return FindRecord(databaseInfo, tag, null, value, null, processingOptions);
    }

    public IPelnemexRecord FindRecord(IPelnemexDatabaseInfo databaseInfo, string tag, string domain, string value, string defaultLanguage = null, RecordProcessingOptions processingOptions = RecordProcessingOptions.None)
    {
      using (IDbCommand command = FindCommand(databaseInfo, tag, domain, value))
      {
        object data = command.ExecuteScalar();
        // ExecuteScalar yields only the first matching row, so with several matches one record is
        // returned; no match gives null.
        return data != null ? new PelnemexRecord(this, databaseInfo, data as string, processingOptions | RecordProcessingOptions.DisablePreferredRecord, defaultLanguage: defaultLanguage) : null;
      }
    }

    public IList<int> SearchRecords(IPelnemexDatabaseInfo databaseInfo, string tag, string value)
    {
      // The value is placed between single quotes in a search expression, e.g. tag "ti" and value
      // "x" give ti='x'.
      var search = new Search(this, databaseInfo, string.Format("{0}='{1}'", tag, value));
      return search.PrirefList;
    }

    public IList<IPelnemexRecord> FindRecords(IPelnemexDatabaseInfo databaseInfo, string tag, string domain, object value, string defaultLanguage = null)
    {
      var list = new List<IPelnemexRecord>();

      using (IDbCommand command = FindCommand(databaseInfo, tag, domain, value))
      {
        using (IDataReader dataReader = command.ExecuteReader())
        {
          while (dataReader.Read())
          {
            list.Add(new PelnemexRecord(
                       this,
                       databaseInfo,
                       dataReader.GetString(0),
                       RecordProcessingOptions.DisablePreferredRecord,
                       defaultLanguage: defaultLanguage));
          }
        }
      }

      return list;
    }

    public IList<IPelnemexRecord> PreferredRecords(IPelnemexDatabaseInfo databaseInfo, string tag, IList<IPelnemexRecord> records)
    {
      List<IPelnemexRecord> list = new List<IPelnemexRecord>();

      // The input list itself is returned, not a copy, when the tag is unknown or has no
      // GetPreferred links.
      if (databaseInfo.FindFieldFromDictionary(tag) == null)
      {
        return records;
      }

      var ilList = databaseInfo.InternalLinkList.ToList().FindAll(x => x.TermTag == tag && x.LinkType == InternalLinkType.GetPreferred);
      if (ilList == null || ilList.Count() == 0)
      {
        return records;
      }

      // Once links exist the result is rebuilt: a record is kept only when it has a value in a
      // link's UsedForTag, it is added once per such link, and if no link has a UsedForTag the
      // result is empty.
      foreach (var il in ilList)
      {
        if (string.IsNullOrEmpty(il.UsedForTag))
        {
          continue;
        }

        foreach (var record in records)
        {
          if (string.IsNullOrEmpty(record[il.UsedForTag]))
          {
            // value doesn't exist
            continue;
          }

          list.Add(record);
        }
      }

      return list;
    }

    public void ProcessRecords(IPelnemexDatabaseInfo databaseInfo, string tag, string domain, object value, ProcessDelegate process, string defaultLanguage = null)
    {
      using (IDbCommand command = FindCommand(databaseInfo, tag, domain, value))
      {
        using (IDataReader dataReader = command.ExecuteReader())
        {
          while (dataReader.Read())
          {
            var pelnemexRecord = new PelnemexRecord(this, databaseInfo, dataReader.GetString(0), RecordProcessingOptions.DisablePreferredRecord, defaultLanguage: defaultLanguage);

            // The delegate edits a copy so the unmodified record can be passed to WriteRecord as
            // the previous version.
            IPelnemexRecord copy = pelnemexRecord.Copy();

            // With a null delegate, or one returning false, the record is left unwritten.
            if (process != null && process(copy))
            {
              WriteRecord(copy, pelnemexRecord);
            }
          }
        }
      }
    }
    #endregion

    #region Get Rights
    private void GetGroups(PrincipalContext principalContext)
    {
      // Group names are appended to the existing list; it is not cleared first.
      var groups = this.Groups as List<string>;

      // Lookup is by SAM account name of the engine user; an unknown user raises
      // UserNotFoundException.
      using (UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(principalContext, IdentityType.SamAccountName, this.User))
      {
        if (userPrincipal == null)
        {
          throw new UserNotFoundException(this.User);
        }

        using (PrincipalSearchResult<Principal> principalSearchResult = userPrincipal.GetGroups())
        {
          foreach (Principal principal in principalSearchResult)
          {
            groups.Add(principal.ToString());
          }
        }
      }
    }
    #endregion

    #region Create database engine
    /// <summary>
    /// Creates the database engine.
    /// </summary>
    /// <param name="databaseInfoPath">
    /// The database info path
    /// </param>
    /// <param name="user">
    /// The user
    /// </param>
    /// <returns>
    /// The database engine
    /// </returns>
    public static IDatabaseEngine CreateDatabaseEngine(string databaseInfoPath, string user)
    {
      IPelnemexDatabaseInfo databaseInfo = Pelnemex.Setup.Database.DatabaseInfo.CreateDatabaseInfo(databaseInfoPath, new Storage(), true);
      IDatabaseEngine databaseEngine = CreateDatabaseEngine(databaseInfo, user);

      databaseEngine.DatabaseInfo = databaseInfo;

      return databaseEngine;
    }

    /// <summary>
    /// Creates the database engine.
    /// </summary>
    /// <param name="databaseInfo">
    /// The database info.
    /// </param>
    /// <param name="user">
    /// The user.
    /// </param>
    /// <param name="ioAdapter">
    /// The io adapter, can be null
    /// </param>
    /// <returns>
    /// The database engine
    /// </returns>
    public static IDatabaseEngine CreateDatabaseEngine(IPelnemexDatabaseInfo databaseInfo, string user, IIOAdapter ioAdapter = null)
    {
      if (databaseInfo == null)
      {
        throw new ArgumentNullException();
      }

      IDatabaseEngine databaseEngine = null;

      switch (databaseInfo.DataSourceType)
      {
        case DataSourceType.SqlServerStorage:
          databaseEngine = new MsSqlDatabaseEngine(databaseInfo, user);
          break;
        default:
          throw new PelnemexDatabaseStorageTypeException(databaseInfo);
      }

      // Storage is always taken from the database info's own IO adapter.
      databaseEngine.Storage = databaseInfo.IoAdapter;

      // The structure version is read at creation so later calls can branch on it.
      databaseEngine.GetSqlStructureVersion(databaseInfo.BaseName);

      return databaseEngine;
    }

    /// <summary>
    /// Creates the database engine.
    /// </summary>
    /// <param name="dataSourceType">
    /// The data source type
    /// </param>
    /// <param name="server">
    /// The server
    /// </param>
    /// <param name="database">
    /// The database
    /// </param>
    /// <param name="table">
    /// The table
    /// </param>
    /// <param name="user">
    /// The user
    /// </param>
    /// <param name="password">
    /// The password
    /// </param>
    /// <returns>
    /// The Pelnemex.Database.DatabaseEngine
    /// </returns>
    /// <exception cref="PelnemexDatabaseStorageTypeException">
    /// Throws PelnemexDatabaseStorageTypeException.
    /// </exception>
    public static DatabaseEngine CreateDatabaseEngine(DataSourceType dataSourceType, string server, string database, string table, string user, string password)
    {
      DatabaseEngine databaseEngine;

      switch (dataSourceType)
      {
        case DataSourceType.SqlServerStorage:
          databaseEngine = new MsSqlDatabaseEngine(server, database, table, user, password);
          break;
        default:
          throw new PelnemexDatabaseStorageTypeException(dataSourceType, database);
      }

      // This overload leaves Storage unset.
      databaseEngine.GetSqlStructureVersion(database);

      return databaseEngine;
    }
    #endregion

    /// <summary>
    /// The execute search statement.
    /// </summary>
    /// <param name="databaseInfo">
    /// The database info.
    /// </param>
    /// <param name="pelnemexSqlStatement">
    /// The pelnemex sql statement.
    /// </param>
    /// <param name="tempTable">
    /// The temp table.
    /// </param>
    /// <returns>
    /// On success, returns the ellapsed time in miliseconds
    /// </returns>
    public double ExecuteSearchStatement(IPelnemexDatabaseInfo databaseInfo, IPelnemexSqlStatement pelnemexSqlStatement, IHitList tempTable)
    {
      // The elapsed time covers both the search and the count query, measured with the local
      // clock.
      DateTime timeStart = DateTime.Now;

      using (IDbCommand command = CreateTransactionalCommand())
      {
        ProcessQueryParameters(databaseInfo, pelnemexSqlStatement, command);

        command.CommandText = pelnemexSqlStatement.Statement;
        command.ExecuteNonQuery();

        // The search statement is expected to fill the hit-list table; the count query takes no
        // parameters, so those of the search are cleared first.
        command.Parameters.Clear();
        command.CommandText = string.Format("select count(priref) from {0}", tempTable.TableName);
        tempTable.Hits = Convert.ToInt32(command.ExecuteScalar());
      }

      return (DateTime.Now - timeStart).TotalMilliseconds;
    }

    /// <summary>
    /// The execute search statement.
    /// </summary>
    /// <param name="databaseInfo">
    /// The database info.
    /// </param>
    /// <param name="pelnemexSqlStatement">
    /// The pelnemex sql statement.
    /// </param>
    /// <param name="hitList">
    /// The hit list.
    /// </param>
    /// <returns>
    /// On success, returns the ellapsed time in miliseconds
    /// </returns>
    public double ExecuteSearchStatement(IPelnemexDatabaseInfo databaseInfo, IPelnemexSqlStatement pelnemexSqlStatement, IList<int> hitList)
    {
      DateTime timeStart = DateTime.Now;

      using (IDbCommand command = this.CreateTransactionalCommand())
      {
        this.ProcessQueryParameters(databaseInfo, pelnemexSqlStatement, command);

        command.CommandText = pelnemexSqlStatement.Statement;
        using (IDataReader dataReader = command.ExecuteReader())
        {
          // The result set must hold an int column named priref; another type makes the cast
          // throw.
          while (dataReader.Read())
          {
            // don't use GetValue, it's slow
            hitList.Add((int)dataReader["priref"]);
          }
        }
      }

      return (DateTime.Now - timeStart).TotalMilliseconds;
    }

    #region QueryParameter specific functions

    /// <summary>
    /// Process query parameters like Dating and Profiles.
    /// </summary>
    /// <param name="databaseInfo">
    /// The database info.
    /// </param>
    /// <param name="pelnemexSqlStatement">
    /// The pelnemex SQL statement.
    /// </param>
    /// <param name="command">
    /// The IDbCommand command.
    /// </param>
    private void ProcessQueryParameters(IPelnemexDatabaseInfo databaseInfo, IPelnemexSqlStatement pelnemexSqlStatement, IDbCommand command)
    {
      var parameterInfo = new List<string>();

      foreach (string key in pelnemexSqlStatement.ParameterList.Keys)
      {
        ISearchParameter searchParameter = pelnemexSqlStatement.ParameterList[key];

        // Only string parameters are normalized with the Sort method and given an explicit size;
        // other values are passed as they are.
        if (searchParameter.Value is string)
        {
          // A LocaleID of 1 or less falls back to en-US; a larger value is used as a culture ID.
          string normalizedValue = Normalize.Term(
            databaseInfo.LocaleID <= 1 ? new System.Globalization.CultureInfo("en-US") : new System.Globalization.CultureInfo((int)databaseInfo.LocaleID), 
            searchParameter.Value.ToString(),
            Method.Sort);

          command.Parameters.Add(this.Parameter(key, normalizedValue, searchParameter.Size));

          parameterInfo.Add(string.Format("{0} UNKNOWN", key));
        }
        else
        {
          command.Parameters.Add(this.Parameter(key, searchParameter.Value));
        }
      }
    }
    #endregion

    /// <summary>
    /// The update inf files for full text.
    /// </summary>
    /// <param name="databaseInfo">
    /// The database info.
    /// </param>
    public void UpdateInfFilesForFullText(IPelnemexDatabaseInfo databaseInfo)
    {
      // add full text index, if required
      if (databaseInfo.FindIndex("%F") == null)
      {
        databaseInfo.AddFreeTextIndex("%F", "fullText");
      }

      // add full text field, if required
      // use FindFieldInfo() instead
      if (databaseInfo.FindFieldInfo("%F") == null)
      {
        databaseInfo.AddField(FieldTypeEnum.ExpansionField, "%F", "fulltext", 255);
      }

      // Save runs only when something was added, so repeated calls leave the file untouched once
      // both entries exist.
      if (databaseInfo.Modified)
      {
        databaseInfo.Save();
      }
    }

    #region SqlStructureVersion
    /// <summary>
    /// Determines the SQL structure version.
    /// This also sets:
    /// SqlStructureVersionChecked
    /// </summary>
    /// <param name="baseName">
    /// The base name.
    /// </param>
    /// <returns>
    /// The Pelnemex.Constants.SqlStructureVersionEnum.
    /// </returns>
    public SqlStructureVersionEnum GetSqlStructureVersion(string baseName)
    {
      // Each check overwrites the version set by the previous one, so the last satisfied check
      // wins and reordering the checks changes the result.
      if (!SqlStructureVersionChecked)
      {
        // Set default version
        SqlStructureVersion = SqlStructureVersionEnum.OriginalVersion;

        // There exist already a 4.3 structure SQL database
        if (this.ColumnExists("wordlist", LanguageParameter))
        {
          SqlStructureVersion = SqlStructureVersionEnum.WordListWithLanguage;
        }

        // When the base table is missing the version stays unchecked, so every call repeats the
        // checks, resets to OriginalVersion first and does not add the lock column.
        if (TableExists(baseName))
        {
          // Because we have these columns we can do what's necessary
          if (this.ColumnExists(PointerFileTableName(baseName), CreationParameter))
          {
            SqlStructureVersion = SqlStructureVersionEnum.PointerTableHasCreationModificationDate;
          }

          // Because we have these columns we can do what's necessary
          if (this.ColumnExists(PointerFileHitListTableName(baseName), MetaDataParameter))
          {
            SqlStructureVersion = SqlStructureVersionEnum.PointerHitListTableHasMetaData;
          }

          // Add the locking_info column to the pointerfile table if required (and not exists).
          AddLockInfoColumn();

          // SE: set this only if the base table exists, offcourse.
          SqlStructureVersionChecked = true;
        }
      }

      return SqlStructureVersion;
    }
    #endregion

    #region ReIndex
    public void ReIndex(IPelnemexRecord record, IEnumerable<string> tagList)
    {
      IPelnemexDatabaseInfo databaseInfo = record.DatabaseInfo;
      // A null tag list clears keys of every index; otherwise only indexes whose first tag equals
      // a listed tag are cleared.
      if (tagList == null)
      {
        foreach (IIndexInfo indexInfo in databaseInfo.IndexList)
        {
          this.DeleteKeysFor(indexInfo, record.Priref);
        }
      }
      else
      {
        foreach (string tag in tagList)
        {
          IIndexInfo indexInfo = databaseInfo.IndexList.FirstOrDefault(index => index.FirstIndexTag == tag);
          if (indexInfo != null)
          {
            this.DeleteKeysFor(indexInfo, record.Priref);
          }
        }
      }

      // Keys are rebuilt with fix and reIndex set, so missing keys are added without the
      // uniqueness check and extra keys are not looked for.
      this.CheckIndexes(record, null, tagList, true, true);
    }

    private void DeleteKeysFor(IIndexInfo indexInfo, int priref)
    {
      if (indexInfo.IsPrimaryIndex || indexInfo.IsWordList)
      {
        return;
      }

      // The index types listed here match those in CheckIndexes, so ReIndex clears only keys it
      // will rebuild; primary indexes and word lists are never cleared.
      if (indexInfo.LogicalKeyType == IndexType.Text || indexInfo.LogicalKeyType == IndexType.Compound || indexInfo.LogicalKeyType == IndexType.FreeText || indexInfo.LogicalKeyType == IndexType.Logical || indexInfo.LogicalKeyType == IndexType.IsoDate || indexInfo.LogicalKeyType == IndexType.LoanDates || indexInfo.LogicalKeyType == IndexType.Integer || indexInfo.LogicalKeyType == IndexType.Sequence)
      {
        this.DeleteKeys(indexInfo, priref);
      }
    }
    #endregion

    /// <summary>
    /// Ensure that indexes are correct.
    /// </summary>
    /// <param name="record">
    /// The record
    /// </param>
    /// <param name="tagList">
    /// The tag list - can be null
    /// </param>
    /// <param name="fix">
    /// Fix account; default is false.
    /// If false no issues are corrected.
    /// </param>
    /// <param name="reIndex">
    /// ReIndex account; default is false.
    /// If true all existing records are removed prior to fixing.
    /// </param>
    public void CheckIndexes(IPelnemexRecord record, IPelnemexRecord oldRecord, IEnumerable<string> tagList, bool fix, bool reIndex = false)
    {
      IEnumerable<IIndexInfo> indexList;
      IPelnemexDatabaseInfo databaseInfo = record.DatabaseInfo;

      // A null tag list checks every index of the database.
      if (tagList != null)
      {
        indexList = TagToIndexInfoListMap.GetIndexList(databaseInfo, tagList);
      }
      else
      {
        indexList = databaseInfo.IndexList;
      }

      foreach (IIndexInfo indexInfo in indexList)
      {
        if (indexInfo.IsPrimaryIndex || indexInfo.IsWordList)
        {
          continue;
        }

        if (indexInfo.LogicalKeyType == IndexType.Text || indexInfo.LogicalKeyType == IndexType.Compound || indexInfo.LogicalKeyType == IndexType.FreeText || indexInfo.LogicalKeyType == IndexType.Logical || indexInfo.LogicalKeyType == IndexType.IsoDate || indexInfo.LogicalKeyType == IndexType.LoanDates || indexInfo.LogicalKeyType == IndexType.Integer || indexInfo.LogicalKeyType == IndexType.Sequence)
        {
          this.CheckIndex(record, oldRecord, indexInfo, fix, reIndex);
        }
      }

      // Authentication is checked once after all indexes, even when none qualified.
      this.CheckAuthentication(record);
    }

    /// <summary>Ensure that indexes are correct.</summary>
    /// <param name="record">The record</param>
    /// <param name="indexList">
    /// The index list - cannot be null
    /// </param>
    /// <param name="fix">
    /// Fix account; default is false.
    /// If false no issues are corrected.
    /// </param>
    /// <param name="reIndex">
    /// ReIndex account; default is false.
    /// If true all existing records are removed prior to fixing.
    /// </param>
    public void CheckIndexes(IPelnemexRecord record, IPelnemexRecord oldRecord, IEnumerable<IIndexInfo> indexList, bool fix, bool reIndex)
    {
      IPelnemexDatabaseInfo databaseInfo = record.DatabaseInfo;

      foreach (IIndexInfo indexInfo in indexList)
      {
        if (indexInfo.IsPrimaryIndex || indexInfo.IsWordList)
        {
          continue;
        }

        if (indexInfo.LogicalKeyType == IndexType.Text || indexInfo.LogicalKeyType == IndexType.Compound || indexInfo.LogicalKeyType == IndexType.FreeText || indexInfo.LogicalKeyType == IndexType.Logical || indexInfo.LogicalKeyType == IndexType.IsoDate || indexInfo.LogicalKeyType == IndexType.LoanDates || indexInfo.LogicalKeyType == IndexType.Integer || indexInfo.LogicalKeyType == IndexType.Sequence)
        {
          this.CheckIndex(record, oldRecord, indexInfo, fix, reIndex);
        }
      }

      this.CheckAuthentication(record);
    }

    private int DeleteFreeTextKey(KeyInfo keyInfo)
    {
      IIndexInfo indexInfo = keyInfo.IndexInfo;
      if (indexInfo == null)
      {
        throw new DatabaseEngineNullException();
      }

      int wordNumber = keyInfo.WordNumber;
      // A free-text key whose word is not in the word list cannot be in the index, so deleting it
      // is an error rather than a no-op.
      if (wordNumber <= 0)
      {
        // Extensive logging
        throw new DatabaseEngineException(string.Format("Wordnumber for term '{0}' not found", keyInfo.Term));
      }

      return DeleteFreeTextWord(indexInfo, wordNumber, keyInfo.Priref);
    }

    private void AddFreeTextKey(KeyInfo keyInfo)
    {
      IIndexInfo indexInfo = keyInfo.IndexInfo;

      if (indexInfo == null)
      {
        throw new DatabaseEngineNullException();
      }

      int wordNumber = keyInfo.WordNumber;
      // An unknown word is added to the word list first so the key has a word number to point at.
      if (wordNumber <= 0)
      {
        wordNumber = AddWord(keyInfo);
      }

      AddFreeTextWord(indexInfo, wordNumber, keyInfo.Priref);
    }

    /// <summary>
    /// Check and fix any missing/incorrect owner column data.
    /// </summary>
    /// <param name="record">
    /// The record.
    /// </param>
    /// <param name="ownerTag">
    /// The owner tag.
    /// </param>
    private void CheckOwnerColumn(IPelnemexRecord record, string ownerTag)
    {
      // A missing owner counts as an empty string, so clearing the field also clears the column.
      string owner = record[ownerTag] ?? string.Empty;
      if (GetOwner(record.DatabaseInfo, record.Priref) != owner)
      {
        UpdateOwnerColumn(record.DatabaseInfo, record.Priref, owner);
      }
    }

    private void CheckAccessTable(IPelnemexRecord record, string userTag, string rightsTag)
    {
      // Databases at OriginalVersion or lower have no rights support, so nothing is synchronised.
      if (SqlStructureVersion <= SqlStructureVersionEnum.OriginalVersion)
      {
        // No support for rights in record.
        return;
      }

      var recordRights = new RecordAccessRightsList();
      // Each user occurrence is paired with the rights value at the same occurrence; empty rights
      // are skipped and a non-numeric one raises an exception naming record, user and value.
      foreach (IPelnemexFieldAttribute field in record.Select(userTag))
      {
        string rights = record[rightsTag, field.Occ].ToString();
        if (string.IsNullOrEmpty(rights))
        {
          continue;
        }

        try
        {
          recordRights.Add(new RecordAccessRight(record.Priref, field.Data.ToString(), Convert.ToInt32(rights)));
        }
        catch (Exception ex)
        {
          throw new Exception(string.Format("Error adding rights for record '{0}', user='{1}', rights value='{2}'\nException: {3}", record.Priref, field.Data, rights, ex.Message));
        }
      }

      var currentRights = new RecordAccessRightsList();
      this.GetIndexAccessRights(record, currentRights);
      IPelnemexDatabaseInfo databaseInfo = record.DatabaseInfo;

      // Only differences are written: rights in the record but not in the table are added, then
      // rights in the table but not in the record are deleted; a null difference means nothing to
      // do.
      RecordAccessRightsList rightsToAdd = recordRights - currentRights;
      if (rightsToAdd != null)
      {
        foreach (RecordAccessRight accessRight in rightsToAdd)
        {
          this.AddRights(databaseInfo, accessRight);
        }
      }

      RecordAccessRightsList rightsToDelete = currentRights - recordRights;
      if (rightsToDelete == null)
      {
        return;
      }

      foreach (RecordAccessRight accessRight in rightsToDelete)
      {
        this.DeleteRecordAccessRights(databaseInfo, accessRight);
      }
    }

    /// <summary>
    /// The check index.
    /// </summary>
    /// <param name="record">
    /// The record.
    /// </param>
    /// <param name="indexInfo">
    /// The index info.
    /// </param>
    /// <param name="fix">
    /// The fix.
    /// </param>
    /// <param name="reIndex">
    /// The re index.
    /// </param>
    /// <exception cref="Exception">
    /// Throws an exception.
    /// </exception>
    private void CheckIndex(IPelnemexRecord record, IPelnemexRecord oldRecord, IIndexInfo indexInfo, bool fix, bool reIndex)
    {
      // These are the real keys - we know their exact term in the index
      ListOfKeys recordKeys = GetRecordKeys(record, indexInfo);
      // Missing words are added before anything else so free-text keys carry word numbers when
      // they are compared with the index.
      if (fix)
      {
        // Ensure that 'words' in free text are in the 'W' table.
        AddMissingWords(recordKeys, indexInfo);
      }

      if (recordKeys.Count > 0)
      {
        // Duplicates are removed before the unique check so each value is checked once.
        RemoveDuplicateRecordKeys(recordKeys, indexInfo);
        // During a reindex the uniqueness check is skipped.
        if (!reIndex && indexInfo.UniqueKeys)
        {
          // check uniqueness - this is done inside the foreach now
          recordKeys.ForEach(ki => this.UniqueCheck(ki));
        }
      }

      ListOfKeys indexKeys; // These are the keys actually present in the index table
      if (fix)
      {
        // With fix the index table is created when missing, before its keys are read.
        if (!TableExists(indexInfo.TableName))
        {
          this.CreateIndexTable(indexInfo);
        }

        // at the moment the index has been created the unique check is not required anymore beceause the index will uee the unique constraint
        indexKeys = this.GetIndexKeys(record, indexInfo);
      }
      else
      {
        // A check-only reindex treats the index as empty, so every record key is reported as
        // missing.
        indexKeys = reIndex ? new ListOfKeys() : this.GetIndexKeys(record, indexInfo);
      }

      if (indexKeys.Count > 0)
      {
        RemoveDuplicateIndexKeys(indexKeys, indexInfo, record.Priref);
      }

      // Keys derived from the record but absent from the index; each one is reported before it is
      // added.
      var missingKeys = recordKeys - indexKeys;

      foreach (KeyInfo key in missingKeys)
      {
        if (IndexError != null)
        {
          if (indexInfo.LogicalKeyType == IndexType.FreeText)
          {
            // For free-text keys the reported data is replaced by the word-list term, or the term
            // when the word number is negative, plus the word number, e.g. "house, wordNumber =
            // 12".
            key.Data = string.Concat(key.WordNumber >= 0 ? (object)this.FindWordListTerm(key.WordNumber) : key.Term, ", wordNumber = ", key.WordNumber);
          }

          IndexError(this, new IndexErrorEventArgs(IndexErrorType.MissingIndexValue, indexInfo, key));
        }

        // With an IndexError handler attached a failing key is reported and the loop continues;
        // without one the exception propagates and later keys are not processed.
        try
        {
          if (fix)
          {
            this.AddKey(key);

            if (record.DatabaseInfo.KeepStatistics)
            {
              indexInfo.KeysWritten += 1L;
            }
          }

          if (KeyAdded != null)
          {
            KeyAdded(this, new KeyInfoEventArgs(key));
          }
        }
        catch (Exception e)
        {
          // we can avoid throwing exception if error is just invalid link
          if (IndexError != null)
          {
            IndexError(this, new IndexErrorEventArgs(IndexErrorType.GeneralError, indexInfo, key) { Info = e.Message });
          }
          else
          {
            throw;
          }
        }
      }

      // Extra keys are not looked for on a reindex or when the index holds no keys for the record.
      if (reIndex || indexKeys.Count <= 0)
      {
        return;
      }

      foreach (KeyInfo key in indexKeys - recordKeys)
      {
        if (IndexError != null)
        {
          IndexError(this, new IndexErrorEventArgs(IndexErrorType.ExtraIndexValue, indexInfo, key));
        }

        // Without fix KeyDeleted is raised for an extra key although it stays in the index.
        if (!fix)
        {
          // Ok, so the index key was not found as a key derived from the record.  Tell the error event,
          // but leave the key in the index
          if (KeyDeleted != null)
          {
            KeyDeleted(this, new KeyInfoEventArgs(key));
          }
        }
        else
        {

          int deleteKeyresult = this.DeleteKey(key);
          // Statistics and KeyDeleted apply only when a row was actually deleted.
          if (deleteKeyresult > 0)
          {
            if (record.DatabaseInfo.KeepStatistics)
            {
              indexInfo.KeysDeleted += 1L;
            }

            if (KeyDeleted != null && deleteKeyresult > 0)
            {
              KeyDeleted(this, new KeyInfoEventArgs(key));
            }
          }

        }
      }
    }
  }
}
