using Pelnemex.Database.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Xml;
using System.Linq;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Query;

namespace Pelnemex.Database.Oracle
{
    /// <summary>
    /// DatabaseEngine against an Oracle Database
    /// </summary>
    public class OracleDatabaseEngine : DatabaseEngine
    {
        #region Autocomplete

        /// <summary>
        /// Autocompletes the local index.
        /// </summary>
        /// <param name="databaseInfo">The database info.</param>
        /// <param name="fieldInfo">The field to autocomplete.</param>
        /// <param name="indexInfo">The index info.</param>
        /// <param name="searchValue">The searchvalue.</param>
        /// <param name="limit">Optional limit to hits. If &lt; 0, all hits are returned else only first limit hits are returned.</param>
        /// <param name="language">Optional language to limit autocomplete</param>
        protected override IEnumerable<AutoCompleteObject> AutoCompleteLocalIndex(IPelnemexDatabaseInfo databaseInfo, IFieldInfo fieldInfo, IIndexInfo indexInfo, string searchValue, int limit, string language)
        {
            string tablePart;
            // The row limit is applied on the outer query, after the inner select has sorted.
            // Example: limit 10 gives "select * from  (select distinct displayterm ... order  by
            // displayterm) where  rownum <= 10".
            string limitsPart = limit > 0 ? " where  rownum <= " + limit : string.Empty;
            string languagePart = string.Empty;
            if (!string.IsNullOrEmpty(language) && fieldInfo.IsMultiLingual)
            {
                languagePart = Name(indexInfo.TableName) + ".language = " + Param(LanguageParameter);
            }

            if (indexInfo.LogicalKeyType == IndexType.WordList)
            {
                // No rownum may appear inside; rownum is assigned before ORDER BY at the same
                // query level.
                tablePart = "select distinct displayterm from " + 
                            Name(indexInfo.TableName) +
                            " inner join " + Name("wordlist") +
                            " on " + Name(indexInfo.TableName) + ".term = wordlist.wordnumber" +
                            " where wordlist.term like " + Param(TermParameter) +
                            (!string.IsNullOrEmpty(languagePart) ? " and " : string.Empty) + languagePart +
                            Limits(indexInfo, databaseInfo.CurrentDatasetInfo);
            }
            else
            {
                tablePart = "select distinct displayterm from " + 
                            Name(indexInfo.TableName) + 
                            " where term like " + 
                            Param(TermParameter) + 
                            (!string.IsNullOrEmpty(languagePart) ? " and " : string.Empty) + languagePart + 
                            Limits(indexInfo, databaseInfo.CurrentDatasetInfo);
            }
            // The inline view has no alias; it is not referenced by name.
            var sqlCommand = "select * from " + " (" + tablePart + " order " + " by displayterm)" + limitsPart;
            return AutoCompleteSql(fieldInfo, sqlCommand, searchValue, limit, language);
        }


        /// <summary>
        /// Autocompletes the remote index.
        /// </summary>
        /// <param name="fieldInfo">The field to autocomplete.</param>
        /// <param name="indexInfo">The index info.</param>
        /// <param name="searchValue">The search value.</param>
        /// <param name="limit">Optional limit to hits. If &lt; 0, all hits are returned else only first limit hits are returned.</param>
        /// <param name="language">Optional language to limit autocomplete.</param>
        protected override IEnumerable<AutoCompleteObject> AutoCompleteRemoteIndex(IFieldInfo fieldInfo, IIndexInfo indexInfo, string searchValue, int limit, string language)
        {
            var linkedDatabaseInfo = fieldInfo.LinkedDatabaseInfo;
            if (linkedDatabaseInfo == null)
            {
                throw new DatabaseInfoIsNullException();
            }
            var linkedIndexInfo = linkedDatabaseInfo.FindIndex(fieldInfo.LinkIndexTag);
            if (linkedIndexInfo == null)
            {
                throw new IndexInfoIsNullException(linkedDatabaseInfo.BaseName, fieldInfo.LinkIndexTag);
            }
            // As in the local case, the limit wraps the sorted inner query.
            string limitsPart = limit > 0 ? " where  rownum <= " + limit : string.Empty;
            var languagePart = string.Empty;
            if (!string.IsNullOrEmpty(language) && fieldInfo.IsMultiLingual)
            {
                languagePart = Name(linkedIndexInfo.TableName) + ".language = " + Param(LanguageParameter);
            }
            // The linked index's priref joins this index's term, and the prefix match runs on the
            // linked index's term.
            var tablePart = "select distinct " + Name(linkedIndexInfo.TableName) + ".displayterm " + 
                            "from " + Name(linkedIndexInfo.TableName) + 
                            " inner join " + Name(indexInfo.TableName) + 
                            " on " + Name(linkedIndexInfo.TableName) + ".priref = " + Name(indexInfo.TableName) + ".term " + 
                            "and " + Name(linkedIndexInfo.TableName) + ".term like " + Param(TermParameter) +
                            (!string.IsNullOrEmpty(languagePart) ? " and " : string.Empty) + languagePart +
                            Limits(linkedIndexInfo, linkedDatabaseInfo.CurrentDatasetInfo);
            var sqlCommand = "select * from " + " (" + tablePart + " order " + " by displayterm)" + limitsPart;
            return AutoCompleteSql(fieldInfo, sqlCommand, searchValue, limit, language);
        }

