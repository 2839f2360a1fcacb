/*
 * Creates, inspects, drops and re-indexes the SQL tables a Pelnemex database works on. These are
 * the per-database data table with its record access and pointer file tables, one index table per
 * index, and shared tables for record locks, auto numbering, the word list and full text.
 * Existence checks run count queries against the engine's metadata tables with upper-cased names,
 * and several create methods call them first so they can run against a schema that already exists.
 * Each table-creating method is paired with a companion that builds that table's SQL indexes. The
 * rebuild methods call those same companions after DropSqlIndexes has removed every
 * non-primary-key index, so the create and rebuild paths produce the same indexes.
 * GenerateSqlStatement turns a search tree into one SQL statement, which it can wrap as an insert
 * into a temporary hit list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Query;
using Pelnemex.Record;
using Pelnemex.Xml;

namespace Pelnemex.Database
{
    public abstract partial class DatabaseEngine : DatabaseEngineBase, IDatabaseEngine, IDisposable
    {
        #region Workaround methods for mssql deadlock bug 687103

        /// <summary>
        /// Returns 1 when the remote index table holds at least one term that passes the comparison
        /// against the key and joins to a row of this index table, and 0 otherwise. A null key
        /// gives 0 without querying. The join matches this table's term column to the remote
        /// table's priref, so only remote rows that this index points at are counted.
        /// </summary>
        private int RemoteScanPossible(IIndexInfo indexInfo, IIndexInfo remoteIndexInfo, string key, string language, string domain, char direction, PelnemexSqlStatement pelnemexSqlStatement)
        {
            var retVal = 0;
            if (key != null)
            {
                var searchString = new StringBuilder();
                var tableName = Name(indexInfo.TableName);
                var remoteTableName = Name(remoteIndexInfo.TableName);
                // Both format slots receive the remote table name, giving a count of remote terms
                // read from the remote table.
                searchString.Append(string.Format("select count ({0}.term) from {1}", remoteTableName, remoteTableName));
                searchString.Append(string.Format(" inner join {0} on {1}.priref = {2}.term", tableName, remoteTableName, tableName));
                // The direction character is written verbatim as the SQL comparison operator, so
                // '>' yields "remote.term > term-parameter"; the caller must pass a character that
                // is a valid operator on its own.
                searchString.Append(string.Format(" and {0}.term {1} {2}", remoteTableName, direction, Param(DatabaseEngineBase.TermParameter)));
                AddLanguage(searchString, remoteIndexInfo.TableName, language);
                // The domain condition is only added for a non-empty domain; CountHits later binds
                // the domain value through SetParameters.
                if (!string.IsNullOrEmpty(domain))
                {
                    searchString.Append(string.Format(" and {0}.domain = {1}", remoteTableName, Param(DatabaseEngineBase.DomainParameter)));
                }
                // Restricts the counted rows to the dataset limits on this index's priref column,
                // with the remote index info passed along.
                AddDatasetLimits(indexInfo.DatabaseInfo, searchString, indexInfo, "priref", string.Empty, remoteIndexInfo);
                // Only whether any row matched is kept, so a count of 7 and a count of 1 both
                // become 1.
                retVal = CountHits(searchString, key, language, domain, pelnemexSqlStatement) > 0 ? 1 : 0;
            }
            return retVal;
        }

        /// <summary>
        /// Free-text variant of the remote check: returns 1 if any wordlist entry passing the
        /// comparison against the key has its wordnumber used as a term in this index table, else
        /// 0; a null key gives 0.
        /// </summary>
        private int FreeTextScanPossible(IIndexInfo indexInfo, string key, string language, char direction, PelnemexSqlStatement pelnemexSqlStatement)
        {
            var retVal = 0;
            if (key != null)
            {
                var searchString = new StringBuilder();
                // The index table name fills both {0} slots, once as the join target and once to
                // qualify its term column.
                searchString.AppendFormat("select count (wordlist.term) from wordlist inner join {0} on {0}.term = wordlist.wordnumber and wordlist.term {1} {2}", Name(indexInfo.TableName), direction, Param(DatabaseEngineBase.TermParameter));
                AddLanguage(searchString, "wordlist", language);
                AddDatasetLimits(indexInfo.DatabaseInfo, searchString, indexInfo, "priref", string.Empty, null);
                // Null is passed for the domain because this query has no domain condition.
                retVal = CountHits(searchString, key, language, null, pelnemexSqlStatement) > 0 ? 1 : 0;
            }
            return retVal;
        }

        /// <summary>
        /// Runs the assembled count query and returns the scalar as an int. A DBNull result becomes
        /// 0, and a count of 3 comes back as 3.
        /// </summary>
        private int CountHits(StringBuilder searchString, string key, string language, string domain, PelnemexSqlStatement pelnemexSqlStatement)
        {
            using (var adlibdbcommand = CreateTransactionalCommand())
            {
                adlibdbcommand.CommandText = searchString.ToString();
                // Every parameter the statement's ParameterList holds is bound first, so
                // placeholders that statement generation registered get values.
                foreach (var parameter in pelnemexSqlStatement.ParameterList)
                {
                    adlibdbcommand.Parameters.Add(Parameter(parameter.Key, parameter.Value));
                }
                // SetParameters then applies the key, language and domain, and it receives the
                // same parameter list.
                SetParameters(adlibdbcommand, key, language, domain, pelnemexSqlStatement.ParameterList);
                var totalHitsObject = adlibdbcommand.ExecuteScalar();
                return totalHitsObject == DBNull.Value ? 0 : Convert.ToInt32(totalHitsObject);
            }
        }

        private void GetNarrowers(IPelnemexDatabaseInfo remoteDatabaseInfo, ScanKeyList keyList)
        {
            foreach (var scanKey in keyList)
            {
            }
        }
        #endregion

        #region DatasetInfo & IndexInfo methods

        /// <summary>
        /// Builds a priref range clause for the index table, or an empty string when either
        /// argument is null. For example, limits 1 and 5000 give " and T.priref &gt;= 1 and
        /// T.priref &lt;= 5000", with T being Name(TableName).
        /// </summary>
        internal string Limits(IIndexInfo indexInfo, IDatasetInfo datasetInfo)
        {
            string tableName;
            if (indexInfo == null || datasetInfo == null)
            {
                return string.Empty;
            }
            tableName = Name(indexInfo.TableName);
            return string.Format(" and {0}.priref >= {1} and {2}.priref <= {3}", tableName, datasetInfo.LowerLimit, tableName, datasetInfo.UpperLimit);
        }
        #endregion

        #region Database Utility Methods

        /// <summary>
        /// TableExists
        /// </summary>
        public bool TableExists(string tableName)
        {
            // Looks the name up in the engine's tables metadata table; Exists upper-cases it
            // first.
            return Exists(TablesMetaDataTable, "table_name", tableName);
        }

        private bool IndexExists(string indexName)
        {
            return Exists(IndexesMetaDataTable, "name", indexName);
        }

        private bool ViewExists(string viewName)
        {
            return Exists(ViewsMetaDataTable, "table_name", viewName);
        }

        /// <summary>
        /// Counts rows in a metadata table whose given column equals the value, and reports whether
        /// there is at least one. The value is upper-cased before binding so it matches upper-case
        /// names in the metadata; a null value throws from ToUpperInvariant.
        /// </summary>
        private bool Exists(string table, string column, string value)
        {
            using (var command = CreateTransactionalCommand())
            {
                command.CommandText = string.Format("select count(*) from {0} where {1} = {2}", table, Name(column), Param("p"));
                command.Parameters.Add(Parameter("p", value.ToUpperInvariant()));
                var result = command.ExecuteScalar();
                // A null scalar is treated as "not found" rather than converted.
                return result != null && Convert.ToInt32(result) > 0;
            }
        }

        /// <summary>
        /// ColumnExists
        /// </summary>
        public bool ColumnExists(string tableName, string columnName)
        {
            // Same count approach as Exists, matching both the upper-cased table name and the
            // upper-cased column name in the columns metadata table.
            using (var command = CreateTransactionalCommand())
            {
                command.CommandText = string.Format("select count(*) from {0} where {1} = {2} and {3} = {4}", ColumnsMetaDataTable, Name("table_name"), Param(TableNameParameter), Name("column_name"), Param(ColumnNameParameter));
                command.Parameters.Add(Parameter(TableNameParameter, tableName.ToUpperInvariant()));
                command.Parameters.Add(Parameter(ColumnNameParameter, columnName.ToUpperInvariant()));
                var result = command.ExecuteScalar();
                return result != null && Convert.ToInt32(result) > 0;
            }
        }
        #endregion

        #region Database Creation, Drop & Rebuild Utility Methods

        /// <summary>
        /// Drops every SQL index on the table except primary-key indexes; a table that does not
        /// exist is left alone.
        /// </summary>
        private void DropSqlIndexes(string tableName)
        {
            if (!TableExists(tableName))
            {
                return;
            }
            using (var command = CreateTransactionalCommand())
            {
                // The parameter is bound to Name(tableName) and resolved with OBJECT_ID, so only
                // index rows belonging to that table are read.
                command.CommandText = string.Format("select {0}, {1} from {2} where object_id = OBJECT_ID({3})", "name", "is_primary_key", IndexesMetaDataTable, Param("p"));
                command.Parameters.Add(Parameter("p", Name(tableName)));
                var names = new List<string>();
                // Names are collected while the reader is open and dropped only after it is
                // disposed, because ADO.NET refuses to run another command on a connection whose
                // reader is still open unless multiple active result sets are enabled.
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var primaryKey = reader.GetValue(reader.GetOrdinal("is_primary_key"));
                        // Primary-key indexes are skipped so the table keeps its primary key.
                        if (primaryKey == null || !(bool)primaryKey)
                        {
                            var nameObject = reader.GetValue(reader.GetOrdinal("name"));
                            if (nameObject is string)
                            {
                                names.Add((string)nameObject);
                            }
                        }
                    }
                }
                // Each drop goes through DropIndex, which checks IndexExists again before issuing
                // the statement.
                names.ForEach(name => DropIndex(name, tableName));
            }
        }

        /// <summary>
        /// Drops the column if it exists. It returns 0 when the column is absent and otherwise
        /// whatever ExecuteNonQuery reports for the alter.
        /// </summary>
        private int DropColumn(string tableName, string columnName)
        {
            if (!ColumnExists(tableName, columnName))
            {
                return 0;
            }
            using (var command = CreateTransactionalCommand())
            {
                command.CommandText = string.Format("alter table {0} drop column {1}", Name(tableName), Name(columnName));
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Drops the table without first checking that it exists. A null name throws
        /// DatabaseEngineNullException, and any failure during the drop is rethrown as
        /// DropTableException carrying the table name and only the original message.
        /// </summary>
        private void DropTable(string tableName)
        {
            if (tableName == null)
            {
                throw new DatabaseEngineNullException();
            }
            try
            {
                using (var command = CreateTransactionalCommand())
                {
                    command.CommandText = string.Format("drop table {0}", Name(tableName));
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                throw new DropTableException(tableName, exception.Message);
            }
        }

        /// <summary>
        /// Lists all tables of the database.
        /// </summary>
        public List<string> ListTables()
        {
            // Returns every name listed in information_schema.tables, which on SQL Server includes
            // views as well as base tables.
            var tableList = new List<string>();
            using (var command = CreateTransactionalCommand())
            {
                command.CommandText = "select[table_name] from information_schema.tables";
                using (var dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // The first column is cast straight to string, so each row is expected to
                        // have a non-null name.
                        tableList.Add((string)dataReader[0]);
                    }
                }
            }
            return tableList;
        }

        /// <summary>
        /// Creates the per-database data table and then, in order, its indexes, the record access
        /// table and the pointer file tables; the last two check for existence themselves, but the
        /// data table itself does not.
        /// </summary>
        private void CreateDataTable(IPelnemexDatabaseInfo databaseInfo)
        {
            using (var command = CreateTransactionalCommand())
            {
                // The column type strings are appended directly after each column name, so for the
                // DDL to parse they must begin with a space.
                ExecuteCommand(command, "create " + " table " + Name(databaseInfo.BaseName) + " (priref int primary key, creation" + DateTimeColumnType + " not null, modification" + DateTimeColumnType + " not null, indexed" + DateTimeColumnType + ", owner" + Nvarchar(32) + ", data" + XmlColumnType + " not null)");
            }
            CreateDataTableIndexes(databaseInfo);
            CreateRecordAccessTable(databaseInfo);
            CreatePointerFileTables(databaseInfo.BaseName);
        }

        /// <summary>
        /// CreateDataTableIndexes
        /// </summary>
        public void CreateDataTableIndexes(IPelnemexDatabaseInfo databaseInfo)
        {
            // For base name "books" this creates index "books_indexed_index" on books (indexed).
            var indexName = databaseInfo.BaseName + "_indexed_index";
            var tableName = databaseInfo.BaseName;
            ExecuteNonQuery("create " + " index " + Name(indexName) + " on " + Name(tableName) + " (indexed)");
        }

        private void Create64TermIndexTable(IIndexInfo indexInfo)
        {
            // Word indexes are capped at a key size of 100, so a Word index configured with 250
            // gets 100 while a Text index keeps 250. The cap is written back into indexInfo, so
            // later readers of LogicalKeySize see the reduced value.
            if (indexInfo.LogicalKeyType == IndexType.Word && indexInfo.LogicalKeySize > 100)
            {
                indexInfo.LogicalKeySize = 100;
            }
            // Term and display term share the logical key size and collation; priref is a number
            // column and all three are not null.
            var command = "create " + " table " + Name(indexInfo.TableName) + " (" + Name(TermParameter) + Nvarchar(indexInfo.LogicalKeySize) + Collate + " not null, " + Name(DisplayTermParameter) + Nvarchar(indexInfo.LogicalKeySize) + Collate + " not null, " + Number("priref") + " not null";
            if (indexInfo.HasDomain)
            {
                // The domain column exists only when HasDomain is set.
                // Create64TermIndexTableIndexes adds the domain index under the same condition, so
                // the two must stay in step.
                command += ", " + Name(DomainParameter) + Nvarchar(32) + Collate;
            }
            // Stripped term, the two dmp columns and language are nullable and close the column
            // list.
            command += ", " + Name(StrippedTermParameter) + Nvarchar(indexInfo.LogicalKeySize) + Collate + ", " + Name("dmp_primary") + Nvarchar(4) + Collate + ", " + Name("dmp_secondary") + Nvarchar(4) + Collate + ", " + Name(LanguageParameter) + Nvarchar(15) + Collate + ")";
            ExecuteNonQuery(command);
            // The SQL indexes are built right after the table so the table is never left unindexed
            // by this path.
            Create64TermIndexTableIndexes(indexInfo);
        }

        private void Create64TermIndexTableIndexes(IIndexInfo indexInfo)
        {
            // Clustered index on term; whether it is unique depends on what Unique returns for
            // this index.
            ExecuteNonQuery("create " + Unique(indexInfo) + Clustered + " index " + Name(indexInfo.TableName + "_index") + " on " + Name(indexInfo.TableName) + " (term)");
            // Secondary index on priref, so rows can be found by record as well as by term.
            ExecuteNonQuery("create  index " + Name(indexInfo.TableName + "_index_priref") + " on " + Name(indexInfo.TableName) + " (priref)");
            if (indexInfo.HasDomain)
            {
                // The domain index is only built when HasDomain is set, mirroring the optional
                // domain column.
                ExecuteNonQuery("create  index " + Name(indexInfo.TableName + "_index_domain") + " on " + Name(indexInfo.TableName) + " (domain)");
            }
        }

        /// <summary>
        /// Drops the named index from the table only when IndexExists finds it, so repeated drops
        /// do nothing.
        /// </summary>
        private void DropIndex(string indexName, string tableName)
        {
            if (IndexExists(indexName))
            {
                ExecuteNonQuery(string.Format("drop index {0} on {1}", Name(indexName), Name(tableName)));
            }
        }

        /// <summary>
        /// Integer index table with numeric term and priref columns, both not null.
        /// </summary>
        private void Create64IntegerIndexTable(IIndexInfo indexInfo)
        {
            ExecuteNonQuery("create " + " table " + Name(indexInfo.TableName) + " (" + Number(TermParameter) + " not null, " + Number("priref") + " not null)");
            Create64IntegerIndexTableIndexes(indexInfo);
        }

        private void Create64IntegerIndexTableIndexes(IIndexInfo indexInfo)
        {
            // The term index gets the Unique and Clustered modifiers; the priref index gets
            // neither.
            ExecuteNonQuery("create " + Unique(indexInfo) + Clustered + " index " + Name(indexInfo.TableName + "_index") + " on " + Name(indexInfo.TableName) + " (" + Name(TermParameter) + ")");
            ExecuteNonQuery("create " + " index " + Name(indexInfo.TableName + "_index_priref") + " on " + Name(indexInfo.TableName) + " (" + Name("priref") + ")");
        }

        private void Create64DateIndexTable(IIndexInfo indexInfo)
        {
            // Date index table: a numeric term plus a display term sized by LogicalKeySize, and
            // priref.
            ExecuteNonQuery("create " + " table " + Name(indexInfo.TableName) + " (" + Number(TermParameter) + " not null, " + Name(DisplayTermParameter) + Nvarchar(indexInfo.LogicalKeySize) + " not null, " + Number("priref") + " not null)");
            Create64DateIndexTableIndexes(indexInfo);
        }

        private void Create64DateIndexTableIndexes(IIndexInfo indexInfo)
        {
            ExecuteNonQuery("create " + Unique(indexInfo) + Clustered + " index " + Name(indexInfo.TableName + "_index") + " on " + Name(indexInfo.TableName) + " (term)");
            ExecuteNonQuery("create " + " index " + Name(indexInfo.TableName + "_index_priref") + " on " + Name(indexInfo.TableName) + " (priref)");
        }

        /// <summary>
        /// Approximate date table: the term is decimal(38,4) and the display term has a fixed size
        /// of 16, independent of LogicalKeySize.
        /// </summary>
        private void Create64IsoDateIndexTable(IIndexInfo indexInfo)
        {
            ExecuteNonQuery("create " + " table " + Name(indexInfo.TableName) + " (" + DecimalNumber(TermParameter, 38, 4) + " not null, " + Name(DisplayTermParameter) + Nvarchar(16) + " not null, " + Number("priref") + " not null)");
            Create64IsoDateIndexTableIndexes(indexInfo);
        }

        private void Create64IsoDateIndexTableIndexes(IIndexInfo indexInfo)
        {
            ExecuteNonQuery("create " + Unique(indexInfo) + Clustered + " index " + Name(indexInfo.TableName + "_index") + " on " + Name(indexInfo.TableName) + " (" + Name(TermParameter) + ")");
            ExecuteNonQuery("create  index " + Name(indexInfo.TableName + "_index_priref") + " on " + Name(indexInfo.TableName) + " (" + Name("priref") + ")");
        }

        /// <summary>
        /// CreateFreeTextIndex
        /// </summary>
        protected void Create64FreeTextIndexTable(IIndexInfo indexInfo)
        {
            // Free-text index table with numeric term and priref columns, like the integer table.
            ExecuteNonQuery("create " + " table " + Name(indexInfo.TableName) + " (" + Number(TermParameter) + " not null, " + Number("priref") + " not null)");
            Create64FreeTextIndexTableIndexes(indexInfo);
        }

        /// <summary>
        /// Create64FreeTextIndexTableIndexes
        /// </summary>
        public void Create64FreeTextIndexTableIndexes(IIndexInfo indexInfo)
        {
            // Unlike the other term indexes this one has no Unique prefix, so duplicate term
            // values are allowed.
            ExecuteNonQuery("create " + Clustered + " index " + Name(indexInfo.TableName + "_index") + " on " + Name(indexInfo.TableName) + " (term)");
            ExecuteNonQuery("create " + " index " + Name(indexInfo.TableName + "_index_priref") + " on " + Name(indexInfo.TableName) + " (priref)");
        }

        /// <summary>
        /// Creates the record access table.
        /// </summary>
        public void CreateRecordAccessTable(IPelnemexDatabaseInfo databaseInfo)
        {
            // A null database info raises NullReferenceException explicitly, before BaseName is
            // read.
            if (databaseInfo == null)
            {
                throw new NullReferenceException();
            }

            var tableName = databaseInfo.BaseName + "_record_access";
            // Creation and indexing happen only when "<base>_record_access" is missing, so calling
            // this again does nothing.
            if (!TableExists(tableName))
            {
                // Holds priref, role and rights rows.
                ExecuteNonQuery("create " + " table " + Name(tableName) + " (priref int, " + Name(RoleParameter) + Nvarchar(100) + Collate + ", rights int)");
                CreateRecordAccessTableIndexes(databaseInfo);
            }
        }

        /// <summary>
        /// CreateRecordAccessTableIndexes
        /// </summary>
        public void CreateRecordAccessTableIndexes(IPelnemexDatabaseInfo databaseInfo)
        {
            var indexName = databaseInfo.BaseName + "_access_index";
            var tableName = databaseInfo.BaseName + "_record_access";
            // The priref index is clustered only when the data source type is SqlServerStorage.
            ExecuteNonQuery("create " + (databaseInfo.DataSourceType == DataSourceType.SqlServerStorage ? " clustered " : string.Empty) + " index " + Name(indexName) + " on " + Name(tableName) + " (" + Name("priref") + ")");
        }


        /// <summary>
        /// Removes the non-primary-key indexes of the record access table, ahead of
        /// CreateRecordAccessTableIndexes in a rebuild.
        /// </summary>
        private void DropRecordAccessTableIndexes(IPelnemexDatabaseInfo databaseInfo)
        {
            DropSqlIndexes(databaseInfo.BaseName + "_record_access");
        }


        /// <summary>
        /// Creates the lock table.
        /// </summary>
        public void CreateLockTable()
        {
            // Creates the shared recordlocks table without an existence check, so it fails if the
            // table is already there.
            var command = "create table recordlocks " + string.Format("(database_name {0} not null, priref int not null, id {1} not null, lockTime datetime not null, info {2})", Nvarchar(32), Nvarchar(64), Nvarchar(100));
            ExecuteNonQuery(command);
            CreateLockTableIndexes();
        }

        /// <summary>
        /// DropLockTable
        /// </summary>
        public void DropLockTable()
        {
            // Drops recordlocks with no existence check.
            ExecuteNonQuery("drop table recordlocks");
        }

        private void CreateLockTableIndexes()
        {
            // The unique clustered index on (database_name, priref) allows at most one lock row
            // per record per database, so a second insert for the same record fails.
            ExecuteNonQuery("create unique clustered index recordlocks_index on recordlocks (database_name, priref)");
        }

        private void DropLockTableIndexes()
        {
            DropSqlIndexes("recordlocks");
        }

        /// <summary>
        /// AddLockInfoColumn
        /// </summary>
        public void AddLockInfoColumn()
        {
            // Adds the info column only when recordlocks exists and lacks it, matching the column
            // by LockInfoParameter.
            if (TableExists("recordlocks") && !ColumnExists("recordlocks", LockInfoParameter))
            {
                using (var command = CreateCommand())
                {
                    // Any exception from the alter is caught and discarded, so the method returns
                    // normally either way.
                    try
                    {
                        command.CommandText = "alter table recordlocks add info nvarchar (100)";
                        command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }


        /// <summary>
        /// Creates pointer table and pointer hit list table with indexes.
        /// </summary>
        public void CreatePointerFileTables(string baseName)
        {
            // If the main pointer file table exists, the method returns early and does not create
            // or check the hit list, access or email tables.
            if (TableExists(PointerFileTableName(baseName)))
            {
                return;
            }
            ExecuteNonQuery("create " + " table " + Name(PointerFileTableName(baseName)) + " (pfnumber int primary key not null, owner" + LongTextColumnType + ", title" + LongTextColumnType + ", selectionstatement" + LongTextColumnType + ", sortstatement" + LongTextColumnType + ", printstatement" + LongTextColumnType + ", hitcount int, modification" + DateTimeColumnType + ", creation" + DateTimeColumnType + ", lastrun" + DateTimeColumnType + ", expires" + DateTimeColumnType + ", caption" + LongTextColumnType + ", facsname" + LongTextColumnType + ", frequency" + LongTextColumnType + ", language int, prunemode int, deliverymethod int, mailformat int, suspended int, limit int, printerdestination" + LongTextColumnType + ", subject" + LongTextColumnType + ", pfcomment" + LongTextColumnType + ", randomizestatement" + LongTextColumnType + ", outputformat" + LongTextColumnType + ")");
            // The hit list table gets the metadata column only when SqlStructureVersion is V3 or
            // later; AddMetaDataColumn can add it afterwards.
            ExecuteNonQuery("create " + " table " + Name(PointerFileHitListTableName(baseName)) + " (pfnumber int not null, priref int not null" + (SqlStructureVersion >= SqlStructureVersionEnum.V3 ? ", metadata" + PointerFileMetaDataColumnType : string.Empty) + ")");
            // Each table's indexes are created right after that table, before the next table is
            // made.
            CreatePointerFileHitListTableIndexes(baseName);
            ExecuteNonQuery("create " + " table " + Name(PointerFileAccessTableName(baseName)) + " (pfnumber int not null, role" + Nvarchar(64) + Collate + ", rights int not null)");
            CreatePointerFileAccessTableIndexes(baseName);
            ExecuteNonQuery("create " + " table " + Name(PointerFileEmailTableName(baseName)) + " (pfnumber int not null, email" + Nvarchar(64) + Collate + ")");
            CreatePointerFileEmailTableIndexes(baseName);
        }

        /// <summary>
        /// Non-clustered pfnumber index on the email table, named from the base name.
        /// </summary>
        private void CreatePointerFileEmailTableIndexes(string baseName)
        {
            ExecuteNonQuery("create " + " index " + Name(baseName + "pointerfileemailindex") + " on " + Name(PointerFileEmailTableName(baseName)) + " (pfnumber)");
        }

        /// <summary>
        /// Clustered index on pfnumber plus a secondary index on role.
        /// </summary>
        private void CreatePointerFileAccessTableIndexes(string baseName)
        {
            ExecuteNonQuery("create " + Clustered + " index " + Name(baseName + "pfaccessindex") + " on " + Name(PointerFileAccessTableName(baseName)) + " (pfnumber)");
            ExecuteNonQuery("create " + " index " + Name(baseName + "pfaccessroleindex") + " on " + Name(PointerFileAccessTableName(baseName)) + " (role)");
        }

        /// <summary>
        /// Clustered index on pfnumber and a secondary index on priref.
        /// </summary>
        private void CreatePointerFileHitListTableIndexes(string baseName)
        {
            ExecuteNonQuery("create " + Clustered + " index " + Name(baseName + "pointerFileIndex") + " on " + Name(PointerFileHitListTableName(baseName)) + " (pfnumber)");
            ExecuteNonQuery("create " + " index " + Name(baseName + "pointerfilePrirefIndex") + " on " + Name(PointerFileHitListTableName(baseName)) + " (priref)");
        }

        /// <summary>
        /// Recreates the indexes of the three pointer file side tables with the same companions
        /// CreatePointerFileTables uses; the main pointer file table has only its primary key.
        /// </summary>
        private void CreatePointerFileIndexes(string baseName)
        {
            CreatePointerFileHitListTableIndexes(baseName);
            CreatePointerFileAccessTableIndexes(baseName);
            CreatePointerFileEmailTableIndexes(baseName);
        }

        /// <summary>
        /// Drops the non-primary-key indexes of the same three side tables.
        /// </summary>
        private void DropPointerFileIndexes(string baseName)
        {
            DropSqlIndexes(PointerFileHitListTableName(baseName));
            DropSqlIndexes(PointerFileAccessTableName(baseName));
            DropSqlIndexes(PointerFileEmailTableName(baseName));
        }

        /// <summary>
        /// Sets the text on the given command and executes it, leaving disposal to the caller.
        /// </summary>
        private void ExecuteCommand(IDbCommand command, string commandText)
        {
            command.CommandText = commandText;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// AddPointerFileCreationColumn
        /// </summary>
        public void AddPointerFileCreationColumn(string baseName)
        {
            // Adds the creation column to the pointer file table only when it is missing, so
            // repeated calls are no-ops.
            var tableName = PointerFileTableName(baseName);
            if (!ColumnExists(tableName, CreationParameter))
            {
                using (var command = CreateCommand())
                {
                    command.CommandText = string.Format("alter table {0} add creation {1}", Name (tableName), DateTimeColumnType);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// AddMetaDataColumn
        /// </summary>
        public void AddMetaDataColumn(string baseName)
        {
            // Adds the metadata column to the hit list table only when it is missing, using the
            // same column type as CreatePointerFileTables.
            var tableName = PointerFileHitListTableName(baseName);
            if (!ColumnExists(tableName, MetaDataParameter))
            {
                using (var command = CreateCommand())
                {
                    command.CommandText = string.Format("alter table {0} add metadata {1}", Name(tableName), PointerFileMetaDataColumnType);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates an AutoCounter table and indexes.
        /// </summary>
        public void CreateCountersTable()
        {
            // The table is created only if missing, with one bigint counter per database name and
            // two-character tag.
            if (!TableExists("auto_numbering"))
            {
                ExecuteNonQuery("create " + " table " + Name("auto_numbering") + " (database_name" + Nvarchar(32) + Collate + " not null, tag char (2)" + Collate + " not null, counter" + BigInt() + " not null)");
            }
            // Indexing is attempted even when the table already existed;
            // CreateCountersTableIndexes skips an index that is already present.
            CreateCountersTableIndexes();
        }

        private void CreateCountersTableIndexes()
        {
            if (!IndexExists("auto_numbering_index"))
            {
                // The unique clustered index on (database_name, tag) keeps a single counter row
                // per tag per database.
                ExecuteNonQuery("create " + " unique " + Clustered + " index " + Name("auto_numbering_index") + " on auto_numbering (database_name, tag)");
            }
        }

        private void DropCountersTableIndexes()
        {
            DropSqlIndexes("auto_numbering");
        }

        /// <summary>
        /// Create64WordList
        /// </summary>
        public void Create64WordList()
        {
            var tableName = "wordlist";

            if (!TableExists(tableName))
            {
                ExecuteNonQuery("create " + " table " + Name(tableName) + " (" + Name(TermParameter) + Nvarchar(32) + Collate + " not null, " + Name(DisplayTermParameter) + Nvarchar(32) + Collate + " not null, " + Name(StrippedTermParameter) + Nvarchar(32) + Collate + ", " + Name(LanguageParameter) + Nvarchar(15) + Collate + ", " + Name("dmp_primary") + Nvarchar(4) + Collate + ", " + Name("dmp_secondary") + Nvarchar(4) + Collate + ", wordnumber int not null)");
                // The indexes are only created together with a new table; an existing wordlist is
                // left untouched.
                Create64WordListIndexes();
            }
        }

        private void Create64WordListIndexes()
        {
            // The clustered index is built over NlsSort(term), as the engine defines it, with a
            // second index on wordnumber.
            ExecuteNonQuery("create " + Clustered + " index " + Name("wordlistindex") + " on " + Name("wordlist") + " (" + NlsSort(TermParameter) + ")");
            ExecuteNonQuery("create " + " index " + Name("wordlistnumberindex") + " on " + Name("wordlist") + " (wordnumber)");
        }

        private void DropWordListIndexes()
        {
            // Drops the non-primary-key indexes on the shared wordlist table, as part of the first
            // database's rebuild.
            DropSqlIndexes("wordlist");
        }

        /// <summary>
        /// CreateFreeTextTable
        /// </summary>
        public void CreateFreeTextTable()
        {
            // An existing full_text_index table is dropped first, so every call discards all its
            // rows and recreates the table empty.
            if (TableExists("full_text_index"))
            {
                DropTable("full_text_index");
            }
            using (var command = CreateCommand())
            {
                command.CommandText = "create " + " table " + Name("full_text_index") + " (baseName" + Nvarchar(8) + Collate + " not null, term int not null, priref int not null, tag" + Nvarchar(2) + Collate + ", occ int, lang" + Nvarchar(5) + Collate + ", pos int)";
                command.ExecuteNonQuery();

                // The same command object is reused for the index. The index is clustered only
                // when this engine is the MsSqlDatabaseEngine.
                command.CommandText = "create " + ((this is Pelnemex.Database.MsSqlServer.MsSqlDatabaseEngine) ? " clustered " : string.Empty) + " index " + Name("full_text_index_index") + " on " + Name("full_text_index") + " (baseName, tag)";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// CreateFullTextIndex
        /// </summary>
        public void CreateFullTextIndex(IPelnemexDatabaseInfo databaseInfo)
        {
            // The view name is upper-cased before the check, and an existing "<base>_fulltext"
            // view stops the method.
            if (ViewExists((databaseInfo.BaseName + "_fulltext").ToUpperInvariant()))
            {
                return;
            }
            using (var command = CreateTransactionalCommand())
            {
                // The view gives distinct (term, priref) pairs from full_text_index for this base
                // name. The name is inlined as a literal with single quotes doubled, so it stays
                // one string.
                command.CommandText = "create " + " view " + Name(databaseInfo.BaseName + "_fulltext") + " as select distinct " + Name(TermParameter) + ", " + Name("priref") + " from " + Name("full_text_index") + " where baseName = N'" + databaseInfo.BaseName.Replace("'", "''") + "'";
                command.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Adds the 'indexed' column and its index to the data table if the column is missing.
        /// </summary>
        public void CreateIndexedColumn(IPelnemexDatabaseInfo databaseInfo)
        {
            var tableName = databaseInfo.BaseName;

            // The column and its index are added together, and only when the column is missing.
            if (!ColumnExists(tableName, "indexed"))
            {
                using (var command = CreateTransactionalCommand())
                {
                    command.CommandText = string.Format("alter table {0} add {1} {2}", Name (tableName), Name ("indexed"), DateTimeColumnType);
                    command.ExecuteNonQuery();
                    // The index name is built from Name(tableName) followed by "_indexed_index".
                    command.CommandText = string.Format("create index {0}_indexed_index on {1} (indexed)", Name (tableName), Name (tableName));
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Rebuild Indexes Methods

        /// <summary>
        /// Rebuilds one index.
        /// </summary>
        /// <param name="indexInfo">The IndexInfo object for the index to rebuild</param>
        public void RebuildIndex(IIndexInfo indexInfo)
        {
            // Word list and primary indexes are skipped entirely.
            if (indexInfo.IsWordList || indexInfo.IsPrimaryIndex)
            {
                return;
            }
            try
            {
                // The drop and recreate run in one transaction, so a failure rolls back to the
                // indexes that were there before.
                BeginTransaction();
                OnMessage("Dropping sql indexes for table '" + indexInfo.TableName + "'");
                DropSqlIndexes(indexInfo.TableName);
                OnMessage("Creating sql indexes for table '" + indexInfo.TableName + "'");
                // The SQL indexes for the tables are recreated to reflect the current state of the database
                switch (indexInfo.LogicalKeyType)
                {
                    case IndexType.Text:
                    case IndexType.Word:
                    case IndexType.WordGroup:
                        Create64TermIndexTableIndexes(indexInfo);
                        break;
                    case IndexType.Integer:
                        Create64IntegerIndexTableIndexes(indexInfo);
                        break;
                    case IndexType.IsoDate:
                        Create64DateIndexTableIndexes(indexInfo);
                        break;
                    case IndexType.ApproximateIsoDate:
                        Create64IsoDateIndexTableIndexes(indexInfo);
                        break;
                    case IndexType.FreeText:
                        Create64FreeTextIndexTableIndexes(indexInfo);
                        break;
                    // Pointersystem and File indexes get no SQL indexes here, and neither does any
                    // type not listed.
                    case IndexType.Pointersystem:
                        break;
                    case IndexType.File:
                        break;
                }
                Commit();
            }
            catch (Exception error)
            {
                // The error is only reported through OnMessage and rolled back, not rethrown, so
                // callers carry on.
                OnMessage("Exception: " + error.Message);
                RollBack();
            }
        }

        /// <summary>
        /// Rebuilds all indexes of the given database.
        /// </summary>
        /// <param name="databaseInfo">The DatabaseInfo object for the database to rebuild</param>
        /// <param name="first">True if this is the first database, which implies that the tables with global scope must also be rebuilt.</param>
        public void RebuildIndexes(IPelnemexDatabaseInfo databaseInfo, bool first)
        {
            // A null database info makes the rebuild a no-op.
            if (databaseInfo == null)
            {
                return;
            }
            // The shared counter, wordlist and recordlock tables are rebuilt only on the first
            // database, so they are not redone once per database.
            if (first)
            {
                OnMessage("Dropping counter table indexes");
                DropCountersTableIndexes();
                OnMessage("Creating counter table indexes");
                CreateCountersTableIndexes();
                OnMessage("Dropping wordlist table indexes");
                DropWordListIndexes();
                OnMessage("Creating wordlist table indexes");
                Create64WordListIndexes();
                OnMessage("Dropping recordlock table indexes");
                DropLockTableIndexes();
                OnMessage("Creating recordlock table indexes");
                CreateLockTableIndexes();
            }
            OnMessage("Dropping pointer file table indexes");
            // The per-database pointer file and record access indexes are rebuilt for every
            // database.
            DropPointerFileIndexes(databaseInfo.BaseName);
            OnMessage("Creating pointer file table indexes");
            CreatePointerFileIndexes(databaseInfo.BaseName);
            OnMessage("Drop record access table indexes");
            DropRecordAccessTableIndexes(databaseInfo);
            OnMessage("Creating record access table indexes");
            CreateRecordAccessTableIndexes(databaseInfo);
            // Each index is rebuilt in its own transaction; because RebuildIndex catches failures,
            // one bad index does not stop the rest.
            foreach (var indexInfo in databaseInfo.IndexList)
            {
                RebuildIndex(indexInfo);
            }
        }

        #endregion

        #region CreateTable Index Methods

        /// <summary>
        /// CreateTables
        /// </summary>
        public void CreateTables(IPelnemexDatabaseInfo databaseInfo, List<string> tagList)
        {
            // A null or empty tag list selects every index. Otherwise only indexes whose first tag
            // is in the list are kept, so ["ti","au"] selects those whose FirstIndexTag is ti or
            // au.
            var indexes = (tagList == null || tagList.Count <= 0) ? databaseInfo.IndexList : databaseInfo.IndexList.Where(indexInfo => tagList.Contains(indexInfo.FirstIndexTag));
            // System indexes are never created here.
            var nonSystemIndexes= indexes.Where(i => !i.SystemIndex);
            foreach (var indexInfo in nonSystemIndexes)
            {
                // Tables that already exist are left as they are, even if their layout differs.
                if (!TableExists(indexInfo.TableName))
                {
                    try
                    {
                        // Listeners are told through IndexError before creation, with the
                        // TableCreateError type used as an informational notice.
                        IndexError?.Invoke(this, new IndexErrorEventArgs(IndexErrorType.TableCreateError, indexInfo, null) { Info = string.Format("Table {0} does not exist and will be created.", indexInfo.TableName) });
                        CreateIndexTable(indexInfo);
                    }
                    catch (Exception error)
                    {
                        // A creation failure is reported through the same event and the loop moves
                        // on to the next index, so this method does not throw for it.
                        IndexError?.Invoke(this, new IndexErrorEventArgs(IndexErrorType.TableCreateError, indexInfo, null) { Info = string.Format("Error creating table {0}: {1}", indexInfo.TableName, error.Message) });
                    }
                }
            }
        }
        #endregion

        #region Database Utility Methods

        /// <summary>
        /// Generates the required sql statement and inserts metadata into the PelnemexSqlStatement.
        /// </summary>
        /// <param name="databaseInfo">The database information.</param>
        /// <param name="searchTree">The search tree.</param>
        /// <param name="pelnemexSqlStatement">The PelnemexSqlStatement.</param>
        /// <param name="tempTable">The db table for temporary use.</param>
        /// <returns>The sql server statement.</returns>
        public string GenerateSqlStatement(IPelnemexDatabaseInfo databaseInfo, ISearchTree searchTree, IPelnemexSqlStatement pelnemexSqlStatement, IHitList tempTable = null)
        {
            // Depth is raised for the duration of generation and lowered again in the finally
            // block, even when generation throws.
            pelnemexSqlStatement.Depth++;
            // Parameters and common table expressions from any earlier statement are cleared, so
            // only those produced by this call remain.
            pelnemexSqlStatement.ParameterList.Clear();
            pelnemexSqlStatement.CommonTableExpressions.Clear();
            var root = searchTree.Root;
            var retVal = string.Empty;
            try
            {
                if (root != null)
                {
                    retVal = GenerateSql(databaseInfo, root, pelnemexSqlStatement);
                    // When the tree has no sort fields, the pointer sort fields are written into
                    // the search tree itself.
                    if (searchTree.SortFields == null || searchTree.SortFields.Count == 0)
                    {
                        searchTree.SortFields = pointerSortFields;
                    }
                }
                // The dataset and access wrapper is applied even when the tree has no root and the
                // statement so far is empty.
                retVal = GenerateDatasetAndAccessStatement(databaseInfo, retVal, pelnemexSqlStatement);
                if (tempTable != null)
                {
                    // With a temp table named "tmp" and base "books", the result becomes "insert
                    // into tmp select priref from books where priref in (<statement>)".
                    retVal = string.Format("insert into {0} select priref from {1} where priref in ({2})", tempTable.TableName, Name(databaseInfo.BaseName), retVal);
                }
                // The common table expressions are prepended last, so they lead the whole
                // statement, including any insert wrapper.
                if (pelnemexSqlStatement.CommonTableExpressions.Count > 0)
                {
                    retVal = pelnemexSqlStatement.CommonTableExpressions.SqlStatement + "\n" + retVal;
                }
            }
            finally
            {
                pelnemexSqlStatement.Depth--;
            }
            return retVal;
        }

        /// <summary>
        /// TruncationUsed. Indicates whether truncation is needed in wordlist search and FT search.
        /// </summary>
        public bool TruncationUsed { get; private set; }

        /// <summary>
        /// Provides a statement for column name qualification with the table name as table representation
        /// in the SQL FROM clause so that it refers to the column in the table and not in the result set.
        /// </summary>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="columnName">The column name referring to the column in the table and not in the result set.</param>
        private string Column(string tableName, string columnName)
        {
            // For example, Column("books", "priref") yields Name("books") + "." + Name("priref").
            return Name(tableName) + "." + Name(columnName);
        }

        #endregion
    }
}
