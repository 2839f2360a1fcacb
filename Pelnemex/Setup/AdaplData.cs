/*
 * Parses a form's variable data block: a size prefix, the variable records, and a symbol table
 * stored right after them. The constructor reads the size, seeks past the block to load the symbol
 * table keyed by data offset, then seeks back and walks each record (a 20-byte AdaplVariableHeader
 * followed by padded element bytes). Each record is typed and named from the symbol at the same
 * offset. Each element becomes a byte array or null, and a copy is kept for Reset. Finally the
 * whole block is re-read as raw bytes into Data.
 */
using Pelnemex.Constants;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Pelnemex.Setup
{
    /// <summary>
    /// Define the variables in the form
    /// </summary>
    public class AdaplData
    {
        /// <summary>
        /// Get the data
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// Symbol table initially from a file
        /// </summary>
        private readonly Dictionary<int, AdaplSymbol> symbolTable = new Dictionary<int, AdaplSymbol>();

        /// <summary>
        /// List of variables
        /// </summary>
        public Dictionary<int, AdaplVariable> Variables = new Dictionary<int, AdaplVariable>();

        /// <summary>
        /// The binaryReader
        /// </summary>
        private readonly BinaryReader binaryReader;

        /// <summary>
        /// Read interpreter form variables.
        /// </summary>
        /// <param name="reader">BinaryReader</param>
        public AdaplData(BinaryReader reader)
        {
            // The reader is kept in a field because ReadSymbols and ReadString read through it
            // rather than through a parameter.
            binaryReader = reader;
            DataSize = reader.ReadInt32();
            // The size must fit in what remains of the stream, so the seeks and reads below stay
            // inside it.
            if (DataSize < 0 || DataSize > reader.BaseStream.Length - reader.BaseStream.Position)
                throw new InvalidDataException("Form data size exceeds the form file.");
            // Position of the first variable header; the offsets used as keys in the symbol table
            // and in Variables count from here.
            var savedOffset = reader.BaseStream.Position;

            // First read the symbols
            reader.BaseStream.Seek(DataSize, SeekOrigin.Current);
            // The symbol table is loaded first so each record below can be typed and named as it
            // is read.
            ReadSymbols();

            // Now read the variables
            reader.BaseStream.Seek(savedOffset, SeekOrigin.Begin);
            // offset only advances at the end of each record, by the 20-byte header plus the
            // padded data size, so it points at the next header.
            for (int offset = 0; offset < DataSize; )
            {
                var header = new AdaplVariableHeader(reader);
                int elements = 1;
                var type = AdaplSymbolType.Integer;
                var symbolName = string.Empty;
                AdaplSymbol symbol;
                // A record with no symbol at its offset stays typed as Integer with an empty name.
                if (symbolTable.TryGetValue(offset, out symbol))
                {
                    type = symbol.Type;
                    symbolName = symbol.Name;
                }
                // DimList holds four entries, so more than four dimensions are rejected.
                if (header.Dims < 0 || header.Dims > header.DimList.Length)
                    throw new InvalidDataException("Invalid number of dimensions in form variable.");
                long elementCount = 1;
                for (int dimension = 0; dimension < header.Dims; dimension++)
                {
                    if (header.DimList[dimension] < 0)
                        throw new InvalidDataException("Invalid dimension size in form variable.");
                    // Logical and Double count every dimension; other types treat the last
                    // dimension as the byte length of one element and leave it out. For example,
                    // Dims 2 with DimList {3, 10} gives 3 elements of 11 bytes for a string, but
                    // 30 elements for a Double.
                    if (type == AdaplSymbolType.Logical ||
                        type == AdaplSymbolType.Double ||
                        (dimension < header.Dims - 1))
                    {
                        elementCount *= header.DimList[dimension];
                        // The product is kept in a long so overflow is caught before the cast to
                        // int.
                        if (elementCount > int.MaxValue)
                            throw new InvalidDataException("Form variable size exceeds the form data.");
                    }
                }
                elements = (int)elementCount;
                int bytesToRead;
                switch (type)
                {
                    case AdaplSymbolType.Logical:
                        bytesToRead = 4;
                        break;
                    case AdaplSymbolType.Double:
                        bytesToRead = 8;
                        break;
                    default:
                        // Other types read the last dimension plus one byte per element; with no
                        // dimensions this is 2 bytes.
                        bytesToRead = (header.Dims > 0 ? header.DimList[header.Dims - 1] : 1) + 1;
                        break;
                }
                // Bounds the total element bytes by the block size before any element arrays are
                // allocated.
                if (bytesToRead < 0 || (long)elements * bytesToRead > DataSize)
                    throw new InvalidDataException("Form variable size exceeds the form data.");
                // Padded size of this record's data, used to skip the padding and to advance
                // offset.
                var dataSize = CalculateDataSize(
                    elements,
                    type,
                    header.Dims > 0
                        ? (uint)header.DimList[header.Dims - 1]
                        : 1
                    );
                // The constructor reads nothing; the element bytes after the header are read in
                // the loop below.
                var variable = new AdaplVariable(reader)
                               {
                                   Offset = offset,
                                   Dims = header.Dims,
                                   DimList = header.DimList,
                                   Elements = elements,
                                   Type = type,
                                   Name = symbolName,
                                   Data = new object[elements]
                               };
                // Keyed by header offset, the same key used in the symbol table.
                Variables[offset] = variable;
                int bytesReallyRead = 0;
                for (int element = 0; element < elements; element++)
                {
                    // Read however many bytes we need
                    var value = new byte[bytesToRead];
                    // ReadBytes returns a new array each time, so no two elements share storage.
                    value = reader.ReadBytes(bytesToRead);
                    bytesReallyRead += bytesToRead;
                    bool hasValue = false;
                    switch (type)
                    {
                        case AdaplSymbolType.Logical:
                            hasValue = (value[0] != 0);
                            break;
                        case AdaplSymbolType.Double:
                            hasValue = (BitConverter.ToDouble(value, 0) != 0d);
                            break;
                        default:
                            hasValue = value[0] != 0;
                            break;
                    }
                    // An element whose first byte is zero, or a Double equal to zero, is stored as
                    // null rather than as bytes.
                    if (hasValue)
                        variable.Data[element] = value;
                    else
                        variable.Data[element] = null;
                }
                // Array Clone copies only the references, so InitialData shares the element byte
                // arrays with Data.
                variable.InitialData = (object[])variable.Data.Clone();
                // Skips the alignment padding between the element bytes and the next header.
                if (dataSize > bytesReallyRead)
                    reader.BaseStream.Seek(dataSize - bytesReallyRead, SeekOrigin.Current);
                // 20 is the size of the header read by AdaplVariableHeader.
                offset += 20;
                offset += dataSize;
            }
            Data = new byte[DataSize];
            // The raw block kept in Data is what AdaplInfo.Writer writes back; reading it leaves
            // the stream at the end of the block.
            binaryReader.BaseStream.Seek(savedOffset, SeekOrigin.Begin);
            Data = binaryReader.ReadBytes(DataSize);
        }

        /// <summary>
        /// Calculate actual Data size for a variable element.
        /// </summary>
        /// <param name="nelements">Number of elements</param>
        /// <param name="type">Symbol type</param>
        /// <param name="slen">Field length</param>
        /// <returns>Data size for this variable element</returns>
        int CalculateDataSize(int nelements, AdaplSymbolType type, uint slen)
        {
            var dataSize = 0;
            switch (type)
            {
                case AdaplSymbolType.Logical:
                    dataSize = nelements * 4 + 20;
                    break;
                case AdaplSymbolType.Double:
                    dataSize = nelements * 8 + 20;
                    break;
                default:
                    dataSize = nelements * (int)(slen + 1) + 20;
                    break;
            }
            // Adds 4 minus the remainder, moving header plus data to the next multiple of 4 above
            // the sum; the 20-byte header is then taken off. For one string element with length
            // 10: 11 + 20 = 31, then 32, giving 12.
            dataSize += 4 - dataSize % 4;
            dataSize -= 20;
            return dataSize;
        }

        /// <summary>
        /// Get the data size.
        /// </summary>
        public int DataSize { get; private set; }

        /// <summary>
        /// Read a string of fixed length.
        /// </summary>
        /// <param name="length">Of the string</param>
        /// <returns>Read string</returns>
        string ReadString(int length)
        {
            // Exactly length bytes are always consumed, so the next field starts at a fixed
            // position.
            var value = new byte[length];
            int index = 0;
            bool terminated = false;
            int lastNonBlank = 0;
            while (index != length)
            {
                byte b = binaryReader.ReadByte();
                // Everything after the first zero byte is skipped, so "AB" followed by a zero and
                // padding yields "AB".
                if (b == 0 || terminated)
                {
                    terminated = true;
                    index++;
                    continue;
                }
                value[index++] = b;
                lastNonBlank = index;
            }
            // lastNonBlank counts the bytes copied before the first zero.
            return Encoding.UTF8.GetString(value, 0,lastNonBlank);
        }

        /// <summary>
        /// Read an array of ints as either INT16s or INT32s.
        /// </summary>
        /// <param name="reader">BinaryReader</param>
        /// <param name="size">Number of items to read</param>
        /// <param name="shorts">True if reading as INT16s, false as INT32s</param>
        /// <returns>The array read</returns>
        public static int[] ReadIntArray(BinaryReader reader, int size, bool shorts = false)
        {
            // Each value is widened to int, so callers get the same array type for either width.
            var array = new int[size];
            for (int i = 0; i < size; i++)
            {
                array[i] = shorts
                    ? reader.ReadInt16()
                    : reader.ReadInt32();
            }
            return array;
        }

        /// <summary>
        /// Read symbols
        /// </summary>
        private void ReadSymbols()
        {
            // A count of symbol records follows, then a value where 119 or less selects the
            // narrower layout.
            var nsyms = binaryReader.ReadInt32();                   // Number of symbols
            // In the narrower layout Version, Type, Dim, DimList and Referenced are Int16; Offset
            // and the three 33-byte strings are the same in both layouts.
            bool useshortints = (binaryReader.ReadInt32() <= 119);  // Check if ints are 32s or 16s

            for (int symbol = 0; symbol < nsyms; symbol++)
            {
                try
                {
                    AdaplSymbol sym = new AdaplSymbol();
                    sym.Version = useshortints ? 
                        binaryReader.ReadInt16() :      // symbol table version number,
                        binaryReader.ReadInt32();       // only useful when opening compiled
											            // forms with potentially different
											            // versions
                    sym.Name = ReadString(33);          // symbol's name
                    sym.Type = useshortints ?
                                (AdaplSymbolType)binaryReader.ReadInt16() :
                                (AdaplSymbolType)binaryReader.ReadInt32();         // symbol's type 
                    sym.Offset = binaryReader.ReadInt32(); // offset of data in form data
                    sym.Dim = useshortints ?
                        binaryReader.ReadInt16() :
                        binaryReader.ReadInt32();           // number of dimensions for array
                    sym.DimList = ReadIntArray(binaryReader, 4, useshortints);
                    sym.Tag = ReadString(33);               // the symbol's help tag
                    sym.FdName = ReadString(33);            // The symbol's Fd name
                    sym.Referenced = useshortints ? 
                        binaryReader.ReadInt16() :
                        binaryReader.ReadInt32();            // Number of times symbol is referenced.
                    // A later symbol with the same offset replaces an earlier one.
                    symbolTable[sym.Offset] = sym;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reset the variable values to the on-disk values
        /// </summary>
        public void Reset()
        {
            // Each variable gets a new array copied from InitialData, so later SetValue calls
            // leave InitialData untouched.
            foreach (var variable in Variables.Values)
            {
                variable.Data = (object[])variable.InitialData.Clone();
            }
        }
    }
}
