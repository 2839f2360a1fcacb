namespace Pelnemex.Setup.ExportJob
{
    using System;
    using System.IO;
    using System.Linq;
    using Pelnemex.Constants;
    using Pelnemex.Interfaces;
    using Pelnemex.Setup.Constants;
    using Pelnemex.Setup.Database;
    using Pelnemex.Setup.Exceptions;

    /// <summary>
    /// Class ExportJobInfo.
    /// </summary>
    [Serializable]
    public class ExportJobInfo : PelnemexJob
    {
        /// <summary>
        /// Holds the
        /// <see cref="P:Pelnemex.Setup.ExportJob.ExportJobInfo.SourceDirectory" />
        /// </summary>
        private string sourceDirectory = string.Empty;

        /// <summary>
        /// Holds the
        /// <see cref="P:Pelnemex.Setup.ExportJob.ExportJobInfo.SourceDatabase" />
        /// </summary>
        private string sourceDatabase = string.Empty;

        /// <summary>
        /// Holds the
        /// <see cref="P:Pelnemex.Setup.ExportJob.ExportJobInfo.SourceDataset" />
        /// </summary>
        private string sourceDataset = string.Empty;

        /// <summary>
        /// Holds the
        /// <see cref="P:Pelnemex.Setup.ExportJob.ExportJobInfo.DestinationFile" />
        /// </summary>
        private string destinationFile = string.Empty;

        /// <summary>
        /// Holds the
        /// <see cref="P:Pelnemex.Setup.ExportJob.ExportJobInfo.ProcessLinks" />
        /// </summary>
        private short processLinks = 1;

        /// <summary>
        /// Holds the
        /// <see cref="P:Pelnemex.Setup.ExportJob.ExportJobInfo.FromDate" />
        /// </summary>
        private string fromDate = string.Empty;

        /// <summary>
        /// Holds the
        /// <see cref="P:Pelnemex.Setup.ExportJob.ExportJobInfo.Milestone" />
        /// </summary>
        private int milestone = 100;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:Pelnemex.Setup.ExportJob.ExportJobInfo" />
        /// class.
        /// </summary>
        /// <param name="ioAdapter">Pelnemex.Interfaces.IIOAdapter: Specifies the I/O adapter to be used by the resulting
        /// <see cref="T:Pelnemex.Setup.ExportJob.ExportJobInfo" />
        /// instance.</param>
        public ExportJobInfo(IIOAdapter ioAdapter)
            : base(ioAdapter)
        {
            // Start counting the number of elements in the export job by
            // setting the initial value to 7.
            this.elementCount = 7;
        }

        /// <summary>
        /// Delete method for Job files.
        /// </summary>
        /// <inherit />
        public override void Delete()
        {
            // A missing job file is not an error. Nothing is deleted and nothing is thrown.
            if (this.ioAdapter.FileExists(this.PhysicalPath))
            {
                this.ioAdapter.DeleteFile(this.PhysicalPath);
            }
        }

        /// <summary>
        /// Gets the file name extension for export job files.
        /// </summary>
        /// <value>The extension.</value>
        public override string Extension
        {
            // This must agree with the extension AddExtension is given in the name-based
            // constructor.
            get { return ".exp"; }
        }

        /// <summary>
        /// Gets or sets the source directory name.
        /// </summary>
        /// <value>The source directory.</value>
        public string SourceDirectory
        {
            get
            {
                return this.sourceDirectory;
            }

            set
            {
                if (this.sourceDirectory != value)
                {
                    this.sourceDirectory = value;
                    // Directory, database and dataset share element 3, because they are stored as
                    // one combined path string. Any of them therefore needs a count of at least 3.
                    this.elementCount = Math.Max(this.elementCount, 3);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the source database name.
        /// </summary>
        /// <value>The source database.</value>
        public string SourceDatabase
        {
            get
            {
                return this.sourceDatabase;
            }

            set
            {
                if (this.sourceDatabase != value)
                {
                    this.sourceDatabase = value;
                    this.elementCount = Math.Max(this.elementCount, 3);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the the source database's dataset name.
        /// </summary>
        /// <value>The source database's dataset.</value>
        public string SourceDataset
        {
            get
            {
                return this.sourceDataset;
            }

            set
            {
                if (this.sourceDataset != value)
                {
                    this.sourceDataset = value;
                    this.elementCount = Math.Max(this.elementCount, 3);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the destination (output) file name.
        /// </summary>
        /// <value>The destination file.</value>
        public string DestinationFile
        {
            get
            {
                return this.destinationFile;
            }

            set
            {
                if (this.destinationFile != value)
                {
                    this.destinationFile = value;
                    // Raising the count to 4 also writes elements 1 to 3, since elements are
                    // positional and cannot be skipped.
                    this.elementCount = Math.Max(this.elementCount, 4);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to process linked records.
        /// </summary>
        /// <value><c>true</c> if links should vbe processed otherwise, <c>false</c>.</value>
        public short ProcessLinks
        {
            get
            {
                return this.processLinks;
            }

            set
            {
                if (this.processLinks != value)
                {
                    this.processLinks = value;
                    // The count only matters after Reader has lowered it to a file's smaller
                    // count. Setting a newer property then grows the element list when the job is
                    // written back.
                    this.elementCount = Math.Max(this.elementCount, 5);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the date to export modified records from.
        /// </summary>
        /// <value>The date to start from.</value>
        public string FromDate
        {
            get
            {
                return this.fromDate;
            }

            set
            {
                if (this.fromDate != value)
                {
                    this.fromDate = value;
                    // The date is stored and written as plain text and is never parsed here.
                    this.elementCount = Math.Max(this.elementCount, 6);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the milestone in terms of records exported.
        /// </summary>
        /// <value>The milestone; when the job will signal its progress through the log.</value>
        public int Milestone
        {
            get
            {
                return this.milestone;
            }

            set
            {
                // Zero or negative values are ignored silently. Values must also stay at or below
                // short.MaxValue, because Writer stores the milestone as 16 bits.
                if (value > 0 && this.milestone != value)
                {
                    this.milestone = value;
                    this.elementCount = Math.Max(this.elementCount, 7);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportJobInfo" /> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="ioAdapter">The io adapter.</param>
        public ExportJobInfo(string jobName, IIOAdapter ioAdapter)
            : this(ioAdapter)
        {
            // The job is loaded during construction, so any I/O or format error surfaces from this
            // constructor.
            this.PhysicalPath = this.AddExtension(jobName, ".exp");
            this.Reader();
        }

        /// <summary>
        /// Reader method for Job.
        /// Reads in an export job (.exp) file from disk.
        /// </summary>
        /// <inherit />
        public override void Reader()
        {
            // The reader is kept in a field but is disposed when this block ends. The file is
            // always read as UTF-8, whatever character set was used before.
            using (var stream = this.ioAdapter.OpenFile(this.PhysicalPath, IOFileMode.Open, IOFileAccess.Read))
            {
                using (this.binaryReader = new BinaryReader(stream))
                {
                    this.pelnemexFileIoCharacterSet = CharacterSet.Utf8;
                    this.Reader(this.binaryReader, this.pelnemexFileIoCharacterSet);
                }
            }
        }

        /// <summary>
        /// Reads the specified binary reader.
        /// </summary>
        /// <param name="binaryReader">The binary reader.</param>
        /// <param name="characterSet">The character set.</param>
        /// <exception cref="Pelnemex.Setup.Exceptions.IllegalObjectException">The file is corrupt,
        /// contains an unsupported record type.</exception>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            // This local count shadows the field and holds each record's count. objectNamePosition
            // keeps the previous record's count for error reporting.
            int elementCount = 0;
            int objectNamePosition = 0;
            ObjectType objectType = (ObjectType)(-1);
            ObjectType previousObjectType = (ObjectType)(-1);

            // Records are read until end of stream at a record boundary, and an empty file leaves
            // all defaults. Running out of data after a record type has been read still throws. A
            // later ExportJob record overwrites the fields of an earlier one.
            while (true)
            {
                // The record's start offset is captured so an IllegalObjectException can report
                // where the bad record begins.
                var address = binaryReader.BaseStream.Position;

                try
                {
                    previousObjectType = objectType;
                    objectType = (ObjectType)binaryReader.ReadInt16();
                }
                catch (EndOfStreamException)
                {
                    return;
                }

                objectNamePosition = elementCount;
                elementCount = binaryReader.ReadInt16();

                switch (objectType)
                {
                    case ObjectType.ExportJob:
                        // The file's count is adopted so that Writer writes back the same number
                        // of elements. Fields missing from shorter files keep their defaults.
                        this.elementCount = elementCount;

                        if (elementCount > 0)
                        {
                            this.pelnemexObjectName = PelnemexFileIO.StringReader(binaryReader, characterSet);
                        }

                        if (elementCount > 1)
                        {
                            this.jobDescription = PelnemexFileIO.StringReader(binaryReader, characterSet);
                        }

                        if (elementCount > 2)
                        {
                            // Element 3 is the single combined path that Writer composes from
                            // directory, database and dataset. PelnemexPath splits it back into
                            // those parts.
                            var pathObj = new PelnemexPath(PelnemexFileIO.StringReader(binaryReader, characterSet));
                            this.sourceDirectory = pathObj.DirectoryPath;
                            this.sourceDatabase = pathObj.BaseName;
                            this.sourceDataset = pathObj.CurrentDataset;
                        }

                        if (elementCount > 3)
                        {
                            this.destinationFile = PelnemexFileIO.StringReader(binaryReader, characterSet);
                        }

                        if (elementCount > 4)
                        {
                            // This is read as 16 bits to match the short that Writer writes.
                            this.processLinks = binaryReader.ReadInt16(); // actually UShort.
                        }

                        if (elementCount > 5)
                        {
                            this.fromDate = PelnemexFileIO.StringReader(binaryReader, characterSet);
                        }

                        if (elementCount > 6)
                        {
                            this.milestone = binaryReader.ReadInt16();
                        }

                        break;

                    default:
                        // Any other record type aborts the read. Fields from records already read
                        // stay set.
                        throw new IllegalObjectException(objectType, address, this.PhysicalPath, previousObjectType, objectNamePosition);
                }
            }
        }

        /// <summary>
        /// Writer method for Job.
        /// </summary>
        /// <inherit />
        public override void Writer()
        {
            using (var stream = this.ioAdapter.OpenFile(this.PhysicalPath, IOFileMode.Create, IOFileAccess.Write))
            {
                using (var binaryWriter = new BinaryWriter(stream))
                {
                    this.pelnemexFileIoCharacterSet = CharacterSet.Utf8;
                    // Modified is cleared only if writing finishes without an exception. The file
                    // is always written as UTF-8.
                    this.Writer(binaryWriter, this.pelnemexFileIoCharacterSet);
                    this.Modified = false;
                }
            }
        }

        /// <summary>
        /// Writers the specified binary writer.
        /// </summary>
        /// <param name="binaryWriter">The binary writer.</param>
        /// <param name="characterSet">The character set.</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            // The same header layout the reader expects: object type, then element count, each as
            // 16 bits.
            binaryWriter.Write((short)ObjectType.ExportJob);
            binaryWriter.Write((short)this.elementCount);

            if (this.elementCount > 0)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.pelnemexObjectName);
            }

            if (this.elementCount > 1)
            {
                // A null description is written as an empty string so that the element stays in
                // its position.
                PelnemexFileIO.StringWriter(
                    binaryWriter,
                    characterSet,
                    this.jobDescription ?? string.Empty);
            }

            if (this.elementCount > 2)
            {
                string databasePath = this.sourceDatabase;

                // An empty or "." directory is left out. For example, "data", "books", "main"
                // gives "data+books>main", and ".", "books", "main" gives "books>main".
                if (this.sourceDirectory != string.Empty && this.sourceDirectory != ".")
                {
                    databasePath = this.sourceDirectory + "+" + this.sourceDatabase;
                }
                
                if (this.sourceDataset != string.Empty)
                {
                    databasePath += ">" + this.sourceDataset;
                }

                PelnemexFileIO.StringWriter(binaryWriter, characterSet, databasePath);
            }

            if (this.elementCount > 3)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.destinationFile);
            }

            if (this.elementCount > 4)
            {
                // processLinks is a short, so this writes exactly 2 bytes, matching ReadInt16 in
                // the reader.
                binaryWriter.Write(this.processLinks);
            }

            if (this.elementCount > 5)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.fromDate);
            }

            if (this.elementCount > 6)
            {
                // The cast keeps the value at 16 bits to match the reader. Milestones above
                // short.MaxValue do not survive a round trip.
                binaryWriter.Write((short)this.milestone);
            }
        }

        /// <summary>
        /// Create a copy of this ExportJobInfo instance. The cloned instance will share the same ioAdapter object.
        /// </summary>
        /// <returns>Pelnemex.Setup.ExportJob.ExportJobInfo: A new instance identical with this instance.</returns>
        public object Clone()
        {
            // The copy is shallow, but every setting is an immutable string or a number, so
            // changes to one instance do not affect the other.
            return this.MemberwiseClone() as ExportJobInfo;
        }

        /// <summary>
        /// Forces a reload from disk of the current job object.
        /// </summary>
        /// <inherit />
        public override void Reload()
        {
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <inherit />
        public override void Validate()
        {
        }
    }
}
