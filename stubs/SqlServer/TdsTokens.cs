// Stand-in for Microsoft SQL Server used by Pelnemex's tests and runs (SQL Server can't run here).
// Written from the TDS protocol description (MS-TDS) and the project's callers: the response tokens
// (LOGINACK, ENVCHANGE, COLMETADATA, ROW, DONE, ERROR, RETURNSTATUS) and the column types sent.

using System.Globalization;
using System.Numerics;
using System.Text;

namespace Pelnemex.Stubs.SqlServer;

/// <summary>The TDS column types this stand-in sends in result sets.</summary>
public enum ColumnKind
{
    /// <summary>INTN of length 4 (int).</summary>
    Int,
    /// <summary>INTN of length 8 (bigint).</summary>
    BigInt,
    /// <summary>BITN (bit).</summary>
    Bit,
    /// <summary>FLTN of length 8 (float).</summary>
    Float,
    /// <summary>DECIMALN (decimal(38, scale)).</summary>
    Decimal,
    /// <summary>DATETIMN of length 8 (datetime).</summary>
    DateTime,
    /// <summary>NVARCHAR(4000).</summary>
    NVarChar,
    /// <summary>NVARCHAR(max), sent as PLP.</summary>
    NVarCharMax,
    /// <summary>BIGVARBINARY(8000).</summary>
    VarBinary,
    /// <summary>BIGVARBINARY(max), sent as PLP.</summary>
    VarBinaryMax,
}

/// <summary>A result column: its name, TDS type and (for decimals) scale.</summary>
/// <param name="Name">The column name.</param>
/// <param name="Kind">The TDS type.</param>
/// <param name="Scale">The decimal scale.</param>
public sealed record ResultColumn(string Name, ColumnKind Kind, int Scale = 0);

/// <summary>DONE status bits and the CurCmd values used (MS-TDS 2.2.7.6).</summary>
public static class Done
{
    /// <summary>Final DONE.</summary>
    public const ushort Final = 0x00;
    /// <summary>More results follow.</summary>
    public const ushort More = 0x01;
    /// <summary>The statement failed.</summary>
    public const ushort Error = 0x02;
    /// <summary>The row count is valid.</summary>
    public const ushort Count = 0x10;
    /// <summary>Acknowledges an attention.</summary>
    public const ushort Attention = 0x20;
    /// <summary>CurCmd of a SELECT (its count is not "rows affected").</summary>
    public const ushort SelectCommand = 0xC1;
}

/// <summary>Builds a server token stream.</summary>
public sealed class TokenWriter
{
    /// <summary>SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, flags, sort id 52.</summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    private static readonly DateTime SqlEpoch = new(1900, 1, 1);
    private readonly MemoryStream buffer = new();

    /// <summary>Whether anything was written.</summary>
    public bool IsEmpty => buffer.Length == 0;

    /// <summary>The bytes written so far.</summary>
    /// <returns>The token stream.</returns>
    public byte[] ToArray() => buffer.ToArray();

