/*
 * Holds one record of a CBF data file as a list of tagged, numbered fields, and moves it between
 * the file, XML and index keys. Read parses a use block (a position word that must equal the
 * record's own offset, plus a signed size), then the RecordHeader, then fields up to the header's
 * length. Write and Update emit the same layout through the Reader and Writer taken from the
 * database's CbfFile. SeekNext and SeekPrevious find neighbouring records by scanning for a 32-bit
 * value equal to its own offset. FreeTextKeys and IndexKeys derive keys from the fields an
 * IndexInfo names, reusing one list each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Globalization;

namespace Pelnemex.Setup.Cbf
{
    using Pelnemex.Constants;
    using Pelnemex.Interfaces;
    using Pelnemex.Setup.Constants;
    using Pelnemex.Setup.Database;
    using Pelnemex.Setup.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    /// <summary>
    /// Representation of a CBF record
    /// </summary>
    public class Record
    {
        /// <summary>
        /// Source of the address-space mode and, through its CbfFile, of the Reader and Writer; the
        /// DatabaseInfo property setter keeps those two in step with it.
        /// </summary>
        private Pelnemex.Setup.Database.CbfDatabaseInfo databaseInfo;
        private List<Field> fieldList = new List<Field>();
        private readonly List<string> freeTextKeys = new List<string>();
        private readonly List<KeyInfo> indexKeys = new List<KeyInfo>();
        /// <summary>
        /// Reader and Writer are references to the database file's own reader and writer, so every
        /// record of that database moves the same stream position.
        /// </summary>
        public BinaryReader Reader;
        public BinaryWriter Writer;
        /// <summary>
        /// Characters at which MakeKeys cuts text into separate tokens; text on either side of one
        /// never ends up in the same key.
        /// </summary>
        private static readonly char[] separators = { ' ', '[', ']', ';', ',', '!', '@', '(', ')', '|', '{', '}', '<', '>', '?', '\r', '\n', '\t' };
        /// <summary>
        /// Characters that join parts of a token: Concat keeps the whole token and also the parts
        /// between them, and a token made only of these characters yields no key.
        /// </summary>
        private static readonly char[] concatenators = { '"', '`', '-', '=', '\\', '.', '/', '~', '#', '$', '%', '^', '&', '_', '+', ':', '\'', '*' };
        /// <summary>
        /// Set only by Read and Clone: Valid after a clean read, Deleted for a negative size,
        /// Incomplete when a field failed to read, Invalid when the use block does not match its
        /// position.
        /// </summary>
        private RecordState recordState;

        /// <summary>
        /// Needs both databaseInfo and Header, so a record made by the parameterless constructor
        /// throws here until they are set.
        /// </summary>
        public override string ToString()
        {
            return databaseInfo.BaseName + ", " + Header.Priref.ToString();
        }

        public CbfDatabaseInfo DatabaseInfo
        {
            get { return databaseInfo; }
            // Also repoints Reader and Writer at the new database's CbfFile, which must be
            // non-null here.
            set
            {
                databaseInfo = value;
                Reader = databaseInfo.CbfFile.Reader;
                Writer = databaseInfo.CbfFile.Writer;
            }
        }

        /// <summary>
        /// File offset of this record's use block; Read sets it from the file and Update seeks back
        /// to it before rewriting.
        /// </summary>
        public long UseBlock { get; private set; }

        /// <summary>
        /// Signed record size from the use block: a negative value marks a deleted record, and
        /// SeekNext steps by its absolute value.
        /// </summary>
        public long Size { get; set; }

        public RecordHeader Header { get; set; }

        public List<Field> FieldList
        {
            get { return fieldList; }
            set { fieldList = value; }
        }

        /// <summary>
        /// Looks a field up by tag and occurrence number. Get returns the first match's Data, or
        /// null when none exists; set overwrites the first match or appends a new field, so
        /// assigning to an unused pair grows the record.
        /// </summary>
        public string this[string tag, int occurrence]
        {
            get
            {
                for (int i = 0; i < fieldList.Count; i++)
                {
                    var f = fieldList[i];
                    if (f.Tag == tag && f.Occurrence == occurrence)
                    {
                        return f.Data;
                    }
                }
                return null;
            }
            set
            {
                for (int i = 0; i < fieldList.Count; i++)
                {
                    var f = fieldList[i];
                    if (f.Tag == tag && f.Occurrence == occurrence)
                    {
                        f.Data = value;
                        return;
                    }
                }

                var field = new Field(tag, occurrence);
                field.Data = value;
                fieldList.Add(field);
            }
        }

        /// <summary>
        /// Counts every field with this tag regardless of its occurrence number, so gaps in the
        /// numbering are not detected.
        /// </summary>
        public int RepCount(string tag)
        {
            var count = 0;
            foreach (var f in fieldList)
            {
                if (f.Tag == tag)
                {
                    ++count;
                }
            }

            return count;
        }

        public RecordState RecordState
        {
            get { return recordState; }
        }

        /// <summary>
        /// Reader and Writer stay null when the database has no open CbfFile, and Read, Write and
        /// the seek methods then cannot work. The header is bound to this record so it reaches the
        /// same Reader and Writer.
        /// </summary>
        public Record(Pelnemex.Setup.Database.CbfDatabaseInfo databaseInfo)
        {
            this.databaseInfo = databaseInfo;
            this.Reader = null;
            this.Writer = null;
            if (databaseInfo.CbfFile != null)
            {
                this.Reader = databaseInfo.CbfFile.Reader;
                this.Writer = databaseInfo.CbfFile.Writer;
            }
            this.Header = new RecordHeader(this);
        }

        /// <summary>
        /// Leaves Header and databaseInfo null; Clone uses it and fills them in itself.
        /// </summary>
        public Record()
        {
        }

        /// <summary>
        /// Reads one record at the current stream position. Whenever the size is positive the use
        /// block's position word must equal that position, otherwise the state becomes Invalid and
        /// an exception is thrown; a negative size marks the record Deleted but it is still parsed.
        /// </summary>
        public void Read()
        {
            this.recordState = RecordState.Valid;
            var m = this.Reader.BaseStream.Position;
            if (this.databaseInfo.AddressSpace == AddressSpace.Int32)
            {
                // In Int32 mode the position word is read unsigned, so it is never negative; the
                // size stays signed because its sign carries the deleted flag.
                this.UseBlock = this.Reader.ReadUInt32();
                this.Size = this.Reader.ReadInt32();
                if ((this.Size > 0) && (Math.Abs(this.UseBlock) != m))
                {
                    this.recordState = RecordState.Invalid;
                    throw new Exception(string.Format("Data in location {0} is not a use block", m));
                }
            }
            else
            {
                this.UseBlock = this.Reader.ReadInt64();
                this.Size = this.Reader.ReadInt64();
                if (Size > 0 && (Math.Abs(this.UseBlock) != m))
                {
                    this.recordState = RecordState.Invalid;
                    throw new Exception(string.Format("Data in location {0} is not a use block", m));
                }
            }

            if (Size < 0)
            {
                this.recordState = RecordState.Deleted;
            }

            // Header.Length covers the header and the field data together, so subtracting the
            // header's own size leaves the field bytes; a Length of 125 with the 25-byte Int32
            // header leaves 100.
            this.Header.Read();
            var dataSize = this.Header.Length - this.Header.Size;

            // Make note of where we are now.
            long endOfData = this.Reader.BaseStream.Position + dataSize;

            // Fields from an earlier Read are discarded so one Record object can be reused while
            // walking the file.
            fieldList.Clear();

            while (this.Reader.BaseStream.Position < endOfData)
            {
                var field = new Field(this);

                try
                {
                    field.Read(endOfData);
                    // Fields whose tag holds a space or control character, or whose occurrence is
                    // zero or less, are read past but not kept.
                    if ((field.Tag[0] > ' ') && (field.Tag[1] > ' ') && (field.Occurrence > 0))
                    {
                        this.fieldList.Add(field);
                    }
                }
                catch
                {
                    // A failing field makes a live record Incomplete and the loop carries on; in a
                    // deleted record the rest of the data is abandoned.
                    if (this.recordState != RecordState.Deleted)
                    {
                        this.recordState = RecordState.Incomplete;
                    }
                    else
                    {
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Seeks first, but parses only when the location lies inside the stream; past the end the
        /// record keeps its previous fields and state.
        /// </summary>
        public void Read(long location)
        {
            this.Reader.BaseStream.Seek(location, SeekOrigin.Begin);
            if (location < this.Reader.BaseStream.Length)
            {
                this.Read();
            }
        }

        /// <summary>
        /// Moves the stream to the start of the next record. After a Valid or Deleted read with a
        /// known header location it jumps straight to Header.Location plus the absolute size.
        /// </summary>
        public void SeekNext()
        {
            if ((this.recordState == RecordState.Valid) || (this.recordState == RecordState.Deleted))
            {
                if (this.Header.Location > 0)
                {
                    this.Reader.BaseStream.Seek(Header.Location + Math.Abs(Size), SeekOrigin.Begin);
                    return;
                }
            }

            // Otherwise it scans forward a byte at a time from one past the current position until
            // the 32-bit value at some offset equals that offset, the mark of a use block; the
            // scan ends only on a match or when ReadInt32 throws at the end of the stream.
            var position = this.Reader.BaseStream.Position+1L;
            this.Reader.BaseStream.Seek(position, SeekOrigin.Begin);
            var used = this.Reader.ReadInt32();

            while (position != used)
            {
                ++position;
                this.Reader.BaseStream.Seek(position, SeekOrigin.Begin);
                used = this.Reader.ReadInt32();
            }
            // Leaves the stream on the matching offset so the next Read starts at the use block.
            if (position == used)
            {
                this.Reader.BaseStream.Seek(position, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Moves the stream back to the use block of an earlier record by scanning backwards for a
        /// 32-bit value equal to its own offset.
        /// </summary>
        public void SeekPrevious()
        {
            long position;

            if ((this.recordState == RecordState.Valid) && (this.Header.Location > 0))
            {
                // After a good read the scan starts one byte before this record's own use block.
                position = this.UseBlock - 1;
            }
            else
            {
                if (this.recordState == RecordState.Incomplete)
                {
                    // The constants match the Int32 layout: 8 bytes of use block and a 25-byte
                    // header (4+4+4+2+1+4+1+4+1), plus one more byte.
                    position = this.Reader.BaseStream.Position - 25 - 8 - 1;
                }
                else
                {
                    position = this.Reader.BaseStream.Position - 8 - 1;
                }
            }

            // If no offset down to 0 matches, the method returns with the stream left wherever the
            // last ReadInt32 ended.
            while (position >= 0L)
            {
                this.Reader.BaseStream.Seek(position, SeekOrigin.Begin);
                var used = this.Reader.ReadInt32();
                if (position == used)
                {
                    this.Reader.BaseStream.Seek(position, SeekOrigin.Begin);
                    return;
                }
                --position;
            }
        }

        public void SeekFirst()
        {
            // Jumps to the fixed offset 32, so a following Read or SeekNext starts there.
            this.Reader.BaseStream.Seek(32, SeekOrigin.Begin);
        }

        /// <summary>
        /// Fields are written in list order straight after the header, each by its own Write.
        /// </summary>
        private void WriteData()
        {
            foreach (var f in fieldList)
            {
                f.Write();
            }
        }

        /// <summary>
        /// Each field costs a 6-byte prefix (two tag bytes, 16-bit occurrence, 16-bit length) plus
        /// its data length, so a field with 10 data bytes counts 16.
        /// </summary>
        public int DataLength
        {
            get
            {
                int length = 0;
                foreach (var f in fieldList)
                {
                    length += 6 + f.Length;
                }
                return length;
            }
        }

        /// <summary>
        /// Packs the fields into their stored layout in memory without touching the file.
        /// Occurrence and length go low byte first, so occurrence 300 becomes 44 then 1. Each
        /// character of Data is cut to its low byte, and the buffer size assumes each field's
        /// Length equals the character count of its Data.
        /// </summary>
        public byte[] BinaryData
        {
            get
            {
                byte[] data = new byte[this.DataLength];
                int i = 0;
                foreach (var f in fieldList)
                {
                    data[i++] = (byte)f.Tag[0];
                    data[i++] = (byte)f.Tag[1];
                    data[i++] = (byte)(f.Occurrence % 256);
                    data[i++] = (byte)(f.Occurrence / 256);
                    data[i++] = (byte)(f.Length % 256);
                    data[i++] = (byte)(f.Length / 256);
                    var x = f.Data;
                    for (int k = 0; k < x.Length; k++)
                    {
                        var o = x[k];
                        data[i++] = (byte)o;
                    }
                }

                return data;
            }
        }

        /// <summary>
        /// Maps the record to a record element carrying priref, creation and modification, with one
        /// field element per field holding tag and occ; dates use the sortable "s" format with
        /// invariant culture.
        /// </summary>
        public XmlDocument XmlData
        {
            get
            {
                XmlDocument xmlDocument = new XmlDocument();
                XmlNode recordNode = xmlDocument.CreateElement("record");
                XmlAttribute priref = xmlDocument.CreateAttribute("priref");
                priref.InnerText = this.Header.Priref.ToString();
                recordNode.Attributes.Append(priref);
                XmlAttribute createdOn = xmlDocument.CreateAttribute("creation");
                createdOn.InnerText = this.Header.CreationDateTime.ToString("s", DateTimeFormatInfo.InvariantInfo);
                recordNode.Attributes.Append(createdOn);
                XmlAttribute changedOn = xmlDocument.CreateAttribute("modification");
                changedOn.InnerText = this.Header.ModificationDateTime.ToString("s", DateTimeFormatInfo.InvariantInfo);
                recordNode.Attributes.Append(changedOn);
                xmlDocument.AppendChild(recordNode);
                foreach (var f in this.fieldList)
                {
                    XmlNode FieldNode = xmlDocument.CreateElement("field");
                    XmlAttribute tag = xmlDocument.CreateAttribute("tag");
                    tag.InnerText = f.Tag;
                    FieldNode.Attributes.Append(tag);
                    XmlAttribute occ = xmlDocument.CreateAttribute("occ");
                    occ.InnerText = f.Occurrence.ToString();
                    FieldNode.Attributes.Append(occ);
                    FieldNode.InnerText = f.Data;
                    recordNode.AppendChild(FieldNode);
                }

                return xmlDocument;
            }
            // Creation is required, modification falls back to creation when absent, and priref is
            // parsed as a 32-bit int. Fields go through the indexer, so matching tag and
            // occurrence pairs are overwritten while fields not named in the XML are kept.
            set
            {
                XmlNode rec = value.SelectSingleNode("record");
                XmlNode priref = rec.SelectSingleNode("@priref");
                this.Header.Priref = Convert.ToInt32(priref.InnerText);

                XmlNode created = rec.SelectSingleNode("@creation");
                this.Header.CreationDateTime = Convert.ToDateTime(created.InnerText);
                XmlNode changed = rec.SelectSingleNode("@modification") ?? created;
                this.Header.ModificationDateTime = Convert.ToDateTime(changed.InnerText);
                foreach (XmlNode f in rec.ChildNodes)
                {
                    XmlNode tag = f.SelectSingleNode("@tag");
                    XmlNode occ = f.SelectSingleNode("@occ");
                    this[tag.InnerText, Convert.ToInt32(occ.InnerText)] = f.InnerText;
                }
            }
        }

        /// <summary>
        /// Writes at the stream's current position: use block, header, then fields. In Int32 mode
        /// UseBlock and Size are cast to int, so larger values wrap.
        /// </summary>
        public void Write()
        {
            if (this.databaseInfo.AddressSpace == AddressSpace.Int32)
            {
                this.Writer.Write((int)this.UseBlock);
                this.Writer.Write((int)this.Size);
            }
            else
            {
                this.Writer.Write(this.UseBlock);
                this.Writer.Write(this.Size);
            }
            this.Header.Write();
            this.WriteData();
        }

        /// <summary>
        /// Same layout as Write but first seeks to UseBlock, rewriting in place; nothing here
        /// recalculates Size or the header length from the current fields.
        /// </summary>
        public void Update()
        {
            // First move back to te beginning of the record.
            this.Writer.BaseStream.Seek(this.UseBlock, SeekOrigin.Begin);
            if (this.databaseInfo.AddressSpace == AddressSpace.Int32)
            {
                this.Writer.Write((int)this.UseBlock);
                this.Writer.Write((int)this.Size);
            }
            else
            {
                this.Writer.Write(this.UseBlock);
                this.Writer.Write(this.Size);
            }
            this.Header.Write();
            this.WriteData();
        }

        /// <summary>
        /// Example: "foo bar-baz" splits on the space into "foo" and "bar-baz", and Concat then
        /// yields foo, bar, baz and bar-baz, in that order and without repeats; case is kept here
        /// and lowered by the callers.
        /// </summary>
        public static List<string> MakeKeys(string data)
        {
            List<string> keys = new List<string>();
            foreach (string token in data.Split(separators))
            {
                if (token.Length > 0)
                {
                    Concat(token, keys);
                }
            }
            return keys;
        }

        /// <summary>
        /// Recursively cuts at each concatenator: for each one found it processes the text before
        /// it and the text after it, then adds the whole text if it holds any other character.
        /// Example: "a-b" yields a, b, then a-b. The Contains check keeps each key once, at the
        /// cost of a linear search per addition.
        /// </summary>
        private static void Concat(string text, List<string> result)
        {
            if (text.Length > 0)
            {
                // See if there are any concatenates in it.
                int new_l;
                int old_l = 0;
                while ((new_l = text.IndexOfAny(concatenators, old_l)) >= 0)
                {
                    Concat(text.Substring(0, new_l), result);
                    Concat(text.Substring(new_l + 1), result);
                    old_l = new_l + 1;
                }

                if (ContainsData(text))
                {
                    if (!result.Contains(text))
                    {
                        result.Add(text);
                    }
                }
            }
        }

        /// <summary>
        /// True as soon as one character is not a concatenator; an empty string, or one made only
        /// of concatenators, gives false.
        /// </summary>
        private static bool ContainsData(string text)
        {
            foreach (char cs in text)
            {
                bool isooc = false;
                foreach (char c in concatenators)
                {
                    if (c == cs)
                    {
                        isooc = true;
                        break;
                    }
                }
                if (!isooc)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks occurrences 1, 2, 3 and so on of the tag and stops at the first missing number, so
        /// an occurrence after a gap is never indexed. With IndexFirstOccOnly only occurrence 1 is
        /// used. Keys are lower-cased and appended to the shared list, which FreeTextKeys clears
        /// first.
        /// </summary>
        private void CreateFreeTextKeys(string tag, IndexInfo indexInfo)
        {
            // First check the number of occurrences of the tag.
            int length = 1;
            string data;
            while ((data = this[tag, length]) != null)
            {
                if ((indexInfo.IndexFirstOccOnly && length > 1))
                {
                    break;
                }

                if (data.Length > 0)
                {
                    var keys = Record.MakeKeys(data);
                    foreach (var key in keys)
                    {
                        this.freeTextKeys.Add(key.ToLower());
                    }
                }

                ++length;
            }
        }

        /// <summary>
        /// The same list object is returned by every call and cleared by the next one, so a caller
        /// that keeps the result must copy it.
        /// </summary>
        public List<string> FreeTextKeys(IndexInfo indexInfo)
        {
            this.freeTextKeys.Clear();
            foreach (var indexTag in indexInfo.IndexTags)
            {
                this.CreateFreeTextKeys(indexTag.Text, indexInfo);
            }
            // Sort and remove duplicates.
            // Old school but it is the quickest.
            if (this.freeTextKeys.Count > 1)
            {
                // After sorting, equal keys sit side by side; walking from the end lets RemoveAt
                // drop the later duplicate without shifting entries still to be checked.
                this.freeTextKeys.Sort();
                for (int i = this.freeTextKeys.Count - 1; i > 0; i--)
                {
                    if (this.freeTextKeys[i].ToString() == this.freeTextKeys[i - 1].ToString())
                    {
                        this.freeTextKeys.RemoveAt(i);
                    }
                }
            }
            return this.freeTextKeys;
        }

        /// <summary>
        /// Turns a date string into a day number where 1900-01-01 is 1; "1900" gives 1 and
        /// "1900-02" gives 32. Fixed-length forms come first: YYYY, YYYY-MM, DD/MM/YY, YY-MM-DD,
        /// DD/MM/YYYY and YYYY-MM-DD, where a missing month or day defaults to 1 and two-digit
        /// years are read as 19YY.
        /// </summary>
        private int ConvertDateKey(string dateKey)
        {
            int year = -1;
            int month = -1;
            int day = -1;
            bool valid_date = false;

            // First go for known patterns.
            switch (dateKey.Length)
            {
                case 4:
                    if (dateKey[0] >= '0' && dateKey[0] <= '9' &&
                        dateKey[1] >= '0' && dateKey[1] <= '9' &&
                        dateKey[2] >= '0' && dateKey[2] <= '9' &&
                        dateKey[3] >= '0' && dateKey[3] <= '9')
                    {
                        year = Convert.ToInt32(dateKey);
                        month = 1;
                        day = 1;
                        valid_date = true;
                    }
                    break;
                case 7:
                    // Some flavour of YYYY-MM
                    if (dateKey[0] >= '0' && dateKey[0] <= '9' &&
                        dateKey[1] >= '0' && dateKey[1] <= '9' &&
                        dateKey[2] >= '0' && dateKey[2] <= '9' &&
                        dateKey[3] >= '0' && dateKey[3] <= '9' &&
                        dateKey[4] == '-' &&
                        dateKey[5] >= '0' && dateKey[5] <= '9' &&
                        dateKey[6] >= '0' && dateKey[6] <= '9')
                    {
                        year = Convert.ToInt32(dateKey.Substring(0, 4));
                        month = Convert.ToInt32(dateKey.Substring(5, 2));
                        day = 1;
                        valid_date = true;
                    }
                    break;
                case 8:
                    // Some flavour of DD/MM/YY or DD-MM-YY
                    if (dateKey[2] == '/' && dateKey[5] == '/')
                    {
                        day = Convert.ToInt32(dateKey.Substring(0, 2));
                        month = Convert.ToInt32(dateKey.Substring(3, 2));
                        year = Convert.ToInt32("19" + dateKey.Substring(6, 2));
                        valid_date = true;
                    }
                    else if (dateKey[2] == '-' && dateKey[5] == '-')
                    {
                        // Some flavour of YY-MM-DD
                        year = Convert.ToInt32("19" + dateKey.Substring(0, 2));
                        month = Convert.ToInt32(dateKey.Substring(3, 2));
                        day = Convert.ToInt32(dateKey.Substring(6, 2));
                        valid_date = true;
                    }
                    break;
                case 10:
                    // Some flavour of DD/MM/YYYY or DD-MM-YYYY
                    if (dateKey[2] == '/' && dateKey[5] == '/')
                    {
                        day = Convert.ToInt32(dateKey.Substring(0, 2));
                        month = Convert.ToInt32(dateKey.Substring(3, 2));
                        year = Convert.ToInt32(dateKey.Substring(6, 4));
                        valid_date = true;
                    }
                    else if (dateKey[4] == '-' && dateKey[7] == '-')
                    {
                        // Some flavour YYYY-MM-DD
                        year = Convert.ToInt32(dateKey.Substring(0, 4));
                        month = Convert.ToInt32(dateKey.Substring(5, 2));
                        day = Convert.ToInt32(dateKey.Substring(8, 2));
                        valid_date = true;
                    }
                    break;
                default:
                    break;
            }

            // Recheck.
            if (valid_date)
            {
                // A fixed form whose day or month is out of range gets a second try through the
                // split below.
                if (day < 0 || day > 31 || month < 0 || month > 12)
                {
                    valid_date = false;
                }
            }

            // Looser fallback: three parts split on '/' are day, month, year and three split on
            // '-' are year, month, day, with no width limits, so "5/3/1998" (eight characters but
            // no slash at index 2) becomes 5 March 1998.
            if (!valid_date)
            {
                string[] items = dateKey.Split('/');
                if (items.Length == 3)
                {
                    day = Convert.ToInt32(items[0]);
                    month = Convert.ToInt32(items[1]);
                    year = Convert.ToInt32(items[2]);
                    valid_date = true;
                }
                else
                {
                    items = dateKey.Split('-');
                    if (items.Length == 3)
                    {
                        year = Convert.ToInt32(items[0]);
                        month = Convert.ToInt32(items[1]);
                        day = Convert.ToInt32(items[2]);
                        valid_date = true;
                    }
                }
            }

            // Expand two-digit years.
            if (year < 100 && year >= 0)
            {
                // Applies to both paths, so "5/3/98" gives 1998.
                year += 1900;
            }
            // The check lets day and month be 0; values like that, or 31 February, pass here and
            // are refused by the DateTime constructor below with its own exception.
            if (day < 0 || day > 31 || month < 0 || month > 12)
            {
                valid_date = false;
            }

            if (!valid_date)
            {
                throw new Exception("Date conversion failed");
            }

            // Now convert that to a number
            var result = new DateTime(year, month, day);
            // Example: 1901-01-01 is 365 days after 1900-01-01, giving 366.
            return (int)(result.Subtract(new DateTime(1900, 1, 1)).TotalDays + 1);
        }

        /// <summary>
        /// Builds index keys for each occurrence of the tag, with the same stop-at-gap and
        /// first-occurrence rules as CreateFreeTextKeys. Integer indexes store the value as a
        /// number, with dates turned into day numbers; text indexes store the value cut to
        /// PhysicalKeySize together with a lower-cased copy.
        /// </summary>
        private void CreateKeys(string tag, IndexInfo indexInfo)
        {
            // First check the number of occurrences of the tag.
            int length = 1;
            string data;
            while ((data = this[tag, length]) != null)
            {
                if ((indexInfo.IndexFirstOccOnly && length > 1))
                {
                    break;
                }

                if (data.Length > 0)
                {
                    // Take account of the physical key type
                    switch ((PhysicalIndexType)indexInfo.PhysicalKeyType)
                    {
                        case PhysicalIndexType.LongIntegerIndex:
                            try
                            {
                                // Any conversion failure, including one from ConvertDateKey, is
                                // replaced by a single exception naming the key, the first index
                                // tag and the key type; the inner exception is not kept.
                                if ((IndexType)indexInfo.LogicalKeyType == IndexType.Date)
                                {
                                    this.indexKeys.Add(new KeyInfo(data, this.ConvertDateKey(data)));
                                }
                                else
                                {
                                    this.indexKeys.Add(new KeyInfo(data, Convert.ToInt32(data)));
                                }
                            }
                            catch
                            {
                                throw new Exception(string.Format("Key conversion failed for key '{0}' in index with tag '{1}', and type {2}", data, indexInfo.IndexTags.First(), indexInfo.PhysicalKeyType));
                            }
                            break;
                        case PhysicalIndexType.AsciiIndex:
                        case PhysicalIndexType.Exact:
                        case PhysicalIndexType.Synon:
                        case PhysicalIndexType.Lexan:
                            // Take care of the physical key size.
                            // This encapsulates where data cannot be inserted in the index.
                            if (data.Length > indexInfo.PhysicalKeySize)
                            {
                                data = data.Substring(0, indexInfo.PhysicalKeySize);
                            }

                            // With a domain, a key with an empty domain is added first, then one
                            // more per occurrence of the domain tag, read from 1 up to the first
                            // gap; two domain values give three keys for one datum.
                            if (indexInfo.HasDomain)
                            {
                                this.indexKeys.Add(new KeyInfo(data, data.ToLower(), string.Empty));
                                var domainOccurrence = 1;
                                string domainValue;
                                while ((domainValue = this[indexInfo.DomainNameTag, domainOccurrence]) != null)
                                {
                                    this.indexKeys.Add(new KeyInfo(data, data.ToLower(), domainValue));
                                    ++domainOccurrence;
                                }
                            }
                            else
                            {
                                this.indexKeys.Add(new KeyInfo(data, data.ToLower()));
                            }

                            break;
                        default:
                            throw new Exception(string.Format("Unknown physical key type {0} for index '{1}' in createKeys()", indexInfo.PhysicalKeyType, indexInfo.IndexName));
                    }
                }

                ++length;
            }
        }

        /// <summary>
        /// Same shared-list behaviour as FreeTextKeys, but without sorting or removing duplicates.
        /// </summary>
        public List<KeyInfo> IndexKeys(IndexInfo indexInfo)
        {
            this.indexKeys.Clear();
            foreach (var indexTag in indexInfo.IndexTags)
            {
                this.CreateKeys(indexTag.Text, indexInfo);
            }

            return this.indexKeys;
        }

        /// <summary>
        /// Deep-copies the header and each field and points them at the new record. databaseInfo is
        /// assigned to the field directly, not through the property, so the clone's Reader and
        /// Writer stay null until DatabaseInfo is set.
        /// </summary>
        public object Clone()
        {
            var r = new Record();
            r.databaseInfo = (CbfDatabaseInfo)this.databaseInfo.Clone();
            r.Header = (RecordHeader)this.Header.Clone();
            r.Header.Record = r;
            r.recordState = this.RecordState;
            r.Size = this.Size;
            r.UseBlock = this.UseBlock;
            foreach (var f in this.fieldList)
            {
                var field = (Field)f.Clone();
                field.Record = r;
                r.fieldList.Add(field);
            }
            return r;
        }

        /// <summary>
        /// Removes the field with this tag and occurrence and renumbers later occurrences of the
        /// same tag down by one, keeping the numbers gap-free for the loops that stop at the first
        /// missing occurrence; deleting occurrence 2 of three turns the old 3 into 2. The
        /// renumbering happens even when no field matches.
        /// </summary>
        public void Delete(string tag, int occ)
        {
            Field delete = null;
            foreach (var field in this.fieldList)
            {
                if (field.Tag == tag && field.Occurrence == occ)
                {
                    delete = field;
                }
                else if (field.Tag == tag && field.Occurrence > occ)
                {
                    --field.Occurrence;
                }
            }

            if (delete != null)
            {
                this.fieldList.Remove(delete);
            }
        }
    }
}
