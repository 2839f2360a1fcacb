/*
 * Reads and writes the fixed header that follows a record's use block, with timestamps converted
 * between DateTime and seconds since 1970-01-01. Priref, length and location take 4 bytes each in
 * Int32 mode and 8 otherwise, so the header is 25 or 37 bytes. Read and Write both note where the
 * header began and how many bytes it took, which Record uses to size the field data.
 */
namespace Pelnemex.Setup.Cbf
{
    using System;
    using System.IO;
    using Pelnemex.Setup.Constants;

    /// <summary>
    /// Representation of a record header
    /// </summary>
    public class RecordHeader
    {
        private long length;
        private long location;
        private short flags;
        private int creation;
        private byte creationMethod;
        private long headerLocation;
        private long headerSize;

        /// <summary>
        /// Owner whose Reader, Writer and DatabaseInfo are used by Read and Write; it must be set
        /// before either is called.
        /// </summary>
        public Record Record { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordHeader"/> class
        /// </summary>
        public RecordHeader(Record record)
        {
            this.Record = record;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordHeader"/> class
        /// </summary>
        public RecordHeader()
        {
        }

        /// <summary>
        /// Gets the Priref
        /// </summary>
        public long Priref { get; set; }

        /// <summary>
        /// Gets the Length
        /// </summary>
        public long Length
        {
            get { return this.length; }
        }

        /// <summary>
        /// Gets the Location
        /// </summary>
        public long Location
        {
            get { return this.location; }
        }

        /// <summary>
        /// Gets the Flags
        /// </summary>
        public short Flags
        {
            get { return this.flags; }
        }

        /// <summary>
        /// Gets the Filler
        /// </summary>
        public byte Filler { get; private set; }

        /// <summary>
        /// Gets or sets the CreationDateTime
        /// </summary>
        public DateTime CreationDateTime
        {
            get
            {
                return new DateTime(1970, 1, 1).AddSeconds(this.creation);
            }
            // Drops fractional seconds; dates before 1970 become negative, and the int cast limits
            // the range to roughly 68 years either side of 1970.
            set
            {
                DateTime now = value;
                this.creation = (int)now.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            }
        }

        /// <summary>
        /// Gets the Creation
        /// </summary>
        public int Creation
        {
            get { return this.creation; }
        }

        /// <summary>
        /// Gets the CreationMethod
        /// </summary>
        public byte CreationMethod
        {
            get { return this.creationMethod; }
        }

        /// <summary>
        /// Gets or sets the ModificationDateTime
        /// </summary>
        public DateTime ModificationDateTime
        {
            get
            {
                return new DateTime(1970, 1, 1).AddSeconds(this.Modification);
            }
            set
            {
                DateTime now = value;
                this.Modification = (int)now.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            }
        }

        /// <summary>
        /// Gets the Modification
        /// </summary>
        public int Modification { get; private set; }

        /// <summary>
        /// Gets the ModificationMethod
        /// </summary>
        public byte ModificationMethod { get; private set; }

        /// <summary>
        /// Gets the Size
        /// </summary>
        public long Size
        {
            get { return this.headerSize; }
        }

        /// <summary>
        /// Read the header from the DB
        /// </summary>
        public void Read()
        {
            BinaryReader reader = this.Record.Reader;

            // Marks the start so headerSize can be measured as the bytes consumed, whatever the
            // address space.
            this.headerLocation = reader.BaseStream.Position;
            if (this.Record.DatabaseInfo.AddressSpace == AddressSpace.Int32)
            {
                this.Priref = reader.ReadInt32();
                this.length = reader.ReadInt32();
                // The location is read unsigned in Int32 mode.
                this.location = reader.ReadUInt32();
            }
            else
            {
                this.Priref = reader.ReadInt64();
                this.length = reader.ReadInt64();
                this.location = reader.ReadInt64();
            }

            this.flags = reader.ReadInt16();
            this.Filler = reader.ReadByte();
            this.creation = reader.ReadInt32();
            this.creationMethod = reader.ReadByte();
            this.Modification = reader.ReadInt32();
            this.ModificationMethod = reader.ReadByte();

            this.headerSize = reader.BaseStream.Position - this.headerLocation;
        }

        public void Write()
        {
            BinaryWriter writer = this.Record.Writer;

            this.headerLocation = writer.BaseStream.Position;
            if (this.Record.DatabaseInfo.AddressSpace == AddressSpace.Int32)
            {
                // Convert.ToInt32 throws OverflowException when priref or length does not fit in
                // 32 bits.
                writer.Write(Convert.ToInt32(this.Priref));
                writer.Write(Convert.ToInt32(this.length));
                // The stored location is not reused; it is recomputed as the position before
                // priref and length, which is this header's own start offset.
                this.location = writer.BaseStream.Position - 8;
                writer.Write(Convert.ToInt32(this.location));
            }
            else
            {
                writer.Write(this.Priref);
                writer.Write(this.length);
                this.location = writer.BaseStream.Position - 16;
                writer.Write(this.location);
            }

            writer.Write(this.flags);
            // Filler is always written as zero, whatever Read put into the Filler property.
            byte filler = 0;
            writer.Write(filler);
            writer.Write(this.creation);
            writer.Write(this.creationMethod);
            writer.Write(this.Modification);
            writer.Write(this.ModificationMethod);

            this.headerSize = writer.BaseStream.Position - this.headerLocation;
        }

        /// <summary>
        /// Copies the stored values but not location, header position, size or the owning Record;
        /// Record.Clone sets the owner, and the copy's Location reads 0 until it is read or written
        /// again.
        /// </summary>
        public object Clone()
        {
            return new RecordHeader
            {
                creation = this.Creation, 
                creationMethod = this.CreationMethod, 
                Filler = this.Filler, 
                flags = this.Flags, 
                length = this.Length, 
                Modification = this.Modification, 
                ModificationMethod = this.ModificationMethod, 
                Priref = this.Priref
            };
        }
    }
}
