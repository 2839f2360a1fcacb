// Stand-in for Microsoft SQL Server used by Pelnemex's tests and runs (SQL Server can't run here).
// Written from the TDS protocol description (MS-TDS) and the project's callers: the T-SQL that
// Pelnemex's code sends, rewritten into SQL that SQLite runs. Only the shapes the project uses are
// handled; this is not a general T-SQL translator.

using System.Text;
using System.Text.RegularExpressions;

namespace Pelnemex.Stubs.SqlServer;

/// <summary>
/// Splits a T-SQL batch into statements and rewrites each into SQLite SQL.
/// </summary>
/// <remarks>
/// Rules, in order (string literals and comments are masked first, so they are never touched):
/// <list type="table">
/// <item><term><c>N'text'</c></term><description><c>'text'</c></description></item>
/// <item><term><c>with (nolock)</c></term><description>removed</description></item>
/// <item><term><c>clustered</c> / <c>nonclustered</c></term><description>removed</description></item>
/// <item><term><c>collate X_CS_AS</c> / <c>X_BIN</c> / other</term><description><c>collate cs_as</c> (letters first, then case; registered by <see cref="SqliteCatalog"/>) / <c>binary</c> / <c>nocase</c></description></item>
/// <item><term><c>nvarchar(max)</c>, <c>varchar(max)</c>, <c>varbinary(max)</c></term><description><c>nvarchar_max</c> …, a declared type SQLite keeps (TEXT / blob affinity)</description></item>
/// <item><term><c>decimal(p, s)</c> / <c>numeric(p, s)</c></term><description><c>decimal_p_s</c>, so the scale survives as declared type</description></item>
/// <item><term>text columns in <c>create table</c> / <c>alter table</c> without a collation</term><description><c>collate nocase</c> (SQL Server's default collation is case-insensitive)</description></item>
/// <item><term><c>… not null primary key (a, b)</c> (a table key without its comma)</term><description><c>… not null, primary key (a, b)</c></description></item>
/// <item><term><c>int identity(1,1) [primary key]</c></term><description><c>integer primary key autoincrement</c></description></item>
/// <item><term><c>isnull(</c>, <c>len(</c></term><description><c>ifnull(</c>, <c>length(</c></description></item>
/// <item><term><c>scope_identity()</c>, <c>@@identity</c></term><description><c>last_insert_rowid()</c></description></item>
/// <item><term><c>newid()</c>, <c>getdate()</c></term><description><c>random()</c>, local time as ISO text</description></item>
/// <item><term><c>information_schema.tables|columns|views</c>, <c>sys.indexes</c></term><description>per-connection temp tables filled from sqlite_master (see <see cref="SqliteCatalog"/>); <c>OBJECT_ID(x)</c> is a registered function</description></item>
/// <item><term><c>drop index x on t</c></term><description><c>drop index x</c></description></item>
/// <item><term><c>offset m rows [fetch next n rows only]</c></term><description><c>limit n offset m</c></description></item>
/// <item><term><c>#temp</c> tables</term><description><c>[#temp]</c>; <c>create table #t</c> becomes <c>create temp table</c></description></item>
/// <item><term><c>select … into t from …</c></term><description><c>create table t as select … from …</c></description></item>
/// <item><term><c>select [distinct] top n | top (n) …</c></term><description><c>select … limit n</c> at the end of that select</description></item>
/// <item><term><c>(select …)</c> as an operand of union / except / intersect</term><description>unwrapped (or <c>select * from (…)</c> when it is itself a compound)</description></item>
/// </list>
/// <c>if [not] exists (select …) statement</c>, <c>begin tran</c> / <c>commit</c> / <c>rollback</c> and
/// <c>set …</c> options are handled by <see cref="SqliteCatalog"/> and <see cref="TdsSession"/>.
/// </remarks>
public static class TSqlRewriter
{
    private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

