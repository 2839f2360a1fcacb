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
            string limitsPart = limit > 0 ? " where  rownum <= " + limit : string.Empty;
            string languagePart = string.Empty;
            if (!string.IsNullOrEmpty(language) && fieldInfo.IsMultiLingual)
            {
                languagePart = Name(indexInfo.TableName) + ".language = " + Param(LanguageParameter);
            }

            if (indexInfo.LogicalKeyType == IndexType.WordList)
            {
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
            string limitsPart = limit > 0 ? " where  rownum <= " + limit : string.Empty;
            var languagePart = string.Empty;
            if (!string.IsNullOrEmpty(language) && fieldInfo.IsMultiLingual)
            {
                languagePart = Name(linkedIndexInfo.TableName) + ".language = " + Param(LanguageParameter);
            }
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
            var sqlCommand = "select " + Sql.Count("*") + " from " + " (" + query + ") as resultTtable";
            using (IDbCommand command = CreateCommand())
            {
                command.CommandText = sqlCommand;
                command.Parameters.Add(new OracleParameter(TermParameter, searchValue + "%"));
                if (!string.IsNullOrEmpty(language))
                {
                    command.Parameters.Add(new OracleParameter(LanguageParameter, language));
                }
                return (int)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Executes the SQL.
        /// </summary>
        /// <param name="fieldInfo">The field info.</param>
        /// <param name="sqlCommand">The SQL command.</param>
        /// <param name="searchValue">The search value.</param>
        /// <param name="limit">Optional limit to hits. If &lt; 0, all hits are returned else only first limit hits are returned.</param>
        /// <param name="language">Optional language to limit autocomplete</param>
        IEnumerable<AutoCompleteObject> AutoCompleteSql(IFieldInfo fieldInfo, string sqlCommand, string searchValue, int limit, string language)
        {
            using (IDbCommand command = CreateTransactionalCommand())
            {
                var hits = new List<AutoCompleteObject>(limit > 0 ? limit : 0);
                command.CommandText = sqlCommand;                
                command.Parameters.Add(new OracleParameter(TermParameter, searchValue + "%"));
                if (!string.IsNullOrEmpty(language))
                {
                    command.Parameters.Add(new OracleParameter(LanguageParameter, language));
                }
                using (IDataReader reader = command.ExecuteReader())
                {
                    var langNo = Setup.PelnemexObject.LanguageNo(language);
                    while (reader.Read())
                    {
                        var term = reader.GetString(0);
                        if (fieldInfo != null && fieldInfo.IsEnumeration)
                        {
                            var enumValueInfo = fieldInfo.FindEnumerationValue(term);
                            if (enumValueInfo != null)
                            {
                                term = enumValueInfo.GetLanguageValue(langNo);
                            }
                        }
                        hits.Add(new AutoCompleteObject { Term = term });
                    }
                }
                return hits;
            }
        }
        #endregion

        #region Oracle specific methods
        /// <summary>
        /// Returns the "NVARCHAR" SQL column type.
        /// </summary>
        protected override string Nvarchar(int size)
        {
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
            if (limit <= 0)
            {
                return string.Empty;
            }
            return " where  rownum <= " + limit;
        }

        protected override string TopString(string query, int limit)
        {
            if (limit > 0)
            {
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
            return "NLSSORT (" + columnName + ", 'NLS_SORT=BINARY_AI')";
        }

        /// <summary>
        /// Returns a parameter for Oracle
        /// </summary>
        /// <param name="name">The name property of the parameter</param>
        /// <param name="value">The value of the parameter</param>
        protected override IDbDataParameter Parameter(string name, object value, int size = 0)
        {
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
            return ReadNames("select index_name from " + IndexesMetaDataTable + " where table_name = " + Param("p"), tableName);
        }

        /// <summary>
        /// Gets the name of the primary index of the given table.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>The name of the primary index, or null if the table has none</returns>
        public override string GetPrimaryIndex(string tableName)
        {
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
            ExecuteNonQuery("alter session set NLS_COMP=LINGUISTIC");
            ExecuteNonQuery("alter session set NLS_SORT=BINARY_AI");
        }
		
        /// <summary>
        /// Returns the index keys used by the specified index for the record given
        /// as parameter
        /// </summary>
        /// <param name="indexInfo">The index info for the index</param>
        /// <param name="priref">The priref of the record to get the index keys for</param>
        protected override ListOfKeys GetTermIndexKeys(IIndexInfo indexInfo, int priref)
        {
            if ((int)SqlStructureVersion < 1)
            {
                return Get63TermIndexKeys(indexInfo, priref);
            }

            return Get64TermIndexKeys(indexInfo, priref);
        }

        private ListOfKeys Get64TermIndexKeys(IIndexInfo indexInfo, int priref)
        {
            switch (indexInfo.LogicalKeyType)
            {
                case IndexType.Date:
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
                case IndexType.Date:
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
                command.Parameters.Add(new OracleParameter(PrirefParameter, priref));
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        keys.Add(new KeyInfo(indexInfo.DatabaseInfo) 
                        	{ 
                        		IndexInfo = indexInfo, 
                        		Tag = indexInfo.IndexTags.First().Text, 
                        		Term = reader.GetDecimal(0).ToString(UsCultureInfo), 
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
                command.Parameters.Add(new OracleParameter(PrirefParameter, priref));                
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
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
                command.Parameters.Add(new OracleParameter(PrirefParameter, priref));
                
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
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
                command.Parameters.Add(new OracleParameter(PrirefParameter, priref));
                
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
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
                command.Parameters.Add(new OracleParameter(PrirefParameter, priref));
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var term = reader.GetValue(0).ToString();
                        var displayTerm = reader.GetValue(1).ToString();
                        var domain = indexInfo.HasDomain ? reader.GetValue(2).ToString() : null;
                        KeyInfo key = null;
                        switch (indexInfo.LogicalKeyType)
                        {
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
        protected override IEnumerable<int> SearchLinkRef(
            IPelnemexDatabaseInfo databaseInfo,
            IPelnemexDatabaseInfo linkedDatabaseInfo,
            IIndexInfo indexInfo, 
            string domain,
            string value,
            bool fix)
        {
            var hits = new List<int>();
            using (var command = CreateTransactionalCommand())
            {
                var shouldInspectDomains = false;
                object priref = null;
                if (!string.IsNullOrEmpty(indexInfo.DomainNameTag))
                {
                    command.CommandText = "select "
                        + Name("priref") + " from " + Name(linkedDatabaseInfo.BaseName + "_" + indexInfo.IndexName) 
                        + " where "
                        + Name(TermParameter) + " = " + Param(TermParameter)
                        + " and "
                        + Name(DomainParameter) + " = " + Param(DomainParameter);
                    command.Parameters.Add(new OracleParameter(TermParameter, value));
                    command.Parameters.Add(new OracleParameter(DomainParameter, domain));
                }
                else
                {
                    command.CommandText = "select "
                        + Name("priref") + " from " + Name(linkedDatabaseInfo.BaseName + "_" + indexInfo.IndexName) 
                        + " where "
                        + Name(TermParameter) + " = " + Param(TermParameter);
                    command.Parameters.Add(new OracleParameter(TermParameter, value));
                }

                using(IDataReader reader = command.ExecuteReader())
                {
                    while(reader.Read())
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
                if (priref == null && !string.IsNullOrEmpty(indexInfo.DomainNameTag))
                {
                    command.Parameters.Clear();
                    command.CommandText = "select priref from " + Name(linkedDatabaseInfo.BaseName + "_" + indexInfo.IndexName) 
                        + " where "
                        + Name(TermParameter) + " = " + Param(TermParameter)
                        + " and "
                        + Name(DomainParameter) + " = " + Param(DomainParameter);
                    command.Parameters.Add(new OracleParameter(TermParameter, value));
                    command.Parameters.Add(new OracleParameter(DomainParameter, string.Empty));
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
                    shouldInspectDomains = true;
                }

                if (priref != null && shouldInspectDomains)
                {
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
        protected override bool CheckLref(int priref, IPelnemexDatabaseInfo linkedDatabaseInfo)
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
                command.Parameters.Add(new OracleParameter(PrirefParameter, priref));

                var result = Convert.ToInt32(command.ExecuteScalar());
                return result == 1;
            }
        }
        #endregion

        /// <summary>
        /// Creates an data parameter based on an XmlDocument (only used for UsTmpPcft)
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="xmlDocument">The XmlDocument.</param>
        /// <returns></returns>
        protected override IDataParameter XmlParameter(string name, XmlDocument xmlDocument)
        {
            return new OracleParameter(name, OracleType.Clob, xmlDocument.OuterXml.Length)
            {
                Value = xmlDocument.OuterXml
            };
        }
    }
}
