// Stand-in for Microsoft SQL Server used by Pelnemex's tests and runs (SQL Server can't run here).
// Written from the TDS protocol description (MS-TDS) and the project's callers: packet framing and
// little readers for the request payloads.

using System.Buffers.Binary;
using System.Text;

namespace Pelnemex.Stubs.SqlServer;

/// <summary>TDS packet types used here (MS-TDS 2.2.3.1.1).</summary>
public static class PacketType
{
    /// <summary>SQL batch.</summary>
    public const byte SqlBatch = 1;
    /// <summary>Remote procedure call.</summary>
    public const byte Rpc = 3;
    /// <summary>Tabular result (every server answer).</summary>
    public const byte TabularResult = 4;
    /// <summary>Attention (cancel).</summary>
    public const byte Attention = 6;
    /// <summary>Transaction manager request.</summary>
    public const byte TransactionManager = 14;
    /// <summary>LOGIN7.</summary>
    public const byte Login7 = 16;
    /// <summary>PRELOGIN.</summary>
    public const byte PreLogin = 18;
}

/// <summary>One client message: its type, the status of its first packet and the joined payload.</summary>
/// <param name="Type">The packet type.</param>
/// <param name="Status">The status bits of the first packet (0x08 asks for a connection reset).</param>
/// <param name="Payload">The payload of all its packets.</param>
public sealed record TdsMessage(byte Type, byte Status, byte[] Payload);

/// <summary>Reads and writes whole TDS messages, split into packets of the negotiated size.</summary>
public sealed class PacketStream
{
    private readonly Stream stream;
    private readonly int spid;
    private byte packetId;

    /// <summary>Creates the framing over a connected stream.</summary>
    /// <param name="stream">The client's network stream.</param>
    /// <param name="spid">The session id written into every packet header.</param>
    public PacketStream(Stream stream, int spid)
    {
        this.stream = stream;
        this.spid = spid;
    }

    /// <summary>The packet size for answers; changed after LOGIN7.</summary>
    public int PacketSize { get; set; } = 4096;

    /// <summary>Reads one message (all packets up to end-of-message), or null at end of stream.</summary>
    /// <returns>The message, or null when the client went away.</returns>
    public TdsMessage ReadMessage()
    {
        var payload = new MemoryStream();
        byte type = 0;
        byte firstStatus = 0;
        bool first = true;
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header))
            {
                return null;
            }
            int length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            var body = new byte[Math.Max(0, length - 8)];
            if (!ReadExactly(body))
            {
                return null;
            }
            if (first)
            {
                type = header[0];
                firstStatus = header[1];
                first = false;
            }
            payload.Write(body);
            if ((header[1] & 0x01) != 0)
            {
                return new TdsMessage(type, firstStatus, payload.ToArray());
            }
        }
    }

    /// <summary>Sends one message as tabular-result packets of at most <see cref="PacketSize"/> bytes.</summary>
    /// <param name="payload">The token stream to send.</param>
    public void WriteMessage(byte[] payload)
    {
        int chunk = PacketSize - 8;
        int offset = 0;
        do
        {
            int size = Math.Min(chunk, payload.Length - offset);
            bool last = offset + size >= payload.Length;
            var packet = new byte[size + 8];
            packet[0] = PacketType.TabularResult;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(4), (ushort)spid);
            packet[6] = ++packetId;
            Array.Copy(payload, offset, packet, 8, size);
            stream.Write(packet);
            offset += size;
        }
        while (offset < payload.Length);
        stream.Flush();
    }

    private bool ReadExactly(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n <= 0)
            {
                return false;
            }
            read += n;
        }
        return true;
    }
}

/// <summary>A little-endian cursor over a request payload.</summary>
public sealed class PayloadReader
{
    private readonly byte[] data;

    /// <summary>Creates a reader at the start of the payload.</summary>
    /// <param name="data">The payload.</param>
    public PayloadReader(byte[] data)
    {
        this.data = data;
    }

    /// <summary>The current offset.</summary>
    public int Position { get; set; }

    /// <summary>Whether bytes remain.</summary>
    public bool HasMore => Position < data.Length;

    /// <summary>Looks at the next byte without moving.</summary>
    /// <returns>The byte.</returns>
    public byte Peek() => data[Position];

    /// <summary>Reads a byte.</summary>
    /// <returns>The byte.</returns>
    public byte U8() => data[Position++];

    /// <summary>Reads a little-endian 16-bit value.</summary>
    /// <returns>The value.</returns>
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(Position)); Position += 2; return v; }

    /// <summary>Reads a little-endian 32-bit value.</summary>
    /// <returns>The value.</returns>
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(Position)); Position += 4; return v; }

    /// <summary>Reads a little-endian 64-bit value.</summary>
    /// <returns>The value.</returns>
    public ulong U64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(Position)); Position += 8; return v; }

    /// <summary>Reads raw bytes.</summary>
    /// <param name="count">How many.</param>
    /// <returns>The bytes.</returns>
    public byte[] Bytes(int count) { var v = data.AsSpan(Position, count).ToArray(); Position += count; return v; }

    /// <summary>Reads UCS-2 characters.</summary>
    /// <param name="chars">How many characters.</param>
    /// <returns>The text.</returns>
    public string Unicode(int chars) { var v = Encoding.Unicode.GetString(data, Position, chars * 2); Position += chars * 2; return v; }

    /// <summary>Reads a B_VARCHAR (byte length in characters, then UCS-2).</summary>
    /// <returns>The text.</returns>
    public string BVarChar() => Unicode(U8());

    /// <summary>Skips the ALL_HEADERS block at the start of a batch, RPC or TM request and returns
    /// the transaction descriptor it carries (0 when none).</summary>
    /// <returns>The transaction descriptor.</returns>
    public ulong SkipAllHeaders()
    {
        int start = Position;
        uint total = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(Position));
        // A payload without ALL_HEADERS (TDS 7.1 clients) starts with text; a plausible total
        // length is at least 4 and fits the payload.
        if (total < 4 || total > data.Length)
        {
            return 0;
        }
        ulong descriptor = 0;
        Position += 4;
        while (Position < start + total)
        {
            int headerStart = Position;
            uint length = U32();
            ushort headerType = U16();
            if (headerType == 2)
            {
                descriptor = U64();
            }
            Position = headerStart + (int)length;
        }
        Position = start + (int)total;
        return descriptor;
    }

    /// <summary>Reads a PLP value (MS-TDS 2.2.5.2.3): null, or the joined chunks.</summary>
    /// <returns>The bytes, or null.</returns>
    public byte[] Plp()
    {
        ulong total = U64();
        if (total == ulong.MaxValue)
        {
            return null;
        }
        var result = new MemoryStream();
        while (true)
        {
            uint chunk = U32();
            if (chunk == 0)
            {
                return result.ToArray();
            }
            result.Write(data, Position, (int)chunk);
            Position += (int)chunk;
        }
    }
}