    /// <summary>Writes a LOGINACK token.</summary>
    /// <param name="tdsVersion">The TDS version agreed (e.g. 0x74000004).</param>
    public void LoginAck(uint tdsVersion)
    {
        const string program = "Microsoft SQL Server";
        U8(0xAD);
        U16((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
        U8(1);                                   // interface: SQL_TSQL
        U8((byte)(tdsVersion >> 24));            // TDS version, most significant byte first
        U8((byte)(tdsVersion >> 16));
        U8((byte)(tdsVersion >> 8));
        U8((byte)tdsVersion);
        BVarChar(program);
        U8(16); U8(0); U8(0x03); U8(0xE8);       // version 16.0.1000
    }

    /// <summary>Writes an ENVCHANGE token whose values are B_VARCHAR text.</summary>
    /// <param name="type">1 database, 2 language, 4 packet size.</param>
    /// <param name="newValue">The new value.</param>
    /// <param name="oldValue">The old value.</param>
    public void EnvChange(byte type, string newValue, string oldValue)
    {
        U8(0xE3);
        U16((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2));
        U8(type);
        BVarChar(newValue);
        BVarChar(oldValue);
    }

    /// <summary>Writes an ENVCHANGE token whose values are B_VARBYTE (collation, transactions, reset).</summary>
    /// <param name="type">7 collation, 8 begin, 9 commit, 10 rollback, 18 reset acknowledgement.</param>
    /// <param name="newValue">The new value.</param>
    /// <param name="oldValue">The old value.</param>
    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        U8(0xE3);
        U16((ushort)(1 + 1 + newValue.Length + 1 + oldValue.Length));
        U8(type);
        U8((byte)newValue.Length);
        buffer.Write(newValue);
        U8((byte)oldValue.Length);
        buffer.Write(oldValue);
    }

    /// <summary>Writes a DONE, DONEPROC or DONEINPROC token.</summary>
    /// <param name="status">The status bits.</param>
    /// <param name="command">The CurCmd value.</param>
    /// <param name="rowCount">The row count.</param>
    /// <param name="token">0xFD DONE, 0xFE DONEPROC, 0xFF DONEINPROC.</param>
    public void Done(ushort status, ushort command = 0, long rowCount = 0, byte token = 0xFD)
    {
        U8(token);
        U16(status);
        U16(command);
        U64((ulong)rowCount);
    }

    /// <summary>Writes an ERROR token (class 16 unless told).</summary>
    /// <param name="number">The error number.</param>
    /// <param name="message">The message.</param>
    /// <param name="severity">The class.</param>
    public void Error(int number, string message, byte severity = 16)
    {
        if (message.Length > 4000)
        {
            message = message.Substring(0, 4000);
        }
        const string server = "SqlServerStandIn";
        U8(0xAA);
        U16((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
        I32(number);
        U8(1);                                   // state
        U8(severity);
        U16((ushort)message.Length);
        Unicode(message);
        BVarChar(server);
        BVarChar(string.Empty);                  // procedure
        I32(1);                                  // line number
    }

    /// <summary>Writes a RETURNSTATUS token.</summary>
    /// <param name="value">The return value.</param>
    public void ReturnStatus(int value)
    {
        U8(0x79);
        I32(value);
    }

    /// <summary>Writes a COLMETADATA token.</summary>
    /// <param name="columns">The columns.</param>
    public void ColumnMetadata(IReadOnlyList<ResultColumn> columns)
    {
        U8(0x81);
        U16((ushort)columns.Count);
        foreach (var column in columns)
        {
            U32(0);                              // user type
            U16(0x0001 | 0x0008);                // nullable, updatable
            switch (column.Kind)
            {
                case ColumnKind.Int: U8(0x26); U8(4); break;
                case ColumnKind.BigInt: U8(0x26); U8(8); break;
                case ColumnKind.Bit: U8(0x68); U8(1); break;
                case ColumnKind.Float: U8(0x6D); U8(8); break;
                case ColumnKind.Decimal: U8(0x6A); U8(17); U8(38); U8((byte)column.Scale); break;
                case ColumnKind.DateTime: U8(0x6F); U8(8); break;
                case ColumnKind.NVarChar: U8(0xE7); U16(8000); buffer.Write(Collation); break;
                case ColumnKind.NVarCharMax: U8(0xE7); U16(0xFFFF); buffer.Write(Collation); break;
                case ColumnKind.VarBinary: U8(0xA5); U16(8000); break;
                case ColumnKind.VarBinaryMax: U8(0xA5); U16(0xFFFF); break;
            }
            BVarChar(column.Name.Length > 128 ? column.Name.Substring(0, 128) : column.Name);
        }
    }

    /// <summary>Writes a ROW token; values must already be converted by <see cref="ResultTypes.Choose"/>.</summary>
    /// <param name="columns">The columns.</param>
    /// <param name="values">The converted values (null for NULL).</param>
    public void Row(IReadOnlyList<ResultColumn> columns, object[] values)
    {
        U8(0xD1);
        for (int i = 0; i < columns.Count; i++)
        {
            object value = values[i];
            switch (columns[i].Kind)
            {
                case ColumnKind.Int:
                    if (value == null) { U8(0); } else { U8(4); I32((int)(long)value); }
                    break;
                case ColumnKind.BigInt:
                    if (value == null) { U8(0); } else { U8(8); U64((ulong)(long)value); }
                    break;
                case ColumnKind.Bit:
                    if (value == null) { U8(0); } else { U8(1); U8((byte)((long)value != 0 ? 1 : 0)); }
                    break;
                case ColumnKind.Float:
                    if (value == null) { U8(0); } else { U8(8); U64((ulong)BitConverter.DoubleToInt64Bits((double)value)); }
                    break;
                case ColumnKind.Decimal:
                    DecimalValue((decimal?)value, columns[i].Scale);
                    break;
                case ColumnKind.DateTime:
                    DateTimeValue((DateTime?)value);
                    break;
                case ColumnKind.NVarChar:
                    if (value == null) { U16(0xFFFF); } else { var b = Encoding.Unicode.GetBytes((string)value); U16((ushort)b.Length); buffer.Write(b); }
                    break;
                case ColumnKind.NVarCharMax:
                    Plp(value == null ? null : Encoding.Unicode.GetBytes((string)value));
                    break;
                case ColumnKind.VarBinary:
                    if (value == null) { U16(0xFFFF); } else { var b = (byte[])value; U16((ushort)b.Length); buffer.Write(b); }
                    break;
                case ColumnKind.VarBinaryMax:
                    Plp((byte[])value);
                    break;
            }
        }
    }

    private void DecimalValue(decimal? value, int scale)
    {
        if (value == null)
        {
            U8(0);
            return;
        }
        decimal d = Math.Round(value.Value, scale, MidpointRounding.AwayFromZero);
        var unscaled = BigInteger.Parse(Math.Abs(d).ToString("F" + scale, CultureInfo.InvariantCulture).Replace(".", string.Empty),
            CultureInfo.InvariantCulture);
        var magnitude = new byte[16];
        unscaled.ToByteArray(isUnsigned: true, isBigEndian: false).CopyTo(magnitude, 0);
        U8(17);
        U8((byte)(d < 0 ? 0 : 1));
        buffer.Write(magnitude);
    }

    private void DateTimeValue(DateTime? value)
    {
        if (value == null)
        {
            U8(0);
            return;
        }
        DateTime v = value.Value;
        int days = (int)(v.Date - SqlEpoch).TotalDays;
        long ticks = (long)Math.Round(v.TimeOfDay.TotalMilliseconds * 0.3, MidpointRounding.AwayFromZero);
        ticks = Math.Min(ticks, 25919999);
        U8(8);
        I32(days);
        U32((uint)ticks);
    }

    private void Plp(byte[] value)
    {
        if (value == null)
        {
            U64(ulong.MaxValue);
            return;
        }
        U64((ulong)value.Length);
        if (value.Length > 0)
        {
            U32((uint)value.Length);
            buffer.Write(value);
        }
        U32(0);
    }

    private void BVarChar(string text)
    {
        U8((byte)text.Length);
        Unicode(text);
    }

    private void Unicode(string text) => buffer.Write(Encoding.Unicode.GetBytes(text));

    private void U8(byte v) => buffer.WriteByte(v);

    private void U16(ushort v) { U8((byte)v); U8((byte)(v >> 8)); }

    private void U32(uint v) { U16((ushort)v); U16((ushort)(v >> 16)); }

    private void I32(int v) => U32((uint)v);

    private void U64(ulong v) { U32((uint)v); U32((uint)(v >> 32)); }
}
