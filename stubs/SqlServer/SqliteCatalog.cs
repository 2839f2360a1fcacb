// Stand-in for Microsoft SQL Server used by Pelnemex's tests and runs (SQL Server can't run here).
// Written from the TDS protocol description (MS-TDS) and the project's callers: one client's SQLite
// connection to its catalog file, running rewritten statements and buffering their results.

using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Pelnemex.Stubs.SqlServer;

/// <summary>The outcome of one statement: a result set, or a count of affected rows.</summary>
public sealed class StatementOutcome
{
    /// <summary>The result columns, or null when the statement returned no result set.</summary>
    public List<ResultColumn> Columns { get; init; }

    /// <summary>The rows, values already converted to the column types.</summary>
    public List<object[]> Rows { get; init; }

    /// <summary>Rows affected by insert, update or delete; -1 otherwise.</summary>
    public long RowsAffected { get; init; } = -1;
}

/// <summary>A statement failure reported to the client as an ERROR token.</summary>
public sealed class TdsErrorException : Exception
{
    /// <summary>Creates the failure.</summary>
    /// <param name="number">The SQL Server error number.</param>
    /// <param name="message">The message.</param>
    public TdsErrorException(int number, string message) : base(message)
    {
        Number = number;
    }

    /// <summary>The SQL Server error number.</summary>
    public int Number { get; }
}

/// <summary>One client's connection to its catalog: a SQLite file <c>&lt;catalog&gt;.db</c> in the data folder.</summary>
public sealed class SqliteCatalog : IDisposable
{
    private static readonly Regex MetadataUse = new(@"\b(information_schema_(tables|columns|views)|sys_indexes)\b", RegexOptions.IgnoreCase);
    private static readonly Regex DeclaredType = new(@"^\s*([A-Za-z_][\w ]*?)\s*(?:\(\s*(-?\d+)\s*(?:,\s*(\d+)\s*)?\))?\s*$");
    private readonly string path;
    private SqliteConnection connection;
    private int transactionCount;

    /// <summary>Opens (creating when needed) the catalog's SQLite file.</summary>
    /// <param name="dataFolder">The data folder.</param>
    /// <param name="catalog">The catalog (database) name from LOGIN7.</param>
    public SqliteCatalog(string dataFolder, string catalog)
    {
        Catalog = catalog;
        string file = Regex.Replace(catalog, @"[^A-Za-z0-9_.-]", "_");
        path = Path.Combine(dataFolder, file + ".db");
        Open();
    }

    /// <summary>The catalog name.</summary>
    public string Catalog { get; }

    /// <summary>Whether a transaction is open.</summary>
    public bool InTransaction => transactionCount > 0;

    /// <summary>Closes and reopens the connection: open transaction rolled back, temp tables gone
    /// (what SQL Server does when a pooled connection is reset).</summary>
    public void Reset()
    {
        connection.Dispose();
        transactionCount = 0;
        Open();
    }

    /// <summary>Begins a transaction (nested begins only count, as @@trancount does).</summary>
    public void Begin()
    {
        if (transactionCount == 0)
        {
            Run("begin immediate");
        }
        transactionCount++;
    }

