// Stand-in for Microsoft SQL Server used by Pelnemex's tests and runs (SQL Server can't run here).
// Written from the TDS protocol description (MS-TDS) and the project's callers: chooses the TDS type
// of a result column from the SQLite declared type and the values, the way the project reads them.

using System.Globalization;
using System.Text.RegularExpressions;

namespace Pelnemex.Stubs.SqlServer;

/// <summary>Chooses TDS column types for SQLite results and converts the values.</summary>
public static class ResultTypes
{
    /// <summary>Text longer than this (in characters) goes as nvarchar(max).</summary>
    public const int MaxNVarChar = 4000;

    /// <summary>Binary values longer than this go as varbinary(max).</summary>
    public const int MaxVarBinary = 8000;

    private static readonly Regex DecimalScale = new(@"^(?:decimal|numeric)_\d+_(\d+)$", RegexOptions.IgnoreCase);

    /// <summary>
    /// Chooses the column type from its declared type (as SQLite keeps it: the T-SQL type name, with
    /// <c>_max</c> for (max) and <c>decimal_p_s</c>) and converts the column's values to it; when a
    /// value does not fit the declared type, the type is chosen from the values instead.
    /// </summary>
    /// <param name="name">The column name.</param>
    /// <param name="declaredType">The declared type, or null for expressions.</param>
    /// <param name="rows">The buffered rows; column <paramref name="ordinal"/> is converted in place.</param>
    /// <param name="ordinal">The column index.</param>
    /// <returns>The column description.</returns>
    public static ResultColumn Choose(string name, string declaredType, List<object[]> rows, int ordinal)
    {
        var declared = FromDeclared(declaredType, out int scale);
        if (declared != null)
        {
            var column = Widen(new ResultColumn(name, declared.Value, scale), rows, ordinal);
            if (TryConvertAll(column, rows, ordinal))
            {
                return column;
            }
        }
        var byValue = Widen(new ResultColumn(name, FromValues(rows, ordinal)), rows, ordinal);
        TryConvertAll(byValue, rows, ordinal);
        return byValue;
    }

    private static ColumnKind? FromDeclared(string declaredType, out int scale)
    {
        scale = 0;
        if (string.IsNullOrWhiteSpace(declaredType))
        {
            return null;
        }
        string t = declaredType.Trim().ToLowerInvariant();
        var decimalMatch = DecimalScale.Match(t);
        if (decimalMatch.Success)
        {
            scale = int.Parse(decimalMatch.Groups[1].Value, CultureInfo.InvariantCulture);
            return ColumnKind.Decimal;
        }
        bool max = t.EndsWith("_max", StringComparison.Ordinal);
        return t switch
        {
            "bigint" => ColumnKind.BigInt,
            "bit" or "boolean" => ColumnKind.Bit,
            "datetime" or "datetime2" or "smalldatetime" or "date" or "timestamp" => ColumnKind.DateTime,
            "float" or "real" or "double" => ColumnKind.Float,
            "decimal" or "numeric" or "money" or "smallmoney" or "number" => ColumnKind.Decimal,
            "ntext" or "text" or "xml" or "clob" => ColumnKind.NVarCharMax,
            "image" or "blob" => ColumnKind.VarBinaryMax,
            _ when t.Contains("int") => ColumnKind.Int,
            _ when t.Contains("binary") => max ? ColumnKind.VarBinaryMax : ColumnKind.VarBinary,
            _ when t.Contains("char") || t.Contains("text") || t == "uniqueidentifier" || t == "sysname" =>
                max ? ColumnKind.NVarCharMax : ColumnKind.NVarChar,
            _ => null,
        };
    }