    private static readonly (Regex Pattern, MatchEvaluator Replace)[] Rules =
    {
        // A column named like a SQLite keyword that T-SQL doesn't have ("limit") is quoted.
        (new Regex(@"(?<![\[@.])\blimit\b(?!\])", Options), _ => "[limit]"),
        (new Regex(@"\bwith\s*\(\s*nolock\s*\)", Options), _ => " "),
        (new Regex(@"\b(non)?clustered\b", Options), _ => " "),
        (new Regex(@"\bcollate\s+(\w+)", Options), m => " collate " + CollationFor(m.Groups[1].Value)),
        (new Regex(@"\b(n?varchar|varbinary)\s*\(\s*max\s*\)", Options), m => m.Groups[1].Value + "_max"),
        (new Regex(@"\b(decimal|numeric)\s*\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\)", Options),
            m => $"{m.Groups[1].Value}_{m.Groups[2].Value}_{(m.Groups[3].Success ? m.Groups[3].Value : "0")}"),
        (new Regex(@"(?<![,\s])\s+primary\s+key\s*\(", Options), _ => ", primary key ("),
        (new Regex(@"\b(?:big)?int(?:eger)?\s+identity\s*(?:\(\s*\d+\s*,\s*\d+\s*\))?(\s+not\s+null)?(\s+primary\s+key)?", Options),
            _ => "integer primary key autoincrement"),
        (new Regex(@"\bisnull\s*\(", Options), _ => "ifnull("),
        (new Regex(@"\blen\s*\(", Options), _ => "length("),
        (new Regex(@"\bscope_identity\s*\(\s*\)|@@identity\b", Options), _ => "last_insert_rowid()"),
        (new Regex(@"\bnewid\s*\(\s*\)", Options), _ => "random()"),
        (new Regex(@"\bgetdate\s*\(\s*\)", Options), _ => "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')"),
        (new Regex(@"\[?\binformation_schema\]?\s*\.\s*\[?(tables|columns|views)\b\]?", Options),
            m => "information_schema_" + m.Groups[1].Value.ToLowerInvariant()),
        (new Regex(@"\[?\bsys\]?\s*\.\s*\[?indexes\b\]?", Options), _ => "sys_indexes"),
        (new Regex(@"\bdrop\s+index\s+(\[[^\]]+\]|[\w.]+)\s+on\s+(\[[^\]]+\]|[\w.#]+)", Options), m => "drop index " + m.Groups[1].Value),
        (new Regex(@"\boffset\s+(\S+?)\s+rows?\b(?:\s+fetch\s+(?:next|first)\s+(\S+?)\s+rows?\s+only\b)?", Options),
            m => $"limit {(m.Groups[2].Success ? m.Groups[2].Value : "-1")} offset {m.Groups[1].Value}"),
        (new Regex(@"(?<![\[\w#])#(\w+)", Options), m => "[#" + m.Groups[1].Value + "]"),
        (new Regex(@"\bcreate\s+table\s+\[#", Options), _ => "create temp table [#"),
    };

    private static readonly Regex TextColumn = new(
        @"\b(n?varchar|n?char|n?varchar_max|n?text|xml|sysname)\b(?>(\s*\(\s*\d+\s*\))?)(?!\s*collate\b)",
        Options);

    private static readonly Regex TableDefinition = new(@"^\s*(create\s+(temp\s+)?table|alter\s+table)\b(?!.*\bas\s+select\b)",
        Options | RegexOptions.Singleline);

    private static readonly Regex SelectInto = new(
        @"^\s*select\s+(?<cols>.*?)\s+into\s+(?<table>\[[^\]]+\]|[\w.]+)\s+(?<rest>from\b.*)$",
        Options | RegexOptions.Singleline);

    private static readonly Regex Top = new(
        @"\bselect\s+(?<distinct>distinct\s+)?top\s*(?:\(\s*(?<n>[^)]+?)\s*\)|(?<n>\d+|@\w+))(?:\s+percent)?",
        Options);

    private static readonly Regex StatementKeyword = new(
        @"^\s*(insert|update|delete|create|drop|alter|truncate|begin|commit|rollback|if|declare|exec|execute|set|use)\b",
        Options);

    private static readonly Regex CompoundWord = new(@"^(union|all|except|intersect)$", Options);

    /// <summary>Splits a batch into statements on <c>;</c> and on new lines that start a new
    /// statement (insert, update, delete, create, drop, alter, begin, commit, rollback, …).</summary>
    /// <param name="batch">The T-SQL batch.</param>
    /// <returns>The non-empty statements, in order.</returns>
    public static List<string> Split(string batch)
    {
        var masked = Mask(batch, out var literals);
        var statements = new List<string>();
        var current = new StringBuilder();
        int depth = 0;
        for (int i = 0; i < masked.Length; i++)
        {
            char c = masked[i];
            if (c == '(') depth++;
            if (c == ')') depth--;
            if (c == ';' && depth <= 0)
            {
                Flush();
                continue;
            }
            if (c == '\n' && depth <= 0 && StartsNewStatement(current.ToString(), masked.Substring(i + 1)))
            {
                Flush();
                continue;
            }
            current.Append(c);
        }
        Flush();
        return statements;

        void Flush()
        {
            string text = Unmask(current.ToString(), literals).Trim();
            if (text.Length > 0)
            {
                statements.Add(text);
            }
            current.Clear();
            depth = 0;
        }
    }

