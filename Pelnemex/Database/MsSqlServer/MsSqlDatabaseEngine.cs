using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;

namespace Pelnemex.Database.MsSqlServer
{
	/// <summary>
	/// DatabaseEngine against a Microsoft SQL Server database
	/// </summary>
	public class MsSqlDatabaseEngine : DatabaseEngine
	{
		/// <summary>
		/// The collation of text columns: case and accent sensitive
		/// </summary>
		private const string CaseSensitiveCollation = "SQL_Latin1_General_CP1_CS_AS";

		#region Construction

		/// <summary>
		/// Constructs an MsSqlDatabaseEngine instance on the database of the given database definition
		/// (its ServerName, DsnName as catalog, UserId and Password)
		/// </summary>
		/// <param name="databaseInfo">The database info.</param>
		/// <param name="user">The database user</param>
		public MsSqlDatabaseEngine(IPelnemexDatabaseInfo databaseInfo, string user) : base(user)
		{
			// Both constructors set the storage type before opening, so it is set even if opening
			// fails.
			DatabaseType = DataSourceType.SqlServerStorage;
			// The definition's DsnName is used as the catalog.
			DbConnection = new SqlConnection(MSBase.ConnectionString(databaseInfo.ServerName, databaseInfo.DsnName, databaseInfo.UserId, databaseInfo.Password));
			try
			{
				DbConnection.Open();
				// The SQL Server override does nothing, but the call keeps the same open sequence
				// as other engines.
				InitializeConnection(DbConnection);
			}
			catch (SqlException sqlException)
			{
				// Open failures are wrapped so callers handle one exception type for every engine.
				// SqlConnection.Open throws InvalidOperationException for an unusable connection
				// string, such as one without a server.
				throw new ConnectionOpenException(sqlException);
			}
			catch (InvalidOperationException invalidOperationException)
			{
				throw new ConnectionOpenException(invalidOperationException);
			}
		}

		/// <summary>
		/// Constructs an MsSqlDatabaseEngine instance on the given server and database
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="database">The database (catalog).</param>
		/// <param name="table">The table (base name).</param>
		/// <param name="user">The database user.</param>
		/// <param name="password">The password.</param>
		public MsSqlDatabaseEngine(string server, string database, string table, string user, string password) : base(user)
		{
			DatabaseType = DataSourceType.SqlServerStorage;
			// The table base name is kept in Dataset.
			Dataset = table;
			DbConnection = new SqlConnection(MSBase.ConnectionString(server, database, user, password));
			// Unlike the definition-based constructor, open errors propagate unwrapped here.
			DbConnection.Open();
		}

		#endregion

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
			string sqlCommand;
			string languagePart = string.Empty;
			// The language filter applies only to multilingual fields; for others the given
			// language is ignored.
			if (!string.IsNullOrEmpty(language) && fieldInfo.IsMultiLingual)
			{
				languagePart = Name(indexInfo.TableName) + ".language = " + Param(LanguageParameter);
			}

			// In a word-list index the term column holds a word number, so the prefix match runs
			// against the word text in wordlist through the join.
			if (indexInfo.LogicalKeyType == IndexType.WordList)
			{
				// Example: limit 10 gives "select distinct top 10  displayterm from [t] inner join
				// [wordlist] ...".
				sqlCommand = "select distinct" + TopString(limit) + " displayterm from " +
							 Name(indexInfo.TableName) +
							 " inner join " + Name("wordlist") +
							 " on " + Name(indexInfo.TableName) + ".term = wordlist.wordnumber" +
							 " where wordlist.term like " + Param(TermParameter) +
							 (!string.IsNullOrEmpty(languagePart) ? " and " : string.Empty) + languagePart +
							 Limits(indexInfo, databaseInfo.CurrentDatasetInfo);
			}
			else
			{
				sqlCommand = "select distinct" + TopString(limit) + " displayterm from " +
							 Name(indexInfo.TableName) +
							 " where term like " +
							 Param(TermParameter) +
							 (!string.IsNullOrEmpty(languagePart) ? " and " : string.Empty) + languagePart +
							 Limits(indexInfo, databaseInfo.CurrentDatasetInfo);
			}
			// SQL Server applies TOP after ORDER BY, so a limit returns the first hits
			// alphabetically.
			return AutoCompleteSql(fieldInfo, sqlCommand + " order by displayterm", searchValue, limit, language);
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
			var languagePart = string.Empty;
			if (!string.IsNullOrEmpty(language) && fieldInfo.IsMultiLingual)
			{
				languagePart = Name(linkedIndexInfo.TableName) + ".language = " + Param(LanguageParameter);
			}
			// The linked index's priref is joined to this index's term, and the prefix match runs
			// on the linked index's term. Limits use the linked database's current dataset.
			var sqlCommand = "select distinct" + TopString(limit) + " " + Name(linkedIndexInfo.TableName) + ".displayterm " +
							 "from " + Name(linkedIndexInfo.TableName) +
							 " inner join " + Name(indexInfo.TableName) +
							 " on " + Name(linkedIndexInfo.TableName) + ".priref = " + Name(indexInfo.TableName) + ".term " +
							 "and " + Name(linkedIndexInfo.TableName) + ".term like " + Param(TermParameter) +
							 (!string.IsNullOrEmpty(languagePart) ? " and " : string.Empty) + languagePart +
							 Limits(linkedIndexInfo, linkedDatabaseInfo.CurrentDatasetInfo);
			return AutoCompleteSql(fieldInfo, sqlCommand + " order by displayterm", searchValue, limit, language);
		}

