using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Text;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Delegates;

namespace Pelnemex.Setup
{
    /// <summary>
    /// Provides methods to read and write Generated Files
    /// </summary>
    [DataContract, Serializable]
    public class PelnemexFileIO : IPelnemexFileIO
    {
        /// <summary>
        /// Represents the method that notifies an object has been changed.
        /// </summary>
        [NonSerialized]
        private ObjectChangedDelegate objectChanged;

        /// <summary>
        /// Not serialized, like objectChanged, so a deserialized object starts with no handlers.
        /// </summary>
        [NonSerialized]
        private EventHandler update;

        /// <summary>
        /// Holds the first 2 bytes of a Genererated File
        /// </summary>
        protected MagicNumber magic;

        /// <summary>
        /// Holds the <see cref="System.Text.Encoding">Encoding</see> object for this instance
        /// </summary>
        protected Encoding pelnemexFileIoEncoding;

        /// <summary>
        /// Provides read access to the underlying file
        /// </summary>
        [NonSerialized]
        protected BinaryReader binaryReader;

        /// <summary>
        /// Provides write access to the underlying file
        /// </summary>
        [NonSerialized]
        protected BinaryWriter binaryWriter;

        /// <summary>
        /// The default OEM code page
        /// </summary>
        /// See Code Page Identifiers on: http://msdn.microsoft.com/en-us/library/dd317756.aspx
        public const int DosCodePage = 850;

        /// <summary>
        /// The default ANSI code page for Western Europe
        /// </summary>
        /// See Code Page Identifiers on: http://msdn.microsoft.com/en-us/library/dd317756.aspx
        public const int AnsiCodePage = 1252;

        /// <summary>
        /// The UTF8 code page
        /// </summary>
        /// See Code Page Identifiers on: http://msdn.microsoft.com/en-us/library/dd317756.aspx
        public const int Utf8CodePage = 65001;

        /// <summary>
        /// Holds the Character Set used to load and save the file
        /// </summary>
        protected CharacterSet pelnemexFileIoCharacterSet = CharacterSet.Utf8;

        /// <summary>
        /// Gets or sets the method that is called when this instance is changed
        /// </summary>
        [IgnoreDataMember]
        public ObjectChangedDelegate ObjectChanged
        {
            get { return objectChanged; }
            set { objectChanged = value; }
        }

        /// <summary>
        /// Subscribe to the <see cref="Update"/> event
        /// </summary>
        public event EventHandler Update
        {
            add { update += value; }
            remove
            {
                update -= value;
            }
        }