    /// <summary>Rewrites one T-SQL statement into SQLite SQL.</summary>
    /// <param name="statement">The T-SQL statement.</param>
    /// <returns>The SQLite statement.</returns>
    public static string Rewrite(string statement)
    {
        string sql = Mask(statement, out var literals);
        foreach (var (pattern, replace) in Rules)
        {
            sql = pattern.Replace(sql, replace);
        }
        if (TableDefinition.IsMatch(sql))
        {
            // SQL Server's default collation is case-insensitive; SQLite's is binary.
            sql = TextColumn.Replace(sql, m => m.Value + " collate nocase");
        }
        var into = SelectInto.Match(sql);
        if (into.Success)
        {
            string table = into.Groups["table"].Value;
            string temp = table.StartsWith("[#", StringComparison.Ordinal) ? "temp " : string.Empty;
            sql = $"create {temp}table {table} as select {into.Groups["cols"].Value} {into.Groups["rest"].Value}";
        }
        sql = RewriteTop(sql);
        sql = UnwrapCompoundOperands(sql);
        return Unmask(sql, literals).Trim();
    }

    /// <summary>Maps a SQL Server collation name onto a SQLite collation.</summary>
    /// <param name="name">The collation name.</param>
    /// <returns><c>binary</c> for binary collations, <c>cs_as</c> for case-sensitive ones, else <c>nocase</c>.</returns>
    public static string CollationFor(string name)
    {
        string upper = name.ToUpperInvariant();
        if (upper is "BINARY" or "NOCASE" or "RTRIM" or "CS_AS")
        {
            return upper.ToLowerInvariant();
        }
        return upper.Contains("_BIN") ? "binary" : upper.Contains("_CS") ? "cs_as" : "nocase";
    }

    private static bool StartsNewStatement(string current, string following)
    {
        var keyword = StatementKeyword.Match(following);
        if (!keyword.Success || current.Trim().Length == 0)
        {
            return false;
        }
        string word = keyword.Groups[1].Value.ToLowerInvariant();
        string head = current.TrimStart().ToLowerInvariant();
        if (word == "set" && head.StartsWith("update", StringComparison.Ordinal))
        {
            return false;
        }
        if (word is "insert" or "update" or "delete" && head.StartsWith("with", StringComparison.Ordinal))
        {
            return false;
        }
        // "if exists (...)" followed by its statement on the next line.
        if (head.StartsWith("if", StringComparison.Ordinal) && IfBodyStart(current) >= current.TrimEnd().Length)
        {
            return false;
        }
        return true;
    }

    /// <summary>For <c>if [not] exists (…) body</c>, returns the index just after the condition's
    /// closing parenthesis, or -1 when the statement is not of that shape.</summary>
    /// <param name="statement">The statement.</param>
    /// <returns>The index of the body, or -1.</returns>
    public static int IfBodyStart(string statement)
    {
        var m = Regex.Match(statement, @"^\s*if\s+(not\s+)?exists\s*\(", Options);
        if (!m.Success)
        {
            return -1;
        }
        int close = MatchingParen(statement, m.Index + m.Length - 1);
        return close < 0 ? int.MaxValue : close + 1;
    }

    private static string RewriteTop(string sql)
    {
        while (true)
        {
            var m = Top.Match(sql);
            if (!m.Success)
            {
                return sql;
            }
            string limit = m.Groups["n"].Value.Trim();
            int end = EndOfSelect(sql, m.Index + m.Length);
            int insertAt = end;
            while (insertAt > 0 && char.IsWhiteSpace(sql[insertAt - 1]))
            {
                insertAt--;
            }
            sql = sql.Substring(0, insertAt) + " limit " + limit + sql.Substring(insertAt);
            sql = sql.Substring(0, m.Index) + "select " + m.Groups["distinct"].Value + sql.Substring(m.Index + m.Length);
        }
    }

    private static int EndOfSelect(string sql, int from)
    {
        int depth = 0;
        for (int i = from; i < sql.Length; i++)
        {
            if (sql[i] == '(')
            {
                depth++;
            }
            else if (sql[i] == ')')
            {
                if (depth == 0)
                {
                    return i;
                }
                depth--;
            }
            else if (sql[i] == ';' && depth == 0)
            {
                return i;
            }
        }
        return sql.Length;
    }