    private static ColumnKind FromValues(List<object[]> rows, int ordinal)
    {
        bool anyLong = false, anyDouble = false, anyText = false, anyBlob = false;
        foreach (var row in rows)
        {
            switch (row[ordinal])
            {
                case long: anyLong = true; break;
                case double: anyDouble = true; break;
                case string: anyText = true; break;
                case byte[]: anyBlob = true; break;
            }
        }
        if (anyBlob && !anyText && !anyLong && !anyDouble) return ColumnKind.VarBinary;
        if (anyText || anyBlob) return ColumnKind.NVarChar;
        if (anyDouble) return ColumnKind.Float;
        return ColumnKind.Int;
    }

    /// <summary>Moves int to bigint, nvarchar to nvarchar(max), varbinary to varbinary(max) when a
    /// value does not fit the narrower type.</summary>
    private static ResultColumn Widen(ResultColumn column, List<object[]> rows, int ordinal)
    {
        foreach (var row in rows)
        {
            object v = row[ordinal];
            if (column.Kind == ColumnKind.Int && v is long l && (l > int.MaxValue || l < int.MinValue))
                column = column with { Kind = ColumnKind.BigInt };
            if (column.Kind == ColumnKind.NVarChar && v is string s && s.Length > MaxNVarChar)
                column = column with { Kind = ColumnKind.NVarCharMax };
            if (column.Kind == ColumnKind.VarBinary && v is byte[] b && b.Length > MaxVarBinary)
                column = column with { Kind = ColumnKind.VarBinaryMax };
        }
        return column;
    }

    private static bool TryConvertAll(ResultColumn column, List<object[]> rows, int ordinal)
    {
        var converted = new object[rows.Count];
        for (int r = 0; r < rows.Count; r++)
        {
            object v = rows[r][ordinal];
            if (v == null || v is DBNull)
            {
                converted[r] = null;
                continue;
            }
            if (!TryConvert(column.Kind, v, out converted[r]))
            {
                return false;
            }
        }
        for (int r = 0; r < rows.Count; r++)
        {
            rows[r][ordinal] = converted[r];
        }
        return true;
    }

    private static bool TryConvert(ColumnKind kind, object v, out object result)
    {
        var inv = CultureInfo.InvariantCulture;
        result = null;
        switch (kind)
        {
            case ColumnKind.Int:
            case ColumnKind.BigInt:
            case ColumnKind.Bit:
                if (v is long l) { result = l; return true; }
                if (v is double d && d == Math.Floor(d) && Math.Abs(d) < 9e18) { result = (long)d; return true; }
                if (v is string s1 && long.TryParse(s1.Trim(), NumberStyles.Integer, inv, out long p)) { result = p; return true; }
                if (kind == ColumnKind.Bit && v is string s2 && bool.TryParse(s2.Trim(), out bool b)) { result = b ? 1L : 0L; return true; }
                return false;
            case ColumnKind.Float:
                if (v is double dd) { result = dd; return true; }
                if (v is long ll) { result = (double)ll; return true; }
                if (v is string s3 && double.TryParse(s3, NumberStyles.Float, inv, out double pd)) { result = pd; return true; }
                return false;
            case ColumnKind.Decimal:
                try
                {
                    result = v switch
                    {
                        long x => (decimal)x,
                        double x => (decimal)x,
                        string x => decimal.Parse(x, NumberStyles.Float, inv),
                        _ => null,
                    };
                }
                catch (Exception)
                {
                    result = null;
                }
                return result != null;
            case ColumnKind.DateTime:
                if (v is string ds && DateTime.TryParse(ds, inv, DateTimeStyles.AllowWhiteSpaces, out DateTime dt)) { result = dt; return true; }
                return false;
            case ColumnKind.NVarChar:
            case ColumnKind.NVarCharMax:
                result = v switch
                {
                    string s => s,
                    long x => x.ToString(inv),
                    double x => x.ToString("R", inv),
                    byte[] x => Convert.ToHexString(x),
                    _ => Convert.ToString(v, inv),
                };
                return true;
            case ColumnKind.VarBinary:
            case ColumnKind.VarBinaryMax:
                if (v is byte[] bytes) { result = bytes; return true; }
                return false;
        }
        return false;
    }
}