        /// <summary>
        /// Triggers the <see cref="Update">Update</see> event
        /// </summary>
        public void OnUpdate()
        {
            if (update != null)
            {
                update(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Removes all event handlers to the current <see cref="IPelnemexFileIO">IPelnemexFileIO</see> object.
        /// </summary>
        public void ResetHandlers()
        {
            ObjectChanged = null;
            update = null;
        }

        /// <summary>
        /// Triggers the <see cref="ObjectChanged">ObjectChanged</see> event
        /// </summary>
        /// <param name="sender">The IPelnemexFileIo object</param>
        public virtual void OnObjectChanged(Object sender)
        {
            // Marks the sender modified when it is a top-level object. ObjectChanged is forwarded
            // only for a change reported by another object and passes this, so the notice climbs
            // one owner at a time; a change the object reports about itself stops here. Update is
            // always raised.
            TopPelnemexObject t = sender as TopPelnemexObject;
            if (t != null)
            {
                t.Modified = true;
            }

            if (!ReferenceEquals(sender, this))
            {
                if (ObjectChanged != null)
                {
                    ObjectChanged(this);
                }
            }
            OnUpdate();
        }

        /// <summary>
        /// Triggers the <see cref="ObjectChanged">ObjectChanged</see> event
        /// </summary>
        public void OnListChanged()
        {
            // Passing this means ObjectChanged is not raised, only the modified flag and Update.
            OnObjectChanged(this);
        }

        /// <summary>
        /// Gets or sets the Character Set used to Load and save the Generator file 
        /// </summary>
        public CharacterSet CharacterSet
        {
            get
            {
                return pelnemexFileIoCharacterSet;
            }
            set
            {
                // Clearing the cached encoding makes Encoding rebuild it for the new character set
                // on next access.
                if (pelnemexFileIoCharacterSet != value)
                {
                    pelnemexFileIoCharacterSet = value;
                    pelnemexFileIoEncoding = null;
                    OnObjectChanged(this); // just in case...
                }
            }
        }

        /// <summary>
        /// Gets the System.Text.Encoding based on the <see cref="CharacterSet"/> setting
        /// </summary>
        public Encoding Encoding
        {
            get
            {
                // Built on first access. StringWrite and StringRead use the field directly, so
                // Encoding must have been read since the last CharacterSet change before they are
                // called.
                if (pelnemexFileIoEncoding == null)
                {
                    int codePage = CharacterSetToCodePage(pelnemexFileIoCharacterSet);
                    pelnemexFileIoEncoding = Encoding.GetEncoding(GetCodePageName(codePage));
                }
                return pelnemexFileIoEncoding;
            }
        }

        /// <summary>
        /// Writes a <see cref="System.String">String</see> in the file encoding followed by an ascii 0.
        /// </summary>
        /// <param name="text">The System.String to write</param>
        protected void StringWrite(String text)
        {
            // Null writes only the zero terminator, so it reads back as an empty string.
            if (text != null)
            {
                binaryWriter.Write(pelnemexFileIoEncoding.GetBytes(text));
            }
            binaryWriter.Write((byte)0);
        }

        /// <summary>
        /// Reads a <see cref="System.DateTime">DateTime</see> struct
        /// </summary>
        /// <returns>A <see cref="System.DateTime">DateTime</see> struct</returns>
        public DateTime ReadDateTime()
        {
            // The stored value is a signed 32-bit count of seconds from the 1970 origin, with no
            // time-zone conversion; the result has an unspecified Kind.
            return new DateTime(1970, 1, 1).AddSeconds(binaryReader.ReadInt32());
        }

        /// <summary>
        /// Writes the specified DateTime struct to file
        /// </summary>
        /// <param name="dateTime">The DateTime struct to write</param>
        protected void WriteDateTime(DateTime dateTime)
        {
            // Fractions of a second are dropped by the cast, so values round-trip only to whole
            // seconds.
            binaryWriter.Write((int)dateTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
        }

        /// <summary>Reads a string from the current stream.</summary>
        /// <param name="binaryReader"/>
        /// <param name="characterSet"/>
        /// <returns>The next string from the current stream.</returns>
        /// <remarks>StringReader is Static because in many cases it is needed without the holder object
        /// as with Metafiles for example.</remarks>
        public static string StringReader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            // The last looked-up encoding is kept in static fields shared by every instance, so
            // the lookup reruns only when the character set differs from the previous call.
            if (characterSet != currentCharacterSet)
            {
                currentCharacterSet = characterSet;
                currentCodePage = CharacterSetToCodePage(currentCharacterSet);
                currentEncoding = Encoding.GetEncoding(GetCodePageName(currentCodePage));
            }

            return StringReader(binaryReader, currentEncoding);
        }

        /// <summary>Reads a Guid from the current stream.</summary>
        /// <param name="binaryReader"/>
        /// <param name="characterSet"/>
        /// <returns>The saved Guid.</returns>
        /// <remarks>Read and Write (de)serialized string</remarks>
        public static Guid GuidReader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            string s = StringReader(binaryReader, characterSet);
            // Blank text gives Guid.Empty; any other text that is not a Guid makes Guid.Parse
            // throw.
            return string.IsNullOrWhiteSpace(s) ? Guid.Empty : Guid.Parse(s);
        }

        /// <summary>Reads a string from the current stream.</summary>
        /// <returns>The next string from the current stream.</returns>
        protected String StringRead()
        {
            return StringReader(binaryReader, pelnemexFileIoEncoding);
        }

        public static string StringReader(BinaryReader binaryReader, Encoding encoding)
        {
            // Encoding has no == overload, so this path runs only for the very Encoding.UTF8
            // instance. Characters are decoded by the reader's own encoding, not by the argument.
            // The zero terminator is consumed and not returned, and the shared builder is cleared
            // first because it still holds the previous string.
            if (encoding == Encoding.UTF8)
            {
                s.Clear();
                char c = binaryReader.ReadChar();
                while (c != 0)
                {
                    s.Append(c);
                    c = binaryReader.ReadChar();
                }
                return s.ToString();
            }
            else
            {
                // Bytes are gathered up to the zero terminator, the buffer doubling from 4096 as
                // needed, and decoded once so multi-byte sequences are never split.
                Byte[] bytes = new Byte[4096];
                int index = 0x0;
                byte b = binaryReader.ReadByte();
                while (b != 0)
                {
                    if (index == bytes.Length)
                    {
                        Array.Resize(ref bytes, bytes.Length * 2);
                    }
                    bytes[index++] = b;
                    b = binaryReader.ReadByte();
                }
                return encoding.GetString(bytes, 0, index);
            }
        }

        /// <summary>
        /// Reads a string from the current stream.
        /// </summary>
        /// <param name="binaryReader"/>
        /// <param name="characterSet"/>
        /// <param name="length">The length of the fixed length string.</param>
        /// <returns></returns>
        public static string StringReader(BinaryReader binaryReader, CharacterSet characterSet, int length)
        {
            int codePage = CharacterSetToCodePage(characterSet);
            return StringReader(binaryReader, Encoding.GetEncoding(GetCodePageName(codePage)), length);
        }

            /// <summary>
            /// Reads a string from the current stream.
            /// </summary>
            /// <param name="binaryReader"/>
            /// <param name="encoding"/>
            /// <param name="length">The length of the fixed length string.</param>
            /// <returns>The string from the current stream.</returns>
        public static string StringReader(BinaryReader binaryReader, Encoding encoding, int length)
        {
            // Always consumes exactly length bytes. Control bytes other than tab, LF, CR and zero
            // are dropped, while zero bytes are kept, so padding comes back as trailing '\0'
            // characters: "AB" plus two zeros with length 4 gives "AB\0\0".
            byte[] bytes = new byte[length];
            int writeIndex = 0;
            for (int i = 0; i < length; i++)
            {
                byte b = binaryReader.ReadByte();

                // weird chars (0-31), also let tab, LF, CR, 0x0 pass
                if (b >= 0x20 || b == 0x9 || b == 0xA || b == 0xD || b == 0x0)
                {
                    bytes[writeIndex++] = b;
                }
            }
            return encoding.GetString(bytes, 0, writeIndex);
        }

        protected string StringReadWithLimit(BinaryReader binaryReader, CharacterSet characterSet, int limit)
        {
            // Stops at a zero byte, which is consumed, or after limit bytes, so at most limit
            // bytes are read and no terminator is consumed when the limit is hit.
            byte[] bytes = new byte[limit]; // read fixed string length for old XREF objects / new imported data
            Encoding encoding = Encoding.GetEncoding(GetCodePageName(CharacterSetToCodePage(characterSet)));
            int writeIndex = 0;
            while (writeIndex < limit)
            {
                byte b = binaryReader.ReadByte();
                if (b == 0x0)
                {
                    break;
                }
                bytes[writeIndex++] = b;
            }
            return encoding.GetString(bytes, 0, writeIndex);
        }

        /// <summary>
        /// Writes a string to the stream
        /// </summary>
        /// <param name="binaryWriter"/>
        /// <param name="characterSet"/>
        /// <param name="text">The text to write</param>
        public static void StringWriter(BinaryWriter binaryWriter, CharacterSet characterSet, string text)
        {
            // A null text writes only the terminator. The encoding is looked up on every call.
            if (text != null)
            {
                int codePage = CharacterSetToCodePage(characterSet);
                Encoding encoding = Encoding.GetEncoding(GetCodePageName(codePage));
                binaryWriter.Write(encoding.GetBytes(text));
            }
            binaryWriter.Write((byte)0);
        }

        // <summary>Writes a Guid to the current stream.</summary>
        public static void GuidWriter(BinaryWriter binaryWriter, CharacterSet characterSet, Guid guid)
        {
            // Uses the default Guid format, which GuidReader parses back.
            StringWriter(binaryWriter, characterSet, guid.ToString());
        }

    // <summary>
    // Based on CodePage, return valid name.
    // </summary>
    // <param name="codePage">The code page.</param>
    // <returns>A valid name of a code page.</returns>
        public static String GetCodePageName(int codePage)
        {
            // Only these three code pages have names; any other value, including the 0 returned
            // for an unmapped CharacterSet, gives string.Empty.
            string result = string.Empty;
            switch (codePage)
            {
                case DosCodePage:
                    result = "ibm850";
                    break;
                case AnsiCodePage:
                    result = "windows-1252";
                    break;
                case Utf8CodePage:
                    result = "utf-8";
                    break;
            }
            return result;
        }

        /// <summary>Maps a <see cref="CharacterSet">CharacterSet</see> to a specific Codepage.</summary>
        /// <returns> An Integer, the code page</returns>
        public static int CharacterSetToCodePage(CharacterSet characterSet)
        {
            // Any character set not listed maps to 0, which GetCodePageName does not name.
            switch (characterSet)
            {
                case CharacterSet.Oem: return DosCodePage;
                case CharacterSet.Ansi: return AnsiCodePage;
                case CharacterSet.Utf8: return Utf8CodePage;
                default: return 0;
            }
        }

        /// <summary>
        /// Read the first two bytes of a Generated File to determine if this is a valid file type.
        /// </summary>
        protected void ReadMagic()
        {
            // BinaryReader reads little-endian, so the first byte of the file is the low byte of
            // the magic number.
            magic = (MagicNumber)binaryReader.ReadInt16();
        }

        /// <summary>
        /// Reads the type of the next global object in stream.
        /// </summary>
        /// <returns>An enumerated <see cref="Pelnemex.Constants.ObjectType"/> value.</returns>
        protected ObjectType ReadObjectType()
        {
            return (ObjectType)binaryReader.ReadInt16();
        }

        /// <summary>
        /// Reads a signed 16-bit integer from the underlying stream.
        /// </summary>
        /// <returns>A 16-bit signed integer read from the stream.</returns>
        protected int ReadElementCount()
        {
            // The count is stored in 16 bits, so it is limited to the Int16 range and can read
            // back negative.
            return binaryReader.ReadInt16();
        }

        /// <summary>
        /// Reads the <see cref="ScreenBehaviour">ScreenBehaviour</see> from the underlying stream.
        /// </summary>
        /// <returns><see cref="ScreenBehaviour">ScreenBehaviour</see> read from the stream.</returns>
        protected ScreenBehaviour ReadScreenBehaviour()
        {
            return (ScreenBehaviour)binaryReader.ReadInt16();
        }

        /// <summary>
        /// Reads a string from the underlying stream.
        /// </summary>
        /// <returns>The text string read from the stream.</returns>
        protected String ReadString()
        {
            return StringReader(binaryReader, pelnemexFileIoCharacterSet);
        }

        /// <summary>
        /// Reads a signed 16-bit integer from the underlying stream and advances the current stream by two bytes.
        /// </summary>
        /// <returns>A 16-bit signed integer read from the stream.</returns>
        protected Int16 ReadInt16()
        {
            return binaryReader.ReadInt16();
        }

        /// <summary>
        /// Reads a signed 32-bit integer from the underlying stream and advances the current stream by four bytes.
        /// </summary>
        /// <returns>A 32-bit signed integer read from the stream.</returns>
        protected Int32 ReadInt32()
        {
            return binaryReader.ReadInt32();
        }

        /// <summary>
        /// Reads a color from the underlying stream.
        /// </summary>
        /// <returns>The color read from the stream.</returns>
        protected PelnemexColor ReadColor()
        {
            // Colours are stored as one little-endian 32-bit ARGB value.
            return PelnemexColor.FromArgb(binaryReader.ReadInt32());
        }

        /// <summary>
        /// Needed for serializer to ignore database objects.
        /// </summary>
        /// <returns></returns>
        public Boolean ShouldSerializeObjectChanged()
        {
            // By the XmlSerializer ShouldSerialize naming pattern, returning false keeps
            // ObjectChanged out of the output.
            return false;
        }

        #region Fields
        /// <summary>
        /// Static initializers run in textual order; each of the next two reads the field above it,
        /// so they must stay in this order.
        /// </summary>
        private static CharacterSet currentCharacterSet = CharacterSet.Utf8;
        private static int currentCodePage = PelnemexFileIO.CharacterSetToCodePage(currentCharacterSet);
        private static Encoding currentEncoding = System.Text.Encoding.GetEncoding(GetCodePageName(currentCodePage));
        /// <summary>
        /// One builder shared by every call of the UTF-8 StringReader path.
        /// </summary>
        private static readonly StringBuilder s = new StringBuilder(100);
        #endregion
    }

    /// <summary>
    /// Metric calculations for the Pelnemex Layout Grid
    /// </summary>
    public class PelnemexGrid
    {
        /// <summary>
        /// Width of an PelnemexGrid column in Pixels
        /// </summary>
        /// Columns are 1 character wide
        public const Int32 PixelsPerColumn = 10;

        /// <summary>
        /// Height of an PelnemexGrid row in Pixels
        /// </summary>
        /// Rows are 2 lines tall
        public const Int32 PixelsPerRow = 25;

        //*****************
        // Column Operators
        //*****************
        /// <summary>
        /// Convert a pixel to absolute column
        /// </summary>
        /// <param name="pixel">The pixel</param>
        /// <returns>The pixel in absolute column</returns>
        public static Int32 PixelToColumn(Int32 pixel)
        {
            // Columns are 1-based: pixels 0 to 9 give column 1, pixel 10 gives column 2.
            return pixel / PelnemexGrid.PixelsPerColumn + 1;
        }

        /// <summary>
        /// Convert an absolute column to a pixel
        /// </summary>
        /// <param name="column">The absolute column</param>
        /// <returns>The absolute column as a pixel</returns>
        public static Int32 ColumnToPixel(Int32 column)
        {
            // Returns the column's left edge: column 1 is pixel 0, column 3 is pixel 20.
            return (column - 1) * PelnemexGrid.PixelsPerColumn;
        }

        //****************
        // Row Operators
        //****************

        /// <summary>
        /// Convert a pixel to absolute row
        /// </summary>
        /// <param name="pixel">The pixel</param>
        /// <returns>The pixel in absolute row</returns>
        public static Int32 PixelToRow(Int32 pixel)
        {
            // Rows are 1-based: pixels 0 to 24 give row 1, pixel 25 gives row 2.
            return pixel / PelnemexGrid.PixelsPerRow + 1;
        }

        /// <summary>
        /// Convert an absolute row to a pixel
        /// </summary>
        /// <param name="row">The absolute row</param>
        /// <returns>The absolute row as a pixel</returns>
        public static Int32 RowToPixel(Int32 row)
        {
            return (row - 1) * PelnemexGrid.PixelsPerRow;
        }

        //**************
        //Mass Operators
        //**************

        /// <summary>
        /// Convert columns to pixels
        /// </summary>
        /// <param name="columns">The number of columns</param>
        /// <returns>The number of columns as pixels</returns>
        public static Int32 ColumnsToPixel(Int32 columns)
        {
            // Converts a count, not a position, so there is no 1-based offset: 3 columns are 30
            // pixels.
            return columns * PelnemexGrid.PixelsPerColumn;
        }

        /// <summary>
        /// Convert pixels to columns
        /// </summary>
        /// <param name="pixels">Pixels</param>
        /// <returns>Columns</returns>
        public static Int32 PixelToColumns(Int32 pixels)
        {
            // Partial columns are cut off: 19 pixels give 1 column.
            return pixels / PelnemexGrid.PixelsPerColumn;
        }


        /// <summary>
        /// Convert rows to pixels
        /// </summary>
        /// <param name="rows">The number of rows</param>
        /// <returns>The number of rows as pixels</returns>
        public static Int32 RowsToPixel(Int32 rows)
        {
            return rows * PelnemexGrid.PixelsPerRow;
        }

        /// <summary>
        /// Convert pixels to rows
        /// </summary>
        /// <param name="pixels">Pixels</param>
        /// <returns>Rows</returns>
        public static Int32 PixelToRows(Int32 pixels)
        {
            return pixels / PelnemexGrid.PixelsPerRow;
        }

        /// <summary>
        /// Determine if x moves to next X column using deltaX
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="deltaX">deltaX</param>
        /// <returns></returns>
        public static bool SnapX(Int32 x, Int32 deltaX)
        {
            // True when x + deltaX lands exactly on a column boundary, as with 7 + 3.
            return ((x + deltaX) % PelnemexGrid.PixelsPerColumn) == 0;
        }

        /// <summary>
        /// Determine the nearest X column pixel
        /// </summary>
        /// <param name="x">x</param>
        /// <returns>The nearest X</returns>
        public static Int32 NearestX(Int32 x)
        {
            // Rounds half up: 14 gives 10, 15 gives 20. The remainder keeps the sign of x, so
            // negative values are cut toward zero.
            Int32 r1 = x % PelnemexGrid.PixelsPerColumn;
            Int32 q1 = x / PelnemexGrid.PixelsPerColumn;
            if (r1 >= PelnemexGrid.PixelsPerColumn / 2)
            {
                return ((q1 + 1) * PelnemexGrid.PixelsPerColumn);
            }
            return (q1 * PelnemexGrid.PixelsPerColumn);
        }

        /// <summary>
        /// Determine the nearest Y row pixel
        /// </summary>
        /// <param name="y">y</param>
        /// <returns>The nearest Y</returns>
        public static Int32 NearestY(Int32 y)
        {
            Int32 r1 = y % PelnemexGrid.PixelsPerRow;
            Int32 q1 = y / PelnemexGrid.PixelsPerRow;
            // PixelsPerRow / 2 is 12 in integer division, so a remainder of 13 or more rounds up:
            // 37 gives 25, 38 gives 50.
            if (r1 > PelnemexGrid.PixelsPerRow / 2)
            {
                return ((q1 + 1) * PelnemexGrid.PixelsPerRow);
            }
            return (q1 * PelnemexGrid.PixelsPerRow);
        }

        /// <summary>
        /// Determine if y moves to next Y row using deltaY
        /// </summary>
        /// <param name="y">y</param>
        /// <param name="deltaY">deltaY</param>
        /// <returns></returns>
        public static bool SnapY(Int32 y, Int32 deltaY)
        {
            // True when y + deltaY lands exactly on a row boundary, as with 20 + 5.
            return ((y + deltaY) % PelnemexGrid.PixelsPerRow) == 0;
        }
    }
}