    private static string UnwrapCompoundOperands(string sql)
    {
        bool changed = true;
        while (changed)
        {
            changed = false;
            for (int open = sql.Length - 1; open >= 0; open--)
            {
                if (sql[open] != '(' || !FollowedBySelect(sql, open + 1))
                {
                    continue;
                }
                int close = MatchingParen(sql, open);
                if (close < 0)
                {
                    continue;
                }
                string before = PreviousWord(sql, open);
                string after = NextWord(sql, close + 1);
                bool whole = sql.Substring(0, open).Trim().Length == 0 && sql.Substring(close + 1).Trim().Length == 0;
                bool doubled = before == "(" && after == ")";
                bool operand = CompoundWord.IsMatch(before) || (CompoundWord.IsMatch(after) && after != "all");
                if (!whole && !doubled && !operand)
                {
                    continue;
                }
                string inner = sql.Substring(open + 1, close - open - 1);
                string replacement = operand && CompoundWord.IsMatch(before) && HasTopLevelCompound(inner)
                    ? " select * from (" + inner + ") "
                    : " " + inner + " ";
                sql = sql.Substring(0, open) + replacement + sql.Substring(close + 1);
                changed = true;
                break;
            }
        }
        return sql;
    }

    private static bool FollowedBySelect(string sql, int index)
    {
        while (index < sql.Length && (char.IsWhiteSpace(sql[index]) || sql[index] == '('))
        {
            index++;
        }
        return string.Compare(sql, index, "select", 0, 6, StringComparison.OrdinalIgnoreCase) == 0;
    }

    private static bool HasTopLevelCompound(string sql)
    {
        int depth = 0;
        foreach (Match word in Regex.Matches(sql, @"\(|\)|\b(union|except|intersect)\b", Options))
        {
            if (word.Value == "(") depth++;
            else if (word.Value == ")") depth--;
            else if (depth == 0) return true;
        }
        return false;
    }

    private static int MatchingParen(string sql, int open)
    {
        int depth = 0;
        for (int i = open; i < sql.Length; i++)
        {
            if (sql[i] == '(') depth++;
            else if (sql[i] == ')' && --depth == 0) return i;
        }
        return -1;
    }

    private static string PreviousWord(string sql, int index)
    {
        int i = index - 1;
        while (i >= 0 && char.IsWhiteSpace(sql[i])) i--;
        if (i < 0) return string.Empty;
        if (!char.IsLetterOrDigit(sql[i]) && sql[i] != '_') return sql[i].ToString();
        int end = i + 1;
        while (i >= 0 && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_')) i--;
        return sql.Substring(i + 1, end - i - 1).ToLowerInvariant();
    }

    private static string NextWord(string sql, int index)
    {
        int i = index;
        while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
        if (i >= sql.Length) return string.Empty;
        if (!char.IsLetterOrDigit(sql[i]) && sql[i] != '_') return sql[i].ToString();
        int start = i;
        while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_')) i++;
        return sql.Substring(start, i - start).ToLowerInvariant();
    }

    /// <summary>Replaces string literals and comments by markers (\u0001 n \u0002) so that rules
    /// never look inside them; <c>N'…'</c> loses its N.</summary>
    private static string Mask(string sql, out List<string> literals)
    {
        literals = new List<string>();
        var result = new StringBuilder(sql.Length);
        int i = 0;
        while (i < sql.Length)
        {
            char c = sql[i];
            int start = i;
            if (c == '\'')
            {
                i++;
                while (i < sql.Length)
                {
                    if (sql[i] == '\'' && i + 1 < sql.Length && sql[i + 1] == '\'') { i += 2; continue; }
                    if (sql[i] == '\'') { i++; break; }
                    i++;
                }
                bool national = result.Length > 0 && (result[^1] == 'N' || result[^1] == 'n')
                    && (result.Length == 1 || !(char.IsLetterOrDigit(result[^2]) || result[^2] == '_'));
                if (national)
                {
                    result.Length--;
                }
            }
            else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                while (i < sql.Length && sql[i] != '\n') i++;
            }
            else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
            {
                int endComment = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = endComment < 0 ? sql.Length : endComment + 2;
            }
            else
            {
                result.Append(c);
                i++;
                continue;
            }
            result.Append('\u0001').Append(literals.Count).Append('\u0002');
            literals.Add(sql.Substring(start, i - start));
        }
        return result.ToString();
    }

    private static string Unmask(string sql, List<string> literals)
    {
        return Regex.Replace(sql, "\u0001(\\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);
    }
}
