/*
 * Stores per-application user settings as binary blobs, builds facet counts over search results,
 * lists deleted records, serves autocomplete, assigns automatic numbers, reads index keys and
 * checks link references between databases. SQL is assembled as text from provider hooks such as
 * Name, Param, Parameter and the column type properties that concrete engines implement. Every
 * command comes from CreateTransactionalCommand, so it joins the engine's current transaction. The
 * settings writers wrap their statements in BeginTransaction and Commit and roll back on any
 * exception. Link checking repairs one record field by field, reports what it finds through
 * events, and saves the record only in fix mode when at least one repair was counted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Query;
using Pelnemex.Record;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.Exceptions;
using Pelnemex.Xml;
using System.Data;
using System.Linq;

namespace Pelnemex.Database
{
    /// <summary>
    /// Generic Pelnemex database engine
    /// </summary>
    public abstract partial class DatabaseEngine : DatabaseEngineBase, IDatabaseEngine
    {
        #region Fields

        private bool? infoColumnExists;

        public bool Abort;
        #endregion

        #region Xml attributes
        private const string TagElementName = "tag";
        private const string FieldNameElementName = "fieldName";
        private const string ValueElementName = "value";
        private const string DisplayNameElementName = "displayName";
        private const string LengthElementName = "length";
        private const string TypeElementName = "type";
        private const string GroupElementName = "group";
        private const string RepeatedElementName = "repeated";
        private const string IsLinkedElementName = "isLinked";
        private const string IsEnumerationElementName = "isEnumeration";
        private const string EnumerationListElementName = "enumerationList";
        private const string EnumerationValueElementName = "enumerationValue";
        private const string EnumerationNeutralValueAttributeName = "neutralValue";
        private const string IndexedElementName = "isIndexed";
        #endregion

        #region internal methods

        public abstract void SetCollation(IPelnemexDatabaseInfo databaseInfo, string collation);

        /// <summary>
        /// Autocomplete over an index of the searched database itself. Autocomplete uses it for
        /// fields that are not linked and may then replace each hit's preferred term through
        /// GetPreferredTerm, which only looks up hits that carry a positive Priref.
        /// </summary>
        protected abstract IEnumerable<AutoCompleteObject> AutoCompleteLocalIndex(IPelnemexDatabaseInfo databaseInfo,
                                                                                  IFieldInfo fieldInfo,
                                                                                  IIndexInfo indexInfo,
                                                                                  string searchValue,
                                                                                  int limit,
                                                                                  string language);

        /// <summary>
        /// Autocomplete over the index that a linked field points into. Autocomplete uses it for
        /// linked fields that have a LinkRefTag, and no local database info is passed.
        /// </summary>
        protected abstract IEnumerable<AutoCompleteObject> AutoCompleteRemoteIndex(IFieldInfo fieldInfo,
                                                                                   IIndexInfo indexInfo,
                                                                                   string searchValue,
                                                                                   int limit,
                                                                                   string language);

        /// <summary>
        /// Returns the records of the linked database whose link key (the field's link index) is the given value.
        /// </summary>
        /// <param name="fieldInfo">The linked field.</param>
        /// <param name="value">The value of the field.</param>
        protected virtual IEnumerable<IPelnemexRecord> ValidateLinkedField(IFieldInfo fieldInfo, string value)
        {
            // The lookup runs against the linked database, not the field's own one, so a field
            // without linked database info is rejected before any query is built.
            var linkedDatabaseInfo = fieldInfo.LinkedDatabaseInfo;
            if (linkedDatabaseInfo == null)
            {
                throw new DatabaseInfoIsNullException();
            }
            return FindRecords(linkedDatabaseInfo, fieldInfo.LinkIndexTag, null, value);
        }

        protected abstract void InitializeConnection(IDbConnection connection);

        /// <summary>
        /// Provider hooks: Parameter creates the parameter object that matches a Param placeholder
        /// in the statement text, and the string members below supply identifier and column type
        /// text that the SQL builders in this class splice directly into their statements.
        /// </summary>
        protected abstract IDbDataParameter Parameter(string name, object value, int size = 0);
        protected abstract IDataParameter XmlParameter(string name, XmlDocument xmlDocument);

        /// <summary>
        /// Column type text for table creation, for example the four nvarchar(256) key columns of
        /// the settings table.
        /// </summary>
        protected abstract string Nvarchar(int columnSize);
        protected abstract string Number(string columnName);
        protected abstract string BigInt();
        protected abstract string DecimalNumber(string columnName, int precision, int scale);
        protected abstract string Name(string tableName);
        protected abstract string CharName(string objectName);
        protected abstract string NlsSort(string columnName);
        protected abstract string Except { get; }
        protected abstract string NoLock { get; }
        protected abstract string DateTimeColumnType { get; }
        protected abstract string Collate { get; }
        protected abstract string Clustered { get; }
        protected abstract string LongTextColumnType { get; }
        protected abstract string XmlColumnType { get; }
        protected abstract string ImageColumnType { get; }
        protected abstract string PointerFileMetaDataColumnType { get; }
        protected abstract string TopString(int limit);
        protected abstract string TopString(string query, int limit);
        protected abstract string ColumnsMetaDataTable { get; }
        protected abstract string TablesMetaDataTable { get; }
        protected abstract string ViewsMetaDataTable { get; }
        protected abstract string IndexesMetaDataTable { get; }

        /// <summary>
        /// Checks that no other record holds the key in the key's unique index
        /// (within the key's domain when the index has domains).
        /// </summary>
        /// <param name="keyInfo">The key to check.</param>
        /// <exception cref="DuplicateKeyException">Another record holds the key.</exception>
        protected virtual void UniqueCheck(IKeyInfo keyInfo)
        {
            // Counts the other holders of the same key. The term is truncated the way stored keys
            // are, so long terms compare equal to their stored form. The domain clause is added
            // only for domain indexes, and the record's own priref is excluded, so saving a record
            // again does not collide with its own key.
            var indexInfo = keyInfo.IndexInfo;
            using (var command = CreateTransactionalCommand())
            {
                // For a domain index the text reads: select count(*) from the index table where
                // term, domain and a differing priref all match the three parameters. Without a
                // domain, only the term and priref conditions remain.
                command.CommandText = "select count(*) from " + Name(indexInfo.TableName)
                                      + " where " + Name(TermParameter) + " = " + Param(TermParameter)
                                      + (indexInfo.HasDomain ? " and " + Name(DomainParameter) + " = " + Param(DomainParameter) : string.Empty)
                                      + " and " + Name("priref") + " <> " + Param(PrirefParameter);
                command.Parameters.Add(Parameter(TermParameter, indexInfo.TruncateKey(keyInfo.Term)));
                if (indexInfo.HasDomain)
                {
                    // A missing domain is compared as the empty string, so a key without a domain
                    // clashes with stored keys in the empty domain.
                    command.Parameters.Add(Parameter(DomainParameter, keyInfo.Domain ?? string.Empty));
                }
                command.Parameters.Add(Parameter(PrirefParameter, keyInfo.Priref));
                // Any count above zero means another record owns the term. For example, term X
                // held by priref 12 while priref 15 is saved gives a count of 1, and a
                // DuplicateKeyException is thrown naming the term, priref, index and tag.
                if (Convert.ToInt32(command.ExecuteScalar()) > 0)
                {
                    throw new DuplicateKeyException(keyInfo.Term, keyInfo.Priref, indexInfo.IndexName, keyInfo.Tag);
                }
            }
        }


        /// <summary>
        /// Gets the tables.
        /// </summary>
        /// <returns>A list of all tables</returns>
        public abstract IEnumerable<string> GetTables();

        /// <summary>
        /// Gets the indexes.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>A list of indexes for the given table</returns>
        public abstract IEnumerable<string> GetIndexes(string tableName);

        /// <summary>
        /// Gets the name of the primary index of the given table.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>The name of the primary index</returns>
        public abstract string GetPrimaryIndex(string tableName);

        #endregion

        #region database

        /// <summary>
        /// Parameter names shared by the settings statements. ApplicationParameter also serves as
        /// the name of the application column, which CheckSettingsTable uses to recognise the
        /// current table layout.
        /// </summary>
        const string ApplicationParameter = "application";
        const string DatabaseParameter = "database";
        const string UserIdParameter = "userId";
        const string IdParameter = "id";

        /// <summary>
        /// Makes sure application_settings exists in its current layout: one non-null blob per
        /// combination of application, database name, user id and setting id, with these four
        /// columns forming the primary key.
        /// </summary>
        public void CheckSettingsTable()
        {
            if (!TableExists("application_settings"))
            {
                //this must be created outside a transaction
                using (var command = CreateTransactionalCommand())
                {
                    ExecuteCommand(command, "create  table " + Name("application_settings") +
                                            " (" + Name(ApplicationParameter) + Nvarchar(256) +
                                             ", " + Name("databasename") + Nvarchar(256) +
                                             ", " + Name("userid") + Nvarchar(256) +
                                             ", " + Name("settingid") + Nvarchar(256) +
                                             ", " + Name(DataParameter) + " varbinary(max) " +
                                             " not null" +
                                             " primary key (" + Name(ApplicationParameter) + ", " + Name("databasename") + ", " + Name("userid") + ", " + Name("settingid") + "))");
                }
            }
            else if (!ColumnExists("application_settings", ApplicationParameter))
            {
                // A table without the application column has an older layout. It is dropped
                // together with all its rows, and the recursive call then finds no table and
                // creates the new one, so the recursion goes at most one level deep.
                using (var command = CreateTransactionalCommand())
                {
                    ExecuteCommand(command, "drop  table " + Name("application_settings"));
                }
                CheckSettingsTable();
            }
        }

        /// <summary>
        /// Reads the settings.
        /// </summary>
        /// <param name="application">The application to read.</param>
        /// <param name="database">The database to read.</param>
        /// <param name="userId">The user id to read.</param>
        /// <param name="id">The id to read.</param>
        /// <returns>A stream</returns>
        public Stream ReadSettings(string application, string database, string userId, string id)
        {
            using (var readCommand = CreateTransactionalCommand())
            {
                // All four keys are matched, so at most one row can qualify because of the primary
                // key.
                readCommand.CommandText = "select " + Name(DataParameter) + " from " + Name("application_settings") + " where " + Name(ApplicationParameter) + " = " + Param(ApplicationParameter) + " and " + Name("databasename") + " = " + Param(DatabaseParameter) + " and " + Name("userid") + " = " + Param(UserIdParameter) + " and " + Name("settingid") + " = " + Param(IdParameter);
                readCommand.Parameters.Add(Parameter(ApplicationParameter, application));
                readCommand.Parameters.Add(Parameter(DatabaseParameter, database));
                readCommand.Parameters.Add(Parameter(UserIdParameter, userId));
                readCommand.Parameters.Add(Parameter(IdParameter, id));
                // ExecuteScalar returns the data column of the matching row, or null when no row
                // exists. A missing setting is therefore reported as a null stream, not as an
                // empty one.
                var buffer = readCommand.ExecuteScalar() as byte[];
                // The returned MemoryStream wraps the fetched bytes, and the caller owns it and
                // must dispose it.
                return buffer != null ? new MemoryStream(buffer) : null;
            }
        }

        /// <summary>
        /// Writes the settings.
        /// </summary>
        /// <param name="application">The application to write.</param>
        /// <param name="database">The database to write.</param>
        /// <param name="userId">The user id to write.</param>
        /// <param name="id">The id to write.</param>
        /// <param name="stream">The stream to write.</param>
        public void WriteSettings(string application, string database, string userId, string id, Stream stream)
        {
            // The start position is kept so the stream can be rewound before the fallback insert
            // and again after a failure, which lets a caller retry with the same data.
            var oldPosition = stream.Position;
            // The update and the possible insert run in one transaction, so the upsert either
            // completes fully or leaves the table as it was.
            BeginTransaction();
            try
            {
                using (var writeCommand = CreateTransactionalCommand())
                {
                    writeCommand.CommandText = "update " + Name("application_settings") + " set " + Name(DataParameter) + " = " + Param(DataParameter) + " where " + Name(ApplicationParameter) + " = " + Param(ApplicationParameter) + " and " + Name("databasename") + " = " + Param(DatabaseParameter) + " and " + Name("userid") + " = " + Param(UserIdParameter) + " and " + Name("settingid") + " = " + Param(IdParameter);
                    // The stream itself is passed as the value of the data parameter, and the
                    // provider's Parameter hook turns it into the blob that is written.
                    writeCommand.Parameters.Add(Parameter(DataParameter, stream));
                    writeCommand.Parameters.Add(Parameter(ApplicationParameter, application));
                    writeCommand.Parameters.Add(Parameter(DatabaseParameter, database));
                    writeCommand.Parameters.Add(Parameter(UserIdParameter, userId));
                    writeCommand.Parameters.Add(Parameter(IdParameter, id));

                    // Zero affected rows means no setting exists yet for these four keys. The same
                    // command is then reused as an insert, keeping the same parameter objects.
                    if (writeCommand.ExecuteNonQuery() == 0)
                    {
                        stream.Position = oldPosition;
                        // The insert names no columns, so the values must follow the column order
                        // created by CheckSettingsTable: application, database name, user id,
                        // setting id, data.
                        writeCommand.CommandText = "insert into " + Name("application_settings") + " values  (" + Param(ApplicationParameter) + ", " + Param(DatabaseParameter) + ", " + Param(UserIdParameter) + ", " + Param(IdParameter) + ", " + Param(DataParameter) + ")";
                        writeCommand.ExecuteScalar();
                    }
                }
                Commit();
            }
            catch
            {
                // Rewinding before the rollback leaves the stream where the caller handed it over,
                // and the exception is then rethrown unchanged.
                stream.Position = oldPosition;
                RollBack();
                throw;
            }
        }

        /// <summary>
        /// Deletes the settings.
        /// </summary>
        /// <param name="application">The application to delete.</param>
        /// <param name="database">The database to delete.</param>
        /// <param name="userId">The user id to read.</param>
        /// <param name="id">The id to read.</param>
        public void DeleteSettings(string application, string database, string userId, string id)
        {
            BeginTransaction();
            try
            {
                using (var command = CreateTransactionalCommand())
                {
                    command.CommandText = "delete  from " + Name("application_settings") + " where " + Name(ApplicationParameter) + " = " + Param(ApplicationParameter) + " and " + Name("databasename") + " = " + Param(DatabaseParameter) + " and " + Name("userid") + " = " + Param(UserIdParameter) + " and " + Name("settingid") + " = " + Param(IdParameter);
                    command.Parameters.Add(Parameter(ApplicationParameter, application));
                    command.Parameters.Add(Parameter(DatabaseParameter, database));
                    command.Parameters.Add(Parameter(UserIdParameter, userId));
                    command.Parameters.Add(Parameter(IdParameter, id));
                    // Deleting a setting that does not exist affects no rows and is not treated as
                    // an error.
                    command.ExecuteNonQuery();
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
        /// Deletes all settings for the given application, database and user.
        /// </summary>
        /// <param name="application">The application to delete.</param>
        /// <param name="database">The database to delete.</param>
        /// <param name="userId">The user id to read.</param>
        public void DeleteAllSettings(string application, string database, string userId)
        {
            BeginTransaction();
            try
            {
                using (var command = CreateTransactionalCommand())
                {
                    // Leaves out the setting id, so every setting stored for this application,
                    // database and user is removed in one statement.
                    command.CommandText = "delete  from " + Name("application_settings") + " where " + Name(ApplicationParameter) + " = " + Param(ApplicationParameter) + " and " + Name("databasename") + " = " + Param(DatabaseParameter) + " and " + Name("userid") + " = " + Param(UserIdParameter);
                    command.Parameters.Add(Parameter(ApplicationParameter, application));
                    command.Parameters.Add(Parameter(DatabaseParameter, database));
                    command.Parameters.Add(Parameter(UserIdParameter, userId));
                    command.ExecuteNonQuery();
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
        /// Deletes all settings for the given application and user.
        /// </summary>
        /// <param name="application">The application to delete.</param>
        /// <param name="userId">The user id to read.</param>
        public void DeleteAllSettings(string application, string userId)
        {
            BeginTransaction();
            try
            {
                using (var command = CreateTransactionalCommand())
                {
                    // Leaves out the database name too, so this user's settings for the
                    // application are removed across every database.
                    command.CommandText = "delete  from " + Name("application_settings") + " where " + Name(ApplicationParameter) + " = " + Param(ApplicationParameter) + " and " + Name("userid") + " = " + Param(UserIdParameter);
                    command.Parameters.Add(Parameter(ApplicationParameter, application));
                    command.Parameters.Add(Parameter(UserIdParameter, userId));
                    command.ExecuteNonQuery();
                }
                Commit();
            }
            catch
            {
                RollBack();
                throw;
            }
        }
        #endregion

        #region FACETS
        /// <summary>
        /// Builds the SQL that groups the facet field's display terms over the records matched by
        /// the search. The query returns one row per distinct term, with its hit count and a row
        /// number ordered by that term, and it registers the record selection as a common table
        /// expression on the statement.
        /// </summary>
        private string GenerateFacetSearch(IPelnemexDatabaseInfo databaseInfo, SearchTree searchTree, string facet, PelnemexSqlStatement pelnemexSqlStatement)
        {
            // Depth is raised only while the search tree is translated and is restored afterwards.
            // The parameter list and the expressions are cleared first, so parameters from an
            // earlier statement do not leak into this one.
            pelnemexSqlStatement.Depth++;
            pelnemexSqlStatement.ParameterList.Clear();
            pelnemexSqlStatement.CommonTableExpressions.Clear();

            // A tree without a root yields an empty search text.
            var search = searchTree.Root != null ? GenerateSql(databaseInfo, searchTree.Root, pelnemexSqlStatement) : string.Empty;
            if (!searchTree.IsRelationalSearch)
            {
                // Only non-relational searches get the dataset and access restrictions wrapped
                // around them.
                search = GenerateDatasetAndAccessStatement(databaseInfo, search, pelnemexSqlStatement);

            }
            pelnemexSqlStatement.Depth--;

            // The facet may be given by tag or by name. It must have a preferred index, because
            // the counts are read from that index table.
            var field = databaseInfo.FindFieldByTagOrName(facet);
            if (field == null)
                throw new FieldNotFoundException(facet, databaseInfo.BaseName);
            if (field.PreferredIndex == null)
                throw new FieldNotIndexedException(facet, databaseInfo.BaseName);

            // The record selection becomes a common table expression, so the facet query can
            // filter with "priref in (select priref from cte)".
            var cte = pelnemexSqlStatement.CommonTableExpressions.Add(search);

            StringBuilder builder = new StringBuilder();
            if (field.IsLinked)
            {
                // For a linked field the terms come from the linked database. The field's own
                // index table holds the linked priref in its term column, and joining on that to
                // the linked index table supplies the display term. Only linked index rows with an
                // empty domain are counted.
                var linkedIndex = field.LinkedDatabaseInfo.FindIndexByIndexTag(field.LinkIndexTag);
                var database = Name(databaseInfo.BaseName);
                var linkedDatabase = Name(linkedIndex.TableName);
                var index = Name(field.PreferredIndex.TableName);
                var columnName = string.Format("{0}.displayterm", linkedDatabase);
                builder.Append(string.Format("select {0}, count({1}) as hits, row_number() over(order by {2}) as rn from {3} ", columnName, columnName, columnName, database));
                builder.Append(string.Format("inner join {0} on {1}.priref = {2}.priref inner join {3} on {4}.term = {5}.priref ", index, index, database, linkedDatabase, index, linkedDatabase));
                builder.Append(string.Format("where {0}.priref in (select priref from {1}) and {2}.domain = '' ", database, cte, linkedDatabase));
                builder.Append(string.Format("group by {0}", columnName));
            }
            else
            {
                var indexInfo = field.PreferredIndex;
                var index = Name(indexInfo.TableName);
                var columnName = string.Format("{0}.displayterm", index);
                // Each distinct display term becomes one row. For example, three matching index
                // rows reading wood and one reading stone give (stone, 1, rn 1) and (wood, 3, rn
                // 2).
                builder.Append(string.Format("select {0}, count({1}) as hits, row_number() over (order by {2}) as rn from {3} ", columnName, columnName, columnName, index));
                builder.Append(string.Format("where {0}.priref in (select priref from {1}) ", index, cte));
                if (!string.IsNullOrWhiteSpace(indexInfo.DomainNameTag))
                {
                    // For an index with a domain tag, rows stored under a named domain are left
                    // out of the counts.
                    builder.Append(string.Format("and {0}.domain = '' ", index));
                }
                builder.Append(string.Format("group by {0}", columnName));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Turns each facet into a result record with term and count fields, then copies the paging
        /// data. Hits is the number of distinct facet terms, and HitsOnDisplay is the number of
        /// terms on this page.
        /// </summary>
        private IPelnemexRecordList GetFacets(FacetResult result, int startFrom, int limit)
        {
            var pelnemexRecordList = new PelnemexRecordList(PelnemexXmlType.ResultRecords);
            foreach (var facet in result.Facets)
            {
                var rec = new PelnemexRecord(null, null);
                rec[TermParameter] = facet.Term;
                rec["count"] = facet.Count.ToString();
                pelnemexRecordList.AddRecord(rec);
            }

            pelnemexRecordList.Hits = result.Hits;
            pelnemexRecordList.HitsOnDisplay = result.Facets.Count;
            pelnemexRecordList.StartFrom = startFrom;
            pelnemexRecordList.Limit = limit;
            pelnemexRecordList.Forward = result.Forward;
            pelnemexRecordList.Backward = result.Backward;
            return pelnemexRecordList;
        }

        /// <summary>
        /// Runs a finished facet statement, adding every collected parameter, and replaces the
        /// list's contents with the rows read. The returned milliseconds cover only the time until
        /// the reader is available, not the reading of the rows.
        /// </summary>
        internal double ExecuteFacetSqlStatement(PelnemexSqlStatement pelnemexSqlStatement, FacetList facetList)
        {
            double elapsedTime = 0;
            using (IDbCommand searchCommand = CreateTransactionalCommand())
            {
                foreach (var parameterName in pelnemexSqlStatement.ParameterList.Keys)
                {
                    searchCommand.Parameters.Add(Parameter(parameterName, pelnemexSqlStatement.ParameterList[parameterName].Value));
                }

                facetList.Clear();
                searchCommand.CommandText = pelnemexSqlStatement.Statement;

                var startTime = DateTime.Now;
                using (var reader = searchCommand.ExecuteReader())
                {
                    elapsedTime = (DateTime.Now - startTime).TotalMilliseconds;
                    while (reader.Read())
                    {
                        // Column 0 is the display term and column 1 the count, matching the select
                        // order built by GenerateFacetSearch.
                        var term = reader.GetValue(0);
                        var counter = reader.GetValue(1);
                        facetList.Add(new Facet() { Term = (string)term, Count = (int)counter });
                    }
                }
            }
            return elapsedTime;
        }

        /// <summary>
        /// Runs a scalar count using the statement's parameters. A database null is read as zero.
        /// </summary>
        private int CountFacets(PelnemexSqlStatement pelnemexSqlStatement, string statement)
        {
            using (IDbCommand searchCommand = CreateTransactionalCommand())
            {
                searchCommand.CommandText = statement;

                foreach (var parameterName in pelnemexSqlStatement.ParameterList.Keys)
                {
                    searchCommand.Parameters.Add(Parameter(parameterName, pelnemexSqlStatement.ParameterList[parameterName].Value));
                }

                var value = searchCommand.ExecuteScalar();
                return value == DBNull.Value ? 0 : Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// Processes a facet search. A facet is a specific field, for instance all the different kind
        /// of materials, the number of items present can be retrieved with the count
        /// </summary>
        /// <param name="databaseInfo">The database containing the facet</param>
        /// <param name="searchStatement">The search statement to execute</param>
        /// <param name="facet">The facet, ie which specific field is to be retrieved as a faucet</param>
        /// <param name="startFrom">What position to take as the first in the list of facets</param>
        /// <param name="limit">The number of facets to process</param>
        /// <param name="languageNo">Which language number to use when doing the search</param>
        /// <returns>A list of facets</returns>
        public IPelnemexRecordList Facets(IPelnemexDatabaseInfo databaseInfo, string searchStatement, string facet, int startFrom = 1, int limit = 10, int languageNo=0)
        {
            PelnemexSqlStatement pelnemexSqlStatement = new PelnemexSqlStatement();
            FacetResult result = new FacetResult();
            SearchStatement = searchStatement;
            var searchParser = new SearchTree(databaseInfo, searchStatement, languageNo);
            // GenerateFacetSearch leaves the record selection registered as an expression and
            // returns the grouped facet query as text.
            var search = GenerateFacetSearch(databaseInfo, searchParser, facet, pelnemexSqlStatement);
            // The grouped query is wrapped in a temporary named expression so the number of
            // distinct terms can be counted. It is removed again once the count is known, so it
            // does not end up in the page query.
            var countCte = pelnemexSqlStatement.CommonTableExpressions.AddNamedExpression("countCte", search);
            var countStatement = string.Format("select count(*) from {0}", countCte);
            // The text of the expression collection goes in front of the count query, so every
            // expression it refers to is defined there.
            result.Hits = CountFacets(pelnemexSqlStatement, pelnemexSqlStatement.CommonTableExpressions + "" + countStatement);
            pelnemexSqlStatement.CommonTableExpressions.RemoveNamedExpression(countCte.Name);

            // The same grouped query is then registered again. The page query selects row numbers
            // startFrom through startFrom + limit - 1, so startFrom 11 with limit 10 returns rows
            // 11 to 20.
            var cte = pelnemexSqlStatement.CommonTableExpressions.Add(search);
            if (pelnemexSqlStatement.CommonTableExpressions.Count > 0)
            {
                pelnemexSqlStatement.Statement = string.Format("{0}\nselect * from {1} where rn between {2} and {3}", pelnemexSqlStatement.CommonTableExpressions, cte, startFrom, startFrom + limit - 1);
            }

            try
            {
                // Only SqlClient errors are rewrapped, and they carry the failing statement text.
                ExecuteFacetSqlStatement(pelnemexSqlStatement, result.Facets);
            }
            catch (System.Data.SqlClient.SqlException exception)
            {
                throw new PelnemexSqlException(pelnemexSqlStatement.Statement, exception);
            }

            // Forward is set when terms remain after this page, and Backward when startFrom
            // exceeds limit. With 25 terms, startFrom 11 and limit 10, Forward is 1 because 25 >
            // 20, and Backward is 1 because 11 - 10 = 1 > 0. With startFrom 1, Backward is 0.
            result.Forward = result.Hits > (startFrom + limit - 1) ? 1 : 0;
            result.Backward = result.Hits > 0 && (startFrom - limit) > 0 ? 1 : 0;
            return GetFacets(result, startFrom, limit);
        }

        #endregion

        #region DELETED
        /// <summary>
        /// Gets the deleted records since the given time.
        /// </summary>
        /// <param name="databaseInfo">The database info.</param>
        /// <param name="dateTime">The date time.</param>
        /// <param name="hitList">The hit list.</param>
        public void GetDeletedRecords(IPelnemexDatabaseInfo databaseInfo, DateTime dateTime, List<int> hitList)
        {
            using (var sqlStatement = new PelnemexSqlStatement())
            {
                // Rows with a negative priref modified after the given time mark deleted records.
                // Any whose positive priref still exists in the table are removed by the except
                // step, and the rest are returned as positive prirefs. For example, rows -5 and -7
                // modified after the time, with row 5 still present, yield only 7.
                sqlStatement.Statement = string.Format("with negativePrirefs(priref) as (select priref from {0} where priref < 0 and modification > {1}),\n" +
                                                       "editedRecords(priref) as (select negativePrirefs.priref from negativePrirefs inner join {0} on -negativePrirefs.priref = {0}.priref)\n" +
                                                       "select -priref from negativePrirefs" + Except + "select -priref from editedRecords", 
                                                        Name(databaseInfo.BaseName),
                                                        NextParameter(dateTime, sqlStatement));

                // The prirefs found are added to the caller's hitList.
                ExecuteSearchStatement(databaseInfo, sqlStatement, hitList);
            }
        }
        #endregion

        #region AUTOCOMPLETE
        /// <summary>
        /// Returns a list of autocomplete objects which contains the search result
        /// </summary>
        /// <param name="databaseInfo">The database to search in</param>
        /// <param name="fieldNameOrTag">The field name or tag to search on</param>
        /// <param name="searchValue">What to search for</param>
        /// <param name="limit">The max number of results</param>
        public IEnumerable<IAutoCompleteObject> Autocomplete(IPelnemexDatabaseInfo databaseInfo, string fieldNameOrTag, string searchValue, int limit = 10, string language = "")
        {
            // The field name wordlist is reserved and is answered from the word list instead of
            // from a field index.
            if (fieldNameOrTag == "wordlist")
                return AutoCompleteWordList(searchValue, limit);

            IFieldInfo fieldInfo = databaseInfo.FindFieldByTagOrName(fieldNameOrTag);
            if (fieldInfo == null)
                throw new FieldNotFoundException(fieldNameOrTag, databaseInfo.BaseName);

            if (!fieldInfo.IsLinked)
            {
                // Unlinked fields are searched through their own preferred index, so they must be
                // indexed.
                if (!fieldInfo.Indexed)
                    throw new FieldNotIndexedException(fieldInfo.Name, databaseInfo.BaseName);
                var indexInfo = fieldInfo.PreferredIndex;
                var hitList = AutoCompleteLocalIndex(databaseInfo, fieldInfo, indexInfo, searchValue, limit, language);

                // The first multiple-value-search internal link whose term tag is the index's
                // first tag is taken. If it names a used-for tag, every hit may get its preferred
                // term looked up.
                var internallinkList = (from internalLink in databaseInfo.InternalLinkList
                                        where internalLink.LinkType == InternalLinkType.MultipleValueSearch
                                        where internalLink.TermTag == indexInfo.FirstIndexTag
                                        select internalLink).FirstOrDefault();
                if (internallinkList != null && !string.IsNullOrEmpty(internallinkList.UsedForTag))
                {
                    var usedForFieldInfo = databaseInfo.FindFieldFromDictionary(internallinkList.UsedForTag);
                    if (usedForFieldInfo != null)
                    {
                        // The index is chosen by the used-for field's LinkRefTag when it has one,
                        // otherwise by its own tag, taking the first index whose first tag
                        // matches.
                        var usedForIndexInfo = (from index in databaseInfo.IndexList
                                                where index.FirstIndexTag == (string.IsNullOrEmpty(usedForFieldInfo.LinkRefTag)
                                                                                  ? usedForFieldInfo.Tag
                                                                                  : usedForFieldInfo.LinkRefTag)
                                                select index).FirstOrDefault();
                        if (usedForIndexInfo != null)
                        {
                            foreach (var autocompleteObject in hitList)
                            {
                                GetPreferredTerm(autocompleteObject, indexInfo, usedForIndexInfo);
                            }
                        }
                    }
                }
                return hitList;
            }
            if (!string.IsNullOrEmpty(fieldInfo.LinkRefTag))
            {
                // A linked field without a preferred index falls back to the index found through
                // its LinkRefTag.
                var indexInfo = fieldInfo.PreferredIndex ?? databaseInfo.FindIndex(fieldInfo.LinkRefTag);
                return AutoCompleteRemoteIndex(fieldInfo, indexInfo, searchValue, limit, language);
            }

            // A linked field without a LinkRefTag yields null, not an empty sequence.
            return null;
        }

        /// <summary>
        /// Gets the preferred term from the usedfor index
        /// </summary>
        /// <param name="autocompleteObject">The autocomplete object containing the term and priref</param>
        /// <param name="indexInfo">Index of the origin</param>
        /// <param name="usedForIndexInfo">The second index</param>
        private void GetPreferredTerm(AutoCompleteObject autocompleteObject, IIndexInfo indexInfo, IIndexInfo usedForIndexInfo)
        {
            // Only hits with a positive priref are looked up. The used-for index is searched for
            // rows whose term is the hit's priref, and the source index's display term for such a
            // row's priref replaces PreferredTerm.
            if (autocompleteObject.Priref > 0)
            {
                using (var command = CreateTransactionalCommand())
                {
                    var name = Name(usedForIndexInfo.TableName);
                    var sourceName = Name(indexInfo.TableName);
                    // For example, hit priref 40 with a used-for row (priref 12, term 40) takes
                    // the display term stored for record 12 in the source index. ExecuteScalar
                    // keeps only the first row returned.
                    command.CommandText = string.Format("with c1 as (select priref from {0} where term={1}) select displayterm from {2}, c1 where {3}.priref = c1.priref", name, autocompleteObject.Priref, sourceName, sourceName);
                    var result = command.ExecuteScalar();
                    // When no row matches, PreferredTerm is left unchanged. A database null
                    // becomes the empty string through DBNull's text form.
                    if (result != null)
                    {
                        autocompleteObject.PreferredTerm = result.ToString();
                    }
                }
            }
        }
        #endregion

        #region AUTO MIGRATION

        /// <summary>
        /// Assigns the automatic numbers.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="assignmentMoment">The assignment moment.</param>
        private void AutomaticNumbering(IPelnemexRecord record, AutomaticNumberAssignmentMomentType assignmentMoment)
        {
            // Assigns numbers only to fields whose assignment moment matches and whose first
            // occurrence is still empty, so values entered by hand are kept. Counters are read and
            // written per base name and tag.
            var baseName = record.DatabaseInfo.BaseName;
            foreach (var fieldInfo in record.DatabaseInfo.FieldInfoCollection.Values)
            {
                if (fieldInfo.AutoNumberCalculateMoment == assignmentMoment &&
                    string.IsNullOrEmpty(record[fieldInfo.Tag, 1]))
                {
                    var count = ReadCounter(baseName, fieldInfo.Tag);

                    // A stored counter of zero counts as unused, so numbering starts at the
                    // field's start value. The counter then advances by the increment: start 100,
                    // increment 5 and prefix A- give A-100, the counter is written as 105, and the
                    // next record gets A-105.
                    if (count == 0)
                    {
                        count = fieldInfo.AutoNumberStartValue;
                    }
                    record[fieldInfo.Tag, 1] = AutomaticNumberString(count, fieldInfo);
                    count += fieldInfo.AutoNumberIncrement;

                    WriteCounter(baseName, fieldInfo.Tag, count);
                }
            }
        }

        private static string AutomaticNumberString(long count, IFieldInfo fieldInfo)
        {
            // A null prefix or suffix counts as empty, so count 7 with prefix N and no suffix
            // gives N7.
            return (fieldInfo.AutoNumberStartString ?? string.Empty) + count + (fieldInfo.AutoNumberEndString ?? string.Empty);
        }
        #endregion

        #region Link Resolving handling

        /// <summary>
        /// Raised by CheckLinkRefs after a record has been saved because of repairs.
        /// </summary>
        public event EventHandler LinkRefsUpdated;

        public event EventHandler<ResolvedLinkEventArgs> ResolvedLink;

        public event EventHandler<MismatchEventArgs> Mismatch;

        public event EventHandler<ForceEventArgs> RecordForced;

        /// <summary>
        /// Raised by CheckDomain when a linked record lacked the requested domain, whether or not
        /// the change was saved.
        /// </summary>
        public event EventHandler<ForceDomainEventArgs> DomainForced;

        /// <summary>
        /// Raised by DeleteNonResolvableLinkrefs for each linkref that does not resolve, just
        /// before that occurrence is blanked.
        /// </summary>
        public event EventHandler<UnresolvedLinkEventArgs> UnresolvedLink;

        /// <summary>
        /// Raised by CheckReverseLink when a linked record has no reverse link to the checked
        /// record, whether or not fix is set.
        /// </summary>
        public event EventHandler<ReverseLinkEventArgs> ReverseLinkResolved;

        /// <summary>
        /// Raised for a linkref that points to its own record within the same database.
        /// </summary>
        public event EventHandler<CircularLinkEventArgs> CircularLinkRemoved;

        public event EventHandler<DeletedMergeDataEventArgs> DeletedMergeData;

        public void CheckDomain(IPelnemexDatabaseInfo databaseInfo, IIndexInfo indexInfo, int priref, string domain, bool fix)
        {
            // An empty domain does nothing, and so does a priref for which no record can be read.
            if (!string.IsNullOrEmpty(domain))
            {
                var rec = ReadRecord(databaseInfo, priref);
                if (rec != null)
                {
                    // A RepFind result of 0 is treated as the domain not being present.
                    var domainIndex = rec.RepFind(indexInfo.DomainNameTag, domain);
                    if (domainIndex == 0)
                    {
                        // The domain is appended to the record read here in every case, but that
                        // record is saved only in fix mode. DomainForced is raised either way.
                        rec.AppendValue(indexInfo.DomainNameTag, domain);
                        if (fix)
                        {
                            SetModificationInfo(databaseInfo, rec, User, databaseInfo);
                            UpdateRecord(null, rec);
                        }
                        DomainForced?.Invoke(this, new ForceDomainEventArgs(databaseInfo.BaseName, priref, domain));
                    }
                }
            }
        }

        public void CheckLinkRefs(IPelnemexDatabaseInfo databaseInfo, IPelnemexRecord record, List<FieldInfo> tagList, bool fix, string userName)
        {
            int repairs = 0;
            foreach (var fieldInfo in tagList)
            {
                // The steps run in a fixed order: unresolved data is resolved, then linkrefs that
                // point nowhere are blanked, then reverse links are checked. Repairs from all
                // three are summed.
                repairs += ResolveUnresolvedData(record, fieldInfo, fix);
                repairs += DeleteNonResolvableLinkrefs(record, fieldInfo);
                // The reverse-link check runs only for fields that define a reverse tag.
                if (!string.IsNullOrEmpty(fieldInfo.LinkReverseTag.Trim()))
                {
                    repairs += CheckReverseLink(fieldInfo, record, fix, userName);
                }
            }

            //if in fix mode and repairs needed update record
            if (fix && repairs > 0)
            {
                // Repairs counted without fix stay in the in-memory record and are never written.
                // In fix mode the stored version is read with linked data as the old record, so
                // UpdateRecord can compare it with the repaired one.
                SetModificationInfo(databaseInfo, record, userName, databaseInfo);
                var oldRecord = ReadRecord(databaseInfo, record.Priref,null, RecordProcessingOptions.WithLinkedData);
                UpdateRecord(oldRecord, record);
                LinkRefsUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetModificationInfo(IPelnemexDatabaseInfo databaseInfo, IPelnemexRecord record, string userName, IPelnemexDatabaseInfo fromDatabaseInfo)
        { 
        }

        public void SetCreationInfo(IPelnemexDatabaseInfo databaseInfo, IPelnemexDatabaseInfo modifiedFromDatabaseInfo, IPelnemexRecord record, string userName)
        {
            // The user name is inserted at occurrence 1 of ni. The date is written as yyyy-MM-dd
            // and the time as H:mm:ss, for example 9:05:07 at five past nine. vi gets its text
            // from ModifiedFrom.
            record.RepIns("ni", 1, userName);
            var now = DateTime.Now;
            record["di", 1] = now.ToString("yyyy-MM-dd");
            record["tx", 1] = now.ToString("H:mm:ss");
            record["vi", 1] = ModifiedFrom(modifiedFromDatabaseInfo);
        }
       
        private static string ModifiedFrom(IPelnemexDatabaseInfo databaseInfo)
        {
            // Without database info the source reads LinkRefCheck. Otherwise it is the base name,
            // followed by > and the current dataset when one is set: base objects with dataset
            // archive gives objects>archive.
            var vi = "LinkRefCheck";
            if (databaseInfo!=null)
            {
                vi = databaseInfo.BaseName + (string.IsNullOrEmpty(databaseInfo.CurrentDataset)
                                                                               ? string.Empty
                                                                               : ">" + databaseInfo.CurrentDataset);     
            }
            return vi;
        }

        #region Secondary LinkRefChecks

        /// <summary>
        /// For each non-empty linkref of the field, checks that the linked record points back
        /// through the field's reverse tag, and returns how many repairs were made.
        /// </summary>
        private int CheckReverseLink(IFieldInfo fieldInfo, IPelnemexRecord record, bool fix, string userName)
        {
            int repairs = 0;
            foreach (var attr in record.Select(fieldInfo.LinkRefTag))
            {
                if (!string.IsNullOrEmpty(attr.Data))
                {
                    //circular link? is linked record same as current one
                    if (fieldInfo.DatabaseInfo.BaseName == fieldInfo.LinkedDatabaseInfo.BaseName && attr.Data == record.Priref.ToString())
                    {
                        // A self link within one database is reported and, in fix mode, blanked.
                        // It never gets a reverse link, because the loop moves straight on to the
                        // next occurrence.
                        CircularLinkRemoved?.Invoke(this, new CircularLinkEventArgs(fieldInfo, Convert.ToInt32(attr.Data), record.Priref));
                        //is fix specified, remove linkref
                        if (fix)
                        {
                            record[fieldInfo.LinkRefTag, attr.Occ] = string.Empty;
                            repairs++;
                        }
                        continue;
                    }

                    var linkedDatabaseInfo = fieldInfo.LinkedDatabaseInfo;
                    // A linkref whose record cannot be read is left untouched by this check.
                    var linkedRec = ReadRecord(linkedDatabaseInfo, attr.Data);
                    if (linkedRec != null)
                    {
                        //does linked record contain a linkback attribute that is equal to record.Priref
                        bool linkFound = false;
                        foreach (var reverseAttr in linkedRec.Select(fieldInfo.LinkReverseTag))
                        {
                            // The search for a back link stops at the first reverse occurrence
                            // that equals this record's priref.
                            if (!string.IsNullOrEmpty(reverseAttr.Data) && Convert.ToInt32(reverseAttr.Data) == record.Priref)
                            {
                                linkFound = true;
                                break;
                            }
                        }
                        if (!linkFound)
                        {
                            ReverseLinkResolved?.Invoke(this, new ReverseLinkEventArgs(fieldInfo, record.Priref, linkedRec.Priref));
                            //is fix specified, add link back link
                            if (fix)
                            {
                                // The back link is appended after the last occurrence, at RepCount
                                // + 1. The linked record is written at once, separately from any
                                // later save of the checked record.
                                linkedRec[fieldInfo.LinkReverseTag, linkedRec.RepCount(fieldInfo.LinkReverseTag) + 1] = record.Priref.ToString();

                                SetModificationInfo(linkedDatabaseInfo, linkedRec, userName, record.DatabaseInfo);

                                WriteRecord(linkedRec, linkedRec);
                                repairs++;
                            }
                        }
                    }
                }
            }
            return repairs;
        }

        //delete unresolvable linkrefs
        private int DeleteNonResolvableLinkrefs(IPelnemexRecord record, IFieldInfo fieldInfo)
        {
            int repairs = 0;
            // The counter advances for every occurrence, empty ones included, so it always gives
            // the occurrence number of the value being checked and blanked.
            int attrOccurenceCount = 0;
            foreach (var fieldAttribute in record.Select(fieldInfo.LinkRefTag))
            {
                attrOccurenceCount++;
                string linkRefData = fieldAttribute.Data;
                if (!string.IsNullOrEmpty(linkRefData))
                {
                    try
                    {
                        var linkRef = Convert.ToInt32(linkRefData);
                        // References that CheckLinkRef rejects are reported and blanked in the
                        // record whether or not fix is set. CheckLinkRefs decides whether the
                        // change is saved.
                        if (!CheckLinkRef(linkRef, fieldInfo))
                        {
                            UnresolvedLink?.Invoke(this, new UnresolvedLinkEventArgs(record, fieldInfo, linkRef));
                            record[fieldInfo.LinkRefTag, attrOccurenceCount] = string.Empty;
                            repairs++;
                        }
                    }
                    catch (Exception)
                    {
                        // The failure is reported with the value, the tag with its occurrence
                        // number, and the record's priref, for example abc in occurrence 2 of
                        // record 15.
                        throw new Exception(string.Format("Non-integer value {0} in linkref field {1}[{2}] for record {3}", linkRefData, fieldInfo.LinkRefTag, attrOccurenceCount, record.Priref));
                    }
                }
            }
            return repairs;
        }


        #endregion
        #endregion

        /// <summary>
        /// Returns the index keys used by the specified index for the record given
        /// as parameter
        /// </summary>
        /// <param name="indexInfo">The index info for the index</param>
        /// <param name="priref">The priref of the record to get the index keys for</param>
        protected virtual ListOfKeys GetTermIndexKeys(IIndexInfo indexInfo, int priref)
        {
            // SqlStructureVersion chooses the index table layout. Below 1 the older columns are
            // read; otherwise the layout with display term, language and extra columns is read.
            // Integer indexes are read the same way in both layouts.
            if ((int)SqlStructureVersion < 1)
            {
                return Get63TermIndexKeys(indexInfo, priref);
            }

            return Get64TermIndexKeys(indexInfo, priref);
        }

        private ListOfKeys Get64TermIndexKeys(IIndexInfo indexInfo, int priref)
        {
            // Dates and date-times share one reader, and every type that is neither a date nor an
            // integer is read as text.
            switch (indexInfo.LogicalKeyType)
            {
                case IndexType.IsoDate:
                case IndexType.DateTime:
                    return Get64DateIndexKeys(indexInfo, priref);
                case IndexType.Integer:
                    return GetIntegerIndexKeys(indexInfo, priref);
                default:
                    return Get64TextIndexKeys(indexInfo, priref);
            }
        }

        private ListOfKeys Get63TermIndexKeys(IIndexInfo indexInfo, int priref)
        {
            switch (indexInfo.LogicalKeyType)
            {
                case IndexType.IsoDate:
                case IndexType.DateTime:
                    return Get63DateIndexKeys(indexInfo, priref);
                case IndexType.Integer:
                    return GetIntegerIndexKeys(indexInfo, priref);
                default:
                    return Get63TextIndexKeys(indexInfo, priref);
            }
        }

        private ListOfKeys Get64DateIndexKeys(IIndexInfo indexInfo, int priref)
        {
            var keys = new ListOfKeys();
            using (var command = CreateTransactionalCommand())
            {
                command.CommandText = "select "
                    + Name(TermParameter) + ", " 
                    + Name(DisplayTermParameter) 
                    + " from " 
                    + Name(indexInfo.TableName) 
                    + " where " 
                    + Name("priref")
                    + " = " 
                    + Param(PrirefParameter);
                command.Parameters.Add(Parameter(PrirefParameter, priref));
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Every key takes the index's first tag as its tag, so an index without
                        // tags cannot produce keys.
                        keys.Add(new KeyInfo(indexInfo.DatabaseInfo) 
                        	{ 
                        		IndexInfo = indexInfo, 
                        		Tag = indexInfo.IndexTags.First().Text, 
                        		Term = Convert.ToDecimal(reader.GetValue(0)).ToString("0000.0000", UsCultureInfo), 
                                DisplayTerm = reader.GetString(1), 
                        		Priref = priref 
                        	}
                        );
                    }
                }
            }
            return keys;
        }

        private ListOfKeys Get63DateIndexKeys(IIndexInfo indexInfo, int priref)
        {
            var keys = new ListOfKeys();
            using (var command = CreateTransactionalCommand())
            {
                command.CommandText = "select "
                    + Name(TermParameter) 
                    + " from " 
                    + Name(indexInfo.TableName) 
                    + " where " 
                    + Name("priref")
                    + " = " 
                    + Param(PrirefParameter);
                command.Parameters.Add(Parameter(PrirefParameter, priref));                
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The older layout reads no display term for dates, so the display term
                        // stays empty and the term keeps the database value's text form.
                        keys.Add(new KeyInfo(indexInfo.DatabaseInfo) 
                        	{ 
                        		IndexInfo = indexInfo, 
                        		Tag = indexInfo.IndexTags.First().Text, 
                        		Term = reader.GetValue(0).ToString(), 
                        		DisplayTerm = string.Empty, 
                        		Priref = priref 
                        	}
                        );
                    }
                }
            }
            return keys;
        }

        private ListOfKeys GetIntegerIndexKeys(IIndexInfo indexInfo, int priref)
        {
            var keys = new ListOfKeys();
            using (var command = CreateTransactionalCommand())
            {
                command.CommandText = "select "
                    + Name(TermParameter) 
                    + " from " 
                    + Name(indexInfo.TableName) 
                    + " where " 
                    + Name("priref")
                    + " = " 
                    + Param(PrirefParameter);
                command.Parameters.Add(Parameter(PrirefParameter, priref));
                
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Integer keys carry only term, tag and priref, and their display term and
                        // domain stay unset.
                        keys.Add(new KeyInfo(indexInfo.DatabaseInfo) 
                        	{ 
                        		IndexInfo = indexInfo, 
                        		Tag = indexInfo.IndexTags.First().Text, 
                        		Term = reader.GetValue(0).ToString(), 
                        		Priref = priref 
                        	}
                        );
                    }
                }
            }
            return keys;
        }

        private ListOfKeys Get64TextIndexKeys(IIndexInfo indexInfo, int priref)
        {
            var keys = new ListOfKeys();
            using (var command = CreateTransactionalCommand())
            {
                // The domain column is selected only for domain indexes, which shifts the later
                // columns. That is why column 2 is read as the domain only in that case, and the
                // language is read by name.
                command.CommandText = "select "
                    + Name(TermParameter) + ", " 
                    + Name(DisplayTermParameter) + ", "
                    + (indexInfo.HasDomain ? Name(DomainParameter) + ", ": string.Empty)
                    + Name("dmp_primary") + ", "
                    + Name("dmp_secondary") + ", "
                    + Name(LanguageParameter) 
                    + " from " 
                    + Name(indexInfo.TableName)                     
                    + " where " 
                    + Name("priref")
                    + " = " 
                    + Param(PrirefParameter);
                command.Parameters.Add(Parameter(PrirefParameter, priref));
                
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Database nulls give a null term, display term or domain. A null language
                        // becomes the empty string and is passed to the key's constructor.
                        var term = reader.GetValue(0) is DBNull ? null : reader.GetValue(0).ToString();
                        var displayTerm = reader.GetValue(1) is DBNull ? null : reader.GetValue(1).ToString();
                        string domain = null;
                        if (indexInfo.HasDomain)
                        {
                            domain = reader.GetValue(2) is DBNull ? null : reader.GetValue(2).ToString();
                        }
                        var language = reader[LanguageParameter] is DBNull ? string.Empty : reader[LanguageParameter].ToString();
                        keys.Add(new KeyInfo(indexInfo.DatabaseInfo, language)
                        	{
                        	    IndexInfo = indexInfo,
                        	    Tag = indexInfo.IndexTags.First().Text,
                        	    Data = term,
                                DisplayTerm = displayTerm,
                                Domain = domain,
                                Priref = priref
                            }
                        );
                    }
                }
            }
            return keys;
        }

        private ListOfKeys Get63TextIndexKeys(IIndexInfo indexInfo, int priref)
        {
            var keys = new ListOfKeys();
            using (var command = CreateTransactionalCommand())
            {
                command.CommandText = "select "
                    + Name(TermParameter) + ", "
                    + Name(DisplayTermParameter)
                    + (indexInfo.HasDomain ? ", " + Name(DomainParameter) : string.Empty) 
                    + " from " 
                    + Name(indexInfo.TableName)           
                    + " where " 
                    + Name("priref")
                    + " = " 
                    + Param(PrirefParameter);
                command.Parameters.Add(Parameter(PrirefParameter, priref));
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Database nulls become empty strings here through DBNull's text form.
                        var term = reader.GetValue(0).ToString();
                        var displayTerm = reader.GetValue(1).ToString();
                        var domain = indexInfo.HasDomain ? reader.GetValue(2).ToString() : null;
                        KeyInfo key = null;
                        switch (indexInfo.LogicalKeyType)
                        {
                            // Text indexes use the display term as key data, while all other types
                            // use the raw term.
                            case IndexType.Text:
                                key = new KeyInfo(indexInfo.DatabaseInfo) 
                                	{ 
                                		IndexInfo = indexInfo, 
                                		Tag = indexInfo.IndexTags.First().Text, 
                                		Data = displayTerm, 
                                		Domain = domain, 
                                		Priref = priref 
                                	};
                                break;
                            default:
                                key = new KeyInfo(indexInfo.DatabaseInfo) 
                                	{ 
                                		IndexInfo = indexInfo, 
                                		Tag = indexInfo.IndexTags.First().Text, 
                                		Data = term, 
                                		Domain = domain, 
                                		Priref = priref 
                                	};
                                break;
                        }
                        keys.Add(key);
                    }
                }
            }
            return keys;
        }

        #region Utility methods

        /// <summary>
        /// Gets the priref of the record (if any) in the linked database
        /// that has the same id as the value parameter. The index used to
        /// perform the search is the logical remote key defined by the index parameter.
        /// </summary>
        /// <param name="databaseInfo">The database info.</param>
        /// <param name="linkedDatabaseInfo">The remote key's linked database info.</param>
        /// <param name="indexInfo">The index info.</param>
        /// <param name="domain">The domain of the id value.</param>
        /// <param name="value">The id value</param>
        /// <param name="fix">If <c>false</c> blocking records will not be fixed.</param>
        protected virtual IEnumerable<int> SearchLinkRef(
            IPelnemexDatabaseInfo databaseInfo,
            IPelnemexDatabaseInfo linkedDatabaseInfo,
            IIndexInfo indexInfo, 
            string domain,
            string value,
            bool fix)
        {
            // Collects the distinct prirefs of linked records whose key equals value. The table
            // name is built from the linked base name and the index name, not taken from the
            // index's TableName.
            var hits = new List<int>();
            using (var command = CreateTransactionalCommand())
            {
                var shouldInspectDomains = false;
                object priref = null;
                // With a domain tag, the first lookup matches both the term and the given domain.
                if (!string.IsNullOrEmpty(indexInfo.DomainNameTag))
                {
                    command.CommandText = "select "
                        + Name("priref") + " from " + Name(linkedDatabaseInfo.BaseName + "_" + indexInfo.IndexName) 
                        + " where "
                        + Name(TermParameter) + " = " + Param(TermParameter)
                        + " and "
                        + Name(DomainParameter) + " = " + Param(DomainParameter);
                    command.Parameters.Add(Parameter(TermParameter, value));
                    command.Parameters.Add(Parameter(DomainParameter, domain));
                }
                else
                {
                    command.CommandText = "select "
                        + Name("priref") + " from " + Name(linkedDatabaseInfo.BaseName + "_" + indexInfo.IndexName) 
                        + " where "
                        + Name(TermParameter) + " = " + Param(TermParameter);
                    command.Parameters.Add(Parameter(TermParameter, value));
                }

                using(IDataReader reader = command.ExecuteReader())
                {
                    while(reader.Read())
                    {
                        priref = reader.GetValue(reader.GetOrdinal("priref"));
                        if (priref != null)
                        {
                            var result = Convert.ToInt32(priref);
                            // Duplicates are skipped, so each priref is returned only once.
                            if (!hits.Contains(result))
                                hits.Add(result);
                        }
                    }
                }
                // priref is still null only when the first query returned no rows. For a domain
                // index the lookup is then retried in the empty domain, and if that also finds
                // nothing, ForceLinkedRecord is asked for a priref, which is added when one comes
                // back.
                if (priref == null && !string.IsNullOrEmpty(indexInfo.DomainNameTag))
                {
                    command.Parameters.Clear();
                    command.CommandText = "select priref from " + Name(linkedDatabaseInfo.BaseName + "_" + indexInfo.IndexName) 
                        + " where "
                        + Name(TermParameter) + " = " + Param(TermParameter)
                        + " and "
                        + Name(DomainParameter) + " = " + Param(DomainParameter);
                    command.Parameters.Add(Parameter(TermParameter, value));
                    command.Parameters.Add(Parameter(DomainParameter, string.Empty));
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            priref = reader.GetValue(reader.GetOrdinal("priref"));
                            if (priref != null)
                            {
                                var result = Convert.ToInt32(priref);
                                if (!hits.Contains(result))
                                    hits.Add(result);
                            }
                        }
                    }
                    if (hits.Count == 0)
                    {
                        priref = ForceLinkedRecord(databaseInfo, linkedDatabaseInfo, indexInfo, value, domain, fix);
                        if (priref != null)
                        {
                            var result = Convert.ToInt32(priref);
                            if (!hits.Contains(result))
                                hits.Add(result);
                        }
                    }
                    // Domain checking follows only this fallback path, never a direct hit in the
                    // requested domain.
                    shouldInspectDomains = true;
                }

                if (priref != null && shouldInspectDomains)
                {
                    // The last priref read or forced gets the requested domain if it lacks it. For
                    // example, value Smith in domain author finds nothing, the empty-domain lookup
                    // finds record 42, hits becomes [42], and CheckDomain adds author to record
                    // 42, saving it only when fix is set.
                    CheckDomain(linkedDatabaseInfo, indexInfo, Convert.ToInt32(priref), domain , fix);                     
                }
            }
            return hits;
        }


        /// <summary>
        /// Check if a specific record in a linked database (priref) exists. This method is used to find out whether we can create a link to that record without
        /// making the link unusable because the priref parameter is set to a record that does not exists. 
        /// </summary>
        /// <param name="priref">The priref to check.</param>
        /// <param name="linkedDatabaseInfo">The linked database info.</param>
        protected virtual bool CheckLref(int priref, IPelnemexDatabaseInfo linkedDatabaseInfo)
        {
            using (var command = CreateTransactionalCommand())
            {
                command.CommandText = "select "
                                      + Sql.Count("*")
                                      + " from "
                                      + Name(linkedDatabaseInfo.BaseName)
                                      + " where "
                                      + Name("priref")
                                      + " = "
                                      + Param(PrirefParameter);
                command.Parameters.Add(Parameter(PrirefParameter, priref));

                // Returns true only when exactly one row in the linked database has this priref.
                // No row gives false.
                var result = Convert.ToInt32(command.ExecuteScalar());
                return result == 1;
            }
        }
        #endregion
    }
}