		#endregion

		#region SQL Server specific methods

		/// <summary>
		/// Returns the "NVARCHAR" SQL column type; nvarchar(max) beyond 4000 characters.
		/// </summary>
		protected override string Nvarchar(int size)
		{
			// Sizes from 1 to 4000 are kept; 0, negative values and sizes above 4000 (e.g. 4001)
			// become nvarchar(max).
			return size > 0 && size <= 4000 ? " nvarchar(" + size + ")" : " nvarchar(max)";
		}

		/// <summary>
		/// Returns the big integer SQL type.
		/// </summary>
		protected override string BigInt()
		{
			return " bigint";
		}

		/// <summary>
		/// Creates a number (integer) column.
		/// </summary>
		/// <param name="columnName">The column name.</param>
		/// <returns>A number SQL string.</returns>
		protected override string Number(string columnName)
		{
			return Name(columnName) + " int";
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
			return Name(columnName) + " decimal(" + precision + ", " + scale + ")";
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

		#region DatabaseEngine implementation

		/// <summary>
		/// Returns the given name or name part placed in square brackets
		/// </summary>
		/// <param name="name">The name or name part</param>
		protected override string Name(string name)
		{
			return "[" + name + "]";
		}

		/// <summary>
		/// Embeds the object name given as parameter into the type conversion expression
		/// allowing it the be compared or sorted as a string.
		/// </summary>
		/// <param name="objectName">The object name or name part</param>
		/// <returns>The object name embedded into a cast to nvarchar(max)</returns>
		protected override string CharName(string objectName)
		{
			// The cast makes numeric or xml columns usable where a string comparison or sort is
			// needed.
			return "cast(" + objectName + " as nvarchar(max))";
		}

		/// <summary>
		/// Returns the "EXCEPT" SQL keyword
		/// </summary>
		protected override string Except
		{
			get { return " except "; }
		}

		/// <summary>
		/// Returns the "datetime" SQL type name.
		/// </summary>
		protected override string DateTimeColumnType
		{
			get { return " datetime"; }
		}

		/// <summary>
		/// Returns the "LONGTEXT" SQL type name.
		/// </summary>
		protected override string LongTextColumnType
		{
			get { return " nvarchar(max)"; }
		}

		/// <summary>
		/// Returns the "image" SQL type.
		/// </summary>
		protected override string ImageColumnType
		{
			get { return " varbinary(max)"; }
		}

		/// <summary>
		/// Returns the "XML" SQL type name.
		/// </summary>
		protected override string XmlColumnType
		{
			get { return " xml"; }
		}

		/// <summary>
		/// Returns the "NOLOCK" SQL table hint.
		/// </summary>
		protected override string NoLock
		{
			// The hint makes reads skip shared locks, so they may see uncommitted rows.
			get { return " with (nolock)"; }
		}

		/// <summary>
		/// Returns the collation clause of text columns (case sensitive)
		/// </summary>
		protected override string Collate
		{
			// CS_AS makes text comparisons case and accent sensitive.
			get { return " collate " + CaseSensitiveCollation; }
		}

		/// <summary>
		/// Returns the CLUSTERED keyword
		/// </summary>
		protected override string Clustered
		{
			get { return " clustered"; }
		}

		/// <summary>
		/// Returns the column type of the metadata field used by PointerFile
		/// </summary>
		protected override string PointerFileMetaDataColumnType
		{
			get { return ImageColumnType; }
		}

		/// <summary>
		/// Generates a TOP x SQL operator, to be placed after "select" (and "distinct")
		/// </summary>
		/// <param name="limit">The maxmum number of hits to get</param>
		protected override string TopString(int limit)
		{
			// A limit of 0 or less means no TOP, so all rows are returned.
			if (limit <= 0)
			{
				return string.Empty;
			}
			// The surrounding spaces let it sit between "select distinct" and the column list.
			return " top " + limit + " ";
		}

		/// <summary>
		/// Limits the given select query to the given number of hits
		/// </summary>
		/// <param name="query">The select query.</param>
		/// <param name="limit">The maxmum number of hits to get</param>
		protected override string TopString(string query, int limit)
		{
			const string select = "select ";
			const string distinct = "distinct ";
			var trimmedQuery = query.TrimStart();
			// A query that does not start with select is returned unchanged, whatever the limit.
			if (limit <= 0 || !trimmedQuery.StartsWith(select, StringComparison.OrdinalIgnoreCase))
			{
				return query;
			}
			var rest = trimmedQuery.Substring(select.Length).TrimStart();
			if (rest.StartsWith(distinct, StringComparison.OrdinalIgnoreCase))
			{
				// Example: "SELECT DISTINCT a from t" with limit 5 becomes "select distinct top 5
				// a from t". Leading whitespace is dropped and the keywords are lower-cased.
				return select + distinct + "top " + limit + " " + rest.Substring(distinct.Length).TrimStart();
			}
			return select + "top " + limit + " " + rest;
		}

		/// <summary>
		/// Returns the sort expression for the given column: SQL Server sorts by the column's collation
		/// </summary>
		/// <param name="columnName">The column name.</param>
		protected override string NlsSort(string columnName)
		{
			return Name(columnName);
		}

		/// <summary>
		/// Returns a parameter for SQL Server
		/// </summary>
		/// <param name="name">The name property of the parameter</param>
		/// <param name="value">The value of the parameter</param>
		/// <param name="size">The size of the parameter, if &gt; 0</param>
		protected override IDbDataParameter Parameter(string name, object value, int size = 0)
		{
			// A null value is sent as DBNull.Value; a SqlParameter whose Value is null is not sent
			// at all.
			var parameter = new SqlParameter(name, value ?? DBNull.Value);
			if (size > 0)
			{
				parameter.Size = size;
			}
			return parameter;
		}

		/// <summary>
		/// Creates an data parameter based on an XmlDocument (only used for UsTmpPcft)
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="xmlDocument">The XmlDocument.</param>
		protected override IDataParameter XmlParameter(string name, XmlDocument xmlDocument)
		{
			// The XML travels as its OuterXml string, typed as Xml so the server parses it.
			return new SqlParameter(name, SqlDbType.Xml)
			{
				Value = xmlDocument.OuterXml
			};
		}

		/// <summary>
		/// Returns the name of the table containing the column metadata
		/// </summary>
		protected override string ColumnsMetaDataTable
		{
			get { return "information_schema.columns"; }
		}

		/// <summary>
		/// Returns the name of the table containing the table metadata
		/// </summary>
		protected override string TablesMetaDataTable
		{
			get { return "information_schema.tables"; }
		}

		/// <summary>
		/// Returns the name of the table containing the view metadata
		/// </summary>
		protected override string ViewsMetaDataTable
		{
			get { return "information_schema.views"; }
		}

		/// <summary>
		/// Returns the name of the table containing the index metadata
		/// </summary>
		protected override string IndexesMetaDataTable
		{
			get { return "sys.indexes"; }
		}

		/// <summary>
		/// Gets the tables.
		/// </summary>
		/// <returns>A list of all tables</returns>
		public override IEnumerable<string> GetTables()
		{
			// The table_type filter excludes views.
			return ReadNames("select table_name from " + TablesMetaDataTable + " where table_type = 'BASE TABLE'", null);
		}

		/// <summary>
		/// Gets the indexes.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <returns>A list of indexes for the given table</returns>
		public override IEnumerable<string> GetIndexes(string tableName)
		{
			// Rows for heaps have a null name in sys.indexes; the filter keeps them out of the
			// list.
			return ReadNames("select name from " + IndexesMetaDataTable + " where object_id = OBJECT_ID(" + Param("p") + ") and name is not null", tableName);
		}

		/// <summary>
		/// Gets the name of the primary index of the given table.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <returns>The name of the primary index, or null if the table has none</returns>
		public override string GetPrimaryIndex(string tableName)
		{
			// Returns null when no index has is_primary_key = 1.
			return ReadNames("select name from " + IndexesMetaDataTable + " where object_id = OBJECT_ID(" + Param("p") + ") and is_primary_key = 1", tableName).FirstOrDefault();
		}

		/// <summary>
		/// Reads the names (first column) the given metadata query returns.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="tableName">The table name given as parameter "p", if not null.</param>
		private List<string> ReadNames(string query, string tableName)
		{
			var names = new List<string>();
			using (var command = CreateTransactionalCommand())
			{
				command.CommandText = query;
				if (tableName != null)
				{
					// OBJECT_ID receives the bracketed name, e.g. "records" becomes "[records]",
					// so names with spaces resolve.
					command.Parameters.Add(Parameter("p", Name(tableName)));
				}
				using (IDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						// GetString throws on a null cell, which is why the queries above exclude
						// null names.
						names.Add(reader.GetString(0));
					}
				}
			}
			return names;
		}

		#endregion

		/// <summary>
		/// Transactional initial setup of connection. SQL Server compares and sorts by the
		/// collation of the columns, so no session settings are needed.
		/// </summary>
		/// <param name="connection">The DbConnection.</param>
		protected override void InitializeConnection(IDbConnection connection)
		{
		}
	}
}