    /// <summary>Commits when the outermost transaction ends.</summary>
    public void Commit()
    {
        if (transactionCount == 0)
        {
            throw new TdsErrorException(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        }
        if (--transactionCount == 0)
        {
            Run("commit");
        }
    }

    /// <summary>Rolls back the whole transaction.</summary>
    public void Rollback()
    {
        if (transactionCount == 0)
        {
            throw new TdsErrorException(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        }
        transactionCount = 0;
        Run("rollback");
    }

    /// <summary>Runs one T-SQL statement (rewritten for SQLite) with its parameters.</summary>
    /// <param name="statement">The T-SQL statement.</param>
    /// <param name="parameters">Parameter names (with @) and values.</param>
    /// <returns>The result set or row count.</returns>
    public StatementOutcome Execute(string statement, IReadOnlyList<KeyValuePair<string, object>> parameters)
    {
        int body = TSqlRewriter.IfBodyStart(statement);
        if (body >= 0)
        {
            return ExecuteIf(statement, body, parameters);
        }
        string sql = TSqlRewriter.Rewrite(statement);
        if (Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_LOG") != null)
        {
            Console.Error.WriteLine($"T-SQL: {statement}\nSQLite: {sql}");
        }
        if (MetadataUse.IsMatch(sql))
        {
            RefreshMetadata();
        }
        try
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
            {
                command.Parameters.AddWithValue(name.StartsWith('@') ? name : "@" + name, ToSqlite(value));
            }
            using var reader = command.ExecuteReader();
            if (reader.FieldCount == 0)
            {
                return new StatementOutcome { RowsAffected = IsDml(sql) ? reader.RecordsAffected : -1 };
            }
            var rows = new List<object[]>();
            var declared = new string[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                declared[i] = DeclaredTypeOf(reader, i);
            }
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                }
                rows.Add(row);
            }
            var columns = new List<ResultColumn>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                columns.Add(ResultTypes.Choose(reader.GetName(i), declared[i], rows, i));
            }
            return new StatementOutcome { Columns = columns, Rows = rows };
        }
        catch (SqliteException e)
        {
            throw new TdsErrorException(ErrorNumber(e), e.Message);
        }
    }

    /// <summary>Closes the connection (rolling back an open transaction).</summary>
    public void Dispose() => connection.Dispose();

    private StatementOutcome ExecuteIf(string statement, int body, IReadOnlyList<KeyValuePair<string, object>> parameters)
    {
        var m = Regex.Match(statement, @"^\s*if\s+(not\s+)?exists\s*\(", RegexOptions.IgnoreCase);
        string condition = statement.Substring(m.Index + m.Length, body - 1 - (m.Index + m.Length));
        var test = Execute("select case when exists (" + condition + ") then 1 else 0 end", parameters);
        bool exists = test.Rows.Count > 0 && Convert.ToInt64(test.Rows[0][0], CultureInfo.InvariantCulture) == 1;
        if (exists == m.Groups[1].Success)
        {
            return new StatementOutcome();
        }
        return Execute(statement.Substring(body), parameters);
    }

    private static string DeclaredTypeOf(SqliteDataReader reader, int ordinal)
    {
        try
        {
            // GetDataTypeName gives the declared type without "(…)", or, for expressions, the
            // storage class name in capitals; only a declared type is wanted here.
            string name = reader.GetDataTypeName(ordinal);
            return name is "INTEGER" or "REAL" or "TEXT" or "BLOB" ? null : name;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static bool IsDml(string sql) =>
        Regex.IsMatch(sql, @"^\s*(with\b.*?\)\s*)?(insert|update|delete|replace)\b", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    private static int ErrorNumber(SqliteException e)
    {
        string m = e.Message;
        if (m.Contains("no such table")) return 208;
        if (m.Contains("no such column")) return 207;
        if (m.Contains("syntax error")) return 102;
        if (m.Contains("UNIQUE constraint")) return 2627;
        if (m.Contains("NOT NULL constraint")) return 515;
        if (m.Contains("already exists")) return 2714;
        return 50000;
    }

    private static object ToSqlite(object value) => value switch
    {
        null => DBNull.Value,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        bool b => b ? 1L : 0L,
        decimal d => d == decimal.Truncate(d) && Math.Abs(d) < long.MaxValue ? (object)(long)d : (double)d,
        Guid g => g.ToString().ToUpperInvariant(),
        _ => value,
    };

    private void Open()
    {
        connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Pooling = false,
            DefaultTimeout = 30,
        }.ToString());
        connection.Open();
        connection.CreateFunction("object_id", (string name) => ObjectName(name), isDeterministic: true);
        connection.CreateFunction("object_id", (string name, string type) => ObjectName(name), isDeterministic: true);
        // SQL Server's case-sensitive collations order by letter first and by case only between equal letters.
        connection.CreateCollation("cs_as", (a, b) =>
        {
            int letters = string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            return letters != 0 ? letters : string.CompareOrdinal(a, b);
        });
        Run("pragma journal_mode = wal");
        Run("pragma busy_timeout = 30000");
        Run("create temp table information_schema_tables (table_catalog nvarchar(128), table_schema nvarchar(128), " +
            "table_name nvarchar(128) collate nocase, table_type varchar(10))");
        Run("create temp table information_schema_columns (table_catalog nvarchar(128), table_schema nvarchar(128), " +
            "table_name nvarchar(128) collate nocase, column_name nvarchar(128) collate nocase, ordinal_position int, " +
            "column_default nvarchar(4000), is_nullable varchar(3), data_type nvarchar(128), character_maximum_length int, " +
            "numeric_precision int, numeric_scale int)");
        Run("create temp table information_schema_views (table_catalog nvarchar(128), table_schema nvarchar(128), " +
            "table_name nvarchar(128) collate nocase, view_definition nvarchar(4000))");
        Run("create temp table sys_indexes (object_id nvarchar(128) collate nocase, name nvarchar(128) collate nocase, " +
            "index_id int, type int, type_desc nvarchar(60), is_unique bit, is_primary_key bit, is_unique_constraint bit)");
    }

    /// <summary>The value OBJECT_ID gives here: the bare table name (brackets, quotes and schema
    /// removed), matched case-insensitively against <c>sys_indexes.object_id</c>.</summary>
    private static string ObjectName(string name)
    {
        if (name == null)
        {
            return null;
        }
        string bare = name.Replace("[", string.Empty).Replace("]", string.Empty).Replace("\"", string.Empty).Trim();
        bare = bare.Substring(bare.LastIndexOf('.') + 1);
        return bare.ToLowerInvariant();
    }

    private void RefreshMetadata()
    {
        Run("savepoint metadata");
        try
        {
            FillMetadata();
        }
        finally
        {
            Run("release metadata");
        }
    }

    private void FillMetadata()
    {
        Run("delete from temp.information_schema_tables; delete from temp.information_schema_columns; " +
            "delete from temp.information_schema_views; delete from temp.sys_indexes");
        var tables = Query("select name, type, sql, 'main' from main.sqlite_master where type in ('table', 'view') " +
            "and name not like 'sqlite\\_%' escape '\\' " +
            "union all select name, type, sql, 'temp' from temp.sqlite_master where type = 'table' and name like '#%'");
        foreach (var t in tables)
        {
            string name = (string)t[0], type = (string)t[1], schema = (string)t[3];
            Run("insert into temp.information_schema_tables values (@c, 'dbo', @n, @t)",
                ("@c", Catalog), ("@n", name), ("@t", type == "view" ? "VIEW" : "BASE TABLE"));
            if (type == "view")
            {
                Run("insert into temp.information_schema_views values (@c, 'dbo', @n, @d)",
                    ("@c", Catalog), ("@n", name), ("@d", t[2]));
            }
            foreach (var c in Query($"pragma {schema}.table_info(\"{name.Replace("\"", "\"\"")}\")"))
            {
                var (dataType, length, scale) = SplitType((string)c[2]);
                Run("insert into temp.information_schema_columns values (@c, 'dbo', @t, @n, @o, @d, @null, @type, @len, @prec, @scale)",
                    ("@c", Catalog), ("@t", name), ("@n", c[1]), ("@o", (long)c[0] + 1), ("@d", c[4]),
                    ("@null", (long)c[3] != 0 ? "NO" : "YES"), ("@type", dataType), ("@len", length),
                    ("@prec", scale == null ? null : length), ("@scale", scale));
            }
            long indexId = 1;
            foreach (var i in Query($"pragma {schema}.index_list(\"{name.Replace("\"", "\"\"")}\")"))
            {
                string origin = (string)i[3];
                if (origin == "u")
                {
                    continue;   // unique constraints: not separate indexes to the project
                }
                bool primary = origin == "pk";
                Run("insert into temp.sys_indexes values (@o, @n, @id, 2, 'NONCLUSTERED', @u, @pk, 0)",
                    ("@o", name.ToLowerInvariant()), ("@n", i[1]), ("@id", ++indexId), ("@u", i[2]), ("@pk", primary ? 1L : 0L));
            }
        }
    }

    private (string Type, long? Length, long? Scale) SplitType(string declared)
    {
        var m = DeclaredType.Match(declared ?? string.Empty);
        if (!m.Success)
        {
            return (declared, null, null);
        }
        string type = m.Groups[1].Value.Trim().ToLowerInvariant();
        long? length = m.Groups[2].Success ? long.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : null;
        long? scale = m.Groups[3].Success ? long.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) : null;
        var dec = Regex.Match(type, @"^(decimal|numeric)_(\d+)_(\d+)$");
        if (dec.Success)
        {
            return (dec.Groups[1].Value, long.Parse(dec.Groups[2].Value, CultureInfo.InvariantCulture), long.Parse(dec.Groups[3].Value, CultureInfo.InvariantCulture));
        }
        if (type.EndsWith("_max", StringComparison.Ordinal))
        {
            return (type.Substring(0, type.Length - 4), -1, null);
        }
        return (type, length, scale);
    }

    private void Run(string sql, params (string Name, object Value)[] parameters)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }
        try
        {
            command.ExecuteNonQuery();
        }
        catch (SqliteException e)
        {
            throw new TdsErrorException(ErrorNumber(e), e.Message);
        }
    }

    private List<object[]> Query(string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        using var reader = command.ExecuteReader();
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            for (int i = 0; i < row.Length; i++)
            {
                row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            }
            rows.Add(row);
        }
        return rows;
    }
}