        /// <summary>
        /// Calculates the number of hits of an autocomplete operation.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="searchValue">The searchvalue.</param>
        /// <param name="language">The optional language.</param>
        int AutoCompleteHits(string query, string searchValue, string language)
        {
            // The query is counted as a subselect, so its own DISTINCT and filters are respected.
            var sqlCommand = "select " + Sql.Count("*") + " from " + " (" + query + ") resultTtable";
            using (IDbCommand command = CreateCommand())
            {
                command.CommandText = sqlCommand;
                // The trailing "%" makes the match a prefix match; e.g. "ros" becomes "ros%".
                command.Parameters.Add(new OracleParameter(TermParameter, searchValue + "%"));
                if (!string.IsNullOrEmpty(language))
                {
                    // The language parameter is bound only when a language is given, so the query
                    // must contain it exactly then.
                    command.Parameters.Add(new OracleParameter(LanguageParameter, language));
                }
                // Oracle returns the count as a decimal, hence Convert rather than a cast.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
        #endregion

        #region Oracle specific methods
        /// <summary>
        /// Returns the "NVARCHAR" SQL column type.
        /// </summary>
        protected override string Nvarchar(int size)
        {
            // The size is used as given, with no fallback for large sizes as on SQL Server.
            return " nvarchar2 (" + size + ")";
        }

        /// <summary>
        /// Returns the "NVARCHAR" SQL type.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <param name="size">The size of the key.</param>
        string Nvarchar(string columnName, int size)
        {
            return columnName + Nvarchar(size);
        }

        /// <summary>
        /// Returns the big integer SQL type.
        /// </summary>
        protected override string BigInt()
        {
            // Nineteen digits hold every 64-bit integer.
            return " number(19)";
        }

        /// <summary>
        /// Creates a number (long).
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <returns>A number SQL string.</returns>
        protected override string Number(string columnName)
        {
            return columnName + " number";
        }

        /// <summary>
        /// Create a decimal number.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <param name="precision">The precision.</param>
        /// <param name="scale">The number of decimals.</param>
        /// <returns>A decimal number SQL string.</returns>
        protected override string DecimalNumber(string columnName, int precision, int scale)
        {
            return columnName + " number (" + precision + ", " + scale + ")";
        }

        /// <summary>
        /// Sets the collation of the database. Currently collation is only supported when 
        /// creating a database
        /// </summary>
        /// <param name="databaseInfo">The database info.</param>
        /// <param name="collation">The collation</param>
        public override void SetCollation(IPelnemexDatabaseInfo databaseInfo, string collation)
        {
        }

        #endregion

        #region Construction
        /// <summary>
        /// Create an OracleDatabaseEngine instance
        /// </summary>
        /// <param name="user">The database user</param>
        public OracleDatabaseEngine(string user) : base(user)
        {
			// Every constructor chains to base(user); only this one sets the storage type.
			DatabaseType = DataSourceType.OracleStorage;
        }
        #endregion


        #region DatabaseEngine implementation

        /// <summary>
        /// Returns the given name or name part placed in
        /// qoutes (if qoutes are used for name quotation by the database)
        /// </summary>
        /// <param name="name">The name or name part</param>
        /// <returns></returns>
        protected override string Name(string name)
        {
            // Names are left unquoted, so Oracle stores and matches them in upper case. ReadNames
            // upper-cases table names for that reason.
            return name;
        }

        /// <summary>
        /// Embeds the object name given as parameter into the type conversion expression 
        /// allowing it the be compared or sorted as a string.
        /// This is neccessary because of restrictions on which SQL types 
        /// you may use in GROUP BY clauses etc.
        /// Used when creating an index.
        /// </summary>
        /// <param name="objectName">The object name or name part</param>
        /// <returns>The object name embedded into a to_char conversion expression</returns>
        protected override string CharName(string objectName)
        {
            return "to_char(" + objectName + ")";
        }
 
        /// <summary>
        /// Returns the "EXCEPT" SQL keyword
        /// </summary>
        protected override string Except
        {
            // Oracle's MINUS is the set difference that SQL Server spells EXCEPT.
            get { return " minus "; }
        }

        /// <summary>
        /// Returns the "datetime" SQL type name.
        /// </summary>
        protected override string DateTimeColumnType
        {
            get { return " timestamp"; }
        }

        /// <summary>
        /// Returns the "LONGTEXT" SQL type name.
        /// </summary>
        protected override string LongTextColumnType
        {
            get { return " clob"; }
        }

        /// <summary>
        /// Returns the "image" SQL type.
        /// </summary>
        protected override string ImageColumnType
        {
            get { return " blob"; }
        }

        /// <summary>
        /// Returns the "XML" SQL type name.
        /// </summary>
        protected override string XmlColumnType
        {
            get { return " XMLType"; }
        }

        /// <summary>
        /// Returns the "NOLOCK" SQL keyword.
        /// </summary>
        protected override string NoLock
        {
            // Oracle has no such hint. An empty string leaves queries built with it unchanged.
            get { return string.Empty; }
        }

        /// <summary>
        /// Returns the collation clause, which is always empty for Oracle
        /// </summary>
        protected override string Collate
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Returns the CLUSTERED keyword if the database supports such a thing
        /// </summary>
        protected override string Clustered
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Returns the column type of the metadata field used by PointerFile
        /// </summary>
        protected override string PointerFileMetaDataColumnType
        {
            get { return ImageColumnType; }
        }

        /// <summary>
        /// Generates a TOP/LIMIT x SQL operator depending on database engine
        /// </summary>
        /// <param name="limit">The maxmum number of hits to get</param>
        protected override string TopString(int limit)
        {
            // A limit of 0 or less means no row limit.
            if (limit <= 0)
            {
                return string.Empty;
            }
            // This returns a where clause rather than a select prefix. It must end a query that
            // has no where of its own, unlike the SQL Server TOP placed after select.
            return " where  rownum <= " + limit;
        }

        protected override string TopString(string query, int limit)
        {
            if (limit > 0)
            {
                // Any "where", matched case-insensitively anywhere in the query, switches to " and
                // ". Example: "select a from t where b = 1" with limit 5 ends in "where b = 1 and
                // rownum <= 5".
                return query + ((query.ToLowerInvariant().Contains("where")) ? " and " : " where ") + " rownum <= " + limit;
            }
            return query;
        }

        /// <summary>
        /// Returns the NLSSORT expression for the given column, sorting accent-insensitive
        /// </summary>
        /// <param name="columnName">The column name.</param>
        protected override string NlsSort(string columnName)
        {
            // BINARY_AI compares bytes while ignoring accents and case.
            return "NLSSORT (" + columnName + ", 'NLS_SORT=BINARY_AI')";
        }

        /// <summary>
        /// Returns a parameter for Oracle
        /// </summary>
        /// <param name="name">The name property of the parameter</param>
        /// <param name="value">The value of the parameter</param>
        protected override IDbDataParameter Parameter(string name, object value, int size = 0)
        {
            // The value is passed unchanged.
            var parameter = new OracleParameter(name, value); 
            if (size > 0)
            {
                parameter.Size = size;
            }
            return parameter; 
        }

        /// <summary>
        /// Returns the name of the table containing the column metadata
        /// </summary>
        protected override string ColumnsMetaDataTable
        {
            get { return "user_tab_columns"; }
        }

        /// <summary>
        /// Returns the name of the table containing the table metadata
        /// </summary>
        protected override string TablesMetaDataTable
        {
            get { return "user_tables"; }
        }
        /// <summary>
        /// Returns the name of the table containing the view metadata
        /// </summary>
        protected override string ViewsMetaDataTable
        {
            get { return "user_views"; }
        }

        /// <summary>
        /// Returns the name of the table containing the index metadata
        /// </summary>
        protected override string IndexesMetaDataTable
        {
            get { return "user_indexes"; }
        }

        /// <summary>
        /// Gets the tables.
        /// </summary>
        /// <returns>A list of all tables</returns>
        public override IEnumerable<string> GetTables()
        {
            return ReadNames("select table_name from " + TablesMetaDataTable, null);
        }

        /// <summary>
        /// Gets the indexes.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>A list of indexes for the given table</returns>
        public override IEnumerable<string> GetIndexes(string tableName)
        {
            // Oracle stores unquoted names in upper case, so the table name is matched
            // upper-cased.
            return ReadNames("select index_name from " + IndexesMetaDataTable + " where table_name = " + Param("p"), tableName);
        }

        /// <summary>
        /// Gets the name of the primary index of the given table.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>The name of the primary index, or null if the table has none</returns>
        public override string GetPrimaryIndex(string tableName)
        {
            // Constraint type 'P' is the primary key. The result is null when the table has none.
            return ReadNames("select index_name from user_constraints where table_name = " + Param("p") + " and constraint_type = 'P'", tableName).FirstOrDefault();
        }

        /// <summary>
        /// Reads the names (first column) the given metadata query returns.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="tableName">The table name (upper case) given as parameter "p", if not null.</param>
        private List<string> ReadNames(string query, string tableName)
        {
            var names = new List<string>();
            using (var command = CreateTransactionalCommand())
            {
                command.CommandText = query;
                if (tableName != null)
                {
                    // Example: "records" is looked up as "RECORDS".
                    command.Parameters.Add(Parameter("p", tableName.ToUpperInvariant()));
                }
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        names.Add(reader.GetString(0));
                    }
                }
            }
            return names;
        }

