namespace Pelnemex.Setup.Cbf
{
    using System;
    using System.IO;

    /// <summary>
    /// Representation of one field occurrence of a CBF record.
    /// </summary>
    /// <remarks>
    /// Layout in the record data (the same bytes as <see cref="Pelnemex.Setup.Cbf.Record.BinaryData"/>):
    /// tag (2 bytes, one a character), occurrence (UInt16, little endian), length of the data (UInt16, little endian),
    /// data (length bytes, one a character).
    /// </remarks>
    public class Field
    {
        /// <summary>
        /// Size of the tag, occurrence and length in front of the data.
        /// </summary>
        private const int FieldHeaderSize = 6;

        /// <summary>
        /// One character per data byte. Write keeps only the low 8 bits of each character.
        /// </summary>
        private string data = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="Field"/> class for a tag and occurrence
        /// </summary>
        /// <param name="tag">The tag (two characters)</param>
        /// <param name="occurrence">The occurrence (1 and up)</param>
        public Field(string tag, int occurrence)
        {
            // A null tag becomes empty. Write pads a missing tag character with a space, so the
            // header is always 6 bytes.
            this.Tag = tag ?? string.Empty;
            this.Occurrence = occurrence;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field"/> class that is read from or written to a record
        /// </summary>
        /// <param name="record">The record the field belongs to</param>
        public Field(Record record)
        {
            // The tag stays empty until Read fills it from the record data.
            this.Record = record;
            this.Tag = string.Empty;
        }

        /// <summary>
        /// Gets or sets the record the field belongs to (its reader and writer are used)
        /// </summary>
        public Record Record { get; set; }

        /// <summary>
        /// Gets the tag
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// Gets or sets the occurrence
        /// </summary>
        public int Occurrence { get; set; }

        /// <summary>
        /// Gets or sets the data (never null)
        /// </summary>
        public string Data
        {
            get { return this.data; }
            set { this.data = value ?? string.Empty; }
        }

        /// <summary>
        /// Gets the length of the data in bytes
        /// </summary>
        public int Length
        {
            // Counted in characters; this equals the bytes written because each character becomes
            // one byte.
            get { return this.data.Length; }
        }

        /// <summary>
        /// Reads the field at the current position of the record's reader.
        /// On bad data the reader is left at <paramref name="endOfData"/> and an exception is thrown.
        /// </summary>
        /// <param name="endOfData">Position of the end of the record data</param>
        public void Read(long endOfData)
        {
            // The field is read from the record's shared reader, starting at its current position.
            BinaryReader reader = this.Record.Reader;
            long start = reader.BaseStream.Position;
            try
            {
                // The header must fit before the record end. For example, start 100 with endOfData
                // 104 needs 106 and throws.
                if (start + FieldHeaderSize > endOfData)
                {
                    throw new InvalidDataException(string.Format("Field at location {0} runs past the end of the record data", start));
                }

                byte[] header = reader.ReadBytes(FieldHeaderSize);
                // ReadBytes returns a shorter array at the end of the stream instead of throwing.
                if (header.Length < FieldHeaderSize)
                {
                    throw new EndOfStreamException(string.Format("Field at location {0} runs past the end of the file", start));
                }

                this.Tag = new string(new[] { (char)header[0], (char)header[1] });
                // Little endian: the bytes 0x02, 0x01 give 2 + 256 = 258.
                this.Occurrence = header[2] + (header[3] * 256);
                int length = header[4] + (header[5] * 256);

                // A corrupt length is caught here, before it can swallow bytes that belong to the
                // next field or record.
                if (reader.BaseStream.Position + length > endOfData)
                {
                    throw new InvalidDataException(string.Format("Data of field {0} at location {1} runs past the end of the record data", this.Tag, start));
                }

                byte[] bytes = reader.ReadBytes(length);
                if (bytes.Length < length)
                {
                    throw new EndOfStreamException(string.Format("Data of field {0} at location {1} runs past the end of the file", this.Tag, start));
                }

                // Each byte maps to the character with the same code; the character set is not
                // used here.
                var chars = new char[length];
                for (int i = 0; i < length; i++)
                {
                    chars[i] = (char)bytes[i];
                }

                this.data = new string(chars);
            }
            catch
            {
                // Never leave the reader where the record loop would read the same bad bytes again.
                reader.BaseStream.Seek(endOfData, SeekOrigin.Begin);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Writes the field at the current position of the record's writer
        /// </summary>
        public void Write()
        {
            BinaryWriter writer = this.Record.Writer;
            int length = this.Length;
            // The length is stored in two bytes, so at most 65535.
            if (length > ushort.MaxValue)
            {
                throw new InvalidDataException(string.Format("Data of field {0} occurrence {1} is longer than {2} bytes", this.Tag, this.Occurrence, ushort.MaxValue));
            }

            var bytes = new byte[FieldHeaderSize + length];
            int i = 0;
            bytes[i++] = (byte)(this.Tag.Length > 0 ? this.Tag[0] : ' ');
            bytes[i++] = (byte)(this.Tag.Length > 1 ? this.Tag[1] : ' ');
            // Little endian, e.g. occurrence 300 is written as the bytes 44 and 1.
            bytes[i++] = (byte)(this.Occurrence % 256);
            bytes[i++] = (byte)(this.Occurrence / 256);
            bytes[i++] = (byte)(length % 256);
            bytes[i++] = (byte)(length / 256);
            for (int k = 0; k < length; k++)
            {
                bytes[i++] = (byte)this.data[k];
            }

            // Header and data go out in a single write.
            writer.Write(bytes);
        }

        /// <summary>
        /// Returns a copy of the field (for the same record)
        /// </summary>
        public object Clone()
        {
            // The copy shares the same Record, and with it the reader and writer.
            return new Field(this.Tag, this.Occurrence)
            {
                Record = this.Record,
                data = this.data
            };
        }
    }
}
