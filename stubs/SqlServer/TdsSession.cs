// Stand-in for Microsoft SQL Server used by Pelnemex's tests and runs (SQL Server can't run here).
// Written from the TDS protocol description (MS-TDS) and the project's callers: one client
// connection, from PRELOGIN and LOGIN7 to SQL batches, RPC (sp_executesql), transaction manager
// requests and attentions.

using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace Pelnemex.Stubs.SqlServer;

/// <summary>Serves one client connection until it closes.</summary>
public sealed class TdsSession
{
    private static readonly byte[] Empty = Array.Empty<byte>();
    private readonly TcpClient client;
    private readonly string dataFolder;
    private readonly int spid;
    private PacketStream packets;
    private SqliteCatalog catalog;
    private byte[] transactionDescriptor = Empty;
    private ulong lastDescriptor;
    private int loginPacketSize = 4096;

    /// <summary>Creates the session for an accepted client.</summary>
    /// <param name="client">The client.</param>
    /// <param name="dataFolder">Where the catalog files live.</param>
    /// <param name="spid">The session id.</param>
    public TdsSession(TcpClient client, string dataFolder, int spid)
    {
        this.client = client;
        this.dataFolder = dataFolder;
        this.spid = spid;
    }

    /// <summary>Reads requests and answers them until the client goes away.</summary>
    public void Run()
    {
        try
        {
            using (client)
            {
                client.NoDelay = true;
                packets = new PacketStream(client.GetStream(), spid);
                while (true)
                {
                    var message = packets.ReadMessage();
                    if (message == null)
                    {
                        break;
                    }
                    Handle(message);
                }
            }
        }
        catch (IOException)
        {
            // client went away
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"session {spid}: {e}");
        }
        finally
        {
            catalog?.Dispose();
        }
    }

    private void Handle(TdsMessage message)
    {
        var tokens = new TokenWriter();
        if ((message.Status & 0x08) != 0 && catalog != null)
        {
            // RESETCONNECTION: a pooled connection is reused.
            catalog.Reset();
            transactionDescriptor = Empty;
            tokens.EnvChange(18, Empty, Empty);
        }
        switch (message.Type)
        {
            case PacketType.PreLogin:
                packets.WriteMessage(PreLoginResponse());
                return;
            case PacketType.Login7:
                Login(message.Payload, tokens);
                packets.WriteMessage(tokens.ToArray());
                packets.PacketSize = loginPacketSize;
                return;
            case PacketType.SqlBatch:
                Batch(message.Payload, tokens);
                break;
            case PacketType.Rpc:
                Rpc(message.Payload, tokens);
                break;
            case PacketType.TransactionManager:
                TransactionRequest(message.Payload, tokens);
                break;
            case PacketType.Attention:
                tokens.Done(Done.Attention);
                break;
            default:
                tokens.Error(40000, $"The stand-in does not support TDS packet type {message.Type}.");
                tokens.Done(Done.Error);
                break;
        }
        packets.WriteMessage(tokens.ToArray());
    }

    private static byte[] PreLoginResponse()
    {
        // Options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID (empty), MARS (off).
        var options = new (byte Token, byte[] Data)[]
        {
            (0, new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }),
            (1, new byte[] { 2 }),
            (2, new byte[] { 0 }),
            (3, Empty),
            (4, new byte[] { 0 }),
        };
        var result = new MemoryStream();
        int offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            result.WriteByte(token);
            result.WriteByte((byte)(offset >> 8));
            result.WriteByte((byte)offset);
            result.WriteByte((byte)(data.Length >> 8));
            result.WriteByte((byte)data.Length);
            offset += data.Length;
        }
        result.WriteByte(0xFF);
        foreach (var (_, data) in options)
        {
            result.Write(data);
        }
        return result.ToArray();
    }

    private void Login(byte[] payload, TokenWriter tokens)
    {
        var r = new PayloadReader(payload);
        r.U32();                                     // length
        uint clientVersion = r.U32();
        uint packetSize = r.U32();
        // Only the database name is read from LOGIN7. The user name, password and other login
        // fields are ignored, and every login is acknowledged. SQL Server checks the credentials
        // and refuses a bad login with error 18456.
        r.Position = 68;                             // ibDatabase, cchDatabase
        int databaseOffset = r.U16();
        int databaseChars = r.U16();
        string database = databaseChars > 0
            ? Encoding.Unicode.GetString(payload, databaseOffset, databaseChars * 2)
            : "master";

        uint version = clientVersion >= 0x74000004 ? 0x74000004u
            : clientVersion >= 0x730B0003 ? 0x730B0003u
            : clientVersion >= 0x730A0003 ? 0x730A0003u
            : 0x72090002u;
        loginPacketSize = packetSize is >= 512 and <= 32767 ? (int)packetSize : 4096;

        catalog?.Dispose();
        catalog = new SqliteCatalog(dataFolder, database);

        tokens.EnvChange(1, database, "master");
        tokens.EnvChange(7, TokenWriter.Collation, Empty);
        tokens.EnvChange(2, "us_english", string.Empty);
        tokens.LoginAck(version);
        tokens.EnvChange(4, loginPacketSize.ToString(), "4096");
        tokens.Done(Done.Final);
    }

    private void Batch(byte[] payload, TokenWriter tokens)
    {
        var r = new PayloadReader(payload);
        r.SkipAllHeaders();
        string text = Encoding.Unicode.GetString(payload, r.Position, payload.Length - r.Position);
        if (catalog == null)
        {
            tokens.Error(18456, "Login required.", 14);
            tokens.Done(Done.Error);
            return;
        }
        var statements = TSqlRewriter.Split(text);
        if (statements.Count == 0)
        {
            tokens.Done(Done.Final);
            return;
        }
        RunStatements(statements, Array.Empty<KeyValuePair<string, object>>(), tokens, inProcedure: false);
    }

    /// <summary>Runs statements, writing a result set or DONE for each; stops at the first error.</summary>
    /// <returns>False when a statement failed.</returns>
    private bool RunStatements(List<string> statements, IReadOnlyList<KeyValuePair<string, object>> parameters,
        TokenWriter tokens, bool inProcedure)
    {
        byte doneToken = inProcedure ? (byte)0xFF : (byte)0xFD;
        for (int i = 0; i < statements.Count; i++)
        {
            ushort more = inProcedure || i < statements.Count - 1 ? Done.More : Done.Final;
            try
            {
                if (!RunTransactionStatement(statements[i], tokens))
                {
                    // A statement starting with SET gets only a DONE token and is never applied,
                    // so options such as NOCOUNT or the isolation level have no effect in this
                    // stub. SQL Server applies them to the session.
                    if (IsSetOption(statements[i]))
                    {
                        tokens.Done(more, 0, 0, doneToken);
                        continue;
                    }
                    var outcome = catalog.Execute(statements[i], parameters);
                    if (outcome.Columns != null)
                    {
                        tokens.ColumnMetadata(outcome.Columns);
                        foreach (var row in outcome.Rows)
                        {
                            tokens.Row(outcome.Columns, row);
                        }
                        tokens.Done((ushort)(more | Done.Count), Done.SelectCommand, outcome.Rows.Count, doneToken);
                        continue;
                    }
                    if (outcome.RowsAffected >= 0)
                    {
                        tokens.Done((ushort)(more | Done.Count), 0, outcome.RowsAffected, doneToken);
                        continue;
                    }
                }
                tokens.Done(more, 0, 0, doneToken);
            }
            catch (Exception e) when (e is not IOException)
            {
                tokens.Error(e is TdsErrorException t ? t.Number : 50000, e.Message);
                tokens.Done((ushort)((inProcedure ? Done.More : Done.Final) | Done.Error), 0, 0, doneToken);
                return false;
            }
        }
        return true;
    }

    private static bool IsSetOption(string statement) =>
        statement.StartsWith("set ", StringComparison.OrdinalIgnoreCase);

    /// <summary>Handles <c>begin tran</c>, <c>commit</c> and <c>rollback</c> statements.</summary>
    /// <returns>True when the statement was one of those.</returns>
    private bool RunTransactionStatement(string statement, TokenWriter tokens)
    {
        string[] words = statement.ToLowerInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        string second = words.Length > 1 ? words[1] : string.Empty;
        bool tranWord = second is "" or "tran" or "transaction" or "work";
        if (words[0] == "begin" && second is "tran" or "transaction")
        {
            BeginTransaction(tokens);
            return true;
        }
        if (words[0] == "commit" && tranWord)
        {
            CommitTransaction(tokens);
            return true;
        }
        if (words[0] == "rollback" && tranWord)
        {
            RollbackTransaction(tokens);
            return true;
        }
        return false;
    }

    private void BeginTransaction(TokenWriter tokens)
    {
        bool started = !catalog.InTransaction;
        catalog.Begin();
        if (started)
        {
            transactionDescriptor = BitConverter.GetBytes(((ulong)spid << 32) | ++lastDescriptor);
            tokens.EnvChange(8, transactionDescriptor, Empty);
        }
    }

    private void CommitTransaction(TokenWriter tokens)
    {
        catalog.Commit();
        if (!catalog.InTransaction)
        {
            tokens.EnvChange(9, Empty, transactionDescriptor);
            transactionDescriptor = Empty;
        }
    }

    private void RollbackTransaction(TokenWriter tokens)
    {
        catalog.Rollback();
        tokens.EnvChange(10, Empty, transactionDescriptor);
        transactionDescriptor = Empty;
    }

    private void TransactionRequest(byte[] payload, TokenWriter tokens)
    {
        var r = new PayloadReader(payload);
        r.SkipAllHeaders();
        ushort request = r.U16();
        try
        {
            switch (request)
            {
                case 5:                                  // TM_BEGIN_XACT
                    BeginTransaction(tokens);
                    break;
                case 7:                                  // TM_COMMIT_XACT
                case 8:                                  // TM_ROLLBACK_XACT
                    r.BVarChar();                        // transaction name
                    byte flags = r.HasMore ? r.U8() : (byte)0;
                    if (request == 7)
                    {
                        CommitTransaction(tokens);
                    }
                    else
                    {
                        RollbackTransaction(tokens);
                    }
                    if ((flags & 0x01) != 0)             // begin a new one straight away
                    {
                        BeginTransaction(tokens);
                    }
                    break;
                case 9:                                  // TM_SAVE_XACT: savepoints are not kept
                    break;
                default:
                    throw new TdsErrorException(40000, $"The stand-in does not support transaction manager request {request}.");
            }
            tokens.Done(Done.Final);
        }
        catch (TdsErrorException e)
        {
            tokens.Error(e.Number, e.Message);
            tokens.Done(Done.Error);
        }
    }

    private void Rpc(byte[] payload, TokenWriter tokens)
    {
        var r = new PayloadReader(payload);
        r.SkipAllHeaders();
        while (r.HasMore)
        {
            ushort nameLength = r.U16();
            string procedure;
            if (nameLength == 0xFFFF)
            {
                ushort id = r.U16();
                procedure = id == 10 ? "sp_executesql" : "procedure id " + id;
            }
            else
            {
                procedure = r.Unicode(nameLength);
            }
            r.U16();                                     // option flags
            var parameters = new List<KeyValuePair<string, object>>();
            string failure = null;
            while (r.HasMore && r.Peek() is not (0x80 or 0xFF or 0xFE))
            {
                string name = r.BVarChar();
                // The status flags are skipped, so a parameter marked for output is treated as
                // input and no RETURNVALUE token is ever written. SQL Server sends output
                // parameter values back in RETURNVALUE tokens.
                r.U8();                                  // status flags
                try
                {
                    parameters.Add(new(name, ParameterValue(r)));
                }
                catch (NotSupportedException e)
                {
                    failure = e.Message;
                    r.Position = payload.Length;
                }
            }
            bool last = !r.HasMore;
            if (r.HasMore)
            {
                r.U8();                                  // batch separator
            }
            ushort more = last ? Done.Final : Done.More;
            bool ok;
            if (failure != null)
            {
                tokens.Error(8016, failure);
                ok = false;
            }
            else if (procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)
                || procedure.Equals("sys.sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                string statement = parameters.Count > 0 ? parameters[0].Value as string ?? string.Empty : string.Empty;
                var statements = TSqlRewriter.Split(statement);
                // The second parameter, the parameter definition string, is dropped unread, and
                // the remaining values are passed on in order without their declared names or
                // types being checked. SQL Server parses that definition to bind and type the
                // values.
                ok = RunStatements(statements, parameters.Skip(2).ToList(), tokens, inProcedure: true);
                if (ok)
                {
                    tokens.ReturnStatus(0);
                }
            }
            else
            {
                // Any RPC other than sp_executesql fails here with error 2812. This includes the
                // other special procedure ids, such as sp_prepare, sp_execute and sp_prepexec, and
                // ordinary stored procedures, all of which SQL Server runs.
                tokens.Error(2812, $"Could not find stored procedure '{procedure}'.");
                ok = false;
            }
            tokens.Done((ushort)(more | (ok ? 0 : Done.Error)), 0, 0, 0xFE);
        }
    }

    /// <summary>Reads one parameter's TYPE_INFO and value (MS-TDS 2.2.5.4 / 2.2.5.5).</summary>
    private static object ParameterValue(PayloadReader r)
    {
        byte type = r.U8();
        switch (type)
        {
            case 0x1F: return null;                                          // NULLTYPE
            case 0x30: return (long)r.U8();                                  // INT1
            case 0x34: return (long)(short)r.U16();                          // INT2
            case 0x38: return (long)(int)r.U32();                            // INT4
            case 0x7F: return (long)r.U64();                                 // INT8
            case 0x32: return r.U8() != 0;                                   // BIT
            case 0x3B: return (double)BitConverter.Int32BitsToSingle((int)r.U32()); // FLT4
            case 0x3E: return BitConverter.Int64BitsToDouble((long)r.U64()); // FLT8
            case 0x3D: return DateTimeValue(r, 8);                           // DATETIME
            case 0x3A: return DateTimeValue(r, 4);                           // DATETIM4
            case 0x3C: return MoneyValue(r, 8);                              // MONEY
            case 0x7A: return MoneyValue(r, 4);                              // MONEY4
            case 0x26:                                                       // INTN
            {
                r.U8();
                return r.U8() switch
                {
                    0 => null,
                    1 => (long)r.U8(),
                    2 => (long)(short)r.U16(),
                    4 => (long)(int)r.U32(),
                    _ => (long)r.U64(),
                };
            }
            case 0x68:                                                       // BITN
                r.U8();
                return r.U8() == 0 ? null : r.U8() != 0;
            case 0x6D:                                                       // FLTN
            {
                r.U8();
                int length = r.U8();
                return length == 0 ? null
                    : length == 4 ? (double)BitConverter.Int32BitsToSingle((int)r.U32())
                    : BitConverter.Int64BitsToDouble((long)r.U64());
            }
            case 0x6F:                                                       // DATETIMN
            {
                r.U8();
                int length = r.U8();
                return length == 0 ? null : DateTimeValue(r, length);
            }
            case 0x6E:                                                       // MONEYN
            {
                r.U8();
                int length = r.U8();
                return length == 0 ? null : MoneyValue(r, length);
            }
            case 0x6A:                                                       // DECIMALN
            case 0x6C:                                                       // NUMERICN
            {
                r.U8();
                r.U8();                                                      // precision
                int scale = r.U8();
                int length = r.U8();
                if (length == 0)
                {
                    return null;
                }
                bool positive = r.U8() == 1;
                var magnitude = new BigInteger(r.Bytes(length - 1), isUnsigned: true, isBigEndian: false);
                decimal value = (decimal)magnitude / (decimal)BigInteger.Pow(10, scale);
                return positive ? value : -value;
            }
            case 0x24:                                                       // GUIDTYPE
            {
                r.U8();
                int length = r.U8();
                return length == 0 ? null : new Guid(r.Bytes(16));
            }
            case 0xE7:                                                       // NVARCHAR
            case 0xEF:                                                       // NCHAR
            {
                ushort max = r.U16();
                r.Bytes(5);                                                  // collation
                byte[] bytes = max == 0xFFFF ? r.Plp() : ShortValue(r);
                return bytes == null ? null : Encoding.Unicode.GetString(bytes);
            }
            case 0xA7:                                                       // BIGVARCHAR
            case 0xAF:                                                       // BIGCHAR
            {
                ushort max = r.U16();
                r.Bytes(5);
                byte[] bytes = max == 0xFFFF ? r.Plp() : ShortValue(r);
                return bytes == null ? null : Encoding.Latin1.GetString(bytes);
            }
            case 0xA5:                                                       // BIGVARBINARY
            case 0xAD:                                                       // BIGBINARY
            {
                ushort max = r.U16();
                return max == 0xFFFF ? r.Plp() : ShortValue(r);
            }
            case 0xF1:                                                       // XML
            {
                if (r.U8() != 0)
                {
                    r.BVarChar();
                    r.BVarChar();
                    r.Unicode(r.U16());
                }
                byte[] bytes = r.Plp();
                return bytes == null ? null : Encoding.Unicode.GetString(bytes).TrimStart('\uFEFF');
            }
            case 0x63:                                                       // NTEXT
            case 0x23:                                                       // TEXT
            case 0x22:                                                       // IMAGE
            {
                r.U32();
                if (type != 0x22)
                {
                    r.Bytes(5);
                }
                int pointer = r.U8();
                if (pointer == 0)
                {
                    return null;
                }
                r.Bytes(pointer + 8);                                        // text pointer, timestamp
                byte[] bytes = r.Bytes((int)r.U32());
                return type == 0x63 ? Encoding.Unicode.GetString(bytes)
                    : type == 0x23 ? Encoding.Latin1.GetString(bytes)
                    : bytes;
            }
            case 0x28:                                                       // DATEN
            {
                int length = r.U8();
                return length == 0 ? null : DateTime.MinValue.AddDays(ThreeBytes(r));
            }
            case 0x29:                                                       // TIMEN
            case 0x2A:                                                       // DATETIME2N
            case 0x2B:                                                       // DATETIMEOFFSETN
            {
                int scale = r.U8();
                int length = r.U8();
                if (length == 0)
                {
                    return null;
                }
                int timeLength = length - (type == 0x29 ? 0 : 3) - (type == 0x2B ? 2 : 0);
                var timeBytes = new byte[8];
                Array.Copy(r.Bytes(timeLength), timeBytes, timeLength);
                long units = BitConverter.ToInt64(timeBytes);
                long ticks = units * (long)Math.Pow(10, 7 - scale);
                DateTime date = type == 0x29 ? DateTime.MinValue : DateTime.MinValue.AddDays(ThreeBytes(r));
                if (type == 0x2B)
                {
                    // The offset is read and thrown away, so the result is a plain DateTime with
                    // no offset attached. SQL Server keeps the offset as part of a datetimeoffset
                    // value.
                    r.U16();                                                 // offset: value is UTC
                }
                return date.AddTicks(ticks);
            }
            default:
                // Types not listed here make the whole RPC request fail with error 8016, and the
                // remaining payload is skipped. Table-valued and sql_variant parameters are among
                // them, though SQL Server accepts both.
                throw new NotSupportedException($"The stand-in does not support parameters of TDS type 0x{type:X2}.");
        }
    }

    private static byte[] ShortValue(PayloadReader r)
    {
        ushort length = r.U16();
        return length == 0xFFFF ? null : r.Bytes(length);
    }

    private static int ThreeBytes(PayloadReader r)
    {
        byte[] b = r.Bytes(3);
        return b[0] | b[1] << 8 | b[2] << 16;
    }

    private static DateTime DateTimeValue(PayloadReader r, int length)
    {
        var epoch = new DateTime(1900, 1, 1);
        if (length == 4)
        {
            int days4 = r.U16();
            int minutes = r.U16();
            return epoch.AddDays(days4).AddMinutes(minutes);
        }
        int days = (int)r.U32();
        uint ticks = r.U32();
        return epoch.AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
    }

    private static decimal MoneyValue(PayloadReader r, int length)
    {
        if (length == 4)
        {
            return (int)r.U32() / 10000m;
        }
        long high = (int)r.U32();
        long low = r.U32();
        return ((high << 32) | low) / 10000m;
    }
}