        #endregion

        #region Additional constructors
        /// <summary>
        /// Constructs an OracleDatabaseEngine instance
        /// </summary>
        /// <param name="databaseInfo">The database info. If the database/catalog is absent a NoCurrentDatabaseException is thrown</param>
        /// <param name="user">The database user</param>
        public OracleDatabaseEngine(IPelnemexDatabaseInfo databaseInfo, string user) : base(user)
        {
            try
            {
                DbConnection.Open();
				InitializeConnection(DbConnection);
            }
            catch(OracleException osex){
				// Open failures are wrapped so callers handle one exception type for every engine.
				throw new ConnectionOpenException (osex);
            }
            catch (System.InvalidOperationException npex)
            {
				throw new ConnectionOpenException (npex);
            }
        }

        public OracleDatabaseEngine(string server, string user, string password) : base(user)
        {
            DbConnection.Open();
        }
        #endregion

        /// <summary>
        /// Transactional initial setup of connection, e.g. set default language before first read of the sql_versio;
        /// <param name="connection">The DbConnection.</param>
        /// </summary>
        protected override void InitializeConnection(IDbConnection connection)
        {
            // With NLS_COMP=LINGUISTIC, comparisons and LIKE follow NLS_SORT instead of a binary
            // comparison.
            ExecuteNonQuery("alter session set NLS_COMP=LINGUISTIC");
            // This must follow the line above; BINARY_AI then makes those comparisons accent- and
            // case-insensitive for the session.
            ExecuteNonQuery("alter session set NLS_SORT=BINARY_AI");
        }
		

        /// <summary>
        /// Creates an data parameter based on an XmlDocument (only used for UsTmpPcft)
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="xmlDocument">The XmlDocument.</param>
        /// <returns></returns>
        protected override IDataParameter XmlParameter(string name, XmlDocument xmlDocument)
        {
            // The CLOB size is set to the OuterXml length.
            return new OracleParameter(name, OracleType.Clob, xmlDocument.OuterXml.Length)
            {
                Value = xmlDocument.OuterXml
            };
        }
    }
}
